/*
 * Limiter control panel with four sliders (threshold, release, attack, ratio) and an enable check
 * box. Each slider change refreshes the value texts, but only user changes raise ValueChange.
 * Values set through the properties go through set(), which marks them as coming from code so no
 * event fires. The check box raises ValueChange on user clicks, relabels itself from its Tag
 * whenever its state changes, and greys out the sliders when off.
 */
namespace audio485
{
    using System;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// CPLimiter.xaml 的交互逻辑
    /// </summary>
    public partial class CPLimiter : UserControl
    {
        public event EventHandler ValueChange;

        /// <summary>
        /// Set while values come from code, so only user edits raise ValueChange.
        /// </summary>
        private bool setting;

        public CPLimiter()
        {
            InitializeComponent();

            initEvent();
        }

        private void initEvent()
        {
            foreach (var sl in new[] { slThr, slRel, slAtt, slRat })
            {
                sl.ValueChanged += (sender, e) =>
                {
                    display();
                    if (!setting) raiseEvent();
                };
            }

            dbEnabled.Click += (sender, e) =>
            {
                // Click comes only from the user, so setting En from code raises nothing.
                raiseEvent();
                updateEnabled();
            };

            // Checked also fires on changes made from code, so the label follows En.
            dbEnabled.Checked += (sender, e) =>
            {
                (sender as CheckBox).Content = (sender as CheckBox).Tag?.ToString() + " ON";
            };

            dbEnabled.Unchecked += (sender, e) =>
            {
                (sender as CheckBox).Content = (sender as CheckBox).Tag?.ToString() + " OFF";
            };

            display();
            updateEnabled();
        }

        // 触发事件
        private void raiseEvent() => ValueChange?.Invoke(this, null);

        // 显示
        private void display()
        {
            // "F1" formats with the current culture.
            tbThr.Text = Thr.ToString("F1") + "dB";
            tbRel.Text = Rel + "ms";
            tbAtt.Text = Att + "ms";
            tbRat.Text = Rat.ToString("F1") + ":1";
        }

        private void set(Slider sl, double value)
        {
            // ValueChanged runs synchronously inside the assignment, so the flag is still set when
            // the handler checks it. Assigning the current value raises nothing.
            setting = true;
            sl.Value = value;
            setting = false;
        }

        // 阈值 dB
        public float Thr { get => (float)Math.Round(slThr.Value, 1); set => set(slThr, value); }

        // 释放 ms
        public int Rel { get => (int)slRel.Value; set => set(slRel, value); }

        // 启动 ms
        public int Att { get => (int)slAtt.Value; set => set(slAtt, value); }

        // 压缩比
        public float Rat { get => (float)Math.Round(slRat.Value, 1); set => set(slRat, value); }

        // 启用
        public bool En
        {
            get => dbEnabled.IsChecked == true;
            set
            {
                dbEnabled.IsChecked = value;
                updateEnabled();
            }
        }

        // 更新启用状态
        private void updateEnabled()
        {
            slThr.IsEnabled = slRel.IsEnabled = slAtt.IsEnabled = slRat.IsEnabled = dbEnabled.IsChecked == true;
        }
    }
}
