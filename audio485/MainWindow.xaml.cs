/*
 * Main window that opens a serial port, scans the bus for devices, shows a tile per device and
 * opens a settings panel for one tile at a time. Opening the port creates the static WriteFrame,
 * which every tile, panel and level poll writes through; only then is scanning enabled. A scan
 * rebuilds the tiles from the configs each device returns. A one-second timer then polls levels
 * for each online tile and also fills the open panel's meters.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using XUtility;
using XUtility.Audio;
using XUtility.Audio.Frame;

namespace audio485
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑：串口、扫描设备、设备方块、设备面板与电平
    /// </summary>
    public partial class MainWindow : Window
    {
        public static bool 工厂模式 { get; }
        /// <summary>
        /// Shared by all tiles and panels, replaced each time a port opens, and null until then.
        /// </summary>
        public static CFrameWriter WriteFrame;

        private SerialPort port;
        private readonly DispatcherTimer timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
        private readonly List<UCLine806> tiles = new List<UCLine806>();
        private UCLine806 openTile;

        public MainWindow()
        {
            InitializeComponent();
            cbPort.ItemsSource = SerialPort.GetPortNames();
            cbPort.SelectedItem = CConfig.Config.PortSelect;
            // The timer starts only after a scan.
            timer.Tick += (sender, e) => readLevels();
        }

        private void btOpen_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Closes any earlier port before opening the new one at 115200 baud.
                port?.Close();
                port = new SerialPort(cbPort.SelectedItem as string, 115200);
                port.Open();
                WriteFrame = new CFrameWriter(port.BaseStream);
                // The port name is saved only after a successful open.
                CConfig.Config.PortSelect = port.PortName;
                CFile.SaveConfig(CConfig.Config);
                btScan.IsEnabled = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void btScan_Click(object sender, RoutedEventArgs e)
        {
            // Level polling pauses during the scan and restarts once the new tiles exist.
            timer.Stop();
            gdPanel.Children.Clear();
            wpDevices.Children.Clear();
            tiles.Clear();
            var skipped = new List<string>();
            // Scan fills skipped, which is shown in a single message after the loop.
            foreach (var info in CDeviceLink.Scan(WriteFrame, skipped))
            {
                var tile = new UCLine806 { Margin = new Thickness(4) };
                bool online;
                string ip = info.IPAddress;
                switch (info.DeviceType)
                {
                    // Each model reads its own config list, and every model except BW806A also
                    // gets one default 806 config. Mute comes from the first config, so Confs is
                    // expected to return at least one.
                    case EDeviceType.Line612:
                        tile.ConfLine612.AddRange(CDeviceLink.Confs(WriteFrame, ip, () => new CConfLine612(), out online));
                        tile.Mute = tile.ConfLine612[0].InVol.Mute.Enabled;
                        tile.ConfLine806.Add(new CConfLine806());
                        break;
                    case EDeviceType.BW806A:
                        tile.ConfLine806.AddRange(CDeviceLink.Confs(WriteFrame, ip, () => new CConfLine806(), out online));
                        tile.Mute = tile.ConfLine806[0].InVol.Mute.Enabled;
                        break;
                    default:
                        tile.ConfBW218A.AddRange(CDeviceLink.Confs(WriteFrame, ip, () => new CConfBW218A(), out online));
                        tile.Mute = tile.ConfBW218A[0].InVol.Mute.Enabled;
                        tile.ConfLine806.Add(new CConfLine806());
                        break;
                }
                tile.Init(info, info.DeviceType, info.DeviceTypeExtand);
                tile.Title = "INPUT";
                ((IUCDevice)tile).Coordinate = tile.ScaleUp + "," + tile.ScaleDown;
                tile.Online = online;
                // Tiles raise the frame itself as the sender, and it goes straight to the port.
                tile.UCDevice.FrameRaised += (s, dev) => WriteFrame.Write((CFrameVele)s);
                tile.btMenu.Click += (s, a) => openPanel(tile);
                tiles.Add(tile);
                wpDevices.Children.Add(tile);
            }
            if (skipped.Count > 0)
                MessageBox.Show("No free address for: " + string.Join(", ", skipped));
            timer.Start();
        }

        /// <summary>
        /// Opens the device's panel over the tiles; its frames go to the port.
        /// </summary>
        private void openPanel(UCLine806 tile)
        {
            UserControl panel;
            // Panels also pass the frame as the sender.
            EventHandler<IUCDevice> send = (s, dev) => WriteFrame.Write((CFrameVele)s);
            switch (tile.DeviceType)
            {
                case EDeviceType.Line612:
                    var p612 = new ChildWindow612();
                    p612.Init(tile, tile.ConfLine612.ToArray(), tile.Info);
                    p612.ValueChange += send;
                    panel = p612;
                    break;
                case EDeviceType.BW806A:
                    var p806 = new ChildWindow806();
                    p806.Init(tile, tile.ConfLine806.ToArray(), tile.Info);
                    p806.ValueChange += send;
                    panel = p806;
                    break;
                default:
                    var p218 = new ChildWindow218();
                    p218.Init(tile, tile.ConfBW218A.ToArray(), tile.Info);
                    p218.ValueChange += send;
                    panel = p218;
                    break;
            }
            // Only one panel shows at a time; openTile lets readLevels feed its meters.
            gdPanel.Children.Clear();
            gdPanel.Children.Add(panel);
            openTile = tile;
        }

        /// <summary>
        /// [0] input (also the tile's), [1+i] output i, [4] hand volume, [5] temperature.
        /// </summary>
        private void readLevels()
        {
            foreach (var tile in tiles.Where(x => x.Online))
            {
                float[] v = CDeviceLink.ReadLevels(WriteFrame, tile.DeviceAddress, tile.UCDevice.Levels);
                // No reply marks the tile offline, and the Where filter skips it on later ticks
                // while it stays offline.
                if (v == null)
                {
                    tile.Online = false;
                    continue;
                }
                tile.Level = v[0];
                // Panel meters are filled only for the tile whose panel is open.
                if (tile != openTile)
                    continue;
                var panel = gdPanel.Children.OfType<UserControl>().FirstOrDefault();
                // Whichever panel type is open supplies its monitoring view.
                var monitoring = (panel as ChildWindow612)?.monitoring ?? (panel as ChildWindow806)?.monitoring ?? (panel as ChildWindow218)?.monitoring;
                monitoring.lvInput.Level = v[0];
                monitoring.lvSat.Level = v[1];
                // The sub meter's index depends on the model: 3 for Line612, 2 for BW806A, 1 for
                // the others.
                monitoring.lvSub.Level = v[tile.DeviceType == EDeviceType.Line612 ? 3 : tile.DeviceType == EDeviceType.BW806A ? 2 : 1];
                monitoring.lvHandVol.Level = v[4];
                monitoring.lvTemp.Level = v[5];
            }
        }
    }
}
