/*
 * Edits the DSP settings of one networked device: an input chain (gain, high-pass, EQ, limiter and
 * delay) and three output channels (crossover, EQ, limiter, delay and mute). Each edit in the UI
 * is written into the working CConfLine806 (Conf), and ValueChange is then raised with a
 * CFrameVele that carries the device IP and the changed block's offset and bytes; whoever handles
 * ValueChange does the sending. Init must be called before the user acts, because the handlers
 * wired in the constructor use Device, Conf, DefaultConf, ConfMode and Info, and Init is what sets
 * them. EQ modes live in ConfMode, indexed by Info.EQMode.Mode.Value. Selecting a mode copies that
 * mode's input EQ into Conf. Presets are stored as .bg8 text files and as C-source exports, and
 * the password boxes compare MD5 hashes against values held in CConfig.Config.
 */
using audio10a_sub;
using StructLibrary;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using XUtility;
using XUtility.Audio.Frame;

namespace audio485
{
    public partial class ChildWindow806 : UserControl
    {
        /// <summary>
        /// The only way data leaves this control for the device. raiseEvent invokes it with the
        /// CFrameVele as sender and Device as the event argument, so subscribers receive both the
        /// frame and the target device.
        /// </summary>
        public event EventHandler<IUCDevice> ValueChange;
        /// <summary>
        /// Raised with null arguments at the start of btsavedevice_Click, before the Mac frame is
        /// raised.
        /// </summary>
        public event EventHandler PinkChange;
        /// <summary>
        /// Working configuration, taken from element 0 of the array passed to Init. Every handler
        /// edits it and reads its block bytes, and its IPAddress addresses every frame.
        /// </summary>
        private CConfLine806 Conf { get; set; }
        /// <summary>
        /// Factory values, taken from element 1 of the Init array. It is only read, as the source
        /// for the crossover and output-limiter factory buttons.
        /// </summary>
        private CConfLine806 DefaultConf { get; set; }
        /// <summary>
        /// Per-mode configurations, taken from element 2 onward of the Init array. It is indexed by
        /// the EQ mode number, which is a position in MenuLeft, so there are five entries with
        /// indices 0 to 4.
        /// </summary>
        private List<CConfLine806> ConfMode { get; set; }
        /// <summary>
        /// Set only in Init. The frames use Device.UCDevice.DeviceTypeExtand to choose
        /// device-specific paths, and raiseEvent passes Device with each frame.
        /// </summary>
        private IUCDevice Device;
        /// <summary>
        /// Reads Device.DeviceAddress directly. Reading it before Init dereferences a null Device.
        /// </summary>
        public string IP
        {
            get { return Device.DeviceAddress; }
        }
        /// <summary>
        /// Device information. Info.EQMode.Mode.Value is the current EQ mode index, and it is
        /// shared by the mode menus, the preset loader and the input-EQ handler.
        /// </summary>
        private CDeviceInfo Info;

        /// <summary>
        /// The four control lists below are replaced in Init by lists in output-channel order (0
        /// High, 1 Mid, 2 Low). The output handlers and Update index them with the same numbers
        /// they use for Conf.Out.
        /// </summary>
        private List<CPPeq> cPPeqs = new List<CPPeq>();
        private List<CPLimiter> cPLimiters = new List<CPLimiter>();
        private List<CPDelay> cPDelays = new List<CPDelay>();
        /// <summary>
        /// Init fills this list as High, Low, Input. The handlers index it with
        /// CConfLine806.delay高, delay低 and delay入, so those constants must match that order.
        /// </summary>
        private List<CPDelayNew> cPDelaysNew = new List<CPDelayNew>();
        // 菜单 左
        private List<RadioButton> MenuLeft;
        /// <summary>
        /// The call order matters. InitializeComponent creates the named elements; init wires the
        /// menu and password handlers; initStore lists presets from the configured folder;
        /// initEvent wires the DSP controls. None of these sets Conf or Info; Init does that
        /// afterwards.
        /// </summary>
        public ChildWindow806()
        {
            InitializeComponent();
            // Must follow InitializeComponent, because every line of init touches named XAML
            // elements.
            init();
            initStore();
            initEvent();
        }
        /// <summary>
        /// Hides the input-EQ factory button, shows the factory menu panel, and attaches the
        /// handlers for the EQ mode radio buttons and for the device and control password boxes.
        /// </summary>
        private void init()
        {
            inEQ.btFactory.Visibility = Visibility.Hidden;
            spFactoryMenu.Visibility = Visibility.Visible;
            // The list order defines the mode index: Default is 0, Music 1, Dance 2, Speech 3 and
            // User 4. That index is written to Info.EQMode.Mode.Value and used to index ConfMode.
            // Index 4 is the mode that the input-EQ handler and btload_Click switch to.
            MenuLeft = new List<RadioButton>() { rbEQModeDefault, rbEQModeMusic, rbEQModeDance, rbEQModeSpeech, rbEQModeUser };
            foreach (RadioButton rb in MenuLeft)
            {
                rb.Click += (sender, e) =>
                {
                    RadioButton rbc = sender as RadioButton;
                    int index = MenuLeft.IndexOf(rbc);
                    // Clicking the mode that is already active sends nothing and leaves Conf
                    // untouched.
                    if (Info.EQMode.Mode.Value != index)
                    {
                        // The inEQ menu is moved first so both menus agree. SetMenuIndexAndSend
                        // then stores the mode, raises the Information frame and loads that mode's
                        // EQ into Conf.
                        inEQ.SetMenuSelectIndex(index);
                        SetMenuIndexAndSend(index);
                    }
                };
            }
            // The typed text is copied into Conf.DevicePassword whether or not it matches. The
            // overlay is hidden only when its MD5 hash equals CConfig.Config.W612DevicePassword,
            // and a wrong entry gives no message.
            riDevicePwdInput.btUnlock.Click += (sender, e) =>
            {
                // 确认密码正确，允许控制内容
                Conf.DevicePassword = riDevicePwdInput.pwdInput.Password;
                if (CConfig.Config.W612DevicePassword == XUtility.CCrypto.ToMD5(Conf.DevicePassword))
                {
                    bdDevicePwdInput.Visibility = Visibility.Hidden;
                }
            };
            // Pressing Return in the box does the same as the unlock button. On a match, focus is
            // put back in the box before the overlay is hidden.
            riDevicePwdInput.pwdInput.PreviewKeyUp += (sender, e) =>
            {
                if (e.Key == System.Windows.Input.Key.Return)
                {
                    Conf.DevicePassword = riDevicePwdInput.pwdInput.Password;
                    if (CConfig.Config.W612DevicePassword == XUtility.CCrypto.ToMD5(Conf.DevicePassword))
                    {
                        riDevicePwdInput.pwdInput.Focus();
                        bdDevicePwdInput.Visibility = Visibility.Hidden;
                    }
                }

            };
            // Runs on every keystroke. Once the typed hash equals W612ControlPassword, the
            // OutputLock setter clears the lock and refreshes the frame view. A mismatch never
            // sets the lock again here; only Init sets it to true.
            cpFrame.pwd.PasswordChanged += (sender, e) =>
            {
                Conf.XoverPassword = cpFrame.pwd.Password;
                if (CCrypto.ToMD5(Conf.XoverPassword) == CConfig.Config.W612ControlPassword)
                {
                    OutputLock = false;
                }
            };

            // Hides the control and leaves its fields and configuration as they are.
            imgClose.MouseDown += (sender, e) =>
            {
                if (e.LeftButton == MouseButtonState.Pressed) // 检查是否按下了鼠标左键
                {
                    this.Visibility = Visibility.Hidden;
                }
            };

            // Gives live feedback: the box turns red while the MD5 of its text differs from the
            // stored device password hash, and white when they match.
            tbCurentDevicePassword.PasswordChanged += (sender, e) =>
            {
                string cur = CConfig.Config.W612DevicePassword;
                PasswordBox pb = sender as PasswordBox;
                string pwd = CCrypto.ToMD5(pb.Password);
                if (pwd != cur)
                {
                    pb.Background = Brushes.Red;
                }
                else
                {
                    pb.Background = Brushes.White;
                }
            };
            // The only check on a new password is that it is not empty.
            tbNewDevicePassword.PasswordChanged += (sender, e) =>
            {
                PasswordBox pb = sender as PasswordBox;
                string pwd = pb.Password;
                if (string.IsNullOrEmpty(pwd))
                {
                    pb.Background = Brushes.Red;
                }
                else
                {
                    pb.Background = Brushes.White;
                }
            };
            // Compares against the new-password text at the moment the confirm box changes.
            // Editing the new box afterwards does not recolour this box.
            tbConfirmDevicePassword.PasswordChanged += (sender, e) =>
            {
                string newpwd = tbNewDevicePassword.Password;
                PasswordBox pb = sender as PasswordBox;
                string confirm = pb.Password;
                if (newpwd != confirm)
                {
                    pb.Background = Brushes.Red;
                }
                else
                {
                    pb.Background = Brushes.White;
                }
            };
            // Saving needs three things: the hash of the current text must match the stored hash,
            // the two new hashes must agree, and e3 must be non-empty. If any check fails, nothing
            // happens and no message is shown.
            btApplyDevicePassword.Click += (sender, e) =>
            {
                string cur = CConfig.Config.W612DevicePassword;
                string e1 = CCrypto.ToMD5(tbCurentDevicePassword.Password);
                string e2 = CCrypto.ToMD5(tbNewDevicePassword.Password);
                string e3 = CCrypto.ToMD5(tbConfirmDevicePassword.Password);
                bool cansave = cur == e1 && e2 == e3 && !string.IsNullOrEmpty(e3);
                if (cansave)
                {
                    // Only the hash is stored. CFile.SaveConfig writes the whole CConfig.Config,
                    // so any other pending config changes are persisted at the same time.
                    CConfig.Config.W612DevicePassword = e3;
                    CFile.SaveConfig(CConfig.Config);
                    System.Windows.Forms.MessageBox.Show("Succed!");
                    // Clear raises PasswordChanged on each box, and those handlers may colour the
                    // boxes red (an empty new password always does). Setting the backgrounds to
                    // white after the clears is what leaves the boxes neutral.
                    tbCurentDevicePassword.Clear();
                    tbNewDevicePassword.Clear();
                    tbConfirmDevicePassword.Clear();
                    tbCurentDevicePassword.Background = Brushes.White;
                    tbNewDevicePassword.Background = Brushes.White;
                    tbConfirmDevicePassword.Background = Brushes.White;
                }
            };
            // Same feedback as the device password, checked against W612ControlPassword. That hash
            // is also what unlocks the output frame through cpFrame.pwd.
            tbCurentControlPassword.PasswordChanged += (sender, e) =>
            {
                string cur = CConfig.Config.W612ControlPassword;
                PasswordBox pb = sender as PasswordBox;
                string pwd = CCrypto.ToMD5(pb.Password);
                if (pwd != cur)
                {
                    pb.Background = Brushes.Red;
                }
                else
                {
                    pb.Background = Brushes.White;
                }
            };
            // Red only while the new control password is empty.
            tbNewControlPassword.PasswordChanged += (sender, e) =>
            {
                PasswordBox pb = sender as PasswordBox;
                string pwd = pb.Password;
                if (string.IsNullOrEmpty(pwd))
                {
                    pb.Background = Brushes.Red;
                }
                else
                {
                    pb.Background = Brushes.White;
                }
            };
            // Red while the confirm text differs from the new text at the time confirm changed.
            tbConfirmControlPassword.PasswordChanged += (sender, e) =>
            {
                string newpwd = tbNewControlPassword.Password;
                PasswordBox pb = sender as PasswordBox;
                string confirm = pb.Password;
                if (newpwd != confirm)
                {
                    pb.Background = Brushes.Red;
                }
                else
                {
                    pb.Background = Brushes.White;
                }
            };
            // Same checks as the device password apply. Changing the stored hash here does not
            // change OutputLock for the current session; Init re-evaluates it.
            btApplyControlPassword.Click += (sender, e) =>
            {
                string cur = CConfig.Config.W612ControlPassword;
                string e1 = CCrypto.ToMD5(tbCurentControlPassword.Password);
                string e2 = CCrypto.ToMD5(tbNewControlPassword.Password);
                string e3 = CCrypto.ToMD5(tbConfirmControlPassword.Password);
                bool cansave = cur == e1 && e2 == e3 && !string.IsNullOrEmpty(e3);
                if (cansave)
                {
                    CConfig.Config.W612ControlPassword = e3;
                    CFile.SaveConfig(CConfig.Config);
                    System.Windows.Forms.MessageBox.Show("Succed!");
                    tbCurentControlPassword.Clear();
                    tbNewControlPassword.Clear();
                    tbConfirmControlPassword.Clear();
                    tbCurentControlPassword.Background = Brushes.White;
                    tbNewControlPassword.Background = Brushes.White;
                    tbConfirmControlPassword.Background = Brushes.White;
                }
            };
        }
        /// <summary>
        /// tbDir.Text must be set before ShowFileList runs, because ShowFileList enumerates
        /// whatever folder the text names.
        /// </summary>
        private void initStore()
        {
            tbDir.Text = CConfig.Config.PresetPath;
            ShowFileList();
        }
        /// <summary>
        /// On OK the chosen folder is saved to the config file and the list is rebuilt. On cancel
        /// both the path and the list stay as they were.
        /// </summary>
        private void btPath_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();
            dialog.Description = "Select Folder";
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                CConfig.Config.PresetPath = dialog.SelectedPath;
                CFile.SaveConfig(CConfig.Config);
                initStore();
            }
        }
        /// <summary>
        /// Reads a preset written by btsave_Click. The first line goes to Conf and each later line
        /// goes to ConfMode[i] in order. Fewer lines leave the remaining modes unchanged, while
        /// more mode lines than ConfMode holds end in an index exception.
        /// </summary>
        private void btload_Click(object sender, RoutedEventArgs e)
        {
            string name = lbFiles.SelectedItem?.ToString();
            if (string.IsNullOrEmpty(name))
            {
                return;
            }
            string path = Path.Combine(tbDir.Text, name + FileExtension);
            if (!File.Exists(path))
            {
                MessageBox.Show("File Not Exists!");
                return;
            }
            // An empty file makes First() throw, because there is no Conf line.
            List<string> lines = File.ReadLines(path).ToList();
            Conf.FromString(lines.First());
            lines.RemoveAt(0);
            for (int i = 0; i < lines.Count; i++)
            {
                ConfMode[i].FromString(lines[i]);
            }
            // The loaded preset always lands in mode 4. This is set only locally; the frame below
            // carries Conf bytes, and no Information frame for the mode is raised.
            Info.EQMode.Mode.Value = 4;
            ShowFileList(name);
            // Update refreshes every control from the loaded Conf. One Device frame with the whole
            // Conf byte array is then raised, instead of one frame per block.
            Update();
            CFrameVele frame = new CFrameVele()
            {
                IP地址 = Conf.IPAddress,
                发送方向 = EDir.Set,
                数据类型 = EDataType.Device,
                数据内容 = Conf.Bytes.ToArray(),
                说明 = "下载存档"
            };
            raiseEvent(frame);
            MessageBox.Show("Download Finish!");
        }
        /// <summary>
        /// The InputBox is prefilled with the selected name and returns an empty string on cancel,
        /// which ends the method. Existing files of the same name are overwritten without asking.
        /// </summary>
        private void btsave_Click(object sender, RoutedEventArgs e)
        {
            string name = lbFiles.SelectedItem?.ToString();
            name = Microsoft.VisualBasic.Interaction.InputBox("Input a File Name:", "Save", name).Trim();
            if (string.IsNullOrEmpty(name))
            {
                return;
            }
            // Writes the C-source exports into a folder named after the preset under
            // CConfig.Config.PresetPath. This happens before the .bg8 file is written into
            // tbDir.Text, and outside the try below.
            SaveC(name, Conf, ConfMode.ToArray());
            try
            {
                string path = Path.Combine(tbDir.Text, name + FileExtension);
                // The line layout matches what btload_Click expects: one Conf line first, then one
                // line per ConfMode entry in index order.
                List<string> lines = new List<string>() { Conf.ToString() };
                lines.AddRange(ConfMode.Select(x => x.ToString()));
                File.WriteAllLines(path, lines);
                ShowFileList(name);
                MessageBox.Show("Save Finish!");
            }
            catch
            {
                MessageBox.Show("Save Fail!");
            }
        }
        /// <summary>
        /// lbFiles.Tag holds the extension stored by ShowFileList, so the paths are built the same
        /// way the list was filled.
        /// </summary>
        private void btrename_Click(object sender, RoutedEventArgs e)
        {
            int index = lbFiles.SelectedIndex;
            if (index == -1)
            {
                return;
            }
            string oldName = lbFiles.SelectedItem.ToString();
            string oldPath = Path.Combine(tbDir.Text, oldName + lbFiles.Tag.ToString());
            if (!File.Exists(oldPath))
            {
                MessageBox.Show("Lose File!");
                return;
            }
            string newName = Microsoft.VisualBasic.Interaction.InputBox("Input New File Name:", "Rename", oldName).Trim();
            if (string.IsNullOrEmpty(newName))
            {
                return;
            }
            // File.Move throws if newPath already exists or the name holds invalid path
            // characters: the list then stays as it is. Only the .bg8 file is renamed, not the
            // folder SaveA wrote.
            try
            {
                string newPath = Path.Combine(tbDir.Text, newName + lbFiles.Tag.ToString());
                File.Move(oldPath, newPath);
            }
            catch
            {
                MessageBox.Show("Rename Fail!");
                return;
            }
            // The list is patched in place instead of being re-read from disk, and removing then
            // inserting at the same index keeps the item's position.
            lbFiles.Items.RemoveAt(index);
            lbFiles.Items.Insert(index, newName);
        }
        /// <summary>
        /// Raises PinkChange, then a Mac-type Set frame with offset 3 and no content. For BW609B,
        /// BW609A and FBT6UCPROMKII it also raises one Mode frame holding every mode's ModeBytes.
        /// </summary>
        private void btsavedevice_Click(object sender, RoutedEventArgs e)
        {
            PinkChange?.Invoke(sender, null);
            CFrameVele frame = new CFrameVele()
            {
                IP地址 = Conf.IPAddress,
                发送方向 = EDir.Set,
                数据类型 = EDataType.Mac,
                数据偏移 = 3
            };
            raiseEvent(frame);
            EDeviceTypeExtand et = Device.UCDevice.DeviceTypeExtand;
            if (et == EDeviceTypeExtand.BW609B || et == EDeviceTypeExtand.BW609A || et == EDeviceTypeExtand.FBT6UCPROMKII)
            {
                // The mode bytes are joined in mode order, ConfMode[0] first, then 1 up to the
                // last entry.
                List<byte> modeBytes = ConfMode[0].ModeBytes;
                for (int i = 1; i < ConfMode.Count; i++)
                {
                    modeBytes.AddRange(ConfMode[i].ModeBytes);
                }
                CFrameVele frameMode = new CFrameVele()
                {
                    IP地址 = Conf.IPAddress,
                    发送方向 = EDir.Set,
                    数据类型 = EDataType.Mode,
                    数据内容 = modeBytes.ToArray(),
                    说明 = "In-EQ.Mode[All]:"
                };
                raiseEvent(frameMode);
            }
            MessageBox.Show("Store Finish!");
        }
        /// <summary>
        /// The InputBox is prefilled with the current ProductText. On cancel (an empty string)
        /// nothing is changed or sent.
        /// </summary>
        private void btrenamedevice_Click(object sender, RoutedEventArgs e)
        {
            string name = Microsoft.VisualBasic.Interaction.InputBox("输入机器名称：", "修改显示名称", Info.ProductText);
            if (!string.IsNullOrEmpty(name))
            {
                // After ProductText is changed, the frame carries Info.sn at offset 62 of the
                // Information block.
                Info.ProductText = name;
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
        /// Lists every file in tbDir.Text that has the preset extension, shown without the
        /// extension. It selects the entry equal to sel if there is one, and otherwise the first
        /// entry. A missing folder gives an empty list.
        /// </summary>
        public void ShowFileList(string sel = "")
        {
            string ext = FileExtension;
            // btrename_Click reads the extension back from Tag.
            lbFiles.Tag = ext;
            lbFiles.Items.Clear();
            DirectoryInfo dir = new DirectoryInfo(tbDir.Text);
            if (dir.Exists)
            {
                foreach (FileInfo file in dir.GetFiles("*" + ext))
                {
                    // Strips the extension, so "Live.bg8" is listed as "Live".
                    string name = file.Name.Substring(0, file.Name.Length - file.Extension.Length);
                    int index = lbFiles.Items.Add(name);
                    // The match is an exact, case-sensitive string comparison, so "live" does not
                    // select "Live".
                    if (!string.IsNullOrEmpty(sel) && name.Equals(sel))
                    {
                        lbFiles.SelectedIndex = index;
                    }
                }
            }
            // The first item is the fallback when sel is empty or was not found. An empty list
            // keeps no selection.
            if (lbFiles.Items.Count > 0 && lbFiles.SelectedIndex < 0)
            {
                lbFiles.SelectedIndex = 0;
            }
        }
        /// <summary>
        /// Writes both variants of the C export by running SaveA once with the current CBase.Reveb
        /// and once with it inverted, then restoring the original flag. CBase.Reveb is a shared
        /// static, so other code reading it during the call sees the flipped value.
        /// </summary>
        public static void SaveC(string name, CConfLine conf, params CConfLine[] modes)
        {
            bool reveb = CBase.Reveb;
            SaveA(name, conf, modes);
            CBase.Reveb = !reveb;
            SaveA(name, conf, modes);
            CBase.Reveb = reveb;
        }
        /// <summary>
        /// Creates PresetPath/name and writes two C files into it. The first holds Conf's bytes as
        /// varDefaultPara and the second holds every mode's ModeBytes joined as modeDefaultPara.
        /// Both names carry a suffix picked by CBase.Reveb, for example
        /// Live/Live.current.&lt;suffix&gt;.c and Live/Live.mode.&lt;suffix&gt;.c.
        /// </summary>
        private static void SaveA(string name, CConfLine conf, params CConfLine[] modes)
        {
            string dir = Path.Combine(CConfig.Config.PresetPath, name);
            // CreateDirectory does nothing if the folder exists, and WriteAllText overwrites
            // earlier exports of the same name.
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, name + ".current." + (CBase.Reveb ? "大端" : "小端") + ".c"), CUtily.ToCString(conf.Bytes.ToArray(), "varDefaultPara"));
            List<byte> modeBytes = new List<byte>();
            // The mode bytes are joined in the same order as btsavedevice_Click, index 0 first.
            for (int i = 0; i < modes.Length; i++)
            {
                modeBytes.AddRange(modes[i].ModeBytes.ToArray());
            }
            File.WriteAllText(Path.Combine(dir, name + ".mode." + (CBase.Reveb ? "大端" : "小端") + ".c"), CUtily.ToCString(modeBytes.ToArray(), "modeDefaultPara"));
        }
        /// <summary>
        /// Every handler below follows one pattern: copy the control's values into the matching
        /// Conf block, then raise a Set/Device frame with that block's 数据偏移 and full Bytes. 说明 is
        /// only a readable label. Only the changed block is sent, never all of Conf.
        /// </summary>
        private void initEvent()
        {
            // The monitoring images are fixed to BW806A here for every device type.
            monitoring.InitPng(EDeviceType.BW806A, EDeviceTypeExtand.BW806A);
            // 806
            cpOutXover.InitPng(EDeviceType.BW806A);

            // Gain and polarity share the InVol block, so a change to either one resends both.
            inHpf.GainChange += (object sender, EventArgs e) =>
            {
                Conf.InVol.Gain.Value = inHpf.Gain;
                Conf.InVol.Pol_.Enabled = inHpf.Pol_;
                CFrameVele frame = new CFrameVele()
                {
                    IP地址 = Conf.IPAddress,
                    发送方向 = EDir.Set,
                    数据类型 = EDataType.Device,
                    数据偏移 = Conf.InVol.数据偏移,
                    数据内容 = Conf.InVol.Bytes.ToArray(),
                    说明 = "In-Gain:" + Conf.InVol.ToHumanString()
                };
                raiseEvent(frame);
            };
            // Fc, enable and type of the input high-pass are copied together and sent as one
            // In1Hpf block.
            inHpf.HpfChange += (s, e) =>
            {
                Conf.In1Hpf.Fc.Value = inHpf.FcH;
                Conf.In1Hpf.En.Enabled = inHpf.EnH;
                Conf.In1Hpf.Type.Value = inHpf.TypeH;
                CFrameVele frame = new CFrameVele()
                {
                    IP地址 = Conf.IPAddress,
                    发送方向 = EDir.Set,
                    数据类型 = EDataType.Device,
                    数据偏移 = Conf.In1Hpf.数据偏移,
                    数据内容 = Conf.In1Hpf.Bytes.ToArray(),
                    说明 = "In-Hpf:" + Conf.In1Hpf.ToHumanString()
                };
                raiseEvent(frame);
            };
            // For device types other than BW609B, BW609A and FBT6UCPROMKII, and outside
            // MainWindow.工厂模式, editing any band while a preset mode is active first moves to mode
            // 4. For example, with mode 1 active and band 2 edited, the curve of mode 1 is copied
            // into ConfMode[4] and sent whole, and band 2 is then changed in both Conf and
            // ConfMode[4].
            inEQ.ValueChange += (s, e) =>
            {

                filterData value = s as filterData;
                EDeviceTypeExtand et = Device.UCDevice.DeviceTypeExtand;
                if (et != EDeviceTypeExtand.BW609B && et != EDeviceTypeExtand.BW609A && et != EDeviceTypeExtand.FBT6UCPROMKII && !MainWindow.工厂模式)
                {
                    if (Info.EQMode.Mode.Value != 4)
                    {
                        // The assignment inside the argument sets the mode to 4 and passes 4.
                        // Unlike SetMenuIndexAndSend, this path raises no Information frame for
                        // the mode.
                        inEQ.SetMenuSelectIndex(Info.EQMode.Mode.Value = 4);
                        SetMenuSelectIndex(Info.EQMode.Mode.Value);
                        // Seeds the user mode from the current Conf curve, so the edit starts from
                        // what the user is hearing.
                        Conf.CopyModeTo(ConfMode[Info.EQMode.Mode.Value]);
                        CFrameVele frame1 = new CFrameVele()
                        {
                            IP地址 = Conf.IPAddress,
                            发送方向 = EDir.Set,
                            数据类型 = EDataType.Device,
                            数据偏移 = Conf.InEQ.AllEQ[0].数据偏移,
                            数据内容 = Conf.InEQ.Bytes.ToArray(),
                            说明 = string.Format("In-EQ.Mode[{0}]:{1}", Info.EQMode.Mode.Value, Conf.InEQ.ToHumanString())
                        };
                        raiseEvent(frame1);
                    }
                }
                // Read after any switch, so the band is stored in mode 4 in the switching case,
                // and in the active mode for the excluded device types or in factory mode.
                byte mode = Info.EQMode.Mode.Value;
                // Each chained assignment writes the same value into the mode copy and into Conf,
                // so the two stay equal for the edited band.
                ConfMode[mode].InEQ.AllEQ[value.Index].Type.Value = Conf.InEQ.AllEQ[value.Index].Type.Value = (byte)value.Type;
                ConfMode[mode].InEQ.AllEQ[value.Index].Fc.Value = Conf.InEQ.AllEQ[value.Index].Fc.Value = value.Fc;
                ConfMode[mode].InEQ.AllEQ[value.Index].Gain.Value = Conf.InEQ.AllEQ[value.Index].Gain.Value = value.Gain;
                ConfMode[mode].InEQ.AllEQ[value.Index].Q.Value = Conf.InEQ.AllEQ[value.Index].Q.Value = value.Q;
                ConfMode[mode].InEQ.AllEQ[value.Index].En.Enabled = Conf.InEQ.AllEQ[value.Index].En.Enabled = value.En;
                // Only the edited band's bytes are sent, at that band's own offset.
                CFrameVele frame = new CFrameVele()
                {
                    IP地址 = Conf.IPAddress,
                    发送方向 = EDir.Set,
                    数据类型 = EDataType.Device,
                    数据偏移 = Conf.InEQ.AllEQ[value.Index].数据偏移,
                    数据内容 = Conf.InEQ.AllEQ[value.Index].Bytes.ToArray(),
                    说明 = string.Format("In-EQ[{0}]:{1}", value.Index, Conf.InEQ.AllEQ[value.Index].ToHumanString())
                };
                raiseEvent(frame);
            };

            // The whole limiter block is sent even when a single value changed.
            inLimiter.ValueChange += (s, e) =>
            {
                Conf.InLimiter.Threshole.Value = inLimiter.Thr;
                Conf.InLimiter.Release.Value = inLimiter.Rel;
                Conf.InLimiter.Attack.Value = inLimiter.Att;
                Conf.InLimiter.Ratio.Value = inLimiter.Rat;
                Conf.InLimiter.En.Enabled = inLimiter.En;
                CFrameVele frame = new CFrameVele()
                {
                    IP地址 = Conf.IPAddress,
                    发送方向 = EDir.Set,
                    数据类型 = EDataType.Device,
                    数据偏移 = Conf.InLimiter.数据偏移,
                    数据内容 = Conf.InLimiter.Bytes.ToArray(),
                    说明 = "In-Limiter:" + Conf.InLimiter.ToHumanString()
                };
                raiseEvent(frame);
            };
            // The classic input delay control, which is shown for every device type except
            // ACS1500MKII.
            inDelay.ValueChange += (s, e) =>
            {
                Conf.InDelay.Ms.Value = inDelay.Value;
                Conf.InDelay.En.Enabled = inDelay.En;
                CFrameVele frame = new CFrameVele()
                {
                    IP地址 = Conf.IPAddress,
                    发送方向 = EDir.Set,
                    数据类型 = EDataType.Device,
                    数据偏移 = Conf.InDelay.数据偏移,
                    数据内容 = Conf.InDelay.Bytes.ToArray(),
                    说明 = "In-Delay:" + Conf.InDelay.ToHumanString()
                };
                raiseEvent(frame);
            };
            // Crossover channels run in reverse of Conf.Out: chl = Length - 1 - chan. With three
            // outputs, UI channel 0 is Out[2] (Low) and UI channel 2 is Out[0] (High).
            cpOutXover.GainChange += (s, e) =>
            {
                int chan = (int)s;
                int chl = Conf.Out.Length - 1 - chan;
                Conf.Out[chl].Vol.Gain.Value = cpOutXover.GainGet(chan);
                Conf.Out[chl].Vol.Pol_.Enabled = cpOutXover.PolGet(chan);
                CFrameVele frame = new CFrameVele()
                {
                    IP地址 = Conf.IPAddress,
                    发送方向 = EDir.Set,
                    数据类型 = EDataType.Device,
                    数据偏移 = Conf.Out[chl].Vol.数据偏移,
                    数据内容 = Conf.Out[chl].Vol.Bytes.ToArray(),
                    说明 = string.Format("Out-Gain[{0}]={1}", chl, Conf.Out[chl].Vol.ToHumanString())
                };
                raiseEvent(frame);
            };
            // Only Fc and Type are copied from the control; the high-pass enable flag keeps its
            // Conf value.
            cpOutXover.HpfChange += (s, e) =>
            {
                int chl = Conf.Out.Length - 1 - (int)s;
                Conf.Out[chl].Xover.Hpf.Fc.Value = cpOutXover.FcH;
                Conf.Out[chl].Xover.Hpf.Type.Value = (byte)cpOutXover.TypeH;
                CFrameVele frame = new CFrameVele()
                {
                    IP地址 = Conf.IPAddress,
                    发送方向 = EDir.Set,
                    数据类型 = EDataType.Device,
                    数据偏移 = Conf.Out[chl].Xover.Hpf.数据偏移,
                    数据内容 = Conf.Out[chl].Xover.Hpf.Bytes.ToArray(),
                    说明 = string.Format("Out-Xover.Hpf[{0}], Fc={1}", chl, Conf.Out[chl].Xover.Hpf.Fc.Value)
                };
                raiseEvent(frame);
            };
            // Same reversed mapping as the high-pass. Only Fc and Type are taken, and the low-pass
            // enable stays as it is in Conf.
            cpOutXover.LpfChange += (s, e) =>
            {
                int chl = Conf.Out.Length - 1 - (int)s;
                Conf.Out[chl].Xover.Lpf.Fc.Value = cpOutXover.FcL;
                Conf.Out[chl].Xover.Lpf.Type.Value = (byte)cpOutXover.TypeL;
                CFrameVele frame = new CFrameVele()
                {
                    IP地址 = Conf.IPAddress,
                    发送方向 = EDir.Set,
                    数据类型 = EDataType.Device,
                    数据偏移 = Conf.Out[chl].Xover.Lpf.数据偏移,
                    数据内容 = Conf.Out[chl].Xover.Lpf.Bytes.ToArray(),
                    说明 = string.Format("Out-Xover.Lpf[{0}], Fc={1}", chl, Conf.Out[chl].Xover.Lpf.Fc.Value)
                };
                raiseEvent(frame);
            };
            // Resets the selected crossover channel to factory values: DefaultConf's Vol and Xover
            // are copied into Conf, the control is redrawn, and three frames (Lpf, Hpf, Vol) are
            // raised. ChannelIndex uses the same reversed mapping as the change handlers.
            cpOutXover.btFactory.Click += (e, s) =>
            {
                int chl = Conf.Out.Length - 1 - cpOutXover.ChannelIndex;
                DefaultConf.Out[chl].Vol.CopyTo(Conf.Out[chl].Vol);
                DefaultConf.Out[chl].Xover.CopyTo(Conf.Out[chl].Xover);
                cpOutXover.GainSet(cpOutXover.ChannelIndex, Conf.Out[chl].Vol.Gain.Value);
                cpOutXover.PolSet(cpOutXover.ChannelIndex, Conf.Out[chl].Vol.Pol_.Enabled);
                cpOutXover.UpdateCh(cpOutXover.ChannelIndex, Conf.Out[chl].Xover.Lpf.Fc.Value, Conf.Out[chl].Xover.Lpf.Type.Value, Conf.Out[chl].Xover.Lpf.En.Enabled, Conf.Out[chl].Xover.Hpf.Fc.Value,
                    Conf.Out[chl].Xover.Hpf.Type.Value, Conf.Out[chl].Xover.Hpf.En.Enabled);
                raiseEvent(new CFrameVele()
                {
                    IP地址 = Conf.IPAddress,
                    发送方向 = EDir.Set,
                    数据类型 = EDataType.Device,
                    数据偏移 = Conf.Out[chl].Xover.Lpf.数据偏移,
                    数据内容 = Conf.Out[chl].Xover.Lpf.Bytes.ToArray(),
                    说明 = string.Format("Out-Xover.Lpf[{0}], Fc={1}", chl, Conf.Out[chl].Xover.Lpf.Fc.Value)
                });
                raiseEvent(new CFrameVele()
                {
                    IP地址 = Conf.IPAddress,
                    发送方向 = EDir.Set,
                    数据类型 = EDataType.Device,
                    数据偏移 = Conf.Out[chl].Xover.Hpf.数据偏移,
                    数据内容 = Conf.Out[chl].Xover.Hpf.Bytes.ToArray(),
                    说明 = string.Format("Out-Xover.Hpf[{0}], Fc={1}", chl, Conf.Out[chl].Xover.Hpf.Fc.Value)
                });
                raiseEvent(new CFrameVele()
                {
                    IP地址 = Conf.IPAddress,
                    发送方向 = EDir.Set,
                    数据类型 = EDataType.Device,
                    数据偏移 = Conf.Out[chl].Vol.数据偏移,
                    数据内容 = Conf.Out[chl].Vol.Bytes.ToArray(),
                    说明 = string.Format("Out-Gain[{0}]={1}", chl, Conf.Out[chl].Vol.ToHumanString())
                });
            };
            // The output EQ panels use fixed, non-reversed indices: High is Out[0], Mid is Out[1]
            // and Low is Out[2].
            cpOutEQHigh.ValueChange += (s, e) =>
            {
                filterData value = s as filterData;
                int chl = 0;
                Conf.Out[chl].EQ.AllEQ[value.Index].Type.Value = (byte)value.Type;
                Conf.Out[chl].EQ.AllEQ[value.Index].Fc.Value = value.Fc;
                Conf.Out[chl].EQ.AllEQ[value.Index].Gain.Value = value.Gain;
                Conf.Out[chl].EQ.AllEQ[value.Index].Q.Value = value.Q;
                Conf.Out[chl].EQ.AllEQ[value.Index].En.Enabled = value.En;
                CFrameVele frame = new CFrameVele()
                {
                    IP地址 = Conf.IPAddress,
                    发送方向 = EDir.Set,
                    数据类型 = EDataType.Device,
                    数据偏移 = Conf.Out[chl].EQ.AllEQ[value.Index].数据偏移,
                    数据内容 = Conf.Out[chl].EQ.AllEQ[value.Index].Bytes.ToArray(),
                    说明 = "Out-EQ.High=" + Conf.Out[chl].EQ.AllEQ[value.Index].ToHumanString()
                };
                raiseEvent(frame);
            };
            cpOutEQMid.ValueChange += (s, e) =>
            {
                filterData value = s as filterData;
                int chl = 1;
                Conf.Out[chl].EQ.AllEQ[value.Index].Type.Value = (byte)value.Type;
                Conf.Out[chl].EQ.AllEQ[value.Index].Fc.Value = value.Fc;
                Conf.Out[chl].EQ.AllEQ[value.Index].Gain.Value = value.Gain;
                Conf.Out[chl].EQ.AllEQ[value.Index].Q.Value = value.Q;
                Conf.Out[chl].EQ.AllEQ[value.Index].En.Enabled = value.En;
                CFrameVele frame = new CFrameVele()
                {
                    IP地址 = Conf.IPAddress,
                    发送方向 = EDir.Set,
                    数据类型 = EDataType.Device,
                    数据偏移 = Conf.Out[chl].EQ.AllEQ[value.Index].数据偏移,
                    数据内容 = Conf.Out[chl].EQ.AllEQ[value.Index].Bytes.ToArray(),
                    说明 = "Out-EQ.Mid=" + Conf.Out[chl].EQ.AllEQ[value.Index].ToHumanString()
                };
                raiseEvent(frame);
            };
            cpOutEQLow.ValueChange += (s, e) =>
            {
                filterData value = s as filterData;
                int chl = 2;
                Conf.Out[chl].EQ.AllEQ[value.Index].Type.Value = (byte)value.Type;
                Conf.Out[chl].EQ.AllEQ[value.Index].Fc.Value = value.Fc;
                Conf.Out[chl].EQ.AllEQ[value.Index].Gain.Value = value.Gain;
                Conf.Out[chl].EQ.AllEQ[value.Index].Q.Value = value.Q;
                Conf.Out[chl].EQ.AllEQ[value.Index].En.Enabled = value.En;
                CFrameVele frame = new CFrameVele()
                {
                    IP地址 = Conf.IPAddress,
                    发送方向 = EDir.Set,
                    数据类型 = EDataType.Device,
                    数据偏移 = Conf.Out[chl].EQ.AllEQ[value.Index].数据偏移,
                    数据内容 = Conf.Out[chl].EQ.AllEQ[value.Index].Bytes.ToArray(),
                    说明 = "Out-EQ.Low=" + Conf.Out[chl].EQ.AllEQ[value.Index].ToHumanString()
                };
                raiseEvent(frame);
            };
            // Values are read from cPLimiters[chl] rather than from the sender, so the order in
            // which Init builds that list must match these indices.
            cpOutLimitHigh.ValueChange += (s, e) =>
            {
                int chl = 0;
                Conf.Out[chl].Limiter.Threshole.Value = cPLimiters[chl].Thr;
                Conf.Out[chl].Limiter.Release.Value = cPLimiters[chl].Rel;
                Conf.Out[chl].Limiter.Attack.Value = cPLimiters[chl].Att;
                Conf.Out[chl].Limiter.Ratio.Value = cPLimiters[chl].Rat;
                Conf.Out[chl].Limiter.En.Enabled = cPLimiters[chl].En;
                CFrameVele frame = new CFrameVele()
                {
                    IP地址 = Conf.IPAddress,
                    发送方向 = EDir.Set,
                    数据类型 = EDataType.Device,
                    数据偏移 = Conf.Out[chl].Limiter.数据偏移,
                    数据内容 = Conf.Out[chl].Limiter.Bytes.ToArray(),
                    说明 = "Out-Limiter.High=" + Conf.Out[chl].Limiter.ToHumanString()
                };
                raiseEvent(frame);
            };

            cpOutLimitMid.ValueChange += (s, e) =>
            {
                int chl = 1;
                Conf.Out[chl].Limiter.Threshole.Value = cPLimiters[chl].Thr;
                Conf.Out[chl].Limiter.Release.Value = cPLimiters[chl].Rel;
                Conf.Out[chl].Limiter.Attack.Value = cPLimiters[chl].Att;
                Conf.Out[chl].Limiter.Ratio.Value = cPLimiters[chl].Rat;
                Conf.Out[chl].Limiter.En.Enabled = cPLimiters[chl].En;
                CFrameVele frame = new CFrameVele()
                {
                    IP地址 = Conf.IPAddress,
                    发送方向 = EDir.Set,
                    数据类型 = EDataType.Device,
                    数据偏移 = Conf.Out[chl].Limiter.数据偏移,
                    数据内容 = Conf.Out[chl].Limiter.Bytes.ToArray(),
                    说明 = "Out-Limiter.Mid=" + Conf.Out[chl].Limiter.ToHumanString()
                };
                raiseEvent(frame);
            };
            cpOutLimitLow.ValueChange += (s, e) =>
            {
                int chl = 2;
                Conf.Out[chl].Limiter.Threshole.Value = cPLimiters[chl].Thr;
                Conf.Out[chl].Limiter.Release.Value = cPLimiters[chl].Rel;
                Conf.Out[chl].Limiter.Attack.Value = cPLimiters[chl].Att;
                Conf.Out[chl].Limiter.Ratio.Value = cPLimiters[chl].Rat;
                Conf.Out[chl].Limiter.En.Enabled = cPLimiters[chl].En;
                CFrameVele frame = new CFrameVele()
                {
                    IP地址 = Conf.IPAddress,
                    发送方向 = EDir.Set,
                    数据类型 = EDataType.Device,
                    数据偏移 = Conf.Out[chl].Limiter.数据偏移,
                    数据内容 = Conf.Out[chl].Limiter.Bytes.ToArray(),
                    说明 = "Out-Limiter.Low=" + Conf.Out[chl].Limiter.ToHumanString()
                };
                raiseEvent(frame);
            };
            // Restores Out[0]'s limiter from DefaultConf, pushes the values into the panel
            // (Release and Attack are cast to int), and sends the block.
            cpOutLimitHigh.btFactory.Click += (e, s) =>
            {
                int chl = 0;
                DefaultConf.Out[chl].Limiter.CopyTo(Conf.Out[chl].Limiter);
                cPLimiters[chl].Thr = Conf.Out[chl].Limiter.Threshole.Value;
                cPLimiters[chl].Rel = (int)Conf.Out[chl].Limiter.Release.Value;
                cPLimiters[chl].Att = (int)Conf.Out[chl].Limiter.Attack.Value;
                cPLimiters[chl].Rat = Conf.Out[chl].Limiter.Ratio.Value;
                cPLimiters[chl].En = Conf.Out[chl].Limiter.En.Enabled;
                CFrameVele frame = new CFrameVele()
                {
                    IP地址 = Conf.IPAddress,
                    发送方向 = EDir.Set,
                    数据类型 = EDataType.Device,
                    数据偏移 = Conf.Out[chl].Limiter.数据偏移,
                    数据内容 = Conf.Out[chl].Limiter.Bytes.ToArray(),
                    说明 = "Out-Limiter.High=" + Conf.Out[chl].Limiter.ToHumanString()
                };
                raiseEvent(frame);
            };
            // Same as the High reset, for Out[1].
            cpOutLimitMid.btFactory.Click += (e, s) =>
            {
                int chl = 1;
                DefaultConf.Out[chl].Limiter.CopyTo(Conf.Out[chl].Limiter);
                cPLimiters[chl].Thr = Conf.Out[chl].Limiter.Threshole.Value;
                cPLimiters[chl].Rel = (int)Conf.Out[chl].Limiter.Release.Value;
                cPLimiters[chl].Att = (int)Conf.Out[chl].Limiter.Attack.Value;
                cPLimiters[chl].Rat = Conf.Out[chl].Limiter.Ratio.Value;
                cPLimiters[chl].En = Conf.Out[chl].Limiter.En.Enabled;
                CFrameVele frame = new CFrameVele()
                {
                    IP地址 = Conf.IPAddress,
                    发送方向 = EDir.Set,
                    数据类型 = EDataType.Device,
                    数据偏移 = Conf.Out[chl].Limiter.数据偏移,
                    数据内容 = Conf.Out[chl].Limiter.Bytes.ToArray(),
                    说明 = "Out-Limiter.Middle=" + Conf.Out[chl].Limiter.ToHumanString()
                };
                raiseEvent(frame);
            };
            // Same as the High reset, for Out[2].
            cpOutLimitLow.btFactory.Click += (e, s) =>
            {
                int chl = 2;
                DefaultConf.Out[chl].Limiter.CopyTo(Conf.Out[chl].Limiter);
                cPLimiters[chl].Thr = Conf.Out[chl].Limiter.Threshole.Value;
                cPLimiters[chl].Rel = (int)Conf.Out[chl].Limiter.Release.Value;
                cPLimiters[chl].Att = (int)Conf.Out[chl].Limiter.Attack.Value;
                cPLimiters[chl].Rat = Conf.Out[chl].Limiter.Ratio.Value;
                cPLimiters[chl].En = Conf.Out[chl].Limiter.En.Enabled;
                CFrameVele frame = new CFrameVele()
                {
                    IP地址 = Conf.IPAddress,
                    发送方向 = EDir.Set,
                    数据类型 = EDataType.Device,
                    数据偏移 = Conf.Out[chl].Limiter.数据偏移,
                    数据内容 = Conf.Out[chl].Limiter.Bytes.ToArray(),
                    说明 = "Out-Limiter.Low=" + Conf.Out[chl].Limiter.ToHumanString()
                };
                raiseEvent(frame);
            };
            // The constant is used both as the Conf.Out index and as the cPDelays index.
            cpOutDelayHigh.ValueChange += (s, e) =>
            {
                int chl = CConfLine806.delay高;
                Conf.Out[chl].Delay.Ms.Value = cPDelays[chl].Value;
                Conf.Out[chl].Delay.En.Enabled = cPDelays[chl].En;
                CFrameVele frame = new CFrameVele()
                {
                    IP地址 = Conf.IPAddress,
                    发送方向 = EDir.Set,
                    数据类型 = EDataType.Device,
                    数据偏移 = Conf.Out[chl].Delay.数据偏移,
                    数据内容 = Conf.Out[chl].Delay.Bytes.ToArray(),
                    说明 = "Out-Delay.High=" + Conf.Out[chl].Delay.ToHumanString()
                };
                raiseEvent(frame);
            };
            cpOutDelayLow.ValueChange += (s, e) =>
            {
                int chl = CConfLine806.delay低;
                Conf.Out[chl].Delay.Ms.Value = cPDelays[chl].Value;
                Conf.Out[chl].Delay.En.Enabled = cPDelays[chl].En;
                CFrameVele frame = new CFrameVele()
                {
                    IP地址 = Conf.IPAddress,
                    发送方向 = EDir.Set,
                    数据类型 = EDataType.Device,
                    数据偏移 = Conf.Out[chl].Delay.数据偏移,
                    数据内容 = Conf.Out[chl].Delay.Bytes.ToArray(),
                    说明 = "Out-Delay.Low=" + Conf.Out[chl].Delay.ToHumanString()
                };
                raiseEvent(frame);
            };

            // The newer delay panels, shown on ACS1500MKII. They write the same Conf.Out delay
            // blocks as the classic panels.
            cpOutDelayHighNew.ValueChange += (s, e) =>
            {
                int chl = CConfLine806.delay高;
                Conf.Out[chl].Delay.Ms.Value = cPDelaysNew[chl].Value;
                Conf.Out[chl].Delay.En.Enabled = cPDelaysNew[chl].En;
                CFrameVele frame = new CFrameVele()
                {
                    IP地址 = Conf.IPAddress,
                    发送方向 = EDir.Set,
                    数据类型 = EDataType.Device,
                    数据偏移 = Conf.Out[chl].Delay.数据偏移,
                    数据内容 = Conf.Out[chl].Delay.Bytes.ToArray(),
                    说明 = "Out-Delay.High=" + Conf.Out[chl].Delay.ToHumanString()
                };
                raiseEvent(frame);
            };
            // This panel edits the input delay, so it writes Conf.InDelay rather than an output
            // channel.
            cpOutDelayInputNew.ValueChange += (s, e) =>
            {
                int chl = CConfLine806.delay入;
                Conf.InDelay.Ms.Value = cPDelaysNew[chl].Value;
                Conf.InDelay.En.Enabled = cPDelaysNew[chl].En;
                CFrameVele frame = new CFrameVele()
                {
                    IP地址 = Conf.IPAddress,
                    发送方向 = EDir.Set,
                    数据类型 = EDataType.Device,
                    数据偏移 = Conf.InDelay.数据偏移,
                    数据内容 = Conf.InDelay.Bytes.ToArray(),
                    说明 = "In-Delay:" + Conf.InDelay.ToHumanString()
                };
                raiseEvent(frame);
            };
            cpOutDelayLowNew.ValueChange += (s, e) =>
            {
                int chl = CConfLine806.delay低;
                Conf.Out[chl].Delay.Ms.Value = cPDelaysNew[chl].Value;
                Conf.Out[chl].Delay.En.Enabled = cPDelaysNew[chl].En;
                CFrameVele frame = new CFrameVele()
                {
                    IP地址 = Conf.IPAddress,
                    发送方向 = EDir.Set,
                    数据类型 = EDataType.Device,
                    数据偏移 = Conf.Out[chl].Delay.数据偏移,
                    数据内容 = Conf.Out[chl].Delay.Bytes.ToArray(),
                    说明 = "Out-Delay.Low=" + Conf.Out[chl].Delay.ToHumanString()
                };
                raiseEvent(frame);
            };

            // CaptionOut
            monitoring.cbSub.Click += (o, e) =>
            {
                // Mute lives in the Vol block, so toggling Sub resends Out[1]'s gain and polarity
                // as well.
                int chl = 1;
                Conf.Out[chl].Vol.Mute.Enabled = monitoring.cbSub.IsChecked == true;
                CFrameVele frame = new CFrameVele()
                {
                    IP地址 = Conf.IPAddress,
                    发送方向 = EDir.Set,
                    数据类型 = EDataType.Device,
                    数据偏移 = Conf.Out[chl].Vol.数据偏移,
                    数据内容 = Conf.Out[chl].Vol.Bytes.ToArray(),
                    说明 = "Out-Gain.Low=" + Conf.Out[chl].Vol.ToHumanString()
                };
                raiseEvent(frame);
            };
            monitoring.cbSat.Click += (o, e) =>
            {
                // The Sat checkbox drives Out[0]'s mute, the same pairing Update uses when it sets
                // the checkboxes.
                int chl = 0;
                Conf.Out[chl].Vol.Mute.Enabled = monitoring.cbSat.IsChecked == true;
                CFrameVele frame = new CFrameVele()
                {
                    IP地址 = Conf.IPAddress,
                    发送方向 = EDir.Set,
                    数据类型 = EDataType.Device,
                    数据偏移 = Conf.Out[chl].Vol.数据偏移,
                    数据内容 = Conf.Out[chl].Vol.Bytes.ToArray(),
                    说明 = string.Format("Out-Gain[{0}]={1}", chl, Conf.Out[chl].Vol.ToHumanString())
                };
                raiseEvent(frame);
            };

            // InEQ Menus
            foreach (var v in inEQ.menuMode.Items)
            {
                (v as MenuItem).Click += (object sender, RoutedEventArgs e) =>
                {
                    // The menu item's position is the mode index, the same numbering as MenuLeft.
                    // Re-picking the active mode does nothing.
                    int ind = inEQ.menuMode.Items.IndexOf(sender as MenuItem);
                    if (Info.EQMode.Mode.Value != ind)
                    {
                        inEQ.SetMenuSelectIndex(ind);
                        SetMenuSelectIndex(ind);
                        SetMenuIndexAndSend(ind);
                    }
                };
            }
        }
        /// <summary>
        /// Stores the mode, raises an Information frame for the EQMode block, then copies
        /// ConfMode[index]'s mode data into Conf and redraws the input EQ. The copied EQ is not
        /// raised as a Device frame here. index must be a valid ConfMode position.
        /// </summary>
        private void SetMenuIndexAndSend(int index)
        {
            Info.EQMode.Mode.Value = (byte)index;
            CFrameVele frame = new CFrameVele()
            {
                IP地址 = Conf.IPAddress,
                发送方向 = EDir.Set,
                数据类型 = EDataType.Information,
                数据偏移 = Info.EQMode.数据偏移,
                数据内容 = Info.EQMode.Bytes.ToArray()
            };
            raiseEvent(frame);
            ConfMode[index].CopyModeTo(Conf);
            UpdateMode();
        }
        /// <summary>
        /// Setting IsChecked from code does not raise Click, so this only moves the highlight and
        /// never sends anything.
        /// </summary>
        private void SetMenuSelectIndex(int index)
        {
            MenuLeft[index].IsChecked = true;
        }

        /// <summary>
        /// Mirrors cpFrame.OutputLock. The setter also calls showCon(cpFrame), so any lock change
        /// switches back to the frame view and refreshes the lock icons.
        /// </summary>
        private bool OutputLock
        {
            get { return cpFrame.OutputLock; }
            set
            {
                cpFrame.OutputLock = value;
                showCon(cpFrame);
            }
        }
        /// <summary>
        /// Expects conf laid out as [0] working, [1] factory defaults, [2..] modes, so the array
        /// needs at least two elements. Conf.IPAddress is overwritten with the device address so
        /// that every later frame targets this device.
        /// </summary>
        public void Init(IUCDevice dev, CConfLine806[] conf, CDeviceInfo info)
        {
            Device = dev;
            Conf = conf.First();
            DefaultConf = conf[1];
            ConfMode = conf.Skip(2).ToList();
            Info = info;
            tbIp.Text = Conf.IPAddress = dev.DeviceAddress;
            tbType.Text = info.ProductText;
            // When the product text is empty, the IP labels are hidden.
            if (string.IsNullOrEmpty(info.ProductText))
            {
                tbIp.Visibility = ip.Visibility = Visibility.Hidden;
            }

            // The control panels start locked unless the saved XoverPassword already hashes to the
            // stored control password.
            OutputLock = CCrypto.ToMD5(Conf.XoverPassword) != CConfig.Config.W612ControlPassword;
            bdDevicePwdInput.Visibility = Visibility.Hidden;
            riDevicePwdInput.pwdInput.Password = cpFrame.pwd.Password = "";

            // The lists are rebuilt in Conf.Out order; Update, the handlers and the factory
            // buttons all index them that way.
            cPPeqs = new List<CPPeq>() { cpOutEQHigh, cpOutEQMid, cpOutEQLow };
            cPLimiters = new List<CPLimiter>() { cpOutLimitHigh, cpOutLimitMid, cpOutLimitLow };
            cPDelays = new List<CPDelay>() { cpOutDelayHigh, cpOutDelayLow };
            cPDelaysNew = new List<CPDelayNew>() { cpOutDelayHighNew, cpOutDelayLowNew, cpOutDelayInputNew };

            tabMain.SelectedIndex = 0;

            // Each output EQ panel shows as many bands as its channel has in Conf.
            for (int i = 0; i < cPPeqs.Count; i++)
            {
                cPPeqs[i].ShowFilter = Conf.Out[i].EQ.AllEQ.Count;
            }

            // Generic crossover bounds come first. For ACS1500MKII they are narrowed later to a
            // 2000 upper limit on channel 1 and a 100 lower limit on channel 2.
            cpOutXover.SetHipassUBound(1, ClassXover.MAX_FC);
            cpOutXover.SetLowpassUBound(1, ClassXover.MAX_FC);
            cpOutXover.SetHipassLBound(2, ClassXover.MIN_FC);
            cpOutXover.SetLowpassLBound(2, ClassXover.MIN_FC);
            // Update runs before the device-specific block, so the values are loaded first and the
            // bounds, delay panels and MaxGain are applied afterwards.
            Update();
            ShowFileList();
            {
                // ACS1500MKII uses the new delay panels, its own meter scale and a 10 MaxGain on
                // all EQs; other types use the classic input delay and 6.
                if (Device.UCDevice.DeviceTypeExtand == EDeviceTypeExtand.ACS1500MKII)
                {
                    cpOutXover.SetHipassUBound(1, 2000);
                    cpOutXover.SetLowpassUBound(1, 2000);
                    cpOutXover.SetHipassLBound(2, 100);
                    cpOutXover.SetLowpassLBound(2, 100);
                    monitoring.lvHandVol.Coordinate = "0dB,-6dB,-10dB,-20dB,-40dB";
                    inDelay.Visibility = Visibility.Hidden;
                    cpOutDeleyNew.Visibility = Visibility.Visible;
                    cpOutEQHigh.MaxGain = cpOutEQMid.MaxGain = cpOutEQLow.MaxGain = inEQ.MaxGain = 10.0F;
                }
                else
                {
                    monitoring.lvHandVol.Coordinate = "+6,0,-6";
                    inDelay.Visibility = Visibility.Visible;
                    cpOutDeleyNew.Visibility = Visibility.Hidden;
                    cpOutEQHigh.MaxGain = cpOutEQMid.MaxGain = cpOutEQLow.MaxGain = inEQ.MaxGain = 6.0F;
                }

                // Mode captions depend on the device type: BW806A, ACS1500MKII, and every other
                // type.
                if (Device.UCDevice.DeviceTypeExtand == EDeviceTypeExtand.BW806A)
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
                else
                {
                    if (Device.UCDevice.DeviceTypeExtand == EDeviceTypeExtand.ACS1500MKII)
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

                        rbEQModeUser.Content = "CUSTOM";
                        rbEQModeUserChild.Text = "";
                    }
                }
                // Sub-captions collapse when empty, so only the two FLAT entries of the last
                // branch show a second line.
                rbEQModeDefaultChild.Visibility = string.IsNullOrEmpty(rbEQModeDefaultChild.Text) ? Visibility.Collapsed : Visibility.Visible;
                rbEQModeMusicChild.Visibility = string.IsNullOrEmpty(rbEQModeMusicChild.Text) ? Visibility.Collapsed : Visibility.Visible;
                rbEQModeDanceChild.Visibility = string.IsNullOrEmpty(rbEQModeDanceChild.Text) ? Visibility.Collapsed : Visibility.Visible;
                rbEQModeSpeechChild.Visibility = string.IsNullOrEmpty(rbEQModeSpeechChild.Text) ? Visibility.Collapsed : Visibility.Visible;
                rbEQModeUserChild.Visibility = string.IsNullOrEmpty(rbEQModeUserChild.Text) ? Visibility.Collapsed : Visibility.Visible;
            }
        }
        /// <summary>
        /// Pushes Conf and the current mode into every control, with MainWindow.WriteFrame.Raise
        /// false for the whole refresh and true again at the end.
        /// </summary>
        public void Update()
        {
            MainWindow.WriteFrame.Raise = false;
            // On ACS1500MKII the input delay goes to cPDelaysNew[2] with a maximum of 15; other
            // types use inDelay.
            if (Info.DeviceTypeExtand == EDeviceTypeExtand.ACS1500MKII)
            {
                cPDelaysNew[2].Max = 15;
                cPDelaysNew[2].Value = Conf.InDelay.Ms.Value;
                cPDelaysNew[2].En = Conf.InDelay.En.Enabled;
            }
            else
            {
                inDelay.Value = Conf.InDelay.Ms.Value;
                inDelay.En = Conf.InDelay.En.Enabled;
            }
            inHpf.Gain = Conf.InVol.Gain.Value; 
            inHpf.Pol_ = Conf.InVol.Pol_.Enabled;
            // The input high-pass is drawn with a fixed low-pass half (MAX_FC, type 0, disabled),
            // so only the Hpf values come from Conf.
            inHpf.UpdateCh((ushort)ClassXover.MAX_FC, 0, false, Conf.In1Hpf.Fc.Value, Conf.In1Hpf.Type.Value,
                        Conf.In1Hpf.En.Enabled);

            inLimiter.Thr = Conf.InLimiter.Threshole.Value;
            inLimiter.Rel = (int)Conf.InLimiter.Release.Value;
            inLimiter.Att = (int)Conf.InLimiter.Attack.Value;
            inLimiter.Rat = Conf.InLimiter.Ratio.Value;
            inLimiter.En = Conf.InLimiter.En.Enabled;
            UpdateMode();
            // Delays are set only for the first cPDelays.Count outputs. Limiters, crossover and EQ
            // are set for every output, so Conf.Out must not outnumber the three panels in each
            // list.
            for (int i = 0; i < Conf.Out.Length; i++)
            {
                if (i < cPDelays.Count)
                {
                    if (Info.DeviceTypeExtand == EDeviceTypeExtand.ACS1500MKII)
                    {
                        // Output delays on ACS1500MKII are capped at 8, while the input delay is
                        // capped at 15 above.
                        cPDelaysNew[i].Max = 8;
                        cPDelaysNew[i].Value = Conf.Out[i].Delay.Ms.Value;
                        cPDelaysNew[i].En = Conf.Out[i].Delay.En.Enabled;
                    }
                    else
                    {
                        cPDelays[i].Value = Conf.Out[i].Delay.Ms.Value;
                        cPDelays[i].En = Conf.Out[i].Delay.En.Enabled;
                    }
                }
                cPLimiters[i].Thr = Conf.Out[i].Limiter.Threshole.Value;
                cPLimiters[i].Rel = (int)Conf.Out[i].Limiter.Release.Value;
                cPLimiters[i].Att = (int)Conf.Out[i].Limiter.Attack.Value;
                cPLimiters[i].Rat = Conf.Out[i].Limiter.Ratio.Value;
                cPLimiters[i].En = Conf.Out[i].Limiter.En.Enabled;
                // The same reversed index as the crossover handlers: Out[i] is drawn on channel
                // Length - 1 - i.
                cpOutXover.GainSet(Conf.Out.Length - 1 - i, Conf.Out[i].Vol.Gain.Value);
                cpOutXover.PolSet(Conf.Out.Length - 1 - i, Conf.Out[i].Vol.Pol_.Enabled);
                cpOutXover.UpdateCh(Conf.Out.Length - 1 - i, Conf.Out[i].Xover.Lpf.Fc.Value, Conf.Out[i].Xover.Lpf.Type.Value,
                    Conf.Out[i].Xover.Lpf.En.Enabled, Conf.Out[i].Xover.Hpf.Fc.Value, Conf.Out[i].Xover.Hpf.Type.Value,
                    Conf.Out[i].Xover.Hpf.En.Enabled);
                cPPeqs[i].SetCh(Conf.Out[i].EQ.AllQ, Conf.Out[i].EQ.AllGain, Conf.Out[i].EQ.AllFc, Conf.Out[i].EQ.AllEn, Conf.Out[i].EQ.AllType);
            }
            // Out[1] maps to Sub and Out[0] to Sat, matching the checkbox click handlers.
            monitoring.cbSub.IsChecked = Conf.Out[1].Vol.Mute.Enabled;
            monitoring.cbSat.IsChecked = Conf.Out[0].Vol.Mute.Enabled; ;

            // Both mode menus follow Info.EQMode. Setting IsChecked raises no Click, so no frame
            // is sent.
            inEQ.SetMenuSelectIndex(Info.EQMode.Mode.Value);
            SetMenuSelectIndex(Info.EQMode.Mode.Value);
            MainWindow.WriteFrame.Raise = true;
        }
        /// <summary>
        /// Redraws only the input EQ from Conf, which is what a mode change alters.
        /// </summary>
        public void UpdateMode()
        {
            inEQ.SetCh(Conf.InEQ.AllQ, Conf.InEQ.AllGain, Conf.InEQ.AllFc, Conf.InEQ.AllEn, Conf.InEQ.AllType);
        }
        /// <summary>
        /// Routes a click on the block diagram. The input blocks switch tabs and the output blocks
        /// show one panel. Ch picks High for 0 and Mid for 1, and any other value means Low.
        /// OutDelay on ACS1500MKII opens the input delay tab, and anything unlisted returns to the
        /// frame view.
        /// </summary>
        private void CPFrame_ValueChange(object sender, EventArgs e)
        {
            CCon cCon = sender as CCon;
            switch (cCon.T)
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
                    if (cCon.Ch == 0)
                    {
                        showCon(cpOutEQHigh);
                    }
                    else if (cCon.Ch == 1)
                    {
                        showCon(cpOutEQMid);
                    }
                    else
                    {
                        showCon(cpOutEQLow);
                    }
                    break;
                case CCon.EControl.OutLimit:
                    if (cCon.Ch == 0)
                    {
                        showCon(cpOutLimitHigh);
                    }
                    else if (cCon.Ch == 1)
                    {
                        showCon(cpOutLimitMid);
                    }
                    else
                    {
                        showCon(cpOutLimitLow);
                    }
                    break;
                case CCon.EControl.OutDelay:
                    if (Device.UCDevice.DeviceTypeExtand == EDeviceTypeExtand.ACS1500MKII)
                    {
                        tabMain.SelectedItem = inTabDelay;
                    }
                    else
                    {
                        if (cCon.Ch == 0)
                        {
                            showCon(cpOutDelayHigh);
                        }
                        else
                        {
                            showCon(cpOutDelayLow);
                        }
                    }
                    break;
                default:
                    showCon(cpFrame);
                    break;
            }
        }

        /// <summary>
        /// Shows only the panel passed in and hides all the others. The lock icons are updated only
        /// when the frame itself becomes visible.
        /// </summary>
        private void showCon(UserControl uc)
        {
            cpFrame.Visibility = uc == cpFrame ? Visibility.Visible : Visibility.Hidden;
            if (cpFrame.Visibility == Visibility.Visible)
            {
                imgLock.Visibility = OutputLock ? Visibility.Visible : Visibility.Hidden;
                imgUnlock.Visibility = OutputLock ? Visibility.Hidden : Visibility.Visible;
            }

            cpOutXover.Visibility = uc == cpOutXover ? Visibility.Visible : Visibility.Hidden;

            cpOutEQHigh.Visibility = uc == cpOutEQHigh ? Visibility.Visible : Visibility.Hidden;
            cpOutLimitHigh.Visibility = uc == cpOutLimitHigh ? Visibility.Visible : Visibility.Hidden;
            cpOutDelayHigh.Visibility = uc == cpOutDelayHigh ? Visibility.Visible : Visibility.Hidden;

            cpOutEQMid.Visibility = uc == cpOutEQMid ? Visibility.Visible : Visibility.Hidden;
            cpOutLimitMid.Visibility = uc == cpOutLimitMid ? Visibility.Visible : Visibility.Hidden;
            cpOutDelayMid.Visibility = uc == cpOutDelayMid ? Visibility.Visible : Visibility.Hidden;

            cpOutEQLow.Visibility = uc == cpOutEQLow ? Visibility.Visible : Visibility.Hidden;
            cpOutLimitLow.Visibility = uc == cpOutLimitLow ? Visibility.Visible : Visibility.Hidden;
            cpOutDelayLow.Visibility = uc == cpOutDelayLow ? Visibility.Visible : Visibility.Hidden;
        }

        private void StackPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A None control falls to the default case, so clicking the panel returns to the frame
            // view.
            CPFrame_ValueChange(new CCon() { T = CCon.EControl.None }, null);
        }

        private void TabItem_Initialized(object sender, EventArgs e)
        {
        }
        private void raiseEvent(CFrameVele frame)
        {
            // The frame is the sender and Device is the argument; nothing is raised when there are
            // no subscribers.
            ValueChange?.Invoke(frame, Device);
        }

        private string FileExtension
        {
            // The extension used for listing, loading, saving and, through lbFiles.Tag, renaming
            // presets.
            get { return ".bg8"; }
        }

        private void tabMain_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Builds the tab content rectangle from the margins and the first tab's header height,
            // and marks clicks inside it as handled. For example, with margins of 10, a header
            // height of 30 and an 800x600 control, the rectangle is x 10, y 40, width 780, height
            // 550.
            Point pt = e.GetPosition(this);
            // 获取 TabControl 内容区域的位置和大小
            System.Drawing.Rectangle tabContentBounds = new System.Drawing.Rectangle(
                (int)tabMain.Margin.Left,
                (int)(tabMain.Margin.Top + (tabMain.Items[0] as TabItem).Height),
                (int)(this.Width - tabMain.Margin.Left - tabMain.Margin.Right),
                (int)(this.Height - tabMain.Margin.Top - (tabMain.Items[0] as TabItem).Height - tabMain.Margin.Bottom));

            // 判断鼠标点击位置是否在 TabControl 内容区域内
            if (tabContentBounds.Contains((int)pt.X, (int)pt.Y))
            {
                e.Handled = true;
            }
        }
    }
}
