/*
 * Edits one channel's high-pass and low-pass settings plus gain and polarity. It keeps the
 * sliders, numeric boxes, type menus and on/off toggles in step with the values in
 * cx.DataDraws[0]. The sliders hold log10 of hertz, while the boxes and DataDraws hold hertz. A
 * user edit moves a slider, which stores the value, calls cx.ReDraw and raises LpfChange,
 * HpfChange or GainChange. Programmatic setters write DataDraws before the slider, so the slider
 * handler finds nothing changed and raises no event for an in-range value. TempHFc and TempLFc
 * keep the last enabled frequency so the on/off toggles can restore it when SaveFc is set.
 */
namespace audio485
{
    using audio10a_sub;
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;

    /// <summary>
    /// CPHLpf.xaml 的交互逻辑
    /// </summary>
    public partial class CPHLpf : UserControl
    {
        public event EventHandler LpfChange;

        public event EventHandler HpfChange;

        /// <summary>
        /// Also raised when the polarity box is clicked.
        /// </summary>
        public event EventHandler GainChange;

        // 字典
        List<int> dic = new List<int> { 2, 3, 4, 7, 8, 9, 13, 14, 15 };

        public CPHLpf()
        {
            InitializeComponent();
            initControl();
            initEvent();
        }

        // 是否是高通
        public bool IsHPF
        {
            // The HPF and LPF controls share one grid cell, so only one set is visible. The slider
            // is read, as ShowLock hides pb_hpf.
            get => cf_hpf.Visibility == Visibility.Visible;
            // Hidden, unlike Collapsed, keeps each control's layout space, so both sets can share
            // one cell.
            set
            {
                nud_lpf.Visibility = cf_lpf.Visibility = pb_lpf.Visibility = bt_lpf.Visibility = value ? Visibility.Hidden : Visibility.Visible;
                cf_hpf.Visibility = nud_hpf.Visibility = bt_hpf.Visibility = pb_hpf.Visibility = value ? Visibility.Visible : Visibility.Hidden;
            }
        }

        // 低通频率
        public ushort FcL => (ushort)Math.Round(Math.Pow(10, cf_lpf.Value));

        // 高通频率
        public ushort FcH
        {
            // The slider holds log10 of hertz: 3.0 reads as 1000 Hz, and 2.5 reads as 316 Hz after
            // rounding.
            get => (ushort)Math.Round(Math.Pow(10, cf_hpf.Value));
            set
            {
                // Hpf.Fc is written before the slider, so the cf_hpf handler finds f equal to Fc
                // and raises no HpfChange for an in-range value.
                cx.DataDraws[0].Hpf.Fc = value;
                cf_hpf.Value = Math.Log10(value);
                cx.ReDraw(true, true, 0);
            }
        }

        // 低通类型
        public byte TypeL
        {
            get
            {
                // dic maps a menu position to a type code: position 0 gives 2, position 3 gives 7
                // and position 8 gives 15. With no item checked, item 0 is selected and code 2 is
                // returned.
                int index = getMenuSelectIndex(bt_lpf, menuLpf);
                return (byte)my2standard(index);
            }
            set
            {
                // IndexOf gives -1 for a code not in dic, which unchecks every item and leaves the
                // button text unchanged.
                int index = standard2my(value);
                setMenuSelectIndex(bt_lpf, menuLpf, index);
            }
        }

        // 高通类型
        public byte TypeH
        {
            get
            {
                int index = getMenuSelectIndex(bt_hpf, menuHpf);
                return (byte)my2standard(index);
            }
            set
            {
                int index = standard2my(value);
                setMenuSelectIndex(bt_hpf, menuHpf, index);
            }
        }

        // 低通开启
        public bool EnL { get => cx.DataDraws[0].Lpf.En; set => cx.DataDraws[0].Lpf.En = value; }

        // 高通开启
        public bool EnH { get => cx.DataDraws[0].Hpf.En; set => cx.DataDraws[0].Hpf.En = value; }

        // 显示低通点
        public bool ShowL { get => cx.DataDraws[0].Lpf.ShowPoint; set => cx.DataDraws[0].Lpf.ShowPoint = value; }

        // 显示高通点
        public bool ShowH { get => cx.DataDraws[0].Hpf.ShowPoint; set => cx.DataDraws[0].Hpf.ShowPoint = value; }

        // 高通下限
        public int HipassLBound { get => cx.DataDraws[0].Hpf.LBound; set => cx.DataDraws[0].Hpf.LBound = value; }

        // 高通上限
        public int HipassUBound { get => cx.DataDraws[0].Hpf.UBound; set => cx.DataDraws[0].Hpf.UBound = value; }

        // 低通下限
        public int LowpassLBound { get => cx.DataDraws[0].Lpf.LBound; set => cx.DataDraws[0].Lpf.LBound = value; }

        // 低通上限
        public int LowpassUBound { get => cx.DataDraws[0].Lpf.UBound; set => cx.DataDraws[0].Lpf.UBound = value; }

        // 临时高通频率
        public Int32 TempHFc
        {
            // Last high-pass frequency seen while that filter was enabled; pb_hpf's handler
            // restores it when SaveFc is true.
            set;
            get;
        }

        // 临时低通频率
        public Int32 TempLFc
        {
            // Low-pass counterpart of TempHFc, restored by pb_lpf's handler.
            set;
            get;
        }

        // 保留频率，开关时使用
        public bool SaveFc
        {
            // When true, the on/off toggles move the frequency: switching off parks it at a bound,
            // and switching on restores the saved value. When false, they only flip the enable
            // flag.
            set;
            get;
        }

        // 增益
        public float Gain
        {
            get => (float)Math.Round(cf_gain.Value, 1);
            set
            {
                // Gain is stored before the slider moves, so the cf_gain handler sees no
                // difference and does not raise GainChange.
                cf_gain.Value = cx.DataDraws[0].Gain = value;
                cx.ReDraw(true, true, 0);
            }
        }

        // 极性
        public bool Pol_
        {
            get => cbPol.IsChecked == true;
            // Setting IsChecked updates the Phase label but fires no Click, so GainChange is not
            // raised.
            set => cbPol.IsChecked = value;
        }

        // 显示增益
        public bool ShowGain
        {
            get => tbGain.Visibility == Visibility.Visible;
            set => tbGain.Visibility = tbGainGridMin.Visibility = tbGainGridMax.Visibility = cf_gain.Visibility = nud_gain.Visibility = value ? Visibility.Visible : Visibility.Hidden;
        }

        // 显示极性
        public bool ShowPol
        {
            get => cbPol.Visibility == Visibility.Visible;
            set => cbPol.Visibility = value ? Visibility.Visible : Visibility.Hidden;
        }

        // 显示锁
        public void ShowLock()
        {
            // Replaces both on/off toggles with the lock toggle, whose Click disables the
            // frequency controls.
            pb_hpf.Visibility = pb_lpf.Visibility = Visibility.Hidden;
            pb_lock.Visibility = Visibility.Visible;
        }

        // 更新通道
        public void UpdateCh(ushort fcLpf, byte typeLpf, bool enLpf, ushort fcHpf, byte typeHpf, bool enHpf)
        {
            // 低通处理
            TypeL = typeLpf;
            // The toggle is usable only while the filter's point is shown. IsChecked true means
            // the filter is off, matching the " OFF" label on Checked. Setting it runs no Click
            // handler.
            pb_lpf.IsEnabled = ShowL;
            pb_lpf.IsChecked = !enLpf;
            // Frequency and type go into DataDraws before the slider moves, so the slider handler
            // finds no change and LpfChange is not raised during the update.
            cx.DataDraws[0].Lpf.Fc = fcLpf;
            // 有些专家级选项下频率自动开启，否则保存能获取频率
            if (cx.AutoEnabled)
                cx.DataDraws[0].Lpf.En = fcLpf < ClassXover.MAX_FC;
            else
                cx.DataDraws[0].Lpf.En = enLpf;
            cx.DataDraws[0].Lpf.Type = typeLpf;
            // 开启保存频率
            if (cx.DataDraws[0].Lpf.En)
                TempLFc = fcLpf;
            // 显示频率
            cf_lpf.Value = Math.Log10(fcLpf);

            TypeH = typeHpf;
            pb_hpf.IsEnabled = ShowH;
            pb_hpf.IsChecked = !enHpf;
            cx.DataDraws[0].Hpf.Fc = fcHpf;
            // Under AutoEnabled a high-pass at MIN_FC counts as off, just as a low-pass at MAX_FC
            // does above; any other frequency turns it on.
            if (cx.AutoEnabled)
                cx.DataDraws[0].Hpf.En = fcHpf > ClassXover.MIN_FC;
            else
                cx.DataDraws[0].Hpf.En = enHpf;
            cx.DataDraws[0].Hpf.Type = typeHpf;
            if (cx.DataDraws[0].Hpf.En)
                TempHFc = fcHpf;
            cf_hpf.Value = Math.Log10(fcHpf);

            // Redraws once for both filters rather than once per filter.
            cx.ReDraw(true, true, 0);
        }

        // 初始化控件
        private void initControl()
        {
            // The sliders span log10 of the frequency range, and the boxes span the same range in
            // hertz.
            cf_lpf.Maximum = cf_hpf.Maximum = Math.Log10(ClassXover.MAX_FC);
            cf_lpf.Minimum = cf_hpf.Minimum = Math.Log10(ClassXover.MIN_FC);
            nud_lpf.Maximum = nud_hpf.Maximum = ClassXover.MAX_FC;
            nud_lpf.Minimum = nud_hpf.Minimum = ClassXover.MIN_FC;

            foreach (var item in menuLpf.Items)
            {
                (item as MenuItem).Click += (sender, e) =>
                {
                    // Each item's handler looks up its own position, so every menu item needs a
                    // matching entry in dic.
                    int index = menuLpf.Items.IndexOf(sender as MenuItem);
                    setMenuSelectIndex(bt_lpf, menuLpf, index);
                    // TypeL converts the checked position through dic, so Lpf.Type gets the code;
                    // for example, the fourth item gives 7.
                    cx.DataDraws[0].Lpf.Type = TypeL;
                    cx.ReDraw(false, true, 0);
                    raiseLpf();
                };
            }

            foreach (var item in menuHpf.Items)
            {
                (item as MenuItem).Click += (sender, e) =>
                {
                    int index = menuHpf.Items.IndexOf(sender as MenuItem);
                    setMenuSelectIndex(bt_hpf, menuHpf, index);
                    cx.DataDraws[0].Hpf.Type = TypeH;
                    // High-pass changes pass (true, false, 0) to ReDraw, and low-pass changes pass
                    // (false, true, 0).
                    cx.ReDraw(true, false, 0);
                    raiseHpf();
                };
            }

        }

        // 初始化事件
        private void initEvent()
        {
            cx.HighChange += (sender, e) =>
            {
                // sender carries the index of the changed entry in cx.DataDraws.
                int index = (int)sender;
                // Moving the slider re-enters its handler. For entry 0 with an in-range frequency,
                // the value already matches, so only the raiseHpf below reports the change.
                cf_hpf.Value = Math.Log10(cx.DataDraws[index].Hpf.Fc);

                if (cx.DataDraws[index].Hpf.En)
                    TempHFc = cx.DataDraws[index].Hpf.Fc;

                raiseHpf();
            };

            cx.LowChange += (sender, e) =>
            {
                int index = (int)sender;
                cf_lpf.Value = Math.Log10(cx.DataDraws[index].Lpf.Fc);

                if (cx.DataDraws[index].Lpf.En)
                    TempLFc = cx.DataDraws[index].Lpf.Fc;

                raiseLpf();
            };

            // 高通开关事件
            pb_hpf.Click += (sender, e) =>
            {
                // An unchecked toggle means on, so the flag is the inverse of IsChecked.
                cx.DataDraws[0].Hpf.En = pb_hpf.IsChecked == false;
                if (SaveFc)
                {
                    // With TempHFc 80 and HipassLBound 20, switching off parks Fc at 20 and
                    // switching on restores 80. Fc is set before the slider, so the slider handler
                    // sees no change and raises no second HpfChange.
                    if (cx.DataDraws[0].Hpf.En)
                        cx.DataDraws[0].Hpf.Fc = TempHFc;
                    else
                        cx.DataDraws[0].Hpf.Fc = cx.DataDraws[0].Hpf.LBound;
                    cf_hpf.Value = Math.Log10(cx.DataDraws[0].Hpf.Fc);
                }
                cx.ReDraw(true, false, 0);
                raiseHpf();
            };

            // 低通开关事件
            pb_lpf.Click += (sender, e) =>
            {
                cx.DataDraws[0].Lpf.En = pb_lpf.IsChecked == false;
                if (SaveFc)
                {
                    // The low-pass restores TempLFc when on and parks at LowpassUBound when off.
                    if (cx.DataDraws[0].Lpf.En)
                        cx.DataDraws[0].Lpf.Fc = TempLFc;
                    else
                        cx.DataDraws[0].Lpf.Fc = cx.DataDraws[0].Lpf.UBound;
                    cf_lpf.Value = Math.Log10(cx.DataDraws[0].Lpf.Fc);
                }
                cx.ReDraw(false, true, 0);

                raiseLpf();
            };

            // 高低通同步
            pb_lock.Click += (sender, e) =>
            {
                // A checked lock disables the sliders, the boxes and cx; unchecking it enables
                // them again.
                cf_lpf.IsEnabled = cf_hpf.IsEnabled = nud_lpf.IsEnabled = nud_hpf.IsEnabled
                = cx.Enabled = pb_lock.IsChecked == false;
            };

            // 高通滚动条点击事件
            cf_hpf.ValueChanged += (sender, e) =>
            {
                // With HipassLBound 20, a slider at log10(15) gives f = 15, so the slider is moved
                // to log10(20) ≈ 1.301. That assignment re-enters this handler with f = 20, which
                // takes the last branch.
                int f = (int)Math.Round(Math.Pow(10, cf_hpf.Value));
                if (f < HipassLBound)
                    cf_hpf.Value = Math.Log10(HipassLBound);
                else if (f > HipassUBound)
                    cf_hpf.Value = Math.Log10(HipassUBound);
                else
                {
                    nud_hpf.Value = f;
                    // Skipping an unchanged frequency keeps the round trips from the numeric box
                    // and from the setters from raising duplicate events.
                    if (f != cx.DataDraws[0].Hpf.Fc)
                    {
                        cx.DataDraws[0].Hpf.Fc = f;
                        // Under AutoEnabled, dragging to MIN_FC switches the high-pass off, and
                        // any higher value switches it on.
                        if (cx.AutoEnabled)
                            cx.DataDraws[0].Hpf.En = cx.DataDraws[0].Hpf.Fc > ClassXover.MIN_FC;
                        if (cx.DataDraws[0].Hpf.En)
                            TempHFc = cx.DataDraws[0].Hpf.Fc;
                        cx.ReDraw(true, false, 0);
                        raiseHpf();
                    }
                }
            };

            // 低通滚动条点击事件
            cf_lpf.ValueChanged += (sender, e) =>
            {
                int f = (int)Math.Round(Math.Pow(10, cf_lpf.Value));
                if (f < LowpassLBound)
                    cf_lpf.Value = Math.Log10(LowpassLBound);
                else if (f > LowpassUBound)
                    cf_lpf.Value = Math.Log10(LowpassUBound);
                else
                {
                    nud_lpf.Value = f;

                    if (f != cx.DataDraws[0].Lpf.Fc)
                    {
                        cx.DataDraws[0].Lpf.Fc = f;
                        // Under AutoEnabled, reaching MAX_FC switches the low-pass off, and any
                        // lower value switches it on.
                        if (cx.AutoEnabled)
                            cx.DataDraws[0].Lpf.En = cx.DataDraws[0].Lpf.Fc < ClassXover.MAX_FC;
                        if (cx.DataDraws[0].Lpf.En)
                            TempLFc = cx.DataDraws[0].Lpf.Fc;
                        cx.ReDraw(false, true, 0);
                        raiseLpf();
                    }
                }
            };

            // 增益滚动条事件
            cf_gain.ValueChanged += (sender, e) =>
            {
                // With one decimal place, a slider at 3.04 and a stored 3.0 both round to 3.0, so
                // nothing is stored or raised; nud_gain is still set to 3.0.
                double v = Math.Round(cf_gain.Value, nud_gain.DecimalPlaces);
                if (v != Math.Round(cx.DataDraws[0].Gain, nud_gain.DecimalPlaces))
                {
                    cx.DataDraws[0].Gain = (float)v;
                    cx.ReDraw(true, true, 0);
                    raiseGain();
                }
                nud_gain.Value = v;
            };

            // 高通数值框
            nud_hpf.ValueChanged += (sender, e) => cf_hpf.Value = Math.Log10(nud_hpf.Value);

            // 低通数值框
            nud_lpf.ValueChanged += (sender, e) => cf_lpf.Value = Math.Log10(nud_lpf.Value);

            // 增益数值框
            nud_gain.ValueChanged += (sender, e) =>
            {
                // Rounds to the box's decimals before driving the slider, whose handler does the
                // storing.
                double v = Math.Round(nud_gain.Value, nud_gain.DecimalPlaces);
                cf_gain.Value = v;
            };

            // Checked shows " OFF" because a checked toggle means the filter is disabled, as the
            // Click handlers read it.
            pb_hpf.Checked += (sender, e) => (sender as CheckBox).Content = (sender as CheckBox).Tag + " OFF";
            pb_hpf.Unchecked += (sender, e) => (sender as CheckBox).Content = (sender as CheckBox).Tag + " ON";

            pb_lpf.Checked += (sender, e) => (sender as CheckBox).Content = (sender as CheckBox).Tag + " OFF";
            pb_lpf.Unchecked += (sender, e) => (sender as CheckBox).Content = (sender as CheckBox).Tag + " ON";

            // For the lock, checked means the frequency controls are disabled.
            pb_lock.Checked += (sender, e) => (sender as CheckBox).Content = (sender as CheckBox).Tag + " OFF";
            pb_lock.Unchecked += (sender, e) => (sender as CheckBox).Content = (sender as CheckBox).Tag + " ON";
        }

        // 获取菜单选择索引
        private int getMenuSelectIndex(Button bt, ContextMenu menu)
        {
            // Returns the position of the first checked item.
            for (int i = 0; i < menu.Items.Count; i++)
            {
                if ((menu.Items[i] as MenuItem).IsChecked)
                    return i;
            }
            // With nothing checked, item 0 is selected so that the menu and button text agree with
            // the returned 0.
            setMenuSelectIndex(bt, menu, 0);

            return 0;
        }

        // 设置菜单选择索引
        private void setMenuSelectIndex(Button bt, ContextMenu menu, int index)
        {
            for (int i = 0; i < menu.Items.Count; i++)
            {
                MenuItem mi;
                // Checks only the item at index and unchecks all others; the button shows the
                // checked item's header. An index out of range checks nothing and leaves the
                // button text unchanged.
                if ((mi = menu.Items[i] as MenuItem).IsChecked = i == index)
                    bt.Content = mi.Header.ToString();
            }
        }

        // 将菜单索引转换为标准索引
        private int my2standard(int index) => dic[index];

        // 将标准索引转换为菜单索引
        private int standard2my(int index) => dic.IndexOf(index);

        // 触发低通转型
        private void raiseLpf() => LpfChange?.Invoke(this, null);

        private void bt_hpf_Click(object sender, RoutedEventArgs e)
        {
            // Opens the type menu below the button on a left click.
            menuHpf.PlacementTarget = bt_hpf;
            menuHpf.Placement = PlacementMode.Bottom;
            menuHpf.IsOpen = true;
        }

        private void bt_hpf_Initialized(object sender, EventArgs e)
        {
            // With no context menu on the button, a right click opens nothing; the type menu opens
            // only through bt_hpf_Click.
            bt_hpf.ContextMenu = null;
        }

        private void bt_lpf_Click(object sender, RoutedEventArgs e)
        {
            menuLpf.PlacementTarget = bt_lpf;
            menuLpf.Placement = PlacementMode.Bottom;
            menuLpf.IsOpen = true;
        }

        private void bt_lpf_Initialized(object sender, EventArgs e)
        {
            bt_lpf.ContextMenu = null;
        }

        private void cbPol_Checked(object sender, RoutedEventArgs e)
        {
            cbPol.Content = "Phase -";
        }

        private void cbPol_Unchecked(object sender, RoutedEventArgs e)
        {
            cbPol.Content = "Phase +";
        }

        private void cbPol_Click(object sender, RoutedEventArgs e)
        {
            // Polarity changes are reported through GainChange, not through an event of their own.
            GainChange?.Invoke(this, null);
        }

        // 触发高通转型
        private void raiseHpf() => HpfChange?.Invoke(this, null);

        // 触发增益转型
        private void raiseGain()
        {
            if (GainChange != null)
                GainChange(this, null);
        }
    }
}
