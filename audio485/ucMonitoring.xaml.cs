/*
 * Sets the level titles at construction. InitSub retitles the low-output level and collapses the
 * sub and sat columns. InitPng shows only the image that matches the device type. For the BC17_18A
 * extension it also swaps in a different Line612 picture.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace audio485
{
  /// <summary>
  /// UCMonitoring.xaml 的交互逻辑
  /// </summary>
  public partial class UCMonitoring : UserControl
  {
    public UCMonitoring()
    {
      InitializeComponent();
      init();
    }
    private void init()
    {
      lvInput.Title = "INPUT\n(dB)";
      lvHandVol.Title = "ATT\n(dB)";
      lvSub.Title = "LOW\n(dB)";
      lvSat.Title = "HIGH\n(dB)";
      lvTemp.Title = "TEMP.\n(℃)";
    }

    public void InitSub()
    {
      lvSub.Title = "OUTPUT\n(dB)";
      colSub.Width = new GridLength(0);
      colSat.Width = new GridLength(0);
    }
    /// <summary>
    /// 根据设备类型设置监视电平的范围
    /// </summary>
    /// <param name="typ"></param>
    public void InitPng(EDeviceType typ, EDeviceTypeExtand tpex = EDeviceTypeExtand.BW806A)
    {
      line612.Visibility = typ == EDeviceType.Line612 ? Visibility.Visible : Visibility.Collapsed;
      line806.Visibility = typ == EDeviceType.BW806A ? Visibility.Visible : Visibility.Collapsed;
      line218.Visibility = typ == EDeviceType.BW218A ? Visibility.Visible : Visibility.Collapsed;
      // The swap only happens for BC17_18A. A later call with another type does not restore the
      // previous image.
      if (tpex == EDeviceTypeExtand.BC17_18A)
      {
        line612.Source = new BitmapImage(new Uri(@"../Resources/line612bc17.png", UriKind.Relative));
      }
    }
  }
}
