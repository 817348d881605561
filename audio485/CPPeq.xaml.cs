/*
 * Hosts a six-band filter editor that keeps cp in step with the frequency, gain and Q sliders,
 * their number boxes and the filter and type radio buttons. Edits from any of these go through
 * updateCX into cp, and raiseCh then reports them as a filterData sender on ValueChange. Values
 * pushed in from outside (SetFilter, SetCh) go through updateFilter, which clears canSend so the
 * slider handlers store values without raising ValueChange. Flat and Restore zero the visible
 * gains and later put back the saved ones.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using audio10a_sub;

namespace audio485
{
    /// <summary>
    /// CPPeq.xaml 的互動邏輯
    /// </summary>
    public partial class CPPeq : UserControl
    {
        /// <summary>
        /// Index in this list is the filter number used with cp; init fills it with df1 to df6.
        /// </summary>
        List<RadioButton> rbFilter;
        /// <summary>
        /// Index is the type code: 0 dbEQ, 1 dbLpf, 2 dbHpf; cp[i].T holds the same number.
        /// </summary>
        List<RadioButton> rbType;
        /// <summary>
        /// Cleared only inside updateFilter; while false, raiseCh builds its data but does not
        /// invoke ValueChange.
        /// </summary>
        bool canSend = true;
        /// <summary>
        /// True only between a Flat check and the next Restore click or restoreCheck call.
        /// </summary>
        bool flat = false;
        /// <summary>
        /// Gains saved by rbFlat_Checked, one per visible filter, read back by rbRestore_Click.
        /// </summary>
        List<float> Gains = new List<float>();

        public event EventHandler ValueChange;
        public event EventHandler ModeChange;
        public event EventHandler ModeSave;

        public CPPeq()
        {
            InitializeComponent();
            init();
        }

        public int FilterIndex
        {
            get
            {
                // Returns -1 before init builds the list or when no filter button is checked.
                return rbFilter == null
                    ? -1
                    : rbFilter.FindIndex(x => x.IsChecked == true);
            }
            set
            {
                // Out-of-range values and calls before init are ignored.
                if (value > -1 && rbFilter != null && value < rbFilter.Count)
                    rbFilter[value].IsChecked = true;
            }
        }

        public int FilterType
        {
            get
            {
                return rbType == null
                    ? -1
                    : rbType.FindIndex(x => x.IsChecked == true);
            }
            set
            {
                if (value > -1 && rbType != null && value < rbType.Count)
                    rbType[value].IsChecked = true;
            }
        }
        public Visibility Preset
        {
            get => btFactory.Visibility;
            set => btFactory.Visibility = value;
        }

        public int ShowFilter
        {
            get => cp.ShowFilter;
            // Shows one radio button per filter in use; for example 3 shows df1 to df3 and hides
            // df4 to df6. Hidden keeps their layout space.
            set
            {
                cp.ShowFilter = value;
                df1.Visibility = value > 0 ? Visibility.Visible : Visibility.Hidden;
                df2.Visibility = value > 1 ? Visibility.Visible : Visibility.Hidden;
                df3.Visibility = value > 2 ? Visibility.Visible : Visibility.Hidden;
                df4.Visibility = value > 3 ? Visibility.Visible : Visibility.Hidden;
                df5.Visibility = value > 4 ? Visibility.Visible : Visibility.Hidden;
                df6.Visibility = value > 5 ? Visibility.Visible : Visibility.Hidden;
            }
        }

        public void updateFilter(float q, float g, ushort f, int t)
        {
            // Setting the sliders fires their ValueChanged handlers; with canSend false those
            // still call updateCX but raiseCh sends nothing.
            canSend = false;
            // cfFc works in log10 of Hz, so 1000 Hz becomes 3.0.
            cfFc.Value = Math.Log10(f);
            cfGain.Value = g;
            FilterType = t;
            cfQ.Value = q;
            canSend = true;
        }

        private void updateCX()
        {
            // Reads the selected filter and type, so a filter and type button must be checked.
            int i = FilterIndex, t = FilterType;
            // Q is rounded to 2 places and gain to 1; frequency leaves log scale, so a slider at
            // 3.0 gives 10^3 = 1000 Hz.
            cp.SetValue(i, (float)Math.Round(cfQ.Value, 2),
                (float)Math.Round(cfGain.Value, 1), (ushort)Math.Round(Math.Pow(10, cfFc.Value)), (byte)t);
            cp.ReDraw(new int[] { i });
        }

        public void SetFilter(int i, float q, float g, ushort f, bool e, byte t)
        {
            cp.SetValue(i, q, g, f, e, t);
            // 相等表示是當前項要更新界面
            if (FilterIndex == i)
                updateFilter(q, g, f, t);
            cp.ReDraw(new int[] { i });
        }

        public void SetCh(float[] q, float[] g, ushort[] f, bool[] e, byte[] t)
        {
            // The first filter's enable flag sets the OFF box for the whole channel.
            dbOff.IsChecked = !e[0];
            // q, g, f, e and t are indexed together and must each have at least q.Length items.
            int[] a = new int[q.Length];
            for (int i = 0; i < q.Length; i++)
            {
                cp.SetValue(i, q[i], g[i], f[i], e[i], t[i]);
                a[i] = i;
            }
            var index = FilterIndex;
            if (index > -1)
            {
                // Q bounds are set for the stored type before updateFilter writes the Q, so a PEQ
                // Q outside 0.4 to 2 is not clamped.
                if (t[index] == 0)
                    setQmVal();
                else
                    setQmVal(false);
                updateFilter(q[index], g[index], f[index], t[index]);
            }
            cp.ReDraw(a);
            restoreCheck();
        }

        public float MaxGain
        {
            get => cp.MaxGain;
            set
            {
                cfGain.Maximum = nudGain.Maximum = cp.MaxGain = value;
                tbGainMax.Text = string.Format("+{0}dB", value);
            }
        }

        public float MinGain
        {
            get => cp.MinGain;
            set
            {
                cfGain.Minimum = nudGain.Minimum = cp.MinGain = value;
                tbGainMin.Text = string.Format("{0}dB", value);
            }
        }

        private void init()
        {
            // Slider bounds are log10 of the limits, while the number box keeps plain Hz.
            cfFc.Maximum = Math.Log10(ClassXover.MAX_FC);
            cfFc.Minimum = Math.Log10(ClassXover.MIN_FC);
            nudFc.Maximum = ClassXover.MAX_FC;
            nudFc.Minimum = ClassXover.MIN_FC;
            // The gain slider and box start from the graph's range.
            MaxGain = cp.MaxGain; MinGain = cp.MinGain;
            // Must run before FilterIndex = 0, as the setter ignores calls while the list is null.
            rbFilter = new List<RadioButton> { df1, df2, df3, df4, df5, df6 };
            rbType = new List<RadioButton> { dbEQ, dbLpf, dbHpf };
            FilterIndex = 0;

            rbFilter.ForEach(x => x.Click += delegate (object sender, RoutedEventArgs e)
            {
                var i = FilterIndex;
                var eq = cp[i];
                // Bounds are widened before the stored Q is loaded, then narrowed to 0.4 to 2 for
                // LPF and HPF.
                setQmVal();
                updateFilter(cp[i].Q, cp[i].G, cp[i].F, cp[i].T);
                if (eq.T > 0) setQmVal(false);
            });
            rbType.ForEach(x => x.Click += delegate (object sender, RoutedEventArgs e)
            {
                var i = FilterIndex;
                var t = FilterType;
                var eq = cp[i];
                if (t == 0)
                {
                    // The bounds are widened first, so a PEQ Q above 2 is not clamped.
                    setQmVal();
                    cfQ.Value = eq.tQ_PEQ;
                }
                else if (t > 0)
                {
                    // Q is loaded first and narrowed after, so the bounds hold the HL value.
                    cfQ.Value = eq.tQ_HL;
                    setQmVal(false);
                }

                updateCX();
                raiseCh();
                restoreCheck();
            });
            cp.ValueChange += delegate (object sender, EventArgs e)
            {
                // cp reports the changed filter index as the sender.
                var i = (byte)sender;
                if (FilterIndex != i)
                {
                    FilterIndex = i;
                    setQmVal();
                }
                updateFilter(cp[i].Q, cp[i].G, cp[i].F, cp[i].T);
                if (cp[i].T > 0) setQmVal(false);
                raiseCh();
                restoreCheck();
            };
            cfFc.ValueChanged += delegate (object sender, RoutedPropertyChangedEventArgs<double> e)
            {
                // Reports only when the rounded frequency differs from the stored one, so writing
                // back the same value sends nothing.
                var f = (ushort)Math.Round(Math.Pow(10, cfFc.Value));
                if (f != cp[FilterIndex].F)
                {
                    updateCX();
                    raiseCh();
                }
                nudFc.Value = f;
            };
            cfGain.ValueChanged += delegate (object sender, RoutedPropertyChangedEventArgs<double> e)
            {
                // Compared at the box's precision; with 1 decimal, 3.04 and a stored 3.0 count as
                // equal and nothing is sent.
                var g = Math.Round(cfGain.Value, nudGain.DecimalPlaces);
                if (g != Math.Round(cp[FilterIndex].G, nudGain.DecimalPlaces))
                {
                    updateCX();
                    raiseCh();
                    restoreCheck();
                }
                nudGain.Value = g;
            };
            cfQ.ValueChanged += delegate (object sender, RoutedPropertyChangedEventArgs<double> e)
            {
                // Values outside the current bounds are pulled back and the handler returns, so
                // they never reach cp or ValueChange.
                if (cfQ.Value < cfQ.LBound) { cfQ.Value = cfQ.LBound; return; }
                if (cfQ.Value > cfQ.UBound) { cfQ.Value = cfQ.UBound; return; }
                var q = Math.Round(e.NewValue, nudQ.DecimalPlaces);
                if (q != Math.Round(cp[FilterIndex].Q, nudQ.DecimalPlaces))
                {
                    updateCX();
                    raiseCh();
                    restoreCheck();
                }
                nudQ.Value = q;
            };

            // 輸入框 NUD
            nudFc.ValueChanged += delegate { cfFc.Value = Math.Log10(nudFc.Value); };
            nudGain.ValueChanged += delegate { cfGain.Value = nudGain.Value; };
            nudQ.ValueChanged += delegate { cfQ.Value = nudQ.Value; };

            // 濾波器開關實現
            dbOff.Checked += delegate (object sender, RoutedEventArgs e)
            {
                (sender as CheckBox).Content = (sender as CheckBox).Tag?.ToString() + " OFF";
            };
            dbOff.Unchecked += delegate (object sender, RoutedEventArgs e)
            {
                (sender as CheckBox).Content = (sender as CheckBox).Tag?.ToString() + " ON";
            };
            dbOff.Click += delegate (object sender, RoutedEventArgs e)
            {
                // Every visible filter is then reported with its own data from cp.
                cp.AllBypass = dbOff.IsChecked == false;

                for (int i = 0; i < cp.ShowFilter; i++)
                {
                    var x = cp[i];
                    var f = new filterData(i, x.Q, x.G, x.F, x.T, x.En);
                    raiseCh(f);
                }

                restoreCheck();
            };
        }

        /// <summary>
        /// true opens Q to the slider's full range; false limits it to 0.4 to 2, used for filter
        /// types above 0.
        /// </summary>
        private void setQmVal(bool de = true)
        {
            if (de)
            {
                cfQ.UBound = cfQ.Maximum;
                cfQ.LBound = cfQ.Minimum;
            }
            else
            {
                cfQ.UBound = 2;
                cfQ.LBound = 0.4;
            }
        }

        private void raiseCh(filterData filter = null)
        {
            // With no argument, the selected filter is reported with the type taken from the type
            // buttons.
            if (filter == null)
            {
                var f = FilterIndex;
                filter = new filterData(f, cp[f].Q, cp[f].G, cp[f].F, FilterType, cp[f].En);
            }
            if (canSend)
                ValueChange?.Invoke(filter, null);
        }

        /// <summary>
        /// Saves each visible filter's gain, sets it to 0 in cp and the controls, and reports each
        /// one.
        /// </summary>
        private void rbFlat_Checked(object sender, RoutedEventArgs e)
        {
            flat = true;
            for (int i = 0; i < cp.ShowFilter; i++)
            {
                var x = cp[i];
                var f = new filterData(i, x.Q, x.G, x.F, x.T, x.En);
                // Gains grows on first use and is overwritten after that, one entry per index.
                if (Gains.Count <= i)
                    Gains.Add(f.Gain);
                else
                    Gains[i] = f.Gain;
                f.Gain = 0;
                SetFilter(i, f.Q, f.Gain, f.Fc, f.En, (byte)f.Type);
                raiseCh(f);
            }
        }

        private void rbRestore_Click(object sender, RoutedEventArgs e)
        {
            // Works only after a Flat; stops at the shorter of Gains and the visible filter count.
            if (flat)
            {
                flat = false;
                for (int i = 0; i < Gains.Count && i < cp.ShowFilter; i++)
                {
                    var x = cp[i];
                    var f = new filterData(i, x.Q, Gains[i], x.F, x.T, x.En);
                    SetFilter(i, f.Q, f.Gain, f.Fc, f.En, (byte)f.Type);
                    raiseCh(f);
                }
            }
        }

        private void restoreCheck()
        {
            // Clears flat and checks Restore, so after any edit a later Restore click puts back
            // nothing.
            rbRestore.IsChecked = !(flat = false);
        }

        private void btFactory_Initialized(object sender, EventArgs e)
        {
            // The button's menu is opened by click below it, not by right-click.
            btFactory.ContextMenu = null;
        }

        private void btFactory_Click(object sender, RoutedEventArgs e)
        {
            menuMode.PlacementTarget = btFactory;
            menuMode.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
            menuMode.IsOpen = true;
        }

        public void SetMenuSelectIndex(int index)
        {
            for (int i = 0; i < menuMode.Items.Count; i++)
            {
                var mi = menuMode.Items[i] as MenuItem;
                // The assignment checks only the item at index and unchecks all others; index out
                // of range leaves every item unchecked and the caption as it was.
                if (mi.IsChecked = i == index)
                    btFactory.Content = "Mode:\t" + mi.Header.ToString();
            }
        }
    }
}
