/*
 * Runs CDeviceLink against FakePort with queued device replies. Scan is checked for moving a
 * clashing address and writing the Mac frame, and ReadLevels for placing floats into ranges and
 * for returning null when the device is silent.
 */
using StructLibrary;
using System;
using System.Collections.Generic;
using System.Linq;
using XUtility.Audio;
using XUtility.Audio.Frame;
using Xunit;

namespace audio485.Tests
{
  public class LinkTests
  {
    [Fact]
    public void ScanFindsEachDeviceAndMovesAClashingAddress()
    {
      // The shared config is emptied, so entries left by other tests cannot hold address 7.
      CConfig.Config.Address.Clear();
      var port = new FakePort();
      // Both devices report address 7 in one read, so the second one must be moved.
      port.Replies.Enqueue(FakePort.Reply(EDataType.Information, 7, DeviceTests.InfoBlock(0x11, 7, "bla-line612"))
        .Concat(FakePort.Reply(EDataType.Information, 7, DeviceTests.InfoBlock(0x22, 7, "bw26-806a"))).ToArray());
      var skipped = new List<string>();
      var found = CDeviceLink.Scan(new CFrameWriter(port), skipped);

      Assert.Equal(new[] { "01:02:03:04:05:11", "01:02:03:04:05:22" }, found.Select(x => x.MacString()));
      Assert.Equal("192.168.1.7", found[0].IPAddress);
      Assert.NotEqual("192.168.1.7", found[1].IPAddress);
      Assert.Empty(skipped);

      // Skipping 10 bytes drops the scan's Get frame, which leaves the Mac frame sent to the
      // second device.
      var sent = port.Written.ToArray().Skip(10).ToList();
      var frame = CFrameVele.Parse(sent);
      Assert.Equal(EDataType.Mac, frame.数据类型);
      // The frame content is the MAC followed by the four octets of the new address.
      Assert.Equal(new byte[] { 1, 2, 3, 4, 5, 0x22 }.Concat(found[1].IPAddress.Split('.').Select(byte.Parse)), frame.数据内容);
    }

    [Fact]
    public void LevelsArePlacedWithinTheirRanges()
    {
      var port = new FakePort();
      var levels = new CConfLine806().Levels;
      var readings = new float[] { 100, -200, -37, 6, 0, 40 };
      port.Replies.Enqueue(FakePort.Reply(EDataType.Level, 4, readings.SelectMany(v => CBase.Order(BitConverter.GetBytes(v))).ToArray()));
      float[] v = CDeviceLink.ReadLevels(new CFrameWriter(port), "192.168.1.4", levels);
      // 100 and -200 lie outside their ranges and clamp to 1 and 0; the other readings land at the
      // ends or middles of their own ranges.
      Assert.Equal(new float[] { 1, 0, 0.5f, 1, 0.5f, 0.5f }, v);
      // The reply queue is now empty, so the read times out and null is returned.
      Assert.Null(CDeviceLink.ReadLevels(new CFrameWriter(port), "192.168.1.4", levels));
    }
  }
}
