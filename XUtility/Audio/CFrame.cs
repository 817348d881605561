/*
 * Builds, parses and exchanges the serial frames that carry device data. CFrameVele turns its
 * fields into a frame with a sync header, big-endian offset and length, and a one-byte additive
 * checksum. Parse pulls frames back out of a growing receive buffer and drops noise. CFrameWriter
 * sends frames on a stream; for reads it sends a Get frame and feeds incoming chunks through
 * Parse, keeping only the replies that match the request.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace XUtility.Audio.Frame
{
  public enum EDir { Set, Get }
  public enum EDataType { Device, Information, Mac, Mode, Level }

  /// <summary>
  /// 一帧：A5 5A, 地址, 方向, 类型, 偏移(2), 长度(2), 数据, 校验(和 mod 256)；多字节高位在前
  /// </summary>
  public class CFrameVele
  {
    public string IP地址 { get; set; }
    public EDir 发送方向 { get; set; }
    public EDataType 数据类型 { get; set; }
    public ushort 数据偏移 { get; set; }
    public byte[] 数据内容 { get; set; }
    public string 说明 { get; set; }

    /// <summary>
    /// 地址是 IP地址 的最后一个数；空地址 = 255 = 所有设备
    /// </summary>
    public byte Address
    {
      // Only the text after the last dot counts. A parsed frame stores the raw address byte as
      // text, so its Address gives that byte back.
      get { return byte.TryParse((IP地址 ?? "").Split('.').Last(), out byte a) ? a : (byte)255; }
    }

    /// <summary>
    /// Get 帧的长度是要读的字节数，不带数据
    /// </summary>
    public byte[] ToBytes(int asked = 0)
    {
      byte[] data = 发送方向 == EDir.Get ? new byte[0] : 数据内容 ?? new byte[0];
      // Example: a Get of 24 Level bytes from address 255 at offset 0 gives A5 5A FF 01 04 00 00
      // 00 18, then checksum 0x1B, since the sum 539 mod 256 is 27.
      int length = 发送方向 == EDir.Get ? asked : data.Length;
      var ls = new List<byte> { 0xA5, 0x5A, Address, (byte)发送方向, (byte)数据类型,
        (byte)(数据偏移 >> 8), (byte)数据偏移, (byte)(length >> 8), (byte)length };
      ls.AddRange(data);
      // The checksum covers every earlier byte, the sync bytes included.
      ls.Add((byte)ls.Sum(x => x));
      return ls.ToArray();
    }

    /// <summary>
    /// 从 buf 头部取出一帧，带数据；校验不符的丢掉；数据还不够时返回 null
    /// </summary>
    public static CFrameVele Parse(List<byte> buf)
    {
      while (true)
      {
        // 找到同步头；找不到时只留最后一个字节
        int start = buf.Count - 1;
        for (int i = 0; i < buf.Count - 1; i++)
          if (buf[i] == 0xA5 && buf[i + 1] == 0x5A) { start = i; break; }
        // An empty buffer gives start -1 and a one-byte buffer gives 0, so nothing is removed in
        // those cases.
        if (start > 0)
          buf.RemoveRange(0, start);
        // Ten bytes is a frame with no data: nine header bytes plus the checksum.
        if (buf.Count < 10)
          return null;
        int length = buf[7] << 8 | buf[8];
        if (buf.Count < 10 + length)
          return null;
        // A bad checksum, or a direction or type outside the enums, means a false sync. Dropping
        // only the two sync bytes lets the next pass find a real header in the bytes that follow.
        if ((byte)buf.Take(9 + length).Sum(x => x) != buf[9 + length] || buf[3] > 1 || buf[4] > 4)
        {
          buf.RemoveRange(0, 2);
          continue;
        }
        var frame = new CFrameVele
        {
          IP地址 = buf[2].ToString(),
          发送方向 = (EDir)buf[3],
          数据类型 = (EDataType)buf[4],
          数据偏移 = (ushort)(buf[5] << 8 | buf[6]),
          数据内容 = buf.Skip(9).Take(length).ToArray()
        };
        // Consumes exactly this frame; later bytes stay in buf for the next call.
        buf.RemoveRange(0, 10 + length);
        return frame;
      }
    }
  }
}

namespace XUtility.Audio
{
  using XUtility.Audio.Frame;

  /// <summary>
  /// 串口流上的帧收发；Raise 为 false 时 Write 丢掉帧
  /// </summary>
  public class CFrameWriter
  {
    readonly Stream stream;
    public bool Raise { get; set; } = true;
    public int TimeOut { get; set; } = 300;

    public CFrameWriter(Stream stream)
    {
      this.stream = stream;
    }

    public void Write(CFrameVele frame)
    {
      if (!Raise)
        return;
      byte[] b = frame.ToBytes();
      stream.Write(b, 0, b.Length);
    }

    /// <summary>
    /// 发送 Get 帧，返回超时前到达的每个回复的数据（长度须为 count）；
    /// 发给一台设备时收到回复即返回
    /// </summary>
    public List<byte[]> Read(CFrameVele get, int count)
    {
      var replies = new List<byte[]>();
      byte[] b = get.ToBytes(count);
      stream.Write(b, 0, b.Length);
      // Bounds each blocking Read by TimeOut, so a silent device ends the loop through the
      // exception. The deadline is checked only between reads, so the call can last up to about
      // twice TimeOut.
      if (stream.CanTimeout)
        stream.ReadTimeout = TimeOut;
      var buf = new List<byte>();
      var chunk = new byte[1024];
      DateTime end = DateTime.Now.AddMilliseconds(TimeOut);
      // A broadcast (address 255) keeps collecting until the deadline; a single address stops
      // after its first matching reply.
      while (DateTime.Now < end && (get.Address == 255 || replies.Count == 0))
      {
        int n;
        try
        {
          n = stream.Read(chunk, 0, chunk.Length);
        }
        catch (Exception e) when (e is TimeoutException || e is IOException)
        {
          break;
        }
        if (n <= 0)
          break;
        buf.AddRange(chunk.Take(n));
        // Drains every complete frame from buf. Frames that do not match are dropped, and partial
        // ones wait for the next chunk.
        for (var f = CFrameVele.Parse(buf); f != null; f = CFrameVele.Parse(buf))
        {
          if (f.发送方向 == EDir.Get && f.数据类型 == get.数据类型 && f.数据偏移 == get.数据偏移 && f.数据内容.Length == count
            && (get.Address == 255 || f.Address == get.Address))
            replies.Add(f.数据内容);
        }
      }
      return replies;
    }
  }
}
