/*
 * Provides a WPF panel for editing the DSP settings of one networked device. It covers an input
 * chain (gain and high-pass, EQ, limiter, delay), three output channels (crossover, EQ, limiter,
 * delay, mute), EQ mode presets, two passwords and preset files. Init supplies the device, a
 * CConfLine612 array (current settings, factory defaults, then one entry per EQ mode) and a
 * CDeviceInfo, and Update copies those values into the child controls. Each change handler writes
 * the new value into Conf, wraps that block's offset and bytes in a CFrameVele, and passes it
 * through raiseEvent to the ValueChange subscribers. Preset files hold one text line for Conf,
 * then one line per mode entry.
 */
using Microsoft.VisualBasic;
using Newtonsoft.Json;
using StructLibrary;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using XUtility;
using XUtility.Audio.Frame;

namespace audio485
{
    /// <summary>
    /// ChildWindow612.xaml 的交互逻辑
    /// </summary>
    public partial class ChildWindow612 : UserControl
    {
        /// <summary>
        /// Set only by Init. Until then IP throws, and raiseEvent would pass null as the event
        /// argument.
        /// </summary>
        private IUCDevice Device;
        /// <summary>
        /// Device information given to Init. Its EQMode.Mode.Value is the current EQ mode index: it
        /// picks the ConfMode entry and the checked menu item. Its EQMode block is what
        /// SetMenuIndexAndSend sends.
        /// </summary>
        private CDeviceInfo Info;
        /// <summary>
        /// Raised by raiseEvent with the CFrameVele as sender and Device as the argument. Every
        /// settings change leaves this control only through this event.
        /// </summary>
        public event EventHandler<IUCDevice> ValueChange;
        /// <summary>
        /// Raised with null EventArgs by btsavedevice_Click, just before the store frame is sent.
        /// </summary>
        public event EventHandler PinkChange;
        /// <summary>
        /// Live settings that every handler edits. It is conf[0] from Init, and CConfLine612 is a
        /// class, so edits here also change the object in the caller's array.
        /// </summary>
        CConfLine612 Conf { get; set; }
        /// <summary>
        /// conf[1] from Init. It is read only by the factory buttons, which copy its blocks into
        /// Conf.
        /// </summary>
        CConfLine612 DefaultConf { get; set; }
        /// <summary>
        /// conf[2] onward, one entry per EQ mode. The list index equals Info.EQMode.Mode.Value and
        /// the position in MenuLeft, so index 4 is the User entry. Because the handlers reach
        /// ConfMode[4], Init needs an array of at least seven entries.
        /// </summary>
        List<CConfLine612> ConfMode { get; set; }
        /// <summary>
        /// Address of the device given to Init. Init also copies it into Conf.IPAddress, which is
        /// the address every frame carries.
        /// </summary>
        public string IP
        {
            get
            {
                return Device.DeviceAddress;
            }
        }
        /// <summary>
        /// Output panels in channel order. Init replaces these empty lists, and position i in each
        /// list then pairs with Conf.Out[i]; Update and the limiter and delay handlers rely on that
        /// pairing.
        /// </summary>
        List<CPPeq> cPPeqs = new List<CPPeq>();
        List<CPLimiter> cPLimiters = new List<CPLimiter>();
        List<CPDelay> cPDelays = new List<CPDelay>();
        List<CPDelayNew> cPDelaysNew = new List<CPDelayNew>();
        /// <summary>
        /// init and initEvent only attach handlers and set up fixed UI. The handlers read Conf,
        /// Info and ConfMode, which stay null until Init runs, so Init has to be called before the
        /// user edits anything. initStore reads the preset folder from CConfig.Config.
        /// </summary>
        public ChildWindow612()
        {
            InitializeComponent();
            init();
            initStore();
            initEvent();
        }
        /// <summary>
        /// Left-side EQ mode buttons in mode order. A button's position in this list is the mode
        /// value written to Info.EQMode.Mode.
        /// </summary>
        List<RadioButton> MenuLeft;
        private void init()
        {
            //factory设定
            inEQ.btFactory.Visibility = Visibility.Hidden;
            spFactoryMenu.Visibility = Visibility.Visible;
            MenuLeft = new List<RadioButton> { rbEQModeDefault, rbEQModeMusic, rbEQModeDance, rbEQModeSpeech, rbEQModeUser };
            foreach (var item in MenuLeft)
            {
                item.Click += new RoutedEventHandler((sender, e) =>
                {
                    // IndexOf gives 0 for Default through 4 for User. Clicking the mode that is
                    // already active does nothing, so no frame is repeated. Otherwise the EQ
                    // panel's menu is synced first, and then the mode is sent and loaded.
                    int index = MenuLeft.IndexOf(sender as RadioButton);
                    if (Info.EQMode.Mode.Value != index)
                    {
                        inEQ.SetMenuSelectIndex(index);
                        SetMenuIndexAndSend(index);
                    }
                });
            }
            riDevicePwdInput.btUnlock.Click += new RoutedEventHandler((sender, e) =>
            {
                // The typed password is stored in Conf.DevicePassword, and its MD5 is compared
                // with the configured device password. On a mismatch the overlay stays visible and
                // no message is shown.
                Conf.DevicePassword = riDevicePwdInput.pwdInput.Password;
                if (CConfig.Config.W612DevicePassword == CCrypto.ToMD5(Conf.DevicePassword))
                {
                    bdDevicePwdInput.Visibility = Visibility.Hidden;
                }
            });
            riDevicePwdInput.pwdInput.PreviewKeyUp += new KeyEventHandler((sender, e) =>
            {
                // Pressing Return in the box runs the same check as the Unlock button; other keys
                // are ignored.
                if (e.Key == Key.Return)
                {
                    Conf.DevicePassword = riDevicePwdInput.pwdInput.Password;
                    if (CConfig.Config.W612DevicePassword == CCrypto.ToMD5(Conf.DevicePassword))
                    {
                        riDevicePwdInput.pwdInput.Focus();
                        bdDevicePwdInput.Visibility = Visibility.Hidden;
                    }
                }
            });
            //crossover密码设置
            cpFrame.pwd.PasswordChanged += new RoutedEventHandler((sender, e) =>
            {
                // Every keystroke rechecks the control password. Once the hash matches, OutputLock
                // goes false, and its setter redraws cpFrame with the unlocked images. Nothing in
                // this handler sets the lock back to true.
                Conf.XoverPassword = cpFrame.pwd.Password;
                if (CCrypto.ToMD5(Conf.XoverPassword) == CConfig.Config.W612ControlPassword)
                {
                    OutputLock = false;
                }
            });
            imgClose.MouseDown += new MouseButtonEventHandler((sender, e) =>
            {
                if (e.LeftButton == MouseButtonState.Pressed)
                {
                    // Only hides this control; nothing in this file makes it visible again.
                    this.Visibility = Visibility.Hidden;
                }
            });
            monitoring.lvHandVol.Coordinate = "Max,,Min";
            tbCurentDevicePassword.PasswordChanged += new RoutedEventHandler((sender, e) =>
            {
                // A red background marks a current password whose hash differs from the stored
                // one. btApplyDevicePassword applies the same comparison.
                string pwdConfigured = CConfig.Config.W612DevicePassword;
                PasswordBox tb = sender as PasswordBox;
                string text = CCrypto.ToMD5(tb.Password);
                tb.Background = text != pwdConfigured ? Brushes.Red : Brushes.White;
            });
            tbNewDevicePassword.PasswordChanged += new RoutedEventHandler((sender, e) =>
            {
                PasswordBox tb = sender as PasswordBox;
                string text = tb.Password;
                tb.Background = String.IsNullOrEmpty(text) ? Brushes.Red : Brushes.White;
            });
            // Compares the plain new and confirm texts, so the confirm box turns red until both
            // match exactly. It is not rechecked when only the new-password box changes.
            tbConfirmDevicePassword.PasswordChanged += new RoutedEventHandler((sender, e) =>
            {
                string newpwd = tbNewDevicePassword.Password;
                PasswordBox tb = sender as PasswordBox;
                string confirm = tb.Password;
                tb.Background = newpwd != confirm ? Brushes.Red : Brushes.White;
            });
            btApplyDevicePassword.Click += new RoutedEventHandler((sender, e) =>
            {
                string pwdConfigured = CConfig.Config.W612DevicePassword;
                string input = CCrypto.ToMD5(tbCurentDevicePassword.Password);
                string newpwd = CCrypto.ToMD5(tbNewDevicePassword.Password);
                string confirm = CCrypto.ToMD5(tbConfirmDevicePassword.Password);
                // All three conditions must hold: the current password hashes to the stored value,
                // the new and confirm hashes are equal, and the hash is non-empty. Only the hash
                // is stored and saved with SaveConfig. A failed check changes nothing and shows no
                // message.
                if (pwdConfigured == input && newpwd == confirm && !String.IsNullOrEmpty(confirm))
                {
                    CConfig.Config.W612DevicePassword = confirm;
                    XUtility.CFile.SaveConfig<CConfig>(CConfig.Config);
                    System.Windows.Forms.MessageBox.Show("Succed!");
                    tbCurentDevicePassword.Clear();
                    tbNewDevicePassword.Clear();
                    tbConfirmDevicePassword.Clear();
                    // Backgrounds are set to white after the boxes are cleared, so any colour the
                    // change handlers assign while the boxes empty is overwritten.
                    tbCurentDevicePassword.Background = Brushes.White;
                    tbNewDevicePassword.Background = Brushes.White;
                    tbConfirmDevicePassword.Background = Brushes.White;
                }
            });

            //crossover密码设置
            tbCurentControlPassword.PasswordChanged += new RoutedEventHandler((sender, e) =>
            {
                // Uses the same checks as the device password form, but against
                // W612ControlPassword. That hash is also the one cpFrame.pwd must match to unlock
                // the output view.
                string pwdConfigured = CConfig.Config.W612ControlPassword;
                PasswordBox tb = sender as PasswordBox;
                string text = CCrypto.ToMD5(tb.Password);
                tb.Background = text != pwdConfigured ? Brushes.Red : Brushes.White;
            });
            tbNewControlPassword.PasswordChanged += new RoutedEventHandler((sender, e) =>
            {
                PasswordBox tb = sender as PasswordBox;
                string text = tb.Password;
                tb.Background = String.IsNullOrEmpty(text) ? Brushes.Red : Brushes.White;
            });
            tbConfirmControlPassword.PasswordChanged += new RoutedEventHandler((sender, e) =>
            {
                string newpwd = tbNewControlPassword.Password;
                PasswordBox tb = sender as PasswordBox;
                string confirm = tb.Password;
                tb.Background = newpwd != confirm ? Brushes.Red : Brushes.White;
            });
            btApplyControlPassword.Click += new RoutedEventHandler((sender, e) =>
            {
                string pwdConfigured = CConfig.Config.W612ControlPassword;
                string input = CCrypto.ToMD5(tbCurentControlPassword.Password);
                string newpwd = CCrypto.ToMD5(tbNewControlPassword.Password);
                string confirm = CCrypto.ToMD5(tbConfirmControlPassword.Password);
                // A successful change only affects later unlocks. OutputLock is not recomputed
                // here, so a view that is already unlocked stays unlocked.
                if (pwdConfigured == input && newpwd == confirm && !String.IsNullOrEmpty(confirm))
                {
                    CConfig.Config.W612ControlPassword = confirm;
                    XUtility.CFile.SaveConfig<CConfig>(CConfig.Config);
                    System.Windows.Forms.MessageBox.Show("Succed!");
                    tbCurentControlPassword.Clear();
                    tbNewControlPassword.Clear();
                    tbConfirmControlPassword.Clear();
                    tbCurentControlPassword.Background = Brushes.White;
                    tbNewControlPassword.Background = Brushes.White;
                    tbConfirmControlPassword.Background = Brushes.White;
                }
            });
        }

        private void initEvent()
        {
            inHpf.GainChange += new EventHandler((sender, e) =>
            {
                // Input gain and polarity share the InVol block, so both are stored before the
                // whole block is sent as one frame at its 数据偏移.
                Conf.InVol.Gain.Value = inHpf.Gain;
                Conf.InVol.Pol_.Enabled = inHpf.Pol_;
                // Every frame in this file follows this pattern: target address from
                // Conf.IPAddress, direction Set, the block's offset and its current bytes, and a
                // readable 说明 text.
                CFrameVele frame = new CFrameVele
                {
                    IP地址 = Conf.IPAddress,
                    发送方向 = EDir.Set,
                    数据类型 = EDataType.Device,
                    数据偏移 = Conf.InVol.数据偏移,
                    数据内容 = Conf.InVol.Bytes.ToArray(),
                    说明 = "In-Gain:" + Conf.InVol.ToHumanString()
                };
                raiseEvent(frame);
            });
            inHpf.HpfChange += new EventHandler((sender, e) =>
            {
                // Fc, enable and type all come from inHpf and go into In1Hpf. The low-pass side of
                // inHpf is never read; Update loads it fixed at ClassXover.MAX_FC and disabled.
                Conf.In1Hpf.Fc.Value = inHpf.FcH;
                Conf.In1Hpf.En.Enabled = inHpf.EnH;
                Conf.In1Hpf.Type.Value = inHpf.TypeH;
                CFrameVele frame = new CFrameVele
                {
                    IP地址 = Conf.IPAddress,
                    发送方向 = EDir.Set,
                    数据类型 = EDataType.Device,
                    数据偏移 = Conf.In1Hpf.数据偏移,
                    数据内容 = Conf.In1Hpf.Bytes.ToArray(),
                    说明 = "In-Hpf:" + Conf.In1Hpf.ToHumanString()
                };
                raiseEvent(frame);
            });
            inEQ.ValueChange += new EventHandler((sender, e) =>
            {
                // sender is the edited band. f.Index selects the same position in Conf.InEQ.AllEQ
                // and in the active ConfMode entry.
                audio10a_sub.filterData f = sender as audio10a_sub.filterData;
                // Outside factory mode, editing a preset mode first switches to mode 4 (User). The
                // current input EQ is copied into ConfMode[4] and every band is sent, so the User
                // entry starts from the preset being edited. Only the radio buttons are checked
                // here; no Information frame carries the new mode value. Example: with Default (0)
                // active, editing band 2 copies Default's bands into ConfMode[4] and sends them
                // all, then changes band 2 in both Conf and ConfMode[4].
                if (!MainWindow.工厂模式 && Info.EQMode.Mode.Value != 4)
                {
                    inEQ.SetMenuSelectIndex(Info.EQMode.Mode.Value = 4);
                    SetMenuSelectIndex(Info.EQMode.Mode.Value);
                    // CopyModeTo copies from Conf into the User entry, the opposite direction to
                    // the call in SetMenuIndexAndSend.
                    Conf.CopyModeTo(ConfMode[Info.EQMode.Mode.Value]);
                    for (int i = 0; i < ConfMode[Info.EQMode.Mode.Value].InEQ.AllEQ.Count; i++)
                    {
                        CFrameVele _frame = new CFrameVele
                        {
                            IP地址 = Conf.IPAddress,
                            发送方向 = EDir.Set,
                            数据类型 = EDataType.Device,
                            数据偏移 = Conf.InEQ.AllEQ[i].数据偏移,
                            数据内容 = Conf.InEQ.AllEQ[i].Bytes.ToArray(),
                            说明 = string.Format("In-EQ[{0}]:{1}", i, Conf.InEQ.AllEQ[i].ToHumanString())
                        };
                        raiseEvent(_frame);
                    }
                }
                // Each edit is written to both Conf and the active mode entry, so switching away
                // and back keeps it. In factory mode the branch above is skipped, and this is how
                // a preset mode itself is changed.
                byte mode = Info.EQMode.Mode.Value;
                ConfMode[mode].InEQ.AllEQ[f.Index].Type.Value = Conf.InEQ.AllEQ[f.Index].Type.Value = (byte)f.Type;
                ConfMode[mode].InEQ.AllEQ[f.Index].Fc.Value = Conf.InEQ.AllEQ[f.Index].Fc.Value = f.Fc;
                ConfMode[mode].InEQ.AllEQ[f.Index].Gain.Value = Conf.InEQ.AllEQ[f.Index].Gain.Value = f.Gain;
                ConfMode[mode].InEQ.AllEQ[f.Index].Q.Value = Conf.InEQ.AllEQ[f.Index].Q.Value = f.Q;
                ConfMode[mode].InEQ.AllEQ[f.Index].En.Enabled = Conf.InEQ.AllEQ[f.Index].En.Enabled = f.En;
                CFrameVele frame = new CFrameVele
                {
                    IP地址 = Conf.IPAddress,
                    发送方向 = EDir.Set,
                    数据类型 = EDataType.Device,
                    数据偏移 = Conf.InEQ.AllEQ[f.Index].数据偏移,
                    数据内容 = Conf.InEQ.AllEQ[f.Index].Bytes.ToArray(),
                    说明 = string.Format("In-EQ[{0}]:{1}", f.Index, Conf.InEQ.AllEQ[f.Index].ToHumanString())
                };
                raiseEvent(frame);
            });
            inLimiter.ValueChange += new EventHandler((sender, e) =>
            {
                // The five limiter fields are copied from the panel together and sent as one
                // block.
                Conf.InLimiter.Threshole.Value = inLimiter.Thr;
                Conf.InLimiter.Release.Value = inLimiter.Rel;
                Conf.InLimiter.Attack.Value = inLimiter.Att;
                Conf.InLimiter.Ratio.Value = inLimiter.Rat;
                Conf.InLimiter.En.Enabled = inLimiter.En;
                CFrameVele frame = new CFrameVele
                {
                    IP地址 = Conf.IPAddress,
                    发送方向 = EDir.Set,
                    数据类型 = EDataType.Device,
                    数据偏移 = Conf.InLimiter.数据偏移,
                    数据内容 = Conf.InLimiter.Bytes.ToArray(),
                    说明 = "In-Limiter:" + Conf.InLimiter.ToHumanString()
                };
                raiseEvent(frame);
            });
            inDelay.ValueChange += new EventHandler((sender, e) =>
            {
                // Delay time and enable share the InDelay block and go out in a single frame.
                Conf.InDelay.Ms.Value = inDelay.Value;
                Conf.InDelay.En.Enabled = inDelay.En;
                CFrameVele frame = new CFrameVele
                {
                    IP地址 = Conf.IPAddress,
                    发送方向 = EDir.Set,
                    数据类型 = EDataType.Device,
                    数据偏移 = Conf.InDelay.数据偏移,
                    数据内容 = Conf.InDelay.Bytes.ToArray(),
                    说明 = "In-Delay:" + Conf.InDelay.ToHumanString()
                };
                raiseEvent(frame);
            });

            cpOutXover.GainChange += new EventHandler((sender, e) =>
            {
                // sender is the crossover panel's channel number, which counts from the other end
                // of Conf.Out. With three outputs, channel 0 maps to Out[2] and channel 2 maps to
                // Out[0].
                int c = (int)sender;
                int i = Conf.Out.Length - 1 - c;
                Conf.Out[i].Vol.Gain.Value = cpOutXover.GainGet(c);
                Conf.Out[i].Vol.Pol_.Enabled = cpOutXover.PolGet(c);
                CFrameVele frame = new CFrameVele
                {
                    IP地址 = Conf.IPAddress,
                    发送方向 = EDir.Set,
                    数据类型 = EDataType.Device,
                    数据偏移 = Conf.Out[i].Vol.数据偏移,
                    数据内容 = Conf.Out[i].Vol.Bytes.ToArray(),
                    说明 = string.Format("Out-Gain[{0}]={1}", i, Conf.Out[i].Vol.ToHumanString())
                };
                raiseEvent(frame);
            });
            cpOutXover.HpfChange += new EventHandler((sender, e) =>
            {
                int c = (int)sender;
                int i = Conf.Out.Length - 1 - c;
                // Only Fc and type are taken from the panel; the high-pass enable flag in Conf
                // keeps its loaded value.
                Conf.Out[i].Xover.Hpf.Fc.Value = cpOutXover.FcH;
                Conf.Out[i].Xover.Hpf.Type.Value = (byte)cpOutXover.TypeH;
                CFrameVele frame = new CFrameVele
                {
                    IP地址 = Conf.IPAddress,
                    发送方向 = EDir.Set,
                    数据类型 = EDataType.Device,
                    数据偏移 = Conf.Out[i].Xover.Hpf.数据偏移,
                    数据内容 = Conf.Out[i].Xover.Hpf.Bytes.ToArray(),
                    说明 = string.Format("Out-Xover.Hpf[{0}], Fc={1}", i, Conf.Out[i].Xover.Hpf.Fc.Value)
                };
                raiseEvent(frame);
            });
            cpOutXover.LpfChange += new EventHandler((sender, e) =>
            {
                int c = (int)sender;
                int i = Conf.Out.Length - 1 - c;
                // As with the high-pass, only Fc and type are copied, and the low-pass enable flag
                // is left as it was.
                Conf.Out[i].Xover.Lpf.Fc.Value = cpOutXover.FcL;
                Conf.Out[i].Xover.Lpf.Type.Value = (byte)cpOutXover.TypeL;
                CFrameVele frame = new CFrameVele
                {
                    IP地址 = Conf.IPAddress,
                    发送方向 = EDir.Set,
                    数据类型 = EDataType.Device,
                    数据偏移 = Conf.Out[i].Xover.Lpf.数据偏移,
                    数据内容 = Conf.Out[i].Xover.Lpf.Bytes.ToArray(),
                    说明 = string.Format("Out-Xover.Lpf[{0}], Fc={1}", i, Conf.Out[i].Xover.Lpf.Fc.Value)
                };
                raiseEvent(frame);
            });
            cpOutXover.btFactory.Click += new RoutedEventHandler((sender, e) =>
            {
                // Restores one crossover channel from DefaultConf. Gain, polarity and both filters
                // are copied and pushed back into the panel under the panel's own channel number.
                // They are then sent as three frames (low-pass, high-pass, gain), because each
                // frame carries a single block at its own offset.
                int i = Conf.Out.Length - 1 - cpOutXover.ChannelIndex;
                DefaultConf.Out[i].Vol.CopyTo(Conf.Out[i].Vol);
                DefaultConf.Out[i].Xover.CopyTo(Conf.Out[i].Xover);
                cpOutXover.GainSet(cpOutXover.ChannelIndex, Conf.Out[i].Vol.Gain.Value);
                cpOutXover.PolSet(cpOutXover.ChannelIndex, Conf.Out[i].Vol.Pol_.Enabled);
                cpOutXover.UpdateCh(cpOutXover.ChannelIndex, Conf.Out[i].Xover.Lpf.Fc.Value, Conf.Out[i].Xover.Lpf.Type.Value, Conf.Out[i].Xover.Lpf.En.Enabled, Conf.Out[i].Xover.Hpf.Fc.Value, Conf.Out[i].Xover.Hpf.Type.Value, Conf.Out[i].Xover.Hpf.En.Enabled);
                raiseEvent(new CFrameVele
                {
                    IP地址 = Conf.IPAddress,
                    发送方向 = EDir.Set,
                    数据类型 = EDataType.Device,
                    数据偏移 = Conf.Out[i].Xover.Lpf.数据偏移,
                    数据内容 = Conf.Out[i].Xover.Lpf.Bytes.ToArray(),
                    说明 = string.Format("Out-Xover.Lpf[{0}], Fc={1}", i, Conf.Out[i].Xover.Lpf.Fc.Value)
                });
                raiseEvent(new CFrameVele
                {
                    IP地址 = Conf.IPAddress,
                    发送方向 = EDir.Set,
                    数据类型 = EDataType.Device,
                    数据偏移 = Conf.Out[i].Xover.Hpf.数据偏移,
                    数据内容 = Conf.Out[i].Xover.Hpf.Bytes.ToArray(),
                    说明 = string.Format("Out-Xover.Hpf[{0}], Fc={1}", i, Conf.Out[i].Xover.Hpf.Fc.Value)
                });
                raiseEvent(new CFrameVele
                {
                    IP地址 = Conf.IPAddress,
                    发送方向 = EDir.Set,
                    数据类型 = EDataType.Device,
                    数据偏移 = Conf.Out[i].Vol.数据偏移,
                    数据内容 = Conf.Out[i].Vol.Bytes.ToArray(),
                    说明 = string.Format("Out-Gain[{0}]={1}", i, Conf.Out[i].Vol.ToHumanString())
                });
            });

            cpOutEQHigh.ValueChange += new EventHandler((sender, e) =>
            {
                audio10a_sub.filterData f = sender as audio10a_sub.filterData;
                // Each output EQ panel is tied to one output by a CConfLine612 index constant. The
                // crossover panel differs: it passes its channel in sender.
                int i = CConfLine612.高;
                Conf.Out[i].EQ.AllEQ[f.Index].Type.Value = (byte)f.Type;
                Conf.Out[i].EQ.AllEQ[f.Index].Fc.Value = f.Fc;
                Conf.Out[i].EQ.AllEQ[f.Index].Gain.Value = f.Gain;
                Conf.Out[i].EQ.AllEQ[f.Index].Q.Value = f.Q;
                Conf.Out[i].EQ.AllEQ[f.Index].En.Enabled = f.En;
                CFrameVele frame = new CFrameVele
                {
                    IP地址 = Conf.IPAddress,
                    发送方向 = EDir.Set,
                    数据类型 = EDataType.Device,
                    数据偏移 = Conf.Out[i].EQ.AllEQ[f.Index].数据偏移,
                    数据内容 = Conf.Out[i].EQ.AllEQ[f.Index].Bytes.ToArray(),
                    说明 = "Out-EQ.High=" + Conf.Out[i].EQ.AllEQ[f.Index].ToHumanString()
                };
                raiseEvent(frame);
            });
            cpOutEQMid.ValueChange += new EventHandler((sender, e) =>
            {
                audio10a_sub.filterData f = sender as audio10a_sub.filterData;
                int i = CConfLine612.中;
                Conf.Out[i].EQ.AllEQ[f.Index].Type.Value = (byte)f.Type;
                Conf.Out[i].EQ.AllEQ[f.Index].Fc.Value = f.Fc;
                Conf.Out[i].EQ.AllEQ[f.Index].Gain.Value = f.Gain;
                Conf.Out[i].EQ.AllEQ[f.Index].Q.Value = f.Q;
                Conf.Out[i].EQ.AllEQ[f.Index].En.Enabled = f.En;
                CFrameVele frame = new CFrameVele
                {
                    IP地址 = Conf.IPAddress,
                    发送方向 = EDir.Set,
                    数据类型 = EDataType.Device,
                    数据偏移 = Conf.Out[i].EQ.AllEQ[f.Index].数据偏移,
                    数据内容 = Conf.Out[i].EQ.AllEQ[f.Index].Bytes.ToArray(),
                    说明 = "Out-EQ.Mid=" + Conf.Out[i].EQ.AllEQ[f.Index].ToHumanString()
                };
                raiseEvent(frame);
            });
            cpOutEQLow.ValueChange += new EventHandler((sender, e) =>
            {
                audio10a_sub.filterData f = sender as audio10a_sub.filterData;
                int i = CConfLine612.低;
                Conf.Out[i].EQ.AllEQ[f.Index].Type.Value = (byte)f.Type;
                Conf.Out[i].EQ.AllEQ[f.Index].Fc.Value = f.Fc;
                Conf.Out[i].EQ.AllEQ[f.Index].Gain.Value = f.Gain;
                Conf.Out[i].EQ.AllEQ[f.Index].Q.Value = f.Q;
                Conf.Out[i].EQ.AllEQ[f.Index].En.Enabled = f.En;
                CFrameVele frame = new CFrameVele
                {
                    IP地址 = Conf.IPAddress,
                    发送方向 = EDir.Set,
                    数据类型 = EDataType.Device,
                    数据偏移 = Conf.Out[i].EQ.AllEQ[f.Index].数据偏移,
                    数据内容 = Conf.Out[i].EQ.AllEQ[f.Index].Bytes.ToArray(),
                    说明 = "Out-EQ.Low=" + Conf.Out[i].EQ.AllEQ[f.Index].ToHumanString()
                };
                raiseEvent(frame);
            });
            cpOutLimitHigh.ValueChange += new EventHandler((sender, e) =>
            {
                int i = CConfLine612.高;
                // The values are read from cPLimiters[i] rather than from sender. Init fills that
                // list so that position i is this same panel.
                Conf.Out[i].Limiter.Threshole.Value = cPLimiters[i].Thr;
                Conf.Out[i].Limiter.Release.Value = cPLimiters[i].Rel;
                Conf.Out[i].Limiter.Attack.Value = cPLimiters[i].Att;
                Conf.Out[i].Limiter.Ratio.Value = cPLimiters[i].Rat;
                Conf.Out[i].Limiter.En.Enabled = cPLimiters[i].En;
                CFrameVele frame = new CFrameVele
                {
                    IP地址 = Conf.IPAddress,
                    发送方向 = EDir.Set,
                    数据类型 = EDataType.Device,
                    数据偏移 = Conf.Out[i].Limiter.数据偏移,
                    数据内容 = Conf.Out[i].Limiter.Bytes.ToArray(),
                    说明 = "Out-Limiter.High=" + Conf.Out[i].Limiter.ToHumanString()
                };
                raiseEvent(frame);
            });
            cpOutLimitMid.ValueChange += new EventHandler((sender, e) =>
            {
                int i = CConfLine612.中;
                Conf.Out[i].Limiter.Threshole.Value = cPLimiters[i].Thr;
                Conf.Out[i].Limiter.Release.Value = cPLimiters[i].Rel;
                Conf.Out[i].Limiter.Attack.Value = cPLimiters[i].Att;
                Conf.Out[i].Limiter.Ratio.Value = cPLimiters[i].Rat;
                Conf.Out[i].Limiter.En.Enabled = cPLimiters[i].En;
                CFrameVele frame = new CFrameVele
                {
                    IP地址 = Conf.IPAddress,
                    发送方向 = EDir.Set,
                    数据类型 = EDataType.Device,
                    数据偏移 = Conf.Out[i].Limiter.数据偏移,
                    数据内容 = Conf.Out[i].Limiter.Bytes.ToArray(),
                    说明 = "Out-Limiter.Mid=" + Conf.Out[i].Limiter.ToHumanString()
                };
                raiseEvent(frame);
            });
            cpOutLimitLow.ValueChange += new EventHandler((sender, e) =>
            {
                int i = CConfLine612.低;
                Conf.Out[i].Limiter.Threshole.Value = cPLimiters[i].Thr;
                Conf.Out[i].Limiter.Release.Value = cPLimiters[i].Rel;
                Conf.Out[i].Limiter.Attack.Value = cPLimiters[i].Att;
                Conf.Out[i].Limiter.Ratio.Value = cPLimiters[i].Rat;
                Conf.Out[i].Limiter.En.Enabled = cPLimiters[i].En;
                CFrameVele frame = new CFrameVele
                {
                    IP地址 = Conf.IPAddress,
                    发送方向 = EDir.Set,
                    数据类型 = EDataType.Device,
                    数据偏移 = Conf.Out[i].Limiter.数据偏移,
                    数据内容 = Conf.Out[i].Limiter.Bytes.ToArray(),
                    说明 = "Out-Limiter.Low=" + Conf.Out[i].Limiter.ToHumanString()
                };
                raiseEvent(frame);
            });
            cpOutLimitHigh.btFactory.Click += new RoutedEventHandler((sender, e) =>
            {
                int i = CConfLine612.高;
                // Copies the default limiter block into Conf, writes it into the panel, then sends
                // it. Release and attack are cast to int only for the panel, so any fraction is
                // lost from the display while Conf keeps the full value.
                DefaultConf.Out[i].Limiter.CopyTo(Conf.Out[i].Limiter);
                cPLimiters[i].Thr = Conf.Out[i].Limiter.Threshole.Value;
                cPLimiters[i].Rel = (int)Conf.Out[i].Limiter.Release.Value;
                cPLimiters[i].Att = (int)Conf.Out[i].Limiter.Attack.Value;
                cPLimiters[i].Rat = Conf.Out[i].Limiter.Ratio.Value;
                cPLimiters[i].En = Conf.Out[i].Limiter.En.Enabled;
                CFrameVele frame = new CFrameVele
                {
                    IP地址 = Conf.IPAddress,
                    发送方向 = EDir.Set,
                    数据类型 = EDataType.Device,
                    数据偏移 = Conf.Out[i].Limiter.数据偏移,
                    数据内容 = Conf.Out[i].Limiter.Bytes.ToArray(),
                    说明 = "Out-Limiter.High=" + Conf.Out[i].Limiter.ToHumanString()
                };
                raiseEvent(frame);
            });
            cpOutLimitMid.btFactory.Click += new RoutedEventHandler((sender, e) =>
            {
                int i = CConfLine612.中;
                DefaultConf.Out[i].Limiter.CopyTo(Conf.Out[i].Limiter);
                cPLimiters[i].Thr = Conf.Out[i].Limiter.Threshole.Value;
                cPLimiters[i].Rel = (int)Conf.Out[i].Limiter.Release.Value;
                cPLimiters[i].Att = (int)Conf.Out[i].Limiter.Attack.Value;
                cPLimiters[i].Rat = Conf.Out[i].Limiter.Ratio.Value;
                cPLimiters[i].En = Conf.Out[i].Limiter.En.Enabled;
                CFrameVele frame = new CFrameVele
                {
                    IP地址 = Conf.IPAddress,
                    发送方向 = EDir.Set,
                    数据类型 = EDataType.Device,
                    数据偏移 = Conf.Out[i].Limiter.数据偏移,
                    数据内容 = Conf.Out[i].Limiter.Bytes.ToArray(),
                    说明 = "Out-Limiter.Middle=" + Conf.Out[i].Limiter.ToHumanString()
                };
                raiseEvent(frame);
            });
            cpOutLimitLow.btFactory.Click += new RoutedEventHandler((sender, e) =>
            {
                int i = CConfLine612.低;
                DefaultConf.Out[i].Limiter.CopyTo(Conf.Out[i].Limiter);
                cPLimiters[i].Thr = Conf.Out[i].Limiter.Threshole.Value;
                cPLimiters[i].Rel = (int)Conf.Out[i].Limiter.Release.Value;
                cPLimiters[i].Att = (int)Conf.Out[i].Limiter.Attack.Value;
                cPLimiters[i].Rat = Conf.Out[i].Limiter.Ratio.Value;
                cPLimiters[i].En = Conf.Out[i].Limiter.En.Enabled;
                CFrameVele frame = new CFrameVele
                {
                    IP地址 = Conf.IPAddress,
                    发送方向 = EDir.Set,
                    数据类型 = EDataType.Device,
                    数据偏移 = Conf.Out[i].Limiter.数据偏移,
                    数据内容 = Conf.Out[i].Limiter.Bytes.ToArray(),
                    说明 = "Out-Limiter.Low=" + Conf.Out[i].Limiter.ToHumanString()
                };
                raiseEvent(frame);
            });

            cpOutDelayHigh.ValueChange += new EventHandler((sender, e) =>
            {
                int i = CConfLine612.高;
                // These older delay panels and the CPDelayNew panels below both write the same
                // Conf.Out[i].Delay block. Whichever panel was edited last sets what the device
                // receives.
                Conf.Out[i].Delay.Ms.Value = cPDelays[i].Value;
                Conf.Out[i].Delay.En.Enabled = cPDelays[i].En;
                CFrameVele frame = new CFrameVele
                {
                    IP地址 = Conf.IPAddress,
                    发送方向 = EDir.Set,
                    数据类型 = EDataType.Device,
                    数据偏移 = Conf.Out[i].Delay.数据偏移,
                    数据内容 = Conf.Out[i].Delay.Bytes.ToArray(),
                    说明 = "Out-Delay.High=" + Conf.Out[i].Delay.ToHumanString()
                };
                raiseEvent(frame);
            });
            cpOutDelayMid.ValueChange += new EventHandler((sender, e) =>
            {
                int i = CConfLine612.中;
                Conf.Out[i].Delay.Ms.Value = cPDelays[i].Value;
                Conf.Out[i].Delay.En.Enabled = cPDelays[i].En;
                CFrameVele frame = new CFrameVele
                {
                    IP地址 = Conf.IPAddress,
                    发送方向 = EDir.Set,
                    数据类型 = EDataType.Device,
                    数据偏移 = Conf.Out[i].Delay.数据偏移,
                    数据内容 = Conf.Out[i].Delay.Bytes.ToArray(),
                    说明 = "Out-Delay.Mid=" + Conf.Out[i].Delay.ToHumanString()
                };
                raiseEvent(frame);
            });
            cpOutDelayLow.ValueChange += new EventHandler((sender, e) =>
            {
                int i = CConfLine612.低;
                Conf.Out[i].Delay.Ms.Value = cPDelays[i].Value;
                Conf.Out[i].Delay.En.Enabled = cPDelays[i].En;
                CFrameVele frame = new CFrameVele
                {
                    IP地址 = Conf.IPAddress,
                    发送方向 = EDir.Set,
                    数据类型 = EDataType.Device,
                    数据偏移 = Conf.Out[i].Delay.数据偏移,
                    数据内容 = Conf.Out[i].Delay.Bytes.ToArray(),
                    说明 = "Out-Delay.Low=" + Conf.Out[i].Delay.ToHumanString()
                };
                raiseEvent(frame);
            });

            cpOutDelayHighNew.ValueChange += new EventHandler((sender, e) =>
            {
                int i = CConfLine612.高;
                Conf.Out[i].Delay.Ms.Value = cPDelaysNew[i].Value;
                Conf.Out[i].Delay.En.Enabled = cPDelaysNew[i].En;
                CFrameVele frame = new CFrameVele
                {
                    IP地址 = Conf.IPAddress,
                    发送方向 = EDir.Set,
                    数据类型 = EDataType.Device,
                    数据偏移 = Conf.Out[i].Delay.数据偏移,
                    数据内容 = Conf.Out[i].Delay.Bytes.ToArray(),
                    说明 = "Out-Delay.High=" + Conf.Out[i].Delay.ToHumanString()
                };
                raiseEvent(frame);
            });
            cpOutDelayMidNew.ValueChange += new EventHandler((sender, e) =>
            {
                int i = CConfLine612.中;
                Conf.Out[i].Delay.Ms.Value = cPDelaysNew[i].Value;
                Conf.Out[i].Delay.En.Enabled = cPDelaysNew[i].En;
                CFrameVele frame = new CFrameVele
                {
                    IP地址 = Conf.IPAddress,
                    发送方向 = EDir.Set,
                    数据类型 = EDataType.Device,
                    数据偏移 = Conf.Out[i].Delay.数据偏移,
                    数据内容 = Conf.Out[i].Delay.Bytes.ToArray(),
                    说明 = "Out-Delay.Mid=" + Conf.Out[i].Delay.ToHumanString()
                };
                raiseEvent(frame);
            });
            cpOutDelayLowNew.ValueChange += new EventHandler((sender, e) =>
            {
                int i = CConfLine612.低;
                Conf.Out[i].Delay.Ms.Value = cPDelaysNew[i].Value;
                Conf.Out[i].Delay.En.Enabled = cPDelaysNew[i].En;
                CFrameVele frame = new CFrameVele
                {
                    IP地址 = Conf.IPAddress,
                    发送方向 = EDir.Set,
                    数据类型 = EDataType.Device,
                    数据偏移 = Conf.Out[i].Delay.数据偏移,
                    数据内容 = Conf.Out[i].Delay.Bytes.ToArray(),
                    说明 = "Out-Delay.Low=" + Conf.Out[i].Delay.ToHumanString()
                };
                raiseEvent(frame);
            });

            monitoring.cbSub.Click += new RoutedEventHandler((sender, e) =>
            {
                // Output 2 is the one the sub checkbox mutes. Mute lives in the Vol block, so the
                // whole Vol block is sent, gain and polarity included.
                int i = 2;
                Conf.Out[i].Vol.Mute.Enabled = monitoring.cbSub.IsChecked == true;
                CFrameVele frame = new CFrameVele
                {
                    IP地址 = Conf.IPAddress,
                    发送方向 = EDir.Set,
                    数据类型 = EDataType.Device,
                    数据偏移 = Conf.Out[i].Vol.数据偏移,
                    数据内容 = Conf.Out[i].Vol.Bytes.ToArray(),
                    说明 = "Out-Gain.Low=" + Conf.Out[i].Vol.ToHumanString()
                };
                raiseEvent(frame);
            });
            monitoring.cbSat.Click += new RoutedEventHandler((sender, e) =>
            {
                // The sat checkbox mutes outputs 0 and 1 together and sends one Vol frame for
                // each. Update shows its state from Out[0] only.
                for (int i = 0; i < 2; i++)
                {
                    Conf.Out[i].Vol.Mute.Enabled = monitoring.cbSat.IsChecked == true;
                    CFrameVele frame = new CFrameVele
                    {
                        IP地址 = Conf.IPAddress,
                        发送方向 = EDir.Set,
                        数据类型 = EDataType.Device,
                        数据偏移 = Conf.Out[i].Vol.数据偏移,
                        数据内容 = Conf.Out[i].Vol.Bytes.ToArray(),
                        说明 = string.Format("Out-Gain[{0}]={1}", i, Conf.Out[i].Vol.ToHumanString())
                    };
                    raiseEvent(frame);
                }
            });

            // Picking a mode from the EQ panel's own menu syncs the left radio buttons and sends
            // the mode. Unlike the left buttons, it does this even when that mode is already
            // active.
            foreach (var item in inEQ.menuMode.Items)
            {
                (item as MenuItem).Click += new RoutedEventHandler((sender, e) =>
                {
                    int index = inEQ.menuMode.Items.IndexOf(sender as MenuItem);
                    inEQ.SetMenuSelectIndex(index);
                    SetMenuSelectIndex(index);
                    SetMenuIndexAndSend(index);
                });
            }
        }
        /// <summary>
        /// Writes the mode number into Info, sends the EQMode Information block, then loads
        /// ConfMode[index] into Conf and refreshes the input EQ panel. Only the mode frame is sent,
        /// not the chosen mode's band values. The byte cast keeps the low eight bits, which leaves
        /// the menu indexes 0 to 4 unchanged.
        /// </summary>
        private void SetMenuIndexAndSend(int index)
        {
            /*写入指示*/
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
            ConfMode[index].CopyModeTo(Conf);
            UpdateMode();
        }
        /// <summary>
        /// Only checks the radio button. Setting IsChecked from code does not raise Click, so no
        /// frame is sent.
        /// </summary>
        private void SetMenuSelectIndex(int index)
        {
            MenuLeft[index].IsChecked = true;
        }
        /// <summary>
        /// The lock flag is stored in cpFrame. The setter also switches the view to cpFrame, so
        /// every change of lock state shows the main panel with the matching lock images.
        /// </summary>
        bool OutputLock
        {
            get
            {
                return cpFrame.OutputLock;
            }
            set
            {
                cpFrame.OutputLock = value;
                showCon(cpFrame);
            }
        }
        /// <summary>
        /// conf[0] becomes Conf, conf[1] becomes DefaultConf, and the remaining entries become
        /// ConfMode. The list holds the same objects as the array, in the same order.
        /// </summary>
        public void Init(IUCDevice dev, CConfLine612[] conf, CDeviceInfo info)
        {
            monitoring.InitPng(info.DeviceType, info.DeviceTypeExtand);
            Device = dev;
            Conf = conf.First();
            DefaultConf = conf[1];
            ConfMode = new List<CConfLine612>(conf);
            ConfMode.RemoveRange(0, 2);
            Info = info;
            // The device's address overrides whatever IP the stored Conf carried, and every frame
            // uses Conf.IPAddress.
            tbIp.Text = Conf.IPAddress = dev.DeviceAddress;
            tbType.Text = info.ProductText;
            // An empty product text hides the IP label and value as well.
            if (string.IsNullOrEmpty(info.ProductText))
            {
                tbIp.Visibility = ip.Visibility = Visibility.Hidden;
            }
            // The output view starts locked unless the password saved in Conf hashes to the
            // configured control password. The device password overlay always starts hidden, and
            // both password boxes are emptied.
            OutputLock = CCrypto.ToMD5(Conf.XoverPassword) != CConfig.Config.W612ControlPassword;
            bdDevicePwdInput.Visibility = Visibility.Hidden;
            riDevicePwdInput.pwdInput.Password = cpFrame.pwd.Password = "";
            #region init myif
            // Lists in High, Mid, Low order. Update and the limiter and delay handlers index them
            // with the same number they use for Conf.Out.
            cPPeqs = new List<CPPeq>() { cpOutEQHigh, cpOutEQMid, cpOutEQLow };
            cPLimiters = new List<CPLimiter> { cpOutLimitHigh, cpOutLimitMid, cpOutLimitLow };
            cPDelays = new List<CPDelay> { cpOutDelayHigh, cpOutDelayMid, cpOutDelayLow };
            cPDelaysNew = new List<CPDelayNew> { cpOutDelayHighNew, cpOutDelayMidNew, cpOutDelayLowNew };
            tabMain.SelectedIndex = 0;
            for (int i = 0; i < cPPeqs.Count; i++)
            {
                // Each output EQ panel shows as many filter bands as its output has.
                cPPeqs[i].ShowFilter = Conf.Out[i].EQ.AllEQ.Count;
            }
            #endregion
            // Update needs the panel lists built above. ShowFileList then refreshes the preset
            // list from tbDir.
            Update();
            ShowFileList();
            // Device types differ only in the captions of the five mode buttons. The button order,
            // and so the mode numbers, stay the same.
            if (info.DeviceTypeExtand == EDeviceTypeExtand.BW806A || info.DeviceTypeExtand == EDeviceTypeExtand.BC17_18A)
            {
                rbEQModeDefault.Content = "Original";
                rbEQModeDefaultChild.Text = "";
                rbEQModeMusic.Content = "Live";
                rbEQModeMusicChild.Text = "";
                rbEQModeDance.Content = "Vocal";
                rbEQModeDanceChild.Text = "";
                rbEQModeSpeech.Content = "DJ";
                rbEQModeSpeechChild.Text = "";
                rbEQModeUser.Content = "User";
                rbEQModeUserChild.Text = "";
            }
            else if (info.DeviceTypeExtand == EDeviceTypeExtand.ACS1500MKII)
            {
                rbEQModeDefault.Content = "DEFAULT";
                rbEQModeDefaultChild.Text = "";
                rbEQModeMusic.Content = "MUSIC";
                rbEQModeMusicChild.Text = "";
                rbEQModeDance.Content = "DANCE";
                rbEQModeDanceChild.Text = "";
                rbEQModeSpeech.Content = "SPEECH";
                rbEQModeSpeechChild.Text = "";
                rbEQModeUser.Content = "USER";
                rbEQModeUserChild.Text = "";
            }
            else
            {
                rbEQModeDefault.Content = "HFC2";
                rbEQModeDefaultChild.Text = "";
                rbEQModeMusic.Content = "HFC1";
                rbEQModeMusicChild.Text = "";
                rbEQModeDance.Content = "FLAT";
                rbEQModeDanceChild.Text = "Line source";
                rbEQModeSpeech.Content = "FLAT";
                rbEQModeSpeechChild.Text = "Point source";
                rbEQModeUser.Content = "MONITOR";
                rbEQModeUserChild.Text = "";
            }
            // A sub-label is collapsed when its text is empty. Only the last branch above, which
            // names two FLAT variants, leaves any of them visible.
            rbEQModeDefaultChild.Visibility = string.IsNullOrEmpty(rbEQModeDefaultChild.Text) ? Visibility.Collapsed : Visibility.Visible;
            rbEQModeMusicChild.Visibility = string.IsNullOrEmpty(rbEQModeMusicChild.Text) ? Visibility.Collapsed : Visibility.Visible;
            rbEQModeDanceChild.Visibility = string.IsNullOrEmpty(rbEQModeDanceChild.Text) ? Visibility.Collapsed : Visibility.Visible;
            rbEQModeSpeechChild.Visibility = string.IsNullOrEmpty(rbEQModeSpeechChild.Text) ? Visibility.Collapsed : Visibility.Visible;
            rbEQModeUserChild.Visibility = string.IsNullOrEmpty(rbEQModeUserChild.Text) ? Visibility.Collapsed : Visibility.Visible;
            if (info.DeviceTypeExtand == EDeviceTypeExtand.BC17_18A)
            {
                // BC17_18A replaces the lock, band and crossover pictures; other types keep their
                // existing images.
                imgLine612Lock.Source = new BitmapImage(new Uri("../Resources/line612bc17.png", UriKind.Relative));
                imgLine612Unlock.Source = new BitmapImage(new Uri("../Resources/line612bc17unlock.png", UriKind.Relative));
                imgLine612LF.Source = new BitmapImage(new Uri("../Resources/line612bc17lf.png", UriKind.Relative));
                imgLine612MF.Source = new BitmapImage(new Uri("../Resources/line612bc17mf.png", UriKind.Relative));
                imgLine612HF.Source = new BitmapImage(new Uri("../Resources/line612bc17hf.png", UriKind.Relative));
                imgLine612Xover.Source = new BitmapImage(new Uri("../Resources/line612bc17xover.png", UriKind.Relative));

            }
        }

        /// <summary>
        /// Copies Conf and Info into every panel. WriteFrame.Raise is cleared during the copy and
        /// set back to true only after every step has completed.
        /// </summary>
        public void Update()
        {
            MainWindow.WriteFrame.Raise = false;
            inDelay.Value = Conf.InDelay.Ms.Value;
            inDelay.En = Conf.InDelay.En.Enabled;
            inHpf.Gain = Conf.InVol.Gain.Value;
            inHpf.Pol_ = Conf.InVol.Pol_.Enabled;
            // The input panel is a crossover control used only for its high-pass. The low-pass
            // slot is set to MAX_FC, type 0 and disabled.
            inHpf.UpdateCh((ushort)audio10a_sub.ClassXover.MAX_FC, 0, false, Conf.In1Hpf.Fc.Value, Conf.In1Hpf.Type.Value, Conf.In1Hpf.En.Enabled);

            inLimiter.Thr = Conf.InLimiter.Threshole.Value;
            inLimiter.Rel = (int)Conf.InLimiter.Release.Value;
            inLimiter.Att = (int)Conf.InLimiter.Attack.Value;
            inLimiter.Rat = Conf.InLimiter.Ratio.Value;
            inLimiter.En = Conf.InLimiter.En.Enabled;

            UpdateMode();

            // Runs once per output. The panel lists built in Init have three entries and Out[2] is
            // read below, so Conf.Out must have exactly three entries. The crossover panel again
            // gets the reversed channel number Length - 1 - i.
            for (int i = 0; i < Conf.Out.Length; i++)
            {
                cPDelays[i].Value = Conf.Out[i].Delay.Ms.Value;
                cPDelaysNew[i].Value = Conf.Out[i].Delay.Ms.Value;

                cPLimiters[i].Thr = Conf.Out[i].Limiter.Threshole.Value;
                cPLimiters[i].Rel = (int)Conf.Out[i].Limiter.Release.Value;
                cPLimiters[i].Att = (int)Conf.Out[i].Limiter.Attack.Value;
                cPLimiters[i].Rat = Conf.Out[i].Limiter.Ratio.Value;
                cPLimiters[i].En = Conf.Out[i].Limiter.En.Enabled;

                cpOutXover.GainSet(Conf.Out.Length - 1 - i, Conf.Out[i].Vol.Gain.Value);
                cpOutXover.PolSet(Conf.Out.Length - 1 - i, Conf.Out[i].Vol.Pol_.Enabled);
                cpOutXover.UpdateCh(Conf.Out.Length - 1 - i, Conf.Out[i].Xover.Lpf.Fc.Value, Conf.Out[i].Xover.Lpf.Type.Value, Conf.Out[i].Xover.Lpf.En.Enabled, Conf.Out[i].Xover.Hpf.Fc.Value, Conf.Out[i].Xover.Hpf.Type.Value, Conf.Out[i].Xover.Hpf.En.Enabled);

                cPPeqs[i].SetCh(Conf.Out[i].EQ.AllQ, Conf.Out[i].EQ.AllGain, Conf.Out[i].EQ.AllFc, Conf.Out[i].EQ.AllEn, Conf.Out[i].EQ.AllType);
            }
            // The checkboxes show Out[2] for sub and Out[0] for sat.
            monitoring.cbSub.IsChecked = Conf.Out[2].Vol.Mute.Enabled;
            monitoring.cbSat.IsChecked = Conf.Out[0].Vol.Mute.Enabled;

            // Both menus are set from the mode in Info without sending anything.
            inEQ.SetMenuSelectIndex(Info.EQMode.Mode.Value);
            SetMenuSelectIndex(Info.EQMode.Mode.Value);
            MainWindow.WriteFrame.Raise = true;
        }
        /// <summary>
        /// Refreshes only the input EQ panel from Conf, which is the part a mode change alters.
        /// </summary>
        public void UpdateMode()
        {
            inEQ.SetCh(Conf.InEQ.AllQ, Conf.InEQ.AllGain, Conf.InEQ.AllFc, Conf.InEQ.AllEn, Conf.InEQ.AllType);
        }

        /// <summary>
        /// Handles navigation from the block diagram; sender is a CCon naming the clicked block.
        /// Input blocks select a tab. Output blocks show one panel through showCon, where Ch 0
        /// picks High, Ch 1 picks Mid and any other value picks Low. Any other type, None included,
        /// returns to cpFrame.
        /// </summary>
        private void CPFrame_ValueChange(object sender, EventArgs e)
        {
            CCon c = sender as CCon;
            switch (c.T)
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
                    showCon(cpOutXover);
                    break;
                case CCon.EControl.OutEQ:
                    if (c.Ch == 0)
                    {
                        showCon(cpOutEQHigh);
                    }
                    else if (c.Ch == 1)
                    {
                        showCon(cpOutEQMid);
                    }
                    else
                    {
                        showCon(cpOutEQLow);
                    }
                    break;
                case CCon.EControl.OutLimit:
                    if (c.Ch == 0)
                    {
                        showCon(cpOutLimitHigh);
                    }
                    else if (c.Ch == 1)
                    {
                        showCon(cpOutLimitMid);
                    }
                    else
                    {
                        showCon(cpOutLimitLow);
                    }
                    break;
                case CCon.EControl.OutDelay:
                    if (c.Ch == 0)
                    {
                        showCon(cpOutDelayHigh);
                    }
                    else if (c.Ch == 1)
                    {
                        showCon(cpOutDelayMid);
                    }
                    else
                    {
                        showCon(cpOutDelayLow);
                    }
                    break;
                default:
                    showCon(cpFrame);
                    break;
            }
        }

        /// <summary>
        /// Shows only the panel passed in and hides every other. The lock and unlock pictures are
        /// visible only on cpFrame and follow OutputLock. Each band picture is visible while any of
        /// that band's EQ, limiter or delay panels is.
        /// </summary>
        private void showCon(UserControl uc)
        {
            cpFrame.Visibility = uc == cpFrame ? Visibility.Visible : Visibility.Hidden;
            if (cpFrame.Visibility == Visibility.Visible)
            {
                imgLock.Visibility = imgLine612Lock.Visibility =(OutputLock ? Visibility.Visible : Visibility.Hidden);
                imgUnlock.Visibility = imgLine612Unlock.Visibility = (OutputLock ? Visibility.Hidden : Visibility.Visible);
            }
            else
            {
                imgLine612Lock.Visibility = imgLine612Unlock.Visibility = Visibility.Hidden;
            }
            imgLine612Xover.Visibility=cpOutXover.Visibility = uc == cpOutXover ? Visibility.Visible : Visibility.Hidden;
            cpOutEQHigh.Visibility = uc == cpOutEQHigh ? Visibility.Visible : Visibility.Hidden;
            cpOutLimitHigh.Visibility = uc == cpOutLimitHigh ? Visibility.Visible : Visibility.Hidden;
            cpOutDelayHigh.Visibility = uc == cpOutDelayHigh ? Visibility.Visible : Visibility.Hidden;
            cpOutEQMid.Visibility = uc == cpOutEQMid ? Visibility.Visible : Visibility.Hidden;
            cpOutLimitMid.Visibility = uc == cpOutLimitMid ? Visibility.Visible : Visibility.Hidden;
            cpOutDelayMid.Visibility = uc == cpOutDelayMid ? Visibility.Visible : Visibility.Hidden;
            cpOutEQLow.Visibility = uc == cpOutEQLow ? Visibility.Visible : Visibility.Hidden;
            cpOutLimitLow.Visibility = uc == cpOutLimitLow ? Visibility.Visible : Visibility.Hidden;
            cpOutDelayLow.Visibility = uc == cpOutDelayLow ? Visibility.Visible : Visibility.Hidden;
            // The container of the CPDelayNew panels is shown only when cpOutDelayHighNew is the
            // panel passed in.
            cpOutDeleyNew.Visibility = uc == cpOutDelayHighNew ? Visibility.Visible : Visibility.Hidden;

            imgLine612HF.Visibility = (cpOutEQHigh.Visibility == Visibility.Visible || cpOutLimitHigh.Visibility == Visibility.Visible || cpOutDelayHigh.Visibility == Visibility.Visible) ? Visibility.Visible : Visibility.Hidden;
            imgLine612MF.Visibility = (cpOutEQMid.Visibility == Visibility.Visible || cpOutLimitMid.Visibility == Visibility.Visible || cpOutDelayMid.Visibility == Visibility.Visible) ? Visibility.Visible : Visibility.Hidden;
            imgLine612LF.Visibility = (cpOutEQLow.Visibility == Visibility.Visible || cpOutLimitLow.Visibility == Visibility.Visible || cpOutDelayLow.Visibility == Visibility.Visible) ? Visibility.Visible : Visibility.Hidden;
        }

        private void StackPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A click on the panel background acts like a None block and returns to cpFrame.
            CPFrame_ValueChange(new CCon { T = CCon.EControl.None }, null);
        }
        private void TabItem_Initialized(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// With no subscribers the frame is silently dropped. The frame itself is passed as the
        /// sender object.
        /// </summary>
        private void raiseEvent(CFrameVele frame)
        {
            if (ValueChange != null)
            {
                ValueChange(frame, Device);
            }
        }
        /// <summary>
        /// Suffix used to list, load and save preset files. btrename_Click reads it back from
        /// lbFiles.Tag, which ShowFileList sets.
        /// </summary>
        private string FileExtension
        {
            get
            {
                return ".bg6";
            }
        }
        #region Store
        private void initStore()
        {
            // The preset folder comes from the saved configuration and can be changed with btPath.
            tbDir.Text = CConfig.Config.PresetPath;
            ShowFileList();
        }
        private void btPath_Click(object sender, RoutedEventArgs e)
        {
            var d = new System.Windows.Forms.FolderBrowserDialog();
            d.Description = "Select Folder";
            // A chosen folder is saved to the config at once and the list is reloaded. Cancelling
            // leaves everything unchanged.
            if (d.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                CConfig.Config.PresetPath = d.SelectedPath;
                XUtility.CFile.SaveConfig<CConfig>(CConfig.Config);
                initStore();
            }
        }

        private void btload_Click(object sender, RoutedEventArgs e)
        {
            // Does nothing without a selection. A listed name whose file has since disappeared
            // produces a message instead of a load.
            var f = lbFiles.SelectedItem as string;
            if (String.IsNullOrEmpty(f)) { return; }
            var p = Path.Combine(tbDir.Text, f + FileExtension);
            if (!File.Exists(p))
            {
                MessageBox.Show("File Not Exists!");
                return;
            }
            // The first line loads Conf, and each following line loads ConfMode[i] in order. An
            // empty file makes First throw. A file with more lines than ConfMode entries plus one
            // indexes past the list. Fewer lines leave the remaining modes unchanged.
            var l = File.ReadLines(p).ToList();
            this.Conf.FromString(l.First());
            l.RemoveAt(0);
            for (int i = 0; i < l.Count; i++)
            {
                this.ConfMode[i].FromString(l[i]);
            }
            // After loading, mode 4 (User) is marked active and the UI is refreshed. The whole
            // Conf is then sent as one Device frame with 数据偏移 left unset; the mode itself is not
            // sent.
            this.Info.EQMode.Mode.Value = 4;
            ShowFileList(f);
            Update();
            var frame = new CFrameVele
            {
                IP地址 = Conf.IPAddress,
                发送方向 = EDir.Set,
                数据类型 = EDataType.Device,
                数据内容 = Conf.Bytes.ToArray(),
                说明 = "下载存档",
            };
            raiseEvent(frame);
            MessageBox.Show("Download Finish!");
        }

        private void btsave_Click(object sender, RoutedEventArgs e)
        {
            var sel = lbFiles.SelectedItem as string;
            // The file name defaults to the selected entry. Cancelling the input box yields an
            // empty string, which aborts the save.
            var f = Interaction.InputBox("Input a File Name:", "Save", sel).Trim();
            if (String.IsNullOrEmpty(f)) { return; }
            // ChildWindow806.SaveC runs first, outside the try block.
            ChildWindow806.SaveC(f, Conf, ConfMode.ToArray());
            try
            {
                var p = Path.Combine(tbDir.Text, f + FileExtension);
                // The layout, Conf followed by one line per mode entry, is the one btload_Click
                // reads back.
                var l = new List<string> { Conf.ToString() };
                l.AddRange(ConfMode.Select(x=>x.ToString()));
                // File.WriteAllLines overwrites an existing file of that name without asking.
                File.WriteAllLines(p, l);
                ShowFileList(f);
                MessageBox.Show("Save Finish!");
            }
            catch
            {
                MessageBox.Show("Save Fail!");
            }

        }

        private void btrename_Click(object sender, RoutedEventArgs e)
        {
            // Requires a selection. The file is looked up using the suffix stored in lbFiles.Tag.
            var i = lbFiles.SelectedIndex;
            if (i == -1) { return; }
            var n = lbFiles.SelectedItem.ToString();
            var p = Path.Combine(tbDir.Text, n + lbFiles.Tag.ToString());
            if (!File.Exists(p))
            {
                MessageBox.Show("Lose File!");
                return;
            }
            var f = Interaction.InputBox("Input New File Name:", "Rename", n).Trim();
            if (String.IsNullOrEmpty(f)) { return; }
            // File.Move throws if a file with the new name already exists, and Path.Combine if the
            // name holds invalid characters: the list then stays as it is. The list entry is
            // replaced in place rather than reloaded, so the selection index stays the same.
            try
            {
                var d = Path.Combine(tbDir.Text, f + lbFiles.Tag.ToString());
                File.Move(p, d);
            }
            catch
            {
                MessageBox.Show("Rename Fail!");
                return;
            }
            lbFiles.Items.RemoveAt(i);
            lbFiles.Items.Insert(i, f);
        }

        private void btsavedevice_Click(object sender, RoutedEventArgs e)
        {
            // PinkChange subscribers are notified first. Then a Mac-type frame with offset 3 and
            // no content is sent, and the confirmation appears as soon as raiseEvent returns.
            PinkChange?.Invoke(sender, null);
            CFrameVele frame = new CFrameVele
            {
                IP地址 = Conf.IPAddress,
                发送方向 = EDir.Set,
                数据类型 = EDataType.Mac,
                数据偏移 = 3,
            };
            raiseEvent(frame);
            MessageBox.Show("Store Finish!");
        }

        private void btrenamedevice_Click(object sender, RoutedEventArgs e)
        {
            // A cancelled or empty input changes nothing. Otherwise ProductText is updated and
            // Info.sn is sent as an Information frame at offset 62. tbType is not refreshed here.
            var f = Interaction.InputBox("输入机器名称：", "修改显示名称", Info.ProductText);
            if (!String.IsNullOrEmpty(f))
            {
                Info.ProductText = f;
                CFrameVele frame = new CFrameVele
                {
                    IP地址 = Conf.IPAddress,
                    发送方向 = EDir.Set,
                    数据类型 = EDataType.Information,
                    数据偏移 = 62,
                    数据内容 = Info.sn,
                };
                raiseEvent(frame);
                MessageBox.Show("Store Finish!");
            }
        }

        /// <summary>
        /// Rebuilds the list from the files in tbDir that carry the preset suffix. The entry equal
        /// to sel is selected; if sel is empty or matches nothing, the first entry is. A missing
        /// folder gives an empty list with nothing selected.
        /// </summary>
        public void ShowFileList(string sel = "")
        {
            var ext = FileExtension;
            lbFiles.Tag = ext;
            lbFiles.Items.Clear();
            var d = new DirectoryInfo(tbDir.Text);
            if (d.Exists)
            {
                foreach (var item in d.GetFiles("*" + ext))
                {
                    // Removes the extension from the displayed name, so "Hall.bg6" is listed as
                    // "Hall".
                    var n = item.Name.Substring(0, item.Name.Length - item.Extension.Length);
                    var i = lbFiles.Items.Add(n);
                    if (!String.IsNullOrEmpty(sel))
                    {
                        if (n.Equals(sel))
                        {
                            lbFiles.SelectedIndex = i;
                        }
                    }
                }
            }
            if (lbFiles.Items.Count > 0 && lbFiles.SelectedIndex < 0) { lbFiles.SelectedIndex = 0; }
        }
        #endregion

        private void tabMain_MouseDown(object sender, MouseButtonEventArgs e)
        {
            var p = e.GetPosition(this);
            // Builds the tab content area in this control's coordinates, below the header row
            // whose height comes from the first TabItem. Example: left margin 10, top 20, right
            // 10, bottom 10, header 30 and a 400x300 control give a rectangle from (10,50) sized
            // 380x240.
            var r = new System.Drawing.Rectangle((int)tabMain.Margin.Left, (int)(tabMain.Margin.Top + (tabMain.Items[0] as TabItem).Height), (int)(this.Width - tabMain.Margin.Left - tabMain.Margin.Right), (int)(this.Height - tabMain.Margin.Top - (tabMain.Items[0] as TabItem).Height - tabMain.Margin.Bottom));
            if (r.Contains((int)p.X, (int)p.Y))
            {
                // A mouse-down inside the content area is marked handled so it goes no further. A
                // click at (100,100) in the example is handled; one at (100,40), on the headers,
                // is not.
                e.Handled = true;
            }
        }

    }
}
