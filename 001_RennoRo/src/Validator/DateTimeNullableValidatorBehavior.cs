/*
 * Checks an Entry's text as a dd/MM/yyyy date on every change, publishing the result through a
 * read-only bindable IsValid and turning the text red when it fails. A regex filter runs first,
 * then an exact parse with the it-IT culture confirms that the date exists.
 */
using System;
using System.Text.RegularExpressions;

using Xamarin.Forms;

namespace RennoRo.Validator
{
    public class DateTimeNullableValidatorBehavior : Behavior<Entry>
    {
        const string DataRegex = @"(((0|1)[0-9]|2[0-9]|3[0-1])\/(0[1-9]|1[0-2])\/((19|20)\d\d))$";
        /// <summary>
        /// The read-only key lets only this behavior write IsValid, while bindings use the public
        /// IsValidProperty. The value stays false until the first text change.
        /// </summary>
        private static readonly BindablePropertyKey IsValidPropertyKey = BindableProperty.CreateReadOnly("IsValid", typeof(bool), typeof(DateTimeNullableValidatorBehavior), default(bool));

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
                // The regex checks only digit ranges, so it admits 31/02/2020. TryParseExact then
                // rejects that date, and it also rejects extra leading text, since the pattern is
                // anchored only at the end. Both steps must pass.
                IsValid = Regex.IsMatch(e.NewTextValue, DataRegex, RegexOptions.IgnoreCase, TimeSpan.FromMilliseconds(250));
                if (IsValid)
                {
                    DateTime dataTemp;
                    IsValid = DateTime.TryParseExact(e.NewTextValue, "dd/MM/yyyy", new System.Globalization.CultureInfo("it-IT"), System.Globalization.DateTimeStyles.None, out dataTemp);
                }
            }

            ((Entry)sender).TextColor = IsValid ? Color.Default : Color.Red;
        }

        protected override void OnDetachingFrom(Entry bindable)
        {
            // Unsubscribing here stops the Entry from holding this behavior and recolouring its
            // text after detach.
            bindable.TextChanged -= HandleTextChanged;
        }
    }
}
