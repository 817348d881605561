/*
 * Edits a delay in milliseconds through the classDelay1 slider and the tb_ms control, which mirror
 * each other. It shows the matching sound-travel distance in metres and feet. ValueChange is
 * raised when the user changes the delay or clicks dbEnabled. The Value and En setters update the
 * controls without raising it.
 */
namespace audio485
{
    using System;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// CPDelay.xaml 的交互逻辑
    /// </summary>
    public partial class CPDelay : UserControl
    {
        public event EventHandler ValueChange;

        /// <summary>
        /// Last delay reported through ValueChange; the slider handler raises the event only when
        /// tb_ms differs from it.
        /// </summary>
        private float _value;

        public CPDelay()
        {
            InitializeComponent();

            initEvent();
        }

        /// <summary>
        /// 最大值
        /// </summary>
        public float Max
        {
            get => (float)classDelay1.Maximum;
            set
            {
                // Gives the slider and tb_ms the new maximum and shows it in the label, e.g. 500
                // gives "500ms".
                tbMax.Text = string.Format("{0}ms", classDelay1.Maximum = value);
                tb_ms.Maximum = value;
            }
        }

        private void initEvent()
        {
            // A user click raises ValueChange even though the delay is unchanged, so listeners
            // also learn of enable toggles.
            dbEnabled.Click += (sender, e) =>
            {
                display();
                raiseEvent();
                updateEnabled();
            };

            classDelay1.ValueChanged += (sender, e) =>
            {
                // Copying into tb_ms runs its handler, which writes the same value back to the
                // slider.
                tb_ms.Value = e.NewValue;
                display();
                if (_value != (float)tb_ms.Value)
                {
                    _value = (float)tb_ms.Value;
                    raiseEvent();
                }
            };

            tb_ms.ValueChanged += (sender, e) =>
            {
                classDelay1.Value = tb_ms.Value;
            };

            dbEnabled.Checked += (sender, e) =>
            {
                (sender as CheckBox).Content = (sender as CheckBox).Tag?.ToString() + " ON";
            };

            dbEnabled.Unchecked += (sender, e) =>
            {
                (sender as CheckBox).Content = (sender as CheckBox).Tag?.ToString() + " OFF";
            };

            updateEnabled();
        }

        // 毫秒 转 cm
        private double MS2CM(float ms) => CMpMS() * ms;

        // 毫秒 转 in
        private double MS2IN(float ms) => CMpMS() * ms / 2.54;

        // 每毫秒的cm
        private double CMpMS()
        {
            // 340 m/s is 0.34 m per ms, so 34 cm per ms. For 10 ms that is 340 cm, shown as 3.40
            // M, and 340 / 2.54 ≈ 133.86 in, shown as 11.15 FT.
            double meterPerSecond = 340;
            double mPs = meterPerSecond / 1000;
            double cmPs = mPs * 100;
            return cmPs;

        }

        // 触发事件
        private void raiseEvent() => ValueChange?.Invoke(this, null);

        // 显示
        private void display()
        {
            // Rounds to 0.1 ms, the same step Value reports.
            double v = Math.Round(classDelay1.Value, 1);
            tb_m.Content = (MS2CM((float)v) / 100d).ToString("F2") + " M";
            tb_ft.Content = (MS2IN((float)v) / 12d).ToString("F2") + " FT";
        }

        // 值
        public float Value
        {
            get => (float)Math.Round(classDelay1.Value, 1);
            set
            {
                // _value is set before the slider, so the slider handler finds tb_ms equal to
                // _value and raises no ValueChange for a value tb_ms accepts unchanged.
                classDelay1.Value = _value = value;
                display();
            }
        }

        // 启用
        public bool En
        {
            get => dbEnabled.IsChecked == true;
            set
            {
                // Changing IsChecked updates the ON/OFF label through Checked/Unchecked but fires
                // no Click, so ValueChange is not raised.
                dbEnabled.IsChecked = value;
                updateEnabled();
            }
        }

        // 更新启用状态
        private void updateEnabled()
        {
            classDelay1.IsEnabled = tb_ms.IsEnabled = dbEnabled.IsChecked == true;
        }

    }
}
