/*
 * Runs a pattern check on the attached Entry's trimmed text at every edit, publishes the result
 * through a read-only bindable property and recolours the Entry to match.
 */
using System;
using System.Text.RegularExpressions;
using Xamarin.Forms;

namespace RennoRo.Validator
{
    /// <summary>
    /// Marks the Entry valid when its text is an e-mail address, and shows invalid text in red.
    /// IsValid stays false until the first text change.
    /// </summary>
    public class EmailValidatorBehavior : Behavior<Entry>
    {
        /// <summary>
        /// The key stays private so only this class can write IsValid, while bindings can still
        /// read IsValidProperty.
        /// </summary>
        private static readonly BindablePropertyKey IsValidPropertyKey =
            BindableProperty.CreateReadOnly(nameof(IsValid), typeof(bool), typeof(EmailValidatorBehavior), false);

        public static readonly BindableProperty IsValidProperty = IsValidPropertyKey.BindableProperty;

        private const string emailRegex = @"^[^@\s]+@[^@\s]+\.[^@\s]+$";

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
            // Null text counts as invalid and outer spaces are ignored; a match running past 250
            // ms throws RegexMatchTimeoutException.
            IsValid = e.NewTextValue != null && Regex.IsMatch(e.NewTextValue.Trim(), emailRegex, RegexOptions.IgnoreCase, TimeSpan.FromMilliseconds(250));

            ((Entry)sender).TextColor = IsValid ? Color.Default : Color.Red;
        }

        protected override void OnDetachingFrom(Entry bindable)
        {
            bindable.TextChanged -= HandleTextChanged;
        }
    }
}
