/*
 * Marks an Entry as valid when its text holds at least one non-whitespace character. The result is
 * published through a read-only bindable IsValid, and the text is painted red otherwise, on each
 * TextChanged from attach until detach.
 */
using System;
using Xamarin.Forms;

namespace RennoRo.Validator
{
    public class EmptyFieldValidator : Behavior<Entry>
    {
        private static readonly BindablePropertyKey IsValidPropertyKey = BindableProperty.CreateReadOnly("IsValid", typeof(bool), typeof(EmptyFieldValidator), default(bool));

        public static readonly BindableProperty IsValidProperty = IsValidPropertyKey.BindableProperty;

        public bool IsValid
        {
            get { return (bool)GetValue(IsValidProperty); }
            private set { SetValue(IsValidPropertyKey, value); }
        }

        protected override void OnAttachedTo(Entry bindable)
        {
            bindable.TextChanged += HandleTextChanged;
        }

        void HandleTextChanged(object sender, TextChangedEventArgs e)
        {
            IsValid = false;
            if (e.NewTextValue != null)
            {
                // Because of Trim, "   " counts as empty. Null text leaves IsValid false from the
                // reset above.
                IsValid = ((e.NewTextValue.Trim().Length) > 0);
            }

            ((Entry)sender).TextColor = IsValid ? Color.Default : Color.Red;
        }

        protected override void OnDetachingFrom(Entry bindable)
        {
            bindable.TextChanged -= HandleTextChanged;
        }
    }
}
