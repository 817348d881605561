/*
 * Edits a delay in milliseconds with two linked inputs, the slider-like classDelay1 and the
 * numeric box tb_ms, and shows the sound travel distance for that delay in metres and feet. Each
 * input copies its value into the other. The _value field records the last value reported, so that
 * a change bouncing between the two inputs raises ValueChange only once. The checkbox dbEnabled
 * turns both inputs on or off, and a user click on it also raises ValueChange.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace audio485
{
    /// <summary>
    /// CPDelayNew.xaml 的互動邏輯
    /// </summary>
    public partial class CPDelayNew : UserControl
    {
        /// <summary>
        /// Holds the last value sent through ValueChange. It is compared with the box value to drop
        /// repeat notifications.
        /// </summary>
        float _value;
        public event EventHandler ValueChange;

        public CPDelayNew()
        {
            InitializeComponent();
            initEvent();
        }

        public float Max
        {
            get { return (float)classDelay1.Maximum; }
            set
            {
                // The assignment sets the maximum and also supplies the label text, so 20 shows
                // "20ms".
                tbMax.Text = string.Format("{0}ms", classDelay1.Maximum = value);
                tb_ms.Maximum = value;
            }
        }
        public string Title
        {
            get { return tbTitle.Text; }
            set { tbTitle.Text = value; }
        }
        public ImageSource SourcePosition
        {
            get { return imgPosition.Source; }
            set { imgPosition.Source = value; }
        }
        public ImageSource SourceWave
        {
            get { return imgWave.Source; }
            set { imgWave.Source = value; }
        }

        private void initEvent()
        {
            dbEnabled.Click += (object sender, RoutedEventArgs e) =>
            {
                // Resyncs the box and raises the event on every click, even when the delay is
                // unchanged, because the on/off state is part of what listeners read.
                tb_ms.Value = classDelay1.Value;
                display();
                raiseEvent();
                updateEnabled();
            };
            classDelay1.ValueChanged += (object sender, RoutedPropertyChangedEventArgs<double> e) =>
            {
                tb_ms.Value = e.NewValue;
                display();
                // Raises the event only when the value differs from the last one reported, so the
                // echo back from tb_ms is not sent again.
                if (_value != (float)tb_ms.Value)
                {
                    _value = (float)tb_ms.Value;
                    raiseEvent();
                }
            };
            tb_ms.ValueChanged += (object sender, RoutedEventArgs e) =>
            {
                classDelay1.Value = tb_ms.Value;
            };
            // The label is built from Tag plus " ON" or " OFF". A null Tag leaves just the suffix.
            dbEnabled.Checked += (object sender, RoutedEventArgs e) => (sender as CheckBox).Content = (sender as CheckBox).Tag?.ToString() + " ON";
            dbEnabled.Unchecked += (object sender, RoutedEventArgs e) => (sender as CheckBox).Content = (sender as CheckBox).Tag?.ToString() + " OFF";

            updateEnabled();
        }
        private double MS2CM(float ms) { return CMpMS() * ms; }
        private double MS2IN(float ms) { return CMpMS() * ms / 2.54; }
        private double CMpMS()
        {
            // Gives 34 cm per ms, from 340 m/s sound speed. For 10 ms: 340 cm shows "3.40 M", and
            // 340/2.54/12 shows "11.15 FT".
            return 340 / 1000d * 100;
        }

        private void classDelay1_ValueChange(object sender, EventArgs e)
        {
            display();
            raiseEvent();
        }

        private void raiseEvent()
        {
            ValueChange?.Invoke(this, null);
        }

        private void display()
        {
            // Rounds to one decimal before converting, to match the Value getter, so 12.34 is
            // shown as 12.3.
            double f = Math.Round(classDelay1.Value, 1);
            tb_m.Content = (MS2CM((float)f) / 100).ToString("F2") + " M";
            tb_ft.Content = (MS2IN((float)f) / 12).ToString("F2") + " FT";
        }

        public float Value
        {
            get { return (float)Math.Round(classDelay1.Value, 1); }
            set
            {
                // _value is set first, so the ValueChanged echo from the next two lines sees no
                // change and a programmatic set raises no event.
                _value = value;
                tb_ms.Value = value;
                classDelay1.Value = value;
                display();
            }
        }

        public bool En
        {
            get { return dbEnabled.IsChecked == true; }
            set
            {
                // Setting IsChecked fires Checked/Unchecked to relabel the box but not Click, so
                // this raises no ValueChange.
                dbEnabled.IsChecked = value;
                updateEnabled();
            }
        }

        private void updateEnabled()
        {
            classDelay1.IsEnabled = tb_ms.IsEnabled = dbEnabled.IsChecked == true;
        }
    }

}
