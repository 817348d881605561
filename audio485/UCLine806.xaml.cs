/*
 * Shows one three-output device as a tile. Its interface properties forward to the embedded Device
 * control and the ucLevel meter. Init loads the device details and an image. The mute checkbox
 * sends the input volume block as a set frame raised through Device.RaiseEvent. That frame carries
 * InVol's data offset, so the offsets assigned in each config class decide where the frame points.
 */
using StructLibrary;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using XUtility.Audio;
using XUtility.Audio.Frame;

namespace audio485
{
	/// <summary>
	/// UCLine806.xaml 的交互逻辑
	/// </summary>
	public partial class UCLine806 : UserControl, IUCDevice
	{
		public UCLine806()
		{
			InitializeComponent();
			initEvent();
		}
		#region IUCDevice接口
		public EDeviceType DeviceType { get => Device.DeviceType; set => Device.DeviceType = value; }
		public string DeviceAddress { get => Device.DeviceAddress; }
		public double Scale { get => Device.Scale; }
		public double ScaleUp { get => Device.ScaleUp; }
		public double ScaleDown { get => Device.ScaleDown; }
		public int Group { get => Device.Group; set => Device.Group = value; }
		public string Title { get => ucLevel.Title; set => ucLevel.Title = value; }
		public List<CConfLine612> ConfLine612 { get => Device.ConfLine612; }
		public List<CConfBW218A> ConfBW218A { get => Device.ConfBW218A; }
		public List<CConfLine806> ConfLine806 { get => Device.ConfLine806; }
		public CDeviceInfo Info { get => Device.Info; }
		string IUCDevice.Coordinate { get => ucLevel.Coordinate; set => ucLevel.Coordinate = value; }
		public UCDevice UCDevice { get => Device; }
		public ImageSource Source { get => imgBox.Source; set => imgBox.Source = value; }
		public bool Mute
		{
			get => cbMute.IsChecked == true; set => cbMute.IsChecked = value;
		}
		public bool Online
		{
			get => Device.Online;
			// Stores the flag on Device and colours its online border green when true and red when
			// false.
			set => Device.bdOnline.Background = (Device.Online = value) ? Brushes.Green : Brushes.Red;
		}
		#endregion

		#region 公开属性
		public float Level { set => ucLevel.Level = value; }
		#endregion

		#region 公开方法
		/// <summary>
		/// ConfLine806 must hold at least one entry, since First() throws on an empty list. The IP
		/// address is written both to that entry and to the text box.
		/// </summary>
		public void Init(CDeviceInfo inf, EDeviceType tp = EDeviceType.BW806A, EDeviceTypeExtand tpex = EDeviceTypeExtand.BW806A)
		{
			Device.DeviceType = tp;
			Device.DeviceTypeExtand = tpex;
			Device.DeviceText = inf.ProductText;
			Device.Info = inf;
			Device.tbIp.Text = ConfLine806.First().IPAddress = inf.IPAddress;
			Device.SetLevelUBound();
			// Without product text, both the IP box and the tb element are hidden.
			if (string.IsNullOrEmpty(inf.ProductText))
			{
				Device.tbIp.Visibility = Device.tb.Visibility = Visibility.Hidden;
			}
			// Only BW806A selects an image, and only for two extended types. Any other combination
			// keeps the current Source.
			if (tp == EDeviceType.BW806A)
			{
				switch (tpex)
				{
					case EDeviceTypeExtand.BLA3AII:
						Source = new BitmapImage(new Uri("../Resources/BLA3AII.png", UriKind.Relative));
						break;
					case EDeviceTypeExtand.ACS1500MKII:
						Source = new BitmapImage(new Uri("../Resources/ACS1500MKII.png", UriKind.Relative));
						break;
				}
			}
		}
		#endregion
		private void btGroup_Click(object sender, RoutedEventArgs e)
		{
		}
		private void initEvent()
		{
			//所有模块
			cbMute.Click += (object sender, RoutedEventArgs e) =>
			{
				CConfLine 参数;
				// Line612 and BW806A use their own lists. Every other type, not just BW218A, falls
				// through to the BW218A list, and each case uses its list's first entry.
				switch (DeviceType)
				{
					case EDeviceType.Line612:
						参数 = Device.ConfLine612.First();
						break;
					case EDeviceType.BW806A:
						参数 = Device.ConfLine806.First();
						break;
					case EDeviceType.BW218A:
					default:
						参数 = Device.ConfBW218A.First();
						break;
				}
				// The mute flag is set before the bytes are read, so the frame carries the new
				// state.
				参数.InVol.Mute.Enabled = cbMute.IsChecked == true;
				CFrameVele frame = new CFrameVele { IP地址 = 参数.IPAddress, 发送方向 = EDir.Set, 数据类型 = EDataType.Device, 数据偏移 = 参数.InVol.数据偏移, 数据内容 = 参数.InVol.Bytes.ToArray() };
				Device.RaiseEvent(frame, this);
			};
		}
	}
}
