/*
 * Edits a three-channel crossover: for the selected channel it keeps a low-pass and a high-pass
 * frequency, their filter types, a gain and a polarity in sync between sliders, number boxes, two
 * type menus and the per-channel entries in cx.DataDraws. Frequency sliders hold log10 of the
 * frequency, so any change, from a slider, a number box or cx itself, flows through the slider
 * ValueChanged handlers, which clamp to the channel's bounds, store the value and raise LpfChange
 * or HpfChange with the channel index as sender. Switching the checked radio button reloads every
 * widget from that channel's entry. The constructor must run initControl before initEvent, since
 * rbChannel and the menu handlers are set up first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using audio10a_sub;

namespace audio485
{
    /// <summary>
    /// CPXover.xaml 的交互逻辑
    /// </summary>
    public partial class CPXover : UserControl
    {
        /// <summary>
        /// Maps a type menu position to the type number stored per channel: position 0 gives 2,
        /// position 3 gives 7. Its nine entries must match the order of the items in menuLpf and
        /// menuHpf.
        /// </summary>
        List<int> dic = new List<int> { 2, 3, 4, 7, 8, 9, 13, 14, 15 };
        /// <summary>
        /// Filled in initControl in the order pb_lpf, pb_mpf, pb_hpf, so that list position is the
        /// channel index used everywhere else.
        /// </summary>
        List<RadioButton> rbChannel;

        /// <summary>
        /// 事件
        /// </summary>
        public event EventHandler LpfChange, HpfChange, GainChange, ModeChange;

        /// <summary>
        /// 当前通道
        /// </summary>
        public int ChannelIndex { get => rbChannel == null ? 0 : rbChannel.FindIndex(x => x.IsChecked == true); set { if (value > -1 && rbChannel != null && value < rbChannel.Count) rbChannel[value].IsChecked = true; } }

        /// <summary>
        /// LowPass频率
        /// </summary>
        public ushort FcL { get => (ushort)Math.Round(Math.Pow(10, cf_lpf.Value)); }

        /// <summary>
        /// HighPass频率
        /// </summary>
        public ushort FcH { get => (ushort)Math.Round(Math.Pow(10, cf_hpf.Value)); }

        /// <summary>
        /// LowPass类型
        /// </summary>
        public int TypeL
        {
            get
            {
                // getMenuSelectIndex checks the first item when none is checked, so reading the
                // type can change the menu.
                var index = getMenuSelectIndex(bt_lpf, menuLpf);

                return my2standard(index);
            }
            set
            {
                // A value not in dic gives -1, which unchecks every item and leaves the button
                // caption as it was.
                var i = standard2my(value);

                setMenuSelectIndex(bt_lpf, menuLpf, i);
            }
        }

        /// <summary>
        /// HighPass类型
        /// </summary>
        public int TypeH
        {
            get
            {
                var index = getMenuSelectIndex(bt_hpf, menuHpf);

                return my2standard(index);
            }
            set
            {
                var i = standard2my(value);

                setMenuSelectIndex(bt_hpf, menuHpf, i);
            }
        }

        /// <summary>
        /// 低通使能
        /// </summary>
        public bool EnL { get => cx.DataDraws[ChannelIndex].Lpf.En; }

        /// <summary>
        /// 高通使能
        /// </summary>
        public bool EnH { get => cx.DataDraws[ChannelIndex].Hpf.En; }

        public float GainGet(int i)
        {
            // Indexes cx.DataDraws directly, so i must be a valid channel index.
            return cx.DataDraws[i].Gain;
        }

        public void GainSet(int i, float value)
        {
            // Gain is stored before the widgets are set, so the cf_gain handler that runs from the
            // next lines finds no difference of one Increment and raises no GainChange.
            cx.DataDraws[i].Gain = value;
            if (ChannelIndex == i)
            {
                cx.ReDraw(true, true, i);
                nud_gain.Value = cf_gain.Value = value;
            }
        }

        public bool PolGet(int i)
        {
            return cx.DataDraws[i].Pol_;
        }

        public void PolSet(int i, bool pol)
        {
            // Only the stored value and the check box change; no event is raised, unlike a user
            // click on cbPol.
            cx.DataDraws[i].Pol_ = pol;

            if (ChannelIndex == i)
            {
                cbPol.IsChecked = pol;
            }
        }

        /// <summary>
        /// 设置Hipass下限
        /// </summary>
        public void SetHipassLBound(int index, int value)
        {
            cx.DataDraws[index].Hpf.LBound = value;
        }

        /// <summary>
        /// 设置Hipass上限
        /// </summary>
        public void SetHipassUBound(int index, int value)
        {
            cx.DataDraws[index].Hpf.UBound = value;
        }

        /// <summary>
        /// 设置Lowpass下限
        /// </summary>
        public void SetLowpassLBound(int index, int value)
        {
            cx.DataDraws[index].Lpf.LBound = value;
        }

        /// <summary>
        /// 设置Lowpass上限
        /// </summary>
        public void SetLowpassUBound(int index, int value)
        {
            cx.DataDraws[index].Lpf.UBound = value;
        }

        /// <summary>
        /// Hidden keeps the check box's space in the layout.
        /// </summary>
        public bool ShowPol { get => cbPol.Visibility == Visibility.Visible; set => cbPol.Visibility = value ? Visibility.Visible : Visibility.Hidden; }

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
            // A polarity change is reported through GainChange with the channel index as sender;
            // there is no separate polarity event.
            cx.DataDraws[ChannelIndex].Pol_ = cbPol.IsChecked == true;
            GainChange?.Invoke(ChannelIndex, null);
        }

        public void UpdateCh(int i, ushort fcLpf, byte typeLpf, bool enLpf, ushort fcHpf, byte typeHpf, bool enHpf)
        {
            cx.DataDraws[i].Lpf.Fc = fcLpf;
            // With AutoEnabled the passed enable flag is ignored: the low-pass is on only below
            // MAX_FC and the high-pass, further down, only above MIN_FC.
            if (cx.AutoEnabled) cx.DataDraws[i].Lpf.En = cx.DataDraws[i].Lpf.Fc < ClassXover.MAX_FC;
            else cx.DataDraws[i].Lpf.En = enLpf;

            cx.DataDraws[i].Lpf.Type = typeLpf;
            cx.DataDraws[i].Hpf.Fc = fcHpf;
            if (cx.AutoEnabled) cx.DataDraws[i].Hpf.En = cx.DataDraws[i].Hpf.Fc > ClassXover.MIN_FC;
            else cx.DataDraws[i].Hpf.En = enHpf;
            cx.DataDraws[i].Hpf.Type = typeHpf;
            // Widgets show only the selected channel, so other channels are updated in data alone.
            // Setting cf_lpf and cf_hpf runs their handlers, which clamp the value to the bounds
            // and put it in the number boxes.
            if (i == ChannelIndex)
            {
                cf_lpf.Value = Math.Log10(fcLpf);
                TypeL = typeLpf;
                cf_hpf.Value = Math.Log10(fcHpf);
                TypeH = typeHpf;
                cx.ReDraw(true, true, i);
            }
        }

        /// <summary>
        /// 初始化UI
        /// </summary>
        public void InitPng(EDeviceType typ)
        {
            // For BW806A the first channel button is hidden and its caption moved onto the second,
            // and the third channel is selected, which reloads the widgets through its Checked
            // handler.
            if (typ == EDeviceType.BW806A)
            {
                pb_lpf.Visibility = Visibility.Collapsed;
                pb_mpf.Content = pb_lpf.Content.ToString();

                ChannelIndex = 2;
            }
        }

        private void initControl()
        {
            // Sliders run on a log10 scale, so their range is the log of the frequency limits
            // while the number boxes use plain frequencies.
            cf_lpf.Maximum = cf_hpf.Maximum = Math.Log10(ClassXover.MAX_FC);
            cf_lpf.Minimum = cf_hpf.Minimum = Math.Log10(ClassXover.MIN_FC);
            nud_lpf.Maximum = nud_hpf.Maximum = ClassXover.MAX_FC;
            nud_lpf.Minimum = nud_hpf.Minimum = ClassXover.MIN_FC;
            rbChannel = new List<RadioButton> { pb_lpf, pb_mpf, pb_hpf };
            foreach (var item in menuLpf.Items)
            {
                (item as MenuItem).Click += (sender, e) =>
                {
                    // The clicked item's position is applied to the menu first, so TypeL then
                    // reads it back through dic as the stored type.
                    var index = menuLpf.Items.IndexOf(sender as MenuItem);
                    setMenuSelectIndex(bt_lpf, menuLpf, index);
                    var i = ChannelIndex;
                    cx.DataDraws[i].Lpf.Type = TypeL;
                    cx.ReDraw(false, true, i);

                    raiseLpf();
                };
            }
            foreach (var item in menuHpf.Items)
            {
                (item as MenuItem).Click += (sender, e) =>
                {
                    var index = menuHpf.Items.IndexOf(sender as MenuItem);
                    setMenuSelectIndex(bt_hpf, menuHpf, index);
                    var i = ChannelIndex;
                    cx.DataDraws[i].Hpf.Type = TypeH;
                    cx.ReDraw(true, false, i);

                    raiseHpf();
                };
            }

            cx.SetBrush(System.Drawing.Pens.Transparent,
            System.Drawing.Color.FromArgb(0xED, 0x23, 0x2B),
            System.Drawing.Color.FromArgb(0x59, 0xC7, 0x44),
            System.Drawing.Color.FromArgb(0x4C, 0xAE, 0xE6));
        }

        private void initEvent()
        {
            //频率改变事件
            cx.HighChange += (sender, e) =>
            {
                // The sender is cast to int as the channel index. Moving the slider runs its
                // ValueChanged handler, which clamps and copies the value into nud_hpf.
                var i = (int)sender;
                cf_hpf.Value = Math.Log10(cx.DataDraws[i].Hpf.Fc);
                raiseHpf();
            };
            cx.LowChange += (sender, e) =>
            {
                var i = (int)sender;
                cf_lpf.Value = Math.Log10(cx.DataDraws[i].Lpf.Fc);
                raiseLpf();
            };

            //通道切换事件
            pb_lpf.Checked += (sender, e) =>
            {
                // Each button calls with ChannelIndex rather than a fixed number, so the index
                // always follows rbChannel's order.
                setXoverIndex(ChannelIndex);
            };
            pb_mpf.Checked += (sender, e) =>
            {
                setXoverIndex(ChannelIndex);
            };
            pb_hpf.Checked += (sender, e) =>
            {
                setXoverIndex(ChannelIndex);
            };

            //滚动条事件
            cf_hpf.ValueChanged += (sender, e) =>
            {
                var i = ChannelIndex;
                // Converts back from log scale and rounds: a slider value of 2.5 gives 316.23,
                // stored as 316.
                var v = (int)Math.Round(Math.Pow(10, cf_hpf.Value));
                if (v < cx.DataDraws[i].Hpf.LBound) {
                    // Out of bounds the slider is moved onto the bound and the handler stops; that
                    // move fires ValueChanged again, and the second run stores the clamped value.
                    cf_hpf.Value = Math.Log10(cx.DataDraws[i].Hpf.LBound);
                    return;
                }
                if (v > cx.DataDraws[i].Hpf.UBound)
                {
                    cf_hpf.Value = Math.Log10(cx.DataDraws[i].Hpf.UBound);
                    return;
                }
                nud_hpf.Value = v;
                // Skipping equal values keeps a round trip through the number box or a channel
                // switch from redrawing or raising HpfChange again.
                if (v != cx.DataDraws[i].Hpf.Fc)
                {
                    cx.DataDraws[i].Hpf.Fc = v;
                    if (cx.AutoEnabled) cx.DataDraws[i].Hpf.En = cx.DataDraws[i].Hpf.Fc > ClassXover.MIN_FC;
                    cx.ReDraw(true, false, i);
                    raiseHpf();
                }
            };
            cf_lpf.ValueChanged += (sender, e) =>
            {
                var i = ChannelIndex;
                var v = (int)Math.Round(Math.Pow(10, cf_lpf.Value));
                if (v < cx.DataDraws[i].Lpf.LBound)
                {
                    cf_lpf.Value = Math.Log10(cx.DataDraws[i].Lpf.LBound);
                    return;
                }
                if (v > cx.DataDraws[i].Lpf.UBound)
                {
                    cf_lpf.Value = Math.Log10(cx.DataDraws[i].Lpf.UBound);
                    return;
                }
                nud_lpf.Value = v;
                if (v != cx.DataDraws[i].Lpf.Fc)
                {
                    cx.DataDraws[i].Lpf.Fc = v;
                    if (cx.AutoEnabled) cx.DataDraws[i].Lpf.En = cx.DataDraws[i].Lpf.Fc < ClassXover.MAX_FC;
                    cx.ReDraw(false, true, i);
                    raiseLpf();
                }
            };
            cf_gain.ValueChanged += (sender, e) =>
            {
                var i = ChannelIndex;
                // The gain is rounded to the box's one decimal place, and moves under one
                // Increment are ignored, so 1.04 against a stored 1.0 changes nothing. The difference
                // is rounded too, as the float gain 0.1 against 0.2 differs by just under 0.1.
                var v = Math.Round(cf_gain.Value, nud_gain.DecimalPlaces);
                if (Math.Abs(Math.Round(cx.DataDraws[i].Gain - v, nud_gain.DecimalPlaces)) >= nud_gain.Increment) {
                    cx.DataDraws[i].Gain = (float)v;
                    cx.ReDraw(true, true, i);
                    nud_gain.Value = v;
                    raiseGain();
                }
            };
            nud_hpf.ValueChanged += (sender, e) =>
            {
                // Number boxes only move the slider, so the slider handler is the single place
                // where bounds, storage and events are applied.
                cf_hpf.Value = Math.Log10(nud_hpf.Value);
            };
            nud_lpf.ValueChanged += (sender, e) =>
            {
                cf_lpf.Value = Math.Log10(nud_lpf.Value);
            };
            nud_gain.ValueChanged += (sender, e) =>
            {
                cf_gain.Value = Math.Round(nud_gain.Value, nud_gain.DecimalPlaces);
            };
        }

        private void setXoverIndex(int index)
        {
            // ModeChange is raised before the widgets are reloaded, so subscribers see
            // ChannelIndex already pointing at the new channel.
            ModeChange?.Invoke(this, null);
            //通道切换
            for (int i = 0; i < cx.DataDraws.Count; i++)
            {
                // Exactly one entry, the selected one, is marked to draw.
                cx.DataDraws[i].Draw = i == index;
            }
            //滚动条 算式
            //log10(fc)=value;
            //10^value=fc
            cf_hpf.Value = Math.Log10(cx.DataDraws[index].Hpf.Fc);
            cf_lpf.Value = Math.Log10(cx.DataDraws[index].Lpf.Fc);
            // cf_gain is set before nud_gain; the stored Gain already matches, so no GainChange is
            // raised by the reload.
            nud_gain.Value = cf_gain.Value = cx.DataDraws[index].Gain;
            cbPol.IsChecked = cx.DataDraws[index].Pol_;
            // TypeH and TypeL are set last; a stored type missing from dic leaves all menu items
            // unchecked.
            TypeH = cx.DataDraws[index].Hpf.Type;
            TypeL = cx.DataDraws[index].Lpf.Type;
            cx.ReDraw(true, true, index);
        }

        private int getMenuSelectIndex(Button bt, ContextMenu menu)
        {
            for (int i = 0; i < menu.Items.Count; i++)
            {
                if ((menu.Items[i] as MenuItem).IsChecked)
                {
                    return i;
                }
            }
            // When no item is checked the first one is checked and its caption shown, so a caller
            // always gets a valid position.
            setMenuSelectIndex(bt, menu, 0);
            return 0;
        }

        private void setMenuSelectIndex(Button bt, ContextMenu menu, int index)
        {
            for (int i = 0; i < menu.Items.Count; i++)
            {
                var item = menu.Items[i] as MenuItem;
                // The assignment inside the condition sets IsChecked on every item, true only at
                // index, and the checked item's header becomes the button caption.
                if (item.IsChecked = i == index)
                    bt.Content = item.Header.ToString();
            }
        }

        private int my2standard(int index)
        {
            // A position outside 0 to 8 throws, since dic has nine entries.
            return dic[index];
        }

        private int standard2my(int index)
        {
            return dic.IndexOf(index);
        }

        private void bt_hpf_Click(object sender, RoutedEventArgs e)
        {
            menuHpf.PlacementTarget = bt_hpf;
            // The menu opens under the button on a normal click.
            menuHpf.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
            menuHpf.IsOpen = true;
        }

        private void bt_lpf_Click(object sender, RoutedEventArgs e)
        {
            menuLpf.PlacementTarget = bt_lpf;
            menuLpf.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
            menuLpf.IsOpen = true;
        }

        private void bt_lpf_Initialized(object sender, System.EventArgs e)
        {
            (sender as Button).ContextMenu = null;
        }

        private void bt_hpf_Initialized(object sender, System.EventArgs e)
        {
            (sender as Button).ContextMenu = null;
        }

        private void raiseLpf()
        {
            // Like the other raise methods, this passes the boxed channel index as sender and null
            // args.
            LpfChange?.Invoke(ChannelIndex, null);
        }

        private void raiseHpf()
        {
            HpfChange?.Invoke(ChannelIndex, null);
        }

        private void raiseGain()
        {
            GainChange?.Invoke(ChannelIndex, null);
        }

        public CPXover()
        {
            InitializeComponent();
            initControl();
            initEvent();
        }
    }
}
