/*
 * Checks XUtility helpers. It covers MD5 text, settings files that fall back to defaults, frame
 * bytes and checksums, and, through FakePort, the CFrameWriter rules: bad frames are dropped,
 * nothing is sent while Raise is false, and replies split across reads are put back together.
 */
using System.IO;
using System.Linq;
using XUtility;
using XUtility.Audio;
using XUtility.Audio.Frame;
using Xunit;

namespace audio485.Tests
{
  /// <summary>
  /// The COM1 default tells a loaded file apart from a fresh object.
  /// </summary>
  public class SavedSettings
  {
    public string Port { get; set; } = "COM1";
  }

  public class XUtilityTests
  {
    [Fact]
    public void Md5OfAKnownTextAndOfEmpty()
    {
      // The digest is lowercase hex.
      Assert.Equal("900150983cd24fb0d6963f7d28e17f72", CCrypto.ToMD5("abc"));
      Assert.Equal("", CCrypto.ToMD5(""));
      // Both empty and null text give an empty string, not a digest.
      Assert.Equal("", CCrypto.ToMD5(null));
    }

    [Fact]
    public void SettingsSaveAndLoadBackAndAMissingFileGivesDefaults()
    {
      // The file is deleted first, so the first load must come from the missing-file path.
      File.Delete(CFile.ConfigPath<SavedSettings>());
      Assert.Equal("COM1", CFile.LoadConfig<SavedSettings>().Port);
      CFile.SaveConfig(new SavedSettings { Port = "COM7" });
      Assert.Equal("COM7", CFile.LoadConfig<SavedSettings>().Port);
      // Text that is not valid JSON also falls back to the defaults.
      File.WriteAllText(CFile.ConfigPath<SavedSettings>(), "{ not json");
      Assert.Equal("COM1", CFile.LoadConfig<SavedSettings>().Port);
    }

    [Fact]
    public void FrameBytesAndChecksum()
    {
      var frame = new CFrameVele { IP地址 = "192.168.1.5", 发送方向 = EDir.Set, 数据类型 = EDataType.Information, 数据偏移 = 0x015D, 数据内容 = new byte[] { 0x04 } };
      // The last byte is the low byte of the sum of all earlier bytes:
      // 0xA5+0x5A+5+0+1+0x01+0x5D+0+1+4 = 0x168, giving 0x68.
      Assert.Equal(new byte[] { 0xA5, 0x5A, 5, 0, 1, 0x01, 0x5D, 0, 1, 4, 0x68 }, frame.ToBytes());
      var get = new CFrameVele { 发送方向 = EDir.Get, 数据类型 = EDataType.Level, 数据内容 = new byte[] { 1 } };
      // With no address the frame goes to 255, and the requested length 24 fills the length field.
      Assert.Equal(new byte[] { 0xA5, 0x5A, 255, 1, 4, 0, 0, 0, 24 }, get.ToBytes(24).Take(9));
      // Nine header bytes plus a checksum make 10, so the content byte is not sent.
      Assert.Equal(10, get.ToBytes(24).Length);
    }

    [Fact]
    public void FramesWithABadChecksumOrLengthAreDropped()
    {
      var port = new FakePort();
      var writer = new CFrameWriter(port);
      var get = new CFrameVele { IP地址 = "3", 发送方向 = EDir.Get, 数据类型 = EDataType.Level };
      byte[] bad = FakePort.Reply(EDataType.Level, 3, new byte[] { 1, 2 });
      // Raising the checksum by one makes the first frame invalid.
      bad[bad.Length - 1]++;
      port.Replies.Enqueue(bad);
      // This reply holds 3 bytes where 2 were asked for, so it is dropped as well.
      port.Replies.Enqueue(FakePort.Reply(EDataType.Level, 3, new byte[] { 1, 2, 3 }));
      Assert.Empty(writer.Read(get, 2));
    }

    [Fact]
    public void WriteSendsNothingWhileRaiseIsFalse()
    {
      var port = new FakePort();
      var writer = new CFrameWriter(port) { Raise = false };
      var frame = new CFrameVele { IP地址 = "1", 数据类型 = EDataType.Mac, 数据偏移 = 3 };
      writer.Write(frame);
      // While Raise is false, Write sends nothing to the port.
      Assert.Equal(0, port.Written.Length);
      writer.Raise = true;
      writer.Write(frame);
      Assert.Equal(frame.ToBytes(), port.Written.ToArray());
    }

    [Fact]
    public void ReadReturnsEachReplyAndNothingOnTimeOut()
    {
      var port = new FakePort();
      var writer = new CFrameWriter(port);
      var scan = new CFrameVele { 发送方向 = EDir.Get, 数据类型 = EDataType.Level };
      // With no queued reply, the port times out and Read returns no replies.
      Assert.Empty(writer.Read(scan, 2));
      byte[] two = FakePort.Reply(EDataType.Level, 1, new byte[] { 1, 2 }).Concat(FakePort.Reply(EDataType.Level, 2, new byte[] { 3, 4 })).ToArray();
      // Splitting at 5 bytes cuts the first frame's header across two port reads.
      port.Replies.Enqueue(two.Take(5).ToArray());
      port.Replies.Enqueue(two.Skip(5).ToArray());
      var replies = writer.Read(scan, 2);
      Assert.Equal(new[] { new byte[] { 1, 2 }, new byte[] { 3, 4 } }, replies);
    }
  }
}
