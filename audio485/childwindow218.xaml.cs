/*
 * A WPF user control that edits one audio device's input chain (gain, polarity, mute, high-pass
 * and low-pass crossover, EQ bands, limiter and delay), its EQ mode, two stored password hashes
 * and preset files. Init must run before any handler fires, because every handler reads Conf, Info
 * or Device, which only Init sets. Each edit is written into the matching block of Conf first. A
 * CFrameVele is then built from that block's 数据偏移 and Bytes and passed through raiseEvent to
 * ValueChange subscribers. Update goes the other way and copies Conf into the controls while
 * MainWindow.WriteFrame.Raise is false.
 */
using StructLibrary;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using XUtility;
using XUtility.Audio.Frame;
using Application = System.Windows.Application;
using Point = System.Windows.Point;

namespace audio485
{
    /// <summary>
    /// ChildWindow218.xaml 的交互逻辑
    /// </summary>
    public partial class ChildWindow218 : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Raised only by raiseEvent, with the frame as sender and the current Device as the
        /// argument; this control only builds frames and leaves sending to subscribers.
        /// </summary>
        public event EventHandler<IUCDevice> ValueChange;
        /// <summary>
        /// Raised only by btsavedevice_Click, before its frame is sent, with null event args.
        /// </summary>
        public event EventHandler PinkChange;
        /// <summary>
        /// Set by Init; until then it is null, so the IP getter and raiseEvent's argument depend on
        /// Init having run.
        /// </summary>
        IUCDevice Device;
        /// <summary>
        /// Set by Init; supplies the EQ mode number and product text that the menu handlers and the
        /// rename-device button read and change.
        /// </summary>
        CDeviceInfo Info;
        /// <summary>
        /// Live configuration, the first element passed to Init; handlers change it in place and
        /// then serialise the changed block of it.
        /// </summary>
        private CConfBW218A Conf { get; set; }
        /// <summary>
        /// Second element passed to Init; only its limiter block is read, by the limiter factory
        /// button.
        /// </summary>
        private CConfBW218A DefaultConf { get; set; }
        /// <summary>
        /// Elements from index 2 on, indexed by EQ mode number (0 to 4 from MenuLeft), so Init
        /// needs at least seven elements for every mode button to work.
        /// </summary>
        private List<CConfBW218A> ConfMode { get; set; }
        /// <summary>
        /// Read through Device, so it throws a NullReferenceException before Init has run.
        /// </summary>
        public string IP
        {
            get
            {
                return Device.DeviceAddress;
            }
        }

        /// <summary>
        /// None of these three steps reads Conf when it runs, so they can run before Init; the
        /// handlers they attach only use Conf later, when fired.
        /// </summary>
        public ChildWindow218()
        {
            InitializeComponent();
            init();
            initStore();//加载预设
            initEvent();
        }

        private void init()
        {
            monitoring.lvHandVol.Coordinate = "150Hz,90Hz";
            cpLpf.ShowLock();

            // Only hides the control; it keeps its state and can be shown again and re-filled by
            // Init.
            imgClose.MouseDown += new MouseButtonEventHandler((object sender, MouseButtonEventArgs e) =>
            {
                if (e.LeftButton == MouseButtonState.Pressed)
                {
                    this.Visibility = Visibility.Hidden;
                }
            });


            // The stored value is an MD5 hash, so the typed text is hashed before the comparison;
            // the box stays red until the hash matches.
            tbCurentDevicePassword.PasswordChanged += (object sender, RoutedEventArgs e) =>
            {
                string key = CConfig.Config.W612DevicePassword;
                PasswordBox box = sender as PasswordBox;
                string newP = XUtility.CCrypto.ToMD5(box.Password);
                box.Background = newP != key ? System.Windows.Media.Brushes.Red : System.Windows.Media.Brushes.White;
            };
            tbNewDevicePassword.PasswordChanged += (object sender, RoutedEventArgs e) =>
            {
                PasswordBox box = sender as PasswordBox;
                string newP = box.Password;
                box.Background = string.IsNullOrEmpty(newP) ? System.Windows.Media.Brushes.Red : System.Windows.Media.Brushes.White;
            };
            // Only re-evaluated when the confirm box changes, so editing the new-password box
            // afterwards leaves this colour unchanged until the confirm box is edited again.
            tbConfirmDevicePassword.PasswordChanged += (object sender, RoutedEventArgs e) =>
            {
                string newpwd = tbNewDevicePassword.Password;
                PasswordBox box = sender as PasswordBox;
                string confirm = box.Password;
                box.Background = newpwd != confirm ? System.Windows.Media.Brushes.Red : System.Windows.Media.Brushes.White;
            };
            // All three boxes are hashed; the change is accepted only when the current hash
            // matches the stored one and the new and confirm hashes are equal and non-empty,
            // otherwise nothing happens and no message is shown.
            btApplyDevicePassword.Click += (object sender, RoutedEventArgs e) =>
            {
                string old = CConfig.Config.W612DevicePassword;
                string p1 = CCrypto.ToMD5(tbCurentDevicePassword.Password);
                string p2 = CCrypto.ToMD5(tbNewDevicePassword.Password);
                string p3 = CCrypto.ToMD5(tbConfirmDevicePassword.Password);
                if (old == p1 && p2 == p3 && !string.IsNullOrEmpty(p3))
                {
                    // The hash, not the typed text, is stored, and the whole CConfig is written
                    // out again.
                    CConfig.Config.W612DevicePassword = p3;
                    CFile.SaveConfig<CConfig>(CConfig.Config);
                    System.Windows.Forms.MessageBox.Show("Succed!");
                    tbCurentDevicePassword.Clear();
                    tbNewDevicePassword.Clear();
                    tbConfirmDevicePassword.Clear();
                }
            };

            // Same checks as the device-password group above, applied to the control password
            // stored in CConfig.
            tbCurentControlPassword.PasswordChanged += (object sender, RoutedEventArgs e) =>
            {
                string key = CConfig.Config.W612ControlPassword;
                PasswordBox box = sender as PasswordBox;
                string newP = XUtility.CCrypto.ToMD5(box.Password);
                box.Background = newP != key ? System.Windows.Media.Brushes.Red : System.Windows.Media.Brushes.White;
            };
            tbNewControlPassword.PasswordChanged += (object sender, RoutedEventArgs e) =>
            {
                PasswordBox box = sender as PasswordBox;
                string newP = box.Password;
                box.Background = string.IsNullOrEmpty(newP) ? System.Windows.Media.Brushes.Red : System.Windows.Media.Brushes.White;
            };
            tbConfirmControlPassword.PasswordChanged += (object sender, RoutedEventArgs e) =>
            {
                string newpwd = tbNewControlPassword.Password;
                PasswordBox box = sender as PasswordBox;
                string confirm = box.Password;
                box.Background = newpwd != confirm ? System.Windows.Media.Brushes.Red : System.Windows.Media.Brushes.White;
            };
            btApplyControlPassword.Click += (object sender, RoutedEventArgs e) =>
            {
                string old = CConfig.Config.W612ControlPassword;
                string p1 = CCrypto.ToMD5(tbCurentControlPassword.Password);
                string p2 = CCrypto.ToMD5(tbNewControlPassword.Password);
                string p3 = CCrypto.ToMD5(tbConfirmControlPassword.Password);
                if (old == p1 && p2 == p3 && !string.IsNullOrEmpty(p3))
                {
                    CConfig.Config.W612ControlPassword = p3;
                    CFile.SaveConfig<CConfig>(CConfig.Config);
                    System.Windows.Forms.MessageBox.Show("Succed!");
                    tbCurentControlPassword.Clear();
                    tbNewControlPassword.Clear();
                    tbConfirmControlPassword.Clear();
                    // After the boxes are cleared, all three backgrounds are set back to white.
                    tbCurentControlPassword.Background = tbNewControlPassword.Background = tbConfirmControlPassword.Background = System.Windows.Media.Brushes.White;
                }
            };

            cpEQ.btFactory.Visibility = Visibility.Hidden;
            // List order gives the mode numbers: Default 0, Music 1, Dance 2, Speech 3, User 4;
            // the EQ handler in initEvent relies on 4 meaning User.
            MenuLeft = new List<RadioButton> { rbEQModeDefault, rbEQModeMusic, rbEQModeDance, rbEQModeSpeech, rbEQModeUser };
            foreach (var item in MenuLeft)
            {
                item.Click += (object sender, RoutedEventArgs e) =>
                {
                    // Clicking the mode that is already active does nothing, so that mode's stored
                    // curve is not copied over Conf again.
                    int index = MenuLeft.IndexOf(sender as RadioButton);
                    if (Info.EQMode.Mode.Value != index)
                    {
                        cpEQ.SetMenuSelectIndex(index);
                        SetMenuIndexAndSend(index);
                    }
                };
            }

        }
        /// <summary>
        /// Example: an array of seven configurations gives Conf = conf[0], DefaultConf = conf[1]
        /// and ConfMode = conf[2..6], one entry per menu mode. Conf.IPAddress is overwritten with
        /// the device address, so every later frame targets this device. After that, the controls
        /// are refreshed from Conf and the file list is rebuilt.
        /// </summary>
        public void Init(IUCDevice dev, CConfBW218A[] conf, CDeviceInfo info)
        {
            Device = dev;
            Conf = conf.First();
            DefaultConf = conf[1];
            ConfMode = new List<CConfBW218A>(conf);
            // Throws if the array has fewer than two elements; the list is separate from the
            // array, but its entries are the same objects as the array's.
            ConfMode.RemoveRange(0, 2);
            Info = info;
            tbIp.Text = Conf.IPAddress = dev.DeviceAddress;
            tbType.Text = info.ProductText;
            // With no product text, both the IP text and its label are hidden.
            if (string.IsNullOrEmpty(info.ProductText))
            {
                tbIp.Visibility = ip.Visibility = System.Windows.Visibility.Hidden;
            }
            tabMain.SelectedIndex = 0;
            monitoring.InitSub();
            Update();//数据同步到页面

            ShowFileList();
        }
        /// <summary>
        /// Every handler here follows the same order: copy control values into Conf, then send only
        /// that block as a Device-type frame at the block's own 数据偏移.
        /// </summary>
        private void initEvent()
        {
            monitoring.InitPng(EDeviceType.BW218A,EDeviceTypeExtand.BW806A);
            cpHpf.GainChange += (object sender, EventArgs e) =>
            {
                // Gain and polarity share the InVol block with mute, so each of these edits also
                // resends the current mute state.
                Conf.InVol.Gain.Value = cpHpf.Gain;
                Conf.InVol.Pol_.Enabled = cpHpf.Pol_;

                CFrameVele frame = new CFrameVele()
                {
                    IP地址 = Conf.IPAddress,
                    发送方向 = EDir.Set,
                    数据类型 = EDataType.Device,
                    数据偏移 = Conf.InVol.数据偏移,
                    数据内容 = Conf.InVol.Bytes.ToArray(),
                };
                raiseEvent(frame);

            };
            cpHpf.HpfChange += (object sender, EventArgs e) =>
            {
                Conf.InXover.Hpf.Fc.Value = cpHpf.FcH;
                Conf.InXover.Hpf.En.Enabled = cpHpf.EnH;
                Conf.InXover.Hpf.Type.Value = cpHpf.TypeH;
                CFrameVele frame = new CFrameVele()
                {
                    IP地址 = Conf.IPAddress,
                    发送方向 = EDir.Set,
                    数据类型 = EDataType.Device,
                    数据偏移 = Conf.InXover.Hpf.数据偏移,
                    数据内容 = Conf.InXover.Hpf.Bytes.ToArray(),
                };
                raiseEvent(frame);
            };
            // Editing any band while the mode is not User (4) switches Info, the EQ menu and the
            // radio buttons to User. No frame is sent for that mode change here; only the edited
            // band's block is sent.
            cpEQ.ValueChange += (object sender, EventArgs e) =>
            {
                audio10a_sub.filterData item = sender as audio10a_sub.filterData;
                if (this.Info.EQMode.Mode.Value != 4)
                {
                    cpEQ.SetMenuSelectIndex(this.Info.EQMode.Mode.Value = 4);
                    SetMenuSelectIndex(4);
                }
                // item.Index picks the band; only that band's bytes go into the frame.
                Conf.InEQ.AllEQ[item.Index].Type.Value = (byte)item.Type;
                Conf.InEQ.AllEQ[item.Index].Fc.Value = item.Fc;
                Conf.InEQ.AllEQ[item.Index].Gain.Value = item.Gain;
                Conf.InEQ.AllEQ[item.Index].Q.Value = item.Q;
                Conf.InEQ.AllEQ[item.Index].En.Enabled = item.En;
                CFrameVele frame = new CFrameVele()
                {
                    IP地址 = Conf.IPAddress,
                    发送方向 = EDir.Set,
                    数据类型 = EDataType.Device,
                    数据偏移 = Conf.InEQ.AllEQ[item.Index].数据偏移,
                    数据内容 = Conf.InEQ.AllEQ[item.Index].Bytes.ToArray(),
                };
                raiseEvent(frame);
            };
            cpLimit.ValueChange += (object sender, EventArgs e) =>
            {
                Conf.InLimiter.Threshole.Value = cpLimit.Thr;
                Conf.InLimiter.Release.Value = cpLimit.Rel;
                Conf.InLimiter.Attack.Value = cpLimit.Att;
                Conf.InLimiter.Ratio.Value = cpLimit.Rat;
                Conf.InLimiter.En.Enabled = cpLimit.En;

                CFrameVele frame = new CFrameVele()
                {
                    IP地址 = Conf.IPAddress,
                    发送方向 = EDir.Set,
                    数据类型 = EDataType.Device,
                    数据偏移 = Conf.InLimiter.数据偏移,
                    数据内容 = Conf.InLimiter.Bytes.ToArray(),
                };
                raiseEvent(frame);
            };
            cpLimit.btFactory.Click += (object sender, RoutedEventArgs e) =>
            {

                // Only the limiter block is reset from the defaults; the control is refreshed from
                // Conf before the block is sent with a readable description in 说明.
                DefaultConf.InLimiter.CopyTo(Conf.InLimiter);
                cpLimit.Thr = Conf.InLimiter.Threshole.Value;
                cpLimit.Rel = (int)Conf.InLimiter.Release.Value;
                cpLimit.Att = (int)Conf.InLimiter.Attack.Value;
                cpLimit.Rat = Conf.InLimiter.Ratio.Value;
                cpLimit.En = Conf.InLimiter.En.Enabled;


                CFrameVele frame = new CFrameVele()
                {
                    IP地址 = Conf.IPAddress,
                    发送方向 = EDir.Set,
                    数据类型 = EDataType.Device,
                    数据偏移 = Conf.InLimiter.数据偏移,
                    数据内容 = Conf.InLimiter.Bytes.ToArray(),
                    说明 = "InLimiter=" + Conf.InLimiter.ToHumanString(),
                };
                raiseEvent(frame);
            };
            cpDelay.ValueChange += delegate
            {
                Conf.InDelay.Ms.Value = cpDelay.Value;
                Conf.InDelay.En.Enabled = cpDelay.En;
                CFrameVele frame = new CFrameVele()
                {
                    IP地址 = Conf.IPAddress,
                    发送方向 = EDir.Set,
                    数据类型 = EDataType.Device,
                    数据偏移 = Conf.InDelay.数据偏移,
                    数据内容 = Conf.InDelay.Bytes.ToArray(),
                    说明 = String.Format("InDelay:{0}ms {1}", Conf.InDelay.Ms.Value, Conf.InDelay.En.Enabled),
                };
                raiseEvent(frame);
            };
            cpLpf.LpfChange += delegate
            {
                Conf.InXover.Lpf.Fc.Value = cpLpf.FcL;
                Conf.InXover.Lpf.En.Enabled = cpLpf.EnL;
                Conf.InXover.Lpf.Type.Value = cpLpf.TypeL;
                CFrameVele frame = new CFrameVele()
                {
                    IP地址 = Conf.IPAddress,
                    发送方向 = EDir.Set,
                    数据类型 = EDataType.Device,
                    数据偏移 = Conf.InXover.Lpf.数据偏移,
                    数据内容 = Conf.InXover.Lpf.Bytes.ToArray(),
                };
                raiseEvent(frame);
            };

            monitoring.cbSub.Click += (object sender, RoutedEventArgs e) =>
            {
                // IsChecked is a nullable bool; comparing with true maps null to unmuted.
                Conf.InVol.Mute.Enabled = monitoring.cbSub.IsChecked == true;
                CFrameVele frame = new CFrameVele()
                {
                    IP地址 = Conf.IPAddress,
                    发送方向 = EDir.Set,
                    数据类型 = EDataType.Device,
                    数据偏移 = Conf.InVol.数据偏移,
                    数据内容 = Conf.InVol.Bytes.ToArray(),
                };
                raiseEvent(frame);
            };
        }
        //将报文的参数应用到界面的控件
        public void Update()
        {
            // Raise is false while the controls are being set and is set back to true at the end
            // of this method.
            MainWindow.WriteFrame.Raise = false;

            cpDelay.Value = Conf.InDelay.Ms.Value;
            cpDelay.En = Conf.InDelay.En.Enabled;

            cpHpf.Gain = Conf.InVol.Gain.Value;
            cpHpf.Pol_ = Conf.InVol.Pol_.Enabled;
            // The high-pass control gets the HPF values in its second slot and a fixed MAX_FC,
            // disabled first slot; the low-pass control below gets the mirror image, using MIN_FC.
            cpHpf.UpdateCh((ushort)audio10a_sub.ClassXover.MAX_FC, 0, false,
                Conf.InXover.Hpf.Fc.Value, Conf.InXover.Hpf.Type.Value, Conf.InXover.Hpf.En.Enabled);

            cpLpf.UpdateCh(Conf.InXover.Lpf.Fc.Value, Conf.InXover.Lpf.Type.Value, Conf.InXover.Lpf.En.Enabled,
                (ushort)audio10a_sub.ClassXover.MIN_FC, 0, false);

            cpLimit.Thr = Conf.InLimiter.Threshole.Value;
            cpLimit.Rel = (int)Conf.InLimiter.Release.Value;
            cpLimit.Att = (int)Conf.InLimiter.Attack.Value;
            cpLimit.Rat = Conf.InLimiter.Ratio.Value;
            cpLimit.En = Conf.InLimiter.En.Enabled;

            cpEQ.SetCh(Conf.InEQ.AllQ, Conf.InEQ.AllGain, Conf.InEQ.AllFc, Conf.InEQ.AllEn, Conf.InEQ.AllType);
            // Info.EQMode.Mode.Value must be 0 to 4, or MenuLeft[index] throws an
            // ArgumentOutOfRangeException.
            cpEQ.SetMenuSelectIndex(Info.EQMode.Mode.Value);
            SetMenuSelectIndex(Info.EQMode.Mode.Value);

            MainWindow.WriteFrame.Raise = true;
        }

        List<RadioButton> MenuLeft;
        /// <summary>
        /// Sends the mode index, then shows that mode's stored input EQ (the curve is not sent).
        /// </summary>
        private void SetMenuIndexAndSend(int index)
        {
            // The mode is sent first as an Information frame. Then every band of that mode's
            // stored preset is copied into Conf, so Conf's EQ (and any later save) now holds the
            // preset instead of the previous curve.
            Info.EQMode.Mode.Value = (byte)index;
            CFrameVele frame = new CFrameVele
            {
                IP地址 = Conf.IPAddress,
                发送方向 = EDir.Set,
                数据类型 = EDataType.Information,
                数据偏移 = Info.EQMode.数据偏移,
                数据内容 = Info.EQMode.Bytes.ToArray(),
            };
            raiseEvent(frame);
            for (int k = 0; k < Conf.InEQ.AllEQ.Count; k++)
            {
                ConfMode[index].InEQ.AllEQ[k].CopyTo(Conf.InEQ.AllEQ[k]);
            }
            cpEQ.SetCh(Conf.InEQ.AllQ, Conf.InEQ.AllGain, Conf.InEQ.AllFc, Conf.InEQ.AllEn, Conf.InEQ.AllType);
        }
        /// <summary>
        /// Setting IsChecked does not raise Click, so this only updates the menu and sends nothing.
        /// </summary>
        private void SetMenuSelectIndex(int index)
        {
            MenuLeft[index].IsChecked = true;
        }


        #region control


        /// <summary>
        /// The CCon sender's T chooses either a tab of tabMain or which of the two rear controls is
        /// shown; any unlisted value falls to cpFrame.
        /// </summary>
        private void CPFrame_ValueChange(object sender, EventArgs e)
        {
            CCon ctr = (sender as CCon);
            switch (ctr.T)
            {
                case CCon.EControl.InHpf:
                    tabMain.SelectedItem = inTabHpf;
                    break;
                case CCon.EControl.InEQ:
                    tabMain.SelectedItem = inTabEq;
                    break;
                case CCon.EControl.InLimit:
                    tabMain.SelectedItem = inTabLimiter;
                    break;
                case CCon.EControl.InDelay:
                    tabMain.SelectedItem = inTabDelay;
                    break;
                case CCon.EControl.OutXover:
                    showCon(cpLpf);
                    break;
                default:
                    showCon(cpFrame);
                    break;
            }
        }
        /// <summary>
        /// 显示后级的控件
        /// </summary>
        private void showCon(System.Windows.Controls.UserControl uc)
        {
            // Exactly one of cpFrame and cpLpf ends up visible.
            cpFrame.Visibility = uc == cpFrame ? System.Windows.Visibility.Visible : System.Windows.Visibility.Hidden;
            cpLpf.Visibility = uc == cpLpf ? System.Windows.Visibility.Visible : System.Windows.Visibility.Hidden;
        }
        private void StackPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A CCon with T = None goes to the default branch and brings back cpFrame.
            CPFrame_ValueChange(new CCon() { T = CCon.EControl.None }, null);
        }
        #endregion
        private void raiseEvent(CFrameVele frame)
        {
            ValueChange?.Invoke(frame, Device);

        }

        /// <summary>
        /// The rectangle is the tab content area below the first tab's header. Example: margins 10
        /// left, 5 top, 10 right, 5 bottom, header 30, size 800 by 600 gives x 10, y 35, width 780,
        /// height 530. A press inside it is marked handled, so it does not travel further.
        /// </summary>
        private void tabMain_MouseDown(object sender, MouseButtonEventArgs e)
        {
            //屏蔽鼠标下传到界面
            Point pt = e.GetPosition(this);
            Rectangle rect = new Rectangle((int)tabMain.Margin.Left, (int)(tabMain.Margin.Top + (tabMain.Items[0] as TabItem).Height),
                (int)(Width - tabMain.Margin.Left - tabMain.Margin.Right), (int)(Height - tabMain.Margin.Top - (tabMain.Items[0] as TabItem).Height - tabMain.Margin.Bottom));
            if (rect.Contains((int)pt.X, (int)pt.Y)) { e.Handled = true; }
        }




        #region Store
        private void initStore()
        {
            // The folder comes from CConfig and is shown in tbDir, which ShowFileList and the file
            // buttons read.
            tbDir.Text = CConfig.Config.PresetPath;
            ShowFileList();
        }

        private void btPath_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog dlg = new System.Windows.Forms.FolderBrowserDialog() { Description = "Select Folder" };
            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // The chosen folder is stored in CConfig and saved, then the list is rebuilt from
                // it.
                CConfig.Config.PresetPath = dlg.SelectedPath;
                CFile.SaveConfig<CConfig>(CConfig.Config);
                initStore();
            }
        }
        private void btload_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            string sel = lbFiles.SelectedItem?.ToString();
            if (string.IsNullOrEmpty(sel)) { return; }
            // The list shows names without the extension, so FileExtension is added back to build
            // the path.
            string f = System.IO.Path.Combine(tbDir.Text, sel + FileExtension);
            if (!File.Exists(f))
            {
                MessageBox.Show("File Not Exists!");
                return;
            }

            string content = File.ReadAllText(f);
            // The file text replaces Conf's contents. The list is rebuilt with the file still
            // selected and the controls refreshed, and then the whole Conf is sent as one Device
            // frame without a 数据偏移.
            Conf.FromString(content);
            ShowFileList(sel);
            Update();//数据同步到页面
            CFrameVele frame = new CFrameVele()
            {
                IP地址 = Conf.IPAddress,
                发送方向 = EDir.Set,
                数据类型 = EDataType.Device,
                数据内容 = Conf.Bytes.ToArray(),
                说明 = "下载存档",
            };
            raiseEvent(frame);
            MessageBox.Show("Load Finish!");
        }

        private void btsave_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            string sel = lbFiles.SelectedItem?.ToString();
            // InputBox returns an empty string when cancelled, which the Trim and empty check turn
            // into an early return.
            sel = Microsoft.VisualBasic.Interaction.InputBox("Input a File Name:", "Save", sel);
            sel = sel.Trim();
            if (string.IsNullOrEmpty(sel)) { return; }
            // Runs outside the try, so a failure in it is not reported as "Save Fail!".
            ChildWindow806.SaveC(sel, Conf, ConfMode.ToArray());

            try
            {

                string f = System.IO.Path.Combine(tbDir.Text, sel + FileExtension);
                string content = Conf.ToString();
                // Overwrites an existing file of the same name without asking.
                File.WriteAllText(f, content);
                ShowFileList(sel);
                MessageBox.Show("Save Finish!");
            }
            catch
            {
                MessageBox.Show("Save Fail!");
            }
        }

        private void btrename_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            int idx = lbFiles.SelectedIndex;
            if (idx == -1)
            {
                return;
            }
            string name = lbFiles.SelectedItem.ToString();
            // The extension comes from lbFiles.Tag, which ShowFileList sets to FileExtension.
            string f = System.IO.Path.Combine(tbDir.Text, name + lbFiles.Tag.ToString());
            if (!File.Exists(f))
            {
                MessageBox.Show("Lose File!");
                return;
            }
            string name2 = Microsoft.VisualBasic.Interaction.InputBox("Input New File Name:", "Rename", name);
            name2 = name2.Trim();
            if (string.IsNullOrEmpty(name2)) { return; }
            // File.Move throws if a file with the new name already exists, and Path.Combine if the
            // name holds invalid characters: the list then stays as it is.
            try
            {
                string f2 = Path.Combine(tbDir.Text, name2 + lbFiles.Tag.ToString());
                File.Move(f, f2);
            }
            catch
            {
                MessageBox.Show("Rename Fail!");
                return;
            }

            // On success the item is replaced at the same position instead of the list being
            // rebuilt.
            lbFiles.Items.RemoveAt(idx);
            lbFiles.Items.Insert(idx, name2);
        }

        private void btsavedevice_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            PinkChange?.Invoke(sender, null);
            // A Mac-type frame with 数据偏移 3 and no 数据内容.
            CFrameVele frame = new CFrameVele()
            {
                IP地址 = Conf.IPAddress,
                发送方向 = EDir.Set,
                数据类型 = EDataType.Mac,
                数据偏移 = 3,
            };
            raiseEvent(frame);
            MessageBox.Show("Store Finish!");
        }

        private void btrenamedevice_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // A cancelled or empty input leaves ProductText unchanged and sends nothing.
            string str = Microsoft.VisualBasic.Interaction.InputBox("输入机器名称：", "修改显示名称", Info.ProductText);
            if (!string.IsNullOrEmpty(str))
            {
                Info.ProductText = str;
                // The frame carries Info.sn as its content, at 数据偏移 62 of the Information data.
                CFrameVele frame = new CFrameVele()
                {
                    IP地址 = Conf.IPAddress,
                    发送方向 = EDir.Set,
                    数据类型 = EDataType.Information,
                    数据偏移 = 62,
                    数据内容 = Info.sn
                };
                raiseEvent(frame);
                MessageBox.Show("Store Finish!");
            }
        }

        /// <summary>
        /// Example: "Hall.bg2" is listed as "Hall". A folder that does not exist leaves the list
        /// empty. When sel matches no name, the first item is selected, if there is one.
        /// </summary>
        public void ShowFileList(string sel = "")
        {
            string extension = FileExtension;
            lbFiles.Tag = extension;
            lbFiles.Items.Clear();
            DirectoryInfo dir = new DirectoryInfo(tbDir.Text);
            if (dir.Exists)
            {
                FileInfo[] files = dir.GetFiles("*" + extension);
                foreach (FileInfo file in files)
                {
                    string name = file.Name.Substring(0, file.Name.Length - file.Extension.Length);
                    int idx = lbFiles.Items.Add(name);
                    if (!string.IsNullOrEmpty(sel) && name.Equals(sel)) //选中当前项
                    {
                        lbFiles.SelectedIndex = idx;
                    }
                }
            }
            if (lbFiles.Items.Count > 0 && lbFiles.SelectedIndex < 0) //如果没有选中文件，默认选中第一个。
            {
                lbFiles.SelectedIndex = 0;
            }
        }
        /// <summary>
        /// The one extension used for listing, loading and saving; it is also stored in lbFiles.Tag
        /// for renaming.
        /// </summary>
        private string FileExtension
        {
            get { return ".bg2"; }
        }
        #endregion


    }
    /// <summary>
    /// Declares no members.
    /// </summary>
    class CConfBase
    {
    }
}
