using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

namespace LanleTroStyle.Controls
{
    /// <summary>
    /// A text box for a number between <see cref="Minimum"/> and <see cref="Maximum"/>
    /// </summary>
    public class NumericBox : TextBox
    {
        /// <summary>
        /// <see cref="Minimum"/>
        /// </summary>
        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register(
            nameof(Minimum), typeof(double), typeof(NumericBox), new PropertyMetadata(double.MinValue));

        /// <summary>
        /// <see cref="Maximum"/>
        /// </summary>
        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register(
            nameof(Maximum), typeof(double), typeof(NumericBox), new PropertyMetadata(double.MaxValue));

        /// <summary>
        /// <see cref="Value"/>
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            nameof(Value), typeof(double?), typeof(NumericBox),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged));

        /// <summary>
        /// Smallest value
        /// </summary>
        public double Minimum
        {
            get => (double)GetValue(MinimumProperty);
            set => SetValue(MinimumProperty, value);
        }

        /// <summary>
        /// Largest value
        /// </summary>
        public double Maximum
        {
            get => (double)GetValue(MaximumProperty);
            set => SetValue(MaximumProperty, value);
        }

        /// <summary>
        /// The value; null when the text is empty
        /// </summary>
        public double? Value
        {
            get => (double?)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        /// <inheritdoc />
        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            if (string.IsNullOrWhiteSpace(Text))
                Value = null;
            else if (double.TryParse(Text, NumberStyles.Float, CultureInfo.CurrentCulture, out var d))
                Value = Math.Min(Maximum, Math.Max(Minimum, d));
        }

        /// <inheritdoc />
        protected override void OnLostFocus(RoutedEventArgs e)
        {
            base.OnLostFocus(e);
            Text = Value?.ToString(CultureInfo.CurrentCulture) ?? string.Empty;
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var box = (NumericBox)d;
            var text = ((double?)e.NewValue)?.ToString(CultureInfo.CurrentCulture) ?? string.Empty;
            if (!box.IsKeyboardFocused && box.Text != text)
                box.Text = text;
        }
    }
}
