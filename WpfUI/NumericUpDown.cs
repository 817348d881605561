/*
 * Turns a TextBox into a numeric entry box. Coercion callbacks clamp and round its Value
 * dependency property, and its Text is rewritten as the formatted Value followed by Unit whenever
 * Value, DecimalPlaces or Unit changes or an edit is committed. Minimum and Maximum are the outer
 * limits, LBound and UBound are inner limits kept within them, and Value is clamped to the inner
 * limits. Each limit's change callback re-coerces the properties that depend on it, ending with
 * Value, so a change anywhere ripples down. Typed edits are parsed only on focus loss or Enter,
 * while the mouse wheel steps Value by Increment.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

using System.Text.RegularExpressions;
using System.Windows.Threading;

namespace WpfUI
{
    public class NumericUpDown : TextBox
    {
        #region input

        /// <summary>
        /// Coercion clamps Value to [LBound, UBound] and then rounds to DecimalPlaces using
        /// Math.Round's default to-even rounding. With LBound 10, UBound 50 and DecimalPlaces 1,
        /// setting 73.26 gives 50 and setting 12.34 gives 12.3. With zero places, 2.5 becomes 2.
        /// The changed callback runs only when the coerced value actually differs.
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register(
                "Value", //name
                typeof(double), //type
                typeof(NumericUpDown), //owner type
                new FrameworkPropertyMetadata(
                    0.0, //default value
                    new PropertyChangedCallback((sender, args) =>
                    {
                        NumericUpDown  num = sender as NumericUpDown;
                        // ValueChanged is raised before UpdateText, so handlers run while Text
                        // still shows the previous value.
                        num.OnValueChanged();
                        num.UpdateText();
                    }),
                    new CoerceValueCallback((sender, value) =>
                    {
                        double val = (double)value;
                        NumericUpDown num = sender as NumericUpDown;
                        // When LBound exceeds UBound, the outer Math.Max wins and Value becomes
                        // LBound.
                        val = Math.Max(num.LBound, Math.Min(num.UBound, val));
                        val = Math.Round(val, num.DecimalPlaces);
                        return val;
                    })
                )
            );

        /// <summary>
        /// Minimum is coerced to be no greater than Maximum and then rounded. Its coerce callback
        /// also writes the result into LBound, so every coercion of Minimum resets LBound to
        /// Minimum.
        /// </summary>
        public static readonly DependencyProperty MinimumProperty =
            DependencyProperty.Register(
                "Minimum",
                typeof(double),
                typeof(NumericUpDown),
                new FrameworkPropertyMetadata(
                    0.0,
                    new PropertyChangedCallback((sender, e) =>
                    {
                        // Order matters here. Maximum is re-coerced first, which likewise resets
                        // UBound to Maximum, and then the inner bounds and finally Value are
                        // re-clamped. Setting Minimum therefore discards custom LBound and UBound
                        // values, so set those after the outer limits.
                        sender.CoerceValue(MaximumProperty);
                        sender.CoerceValue(LBoundProperty);
                        sender.CoerceValue(UBoundProperty);
                        sender.CoerceValue(ValueProperty);
                    }),
                    new CoerceValueCallback((sender, value) =>
                    {
                        double val = (double)value;
                        NumericUpDown num = sender as NumericUpDown;
                        val = Math.Min(num.Maximum, val);
                        num.LBound = val = Math.Round(val, num.DecimalPlaces);
                        return val;
                    })
                )
            );

        /// <summary>
        /// Mirrors Minimum: Maximum is kept at or above Minimum, rounded, and copied into UBound
        /// each time it is coerced.
        /// </summary>
        public static readonly DependencyProperty MaximumProperty =
            DependencyProperty.Register(
                "Maximum",
                typeof(double),
                typeof(NumericUpDown),
                new FrameworkPropertyMetadata(
                    100.0,
                    new PropertyChangedCallback((sender, e) =>
                    {
                        // Re-coercing Minimum here also resets LBound, so changing Maximum resets
                        // both inner bounds. With Minimum 0 and Maximum 100, setting Maximum to -5
                        // coerces it to 0, and LBound and UBound both become 0.
                        sender.CoerceValue(MinimumProperty);
                        sender.CoerceValue(LBoundProperty);
                        sender.CoerceValue(UBoundProperty);
                        sender.CoerceValue(ValueProperty);
                    }),
                    new CoerceValueCallback((sender, value) =>
                    {
                        double val = (double)value;
                        NumericUpDown num = sender as NumericUpDown;
                        val = Math.Max(num.Minimum, val);
                        num.UBound = val = Math.Round(val, num.DecimalPlaces);
                        return val;
                    })
                )
            );

        /// <summary>
        /// LBound is the inner lower limit for Value. It is clamped into [Minimum, Maximum] and
        /// rounded to DecimalPlaces.
        /// </summary>
        public static readonly DependencyProperty LBoundProperty =
            DependencyProperty.Register(
                "LBound",
                typeof(double),
                typeof(NumericUpDown),
                new FrameworkPropertyMetadata(
                    0.0,
                    new PropertyChangedCallback((sender, e) =>
                    {
                        // A new inner bound changes the range Value may take, so Value is
                        // re-clamped after UBound is re-coerced.
                        sender.CoerceValue(UBoundProperty);
                        sender.CoerceValue(ValueProperty);
                    }),
                    new CoerceValueCallback((sender, value) =>
                    {
                        double val = (double)value;
                        NumericUpDown num = sender as NumericUpDown;
                        val = Math.Max(num.Minimum, Math.Min(num.Maximum, val));
                        val = Math.Round(val, num.DecimalPlaces);
                        return val;
                    })
                )
            );

        /// <summary>
        /// UBound is the inner upper limit for Value. Like LBound, it is clamped into [Minimum,
        /// Maximum] and rounded.
        /// </summary>
        public static readonly DependencyProperty UBoundProperty =
            DependencyProperty.Register(
                "UBound",
                typeof(double),
                typeof(NumericUpDown),
                new FrameworkPropertyMetadata(
                    100.0,
                    new PropertyChangedCallback((sender, e) =>
                    {
                        sender.CoerceValue(LBoundProperty);
                        sender.CoerceValue(ValueProperty);
                    }),
                    new CoerceValueCallback((sender, value) =>
                    {
                        double val = (double)value;
                        NumericUpDown num = sender as NumericUpDown;
                        val = Math.Min(num.Maximum, Math.Max(num.Minimum, val));
                        val = Math.Round(val, num.DecimalPlaces);
                        return val;
                    })
                )
            );

        /// <summary>
        /// Changing DecimalPlaces re-rounds the limits and Value and reformats Text. Re-coercing
        /// Minimum and Maximum here also resets LBound and UBound.
        /// </summary>
        public static readonly DependencyProperty DecimalPlacesProperty =
            DependencyProperty.Register(
                "DecimalPlaces",
                typeof(int),
                typeof(NumericUpDown),
                new FrameworkPropertyMetadata(
                    0,
                    new PropertyChangedCallback((sender, e) =>
                    {
                        (sender as NumericUpDown).CoerceValue(IncrementProperty);
                        (sender as NumericUpDown).CoerceValue(MinimumProperty);
                        (sender as NumericUpDown).CoerceValue(MaximumProperty);
                        (sender as NumericUpDown).CoerceValue(ValueProperty);
                        (sender as NumericUpDown).UpdateText();
                    })
                )
            );

        /// <summary>
        /// Increment is the step added or subtracted on each MouseWheel event. It is not rounded or
        /// clamped itself; only the resulting Value is.
        /// </summary>
        public static readonly DependencyProperty IncrementProperty =
            DependencyProperty.Register(
                "Increment",
                typeof(double),
                typeof(NumericUpDown),
                new FrameworkPropertyMetadata(
                    1.0
                )
            );

        /// <summary>
        /// This wrapper lets handlers subscribe to the routed ValueChangedEvent with ordinary +=
        /// syntax.
        /// </summary>
        public event RoutedEventHandler ValueChanged
        {
            add { AddHandler(NumericUpDown.ValueChangedEvent, value); }
            remove { RemoveHandler(NumericUpDown.ValueChangedEvent, value); }
        }
        /// <summary>
        /// The event bubbles, so an ancestor element can handle changes from any NumericUpDown
        /// inside it.
        /// </summary>
        public static RoutedEvent ValueChangedEvent =
            EventManager.RegisterRoutedEvent(
                "ValueChanged", //name
                RoutingStrategy.Bubble, //routing-strategy
                typeof(RoutedEventHandler), //handler type 
                typeof(NumericUpDown) //owner type
            );
        /// <summary>
        /// Value's changed callback calls this method. An override that skips the base call stops
        /// the routed event from being raised.
        /// </summary>
        public virtual void OnValueChanged()
        {
            RoutedEventArgs eventArgs = new RoutedEventArgs();
            eventArgs.RoutedEvent = NumericUpDown.ValueChangedEvent;
            RaiseEvent(eventArgs);
        }
        
        #endregion

        public NumericUpDown()
        {
            TextAlignment = TextAlignment.Center;
            VerticalContentAlignment = VerticalAlignment.Center;
            // Typed text is committed only when focus leaves or Enter is pressed, not on every
            // keystroke.
            LostFocus += (object sender, RoutedEventArgs e) => { CheckBoxes(); };
            PreviewKeyDown += (object sender, KeyEventArgs e) =>
            {
                if (e.Key == Key.Return)
                    CheckBoxes();
            };
            // Each wheel event steps from the rounded Value by Increment, and coercion clamps the
            // sum. With Value 99, Increment 5 and UBound 100, scrolling up gives 100. A delta of
            // zero or less steps down.
            MouseWheel += (object sender, MouseWheelEventArgs e) => {
                if (e.Delta > 0)
                    Value += Increment;
                else
                    Value -= Increment;
            };
        }

        /// <summary>
        /// Strips everything but digits, '.' and '-', so the unit suffix drops out before parsing.
        /// For example, "12.5mm" becomes "12.5". A Unit containing these characters would therefore
        /// change the parsed number. The culture's decimal separator, which UpdateText writes, is read
        /// as '.' first, so "3,50mm" in a comma culture parses as 3.5.
        /// </summary>
        static Regex reg = new Regex(@"[^.\d-]+");
        /// <summary>
        /// Commits the typed text. A parsed number is clamped to [Minimum, Maximum] here, then
        /// clamped to [LBound, UBound] and rounded by Value's coercion. Text is reformatted in
        /// every case, so unparsable input such as "abc" is replaced by the current Value.
        /// </summary>
        private void CheckBoxes()
        {
            double val;
            // The Value != val check skips the set when the number is unchanged. UpdateText still
            // runs afterwards to restore the formatted text and unit.
            if (double.TryParse(reg.Replace(Text.Replace(CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator, "."), ""), NumberStyles.Float, CultureInfo.InvariantCulture, out val) && Value != val)
                Value = Math.Max(Minimum, Math.Min(Maximum, val)); // value changed
            UpdateText();
        }

        #region value
        public double Value
        {
            // Rounding on read returns at most DecimalPlaces digits even if the stored value
            // carries more.
            get { return Math.Round((double)GetValue(ValueProperty), DecimalPlaces); }
            set { SetValue(ValueProperty, value); }
        }

        public double Minimum
        {
            get { return (double)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        public double Maximum
        {
            get { return (double)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        public double LBound
        {
            get { return (double)GetValue(LBoundProperty); }
            set { SetValue(LBoundProperty, value); }
        }

        public double UBound
        {
            get { return (double)GetValue(UBoundProperty); }
            set { SetValue(UBoundProperty, value); }
        }
        public int DecimalPlaces
        {
            get { return (int)GetValue(DecimalPlacesProperty); }
            set { SetValue(DecimalPlacesProperty, value); }
        }

        public double Increment
        {
            get { return (double)GetValue(IncrementProperty); }
            set { SetValue(IncrementProperty, value); }
        }
        #endregion
        #region Unit

        /// <summary>
        /// Unit is the suffix appended to the displayed text. Changing it reformats Text
        /// immediately.
        /// </summary>
        public static readonly DependencyProperty UnitProperty =
            DependencyProperty.Register(
                "Unit", //name
                typeof(string), //type
                typeof(NumericUpDown), //owner type
                new FrameworkPropertyMetadata(
                    "",
                    new PropertyChangedCallback((sender, e) =>
                    {
                        (sender as NumericUpDown).UpdateText();
                    })
                )
            );

        public string Unit
        {
            get { return (string)GetValue(UnitProperty); }
            set { SetValue(UnitProperty, value); }
        }

        internal void UpdateText()
        {
            var val = this.Value;
            // Formats with the current culture and exactly DecimalPlaces digits. Value 3.4 with
            // DecimalPlaces 2 and Unit "mm" gives "3.40mm", or "3,40mm" in a comma-decimal
            // culture, which CheckBoxes can parse back.
            Text = val.ToString("F" + DecimalPlaces.ToString()) + Unit;
        }
        #endregion
    }
}
