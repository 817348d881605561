/*
 * The device tile contract used by the main window and the device panels: identity, scaling, group
 * and title, per-model config lists, device info, a coordinate text, and online, mute and image
 * state.
 */
using System.Collections.Generic;
using System.Windows.Media;

namespace audio485
{
  /// <summary>
  /// 设备方块：主窗口和设备面板看到的设备
  /// </summary>
  public interface IUCDevice
  {
    EDeviceType DeviceType { get; set; }
    string DeviceAddress { get; }
    double Scale { get; }
    double ScaleUp { get; }
    double ScaleDown { get; }
    int Group { get; set; }
    string Title { get; set; }
    List<CConfLine612> ConfLine612 { get; }
    List<CConfBW218A> ConfBW218A { get; }
    List<CConfLine806> ConfLine806 { get; }
    CDeviceInfo Info { get; }
    string Coordinate { get; set; }
    UCDevice UCDevice { get; }
    ImageSource Source { get; set; }
    bool Mute { get; set; }
    bool Online { get; set; }
  }
}
