using StructLibrary;
using System;
using System.Collections.Generic;
using System.Linq;
using XUtility;
using XUtility.Audio;
using XUtility.Audio.Frame;

namespace audio485
{
  /// <summary>
  /// 主窗口与设备之间的读写：扫描、读参数、读电平
  /// </summary>
  static class CDeviceLink
  {
    /// <summary>
    /// Asks all devices for their information block, gives each its address (a Mac frame to all
    /// devices carries MAC then address where it changed) and saves the address table. A device
    /// with no free address is left out and named in skipped.
    /// </summary>
    public static List<CDeviceInfo> Scan(CFrameWriter writer, List<string> skipped)
    {
      CConfig.Config.ClearDevice();
      var found = new List<CDeviceInfo>();
      int size = new CDeviceInfo().Bytes.Length;
      foreach (var data in writer.Read(new CFrameVele { 发送方向 = EDir.Get, 数据类型 = EDataType.Information }, size))
      {
        var info = new CDeviceInfo { Bytes = data };
        var ip = CConfig.Config.AddDevice(info.MacString(), info.IPAddress);
        if (ip == null)
        {
          skipped.Add(info.MacString());
          continue;
        }
        string address = string.Join(".", info.IPAddress.Split('.').Take(3)) + "." + ip.IP;
        if (address != info.IPAddress)
        {
          info.IPAddress = address;
          writer.Write(new CFrameVele { 发送方向 = EDir.Set, 数据类型 = EDataType.Mac, 数据内容 = info.SetIPBytes, 说明 = "IP=" + address });
        }
        found.Add(info);
      }
      CFile.SaveConfig(CConfig.Config);
      return found;
    }

    /// <summary>
    /// The conf list a panel's Init expects: [0] the live settings read from the device, [1] the
    /// factory defaults, [2..6] the five EQ modes. online tells whether the device answered.
    /// </summary>
    public static List<T> Confs<T>(CFrameWriter writer, string address, Func<T> create, out bool online) where T : CConfLine
    {
      var confs = Enumerable.Range(0, 7).Select(i => create()).ToList();
      confs.ForEach(x => x.IPAddress = address);
      var data = writer.Read(new CFrameVele { IP地址 = address, 发送方向 = EDir.Get, 数据类型 = EDataType.Device }, confs[0].Bytes.Count);
      online = data.Count > 0;
      if (online)
        confs[0].Bytes = data[0].ToList();
      return confs;
    }

    /// <summary>
    /// One float a level, each placed in its CLevel's range as 0..1; null when the device does
    /// not answer.
    /// </summary>
    public static float[] ReadLevels(CFrameWriter writer, string address, CLevel[] levels)
    {
      var data = writer.Read(new CFrameVele { IP地址 = address, 发送方向 = EDir.Get, 数据类型 = EDataType.Level }, levels.Length * 4);
      if (data.Count == 0)
        return null;
      return levels.Select((l, i) => l.ToLevel(BitConverter.ToSingle(CBase.Order(data[0].Skip(i * 4).Take(4).ToArray()), 0))).ToArray();
    }
  }
}
