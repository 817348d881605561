/*
 * A device tile that holds its type, group, address (read from Info), online flag, meter range and
 * three conf lists, one for each device type. Levels takes the first conf from the list that
 * matches DeviceType. SetLevelUBound copies that conf's first level range into ScaleUp and
 * ScaleDown. RaiseEvent hands a frame and a tile on to FrameRaised subscribers.
 */
using StructLibrary;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using XUtility.Audio.Frame;

namespace audio485
{
  /// <summary>
  /// 设备方块的主体：设备文字、地址、在线边框与三类参数表
  /// </summary>
  public partial class UCDevice : UserControl
  {
    /// <summary>
    /// sender = the frame, e = the tile
    /// </summary>
    public event EventHandler<IUCDevice> FrameRaised;

    public UCDevice()
    {
      InitializeComponent();
    }

    public EDeviceType DeviceType { get; set; }
    public EDeviceTypeExtand DeviceTypeExtand { get; set; }
    /// <summary>
    /// Info must be set first, because the address is read through it.
    /// </summary>
    public string DeviceAddress { get => Info.IPAddress; }
    /// <summary>
    /// With the defaults this is 6 - (-80) = 86, until SetLevelUBound replaces both ends.
    /// </summary>
    public double Scale { get => ScaleUp - ScaleDown; }
    public double ScaleUp { get; private set; } = 6;
    public double ScaleDown { get; private set; } = -80;
    public int Group { get; set; }
    public List<CConfLine612> ConfLine612 { get; } = new List<CConfLine612>();
    public List<CConfBW218A> ConfBW218A { get; } = new List<CConfBW218A>();
    public List<CConfLine806> ConfLine806 { get; } = new List<CConfLine806>();
    public string DeviceText { set => tbText.Text = value; }
    public CDeviceInfo Info { get; set; }
    public bool Online { get; set; }

    /// <summary>
    /// The meter ranges of the device's type.
    /// </summary>
    public CLevel[] Levels
    {
      // Any type other than Line612 and BW806A falls to the BW218A list, and First needs that list
      // to hold at least one conf.
      get => DeviceType == EDeviceType.Line612 ? ConfLine612.First().Levels
        : DeviceType == EDeviceType.BW806A ? ConfLine806.First().Levels : ConfBW218A.First().Levels;
    }

    /// <summary>
    /// The input meter's range.
    /// </summary>
    public void SetLevelUBound()
    {
      // Level 0 is taken as the input meter, so Levels must not be empty.
      ScaleUp = Levels[0].Max;
      ScaleDown = Levels[0].Min;
    }

    public void RaiseEvent(CFrameVele frame, IUCDevice device)
    {
      // The frame is passed as the sender and the tile as the event argument.
      FrameRaised?.Invoke(frame, device);
    }
  }
}
