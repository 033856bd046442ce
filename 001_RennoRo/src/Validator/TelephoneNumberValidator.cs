/*
 * Attaches to an Entry and rechecks its text as a telephone number on every change. It exposes the
 * result as the read-only bindable IsValid and colors the text red while the check fails.
 */
using RennoRo.Validator;
using System;
using System.Text.RegularExpressions;
using Xamarin.Forms;

namespace RennoRo.Validator
{
    public class TelephoneNumberValidator : Behavior<Entry>
    {
        private static readonly BindablePropertyKey IsValidPropertyKey =
            BindableProperty.CreateReadOnly(nameof(IsValid), typeof(bool), typeof(TelephoneNumberValidator), false);

        public static readonly BindableProperty IsValidProperty = IsValidPropertyKey.BindableProperty;

        /// <summary>
        /// An optional plus, a first digit 1-9, then 7 to 11 digits, spaces, dots or hyphens.
        /// Example: "12345678" passes, while "0123456789" fails on its leading zero.
        /// </summary>
        private const string telephoneNumberRegex = @"^\+?[1-9][0-9\s.-]{7,11}$";

        public bool IsValid
        {
            get { return (bool)GetValue(IsValidProperty); }
            private set { SetValue(IsValidPropertyKey, value); }
        }

        protected override void OnAttachedTo(Entry bindable)
        {
            bindable.TextChanged += bindable_TextChanged;
        }

        private void bindable_TextChanged(object sender, TextChangedEventArgs e)
        {
            IsValid = e.NewTextValue != null && Regex.IsMatch(e.NewTextValue, telephoneNumberRegex, RegexOptions.IgnoreCase, TimeSpan.FromMilliseconds(250));

            ((Entry)sender).TextColor = IsValid ? Color.Default : Color.Red;
        }

        protected override void OnDetachingFrom(Entry bindable)
        {
            bindable.TextChanged -= bindable_TextChanged;
        }
    }
}
