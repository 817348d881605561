using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using XUtility.Audio.Frame;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace audio485.Tests
{
  /// <summary>
  /// The serial port's stream: what is written is kept, what is queued is read, then it times out.
  /// </summary>
  class FakePort : Stream
  {
    public MemoryStream Written = new MemoryStream();
    public Queue<byte[]> Replies = new Queue<byte[]>();
    /// <summary>
    /// A device's answer to a Get: the same header with the data.
    /// </summary>
    public static byte[] Reply(EDataType type, byte address, byte[] data, ushort offset = 0)
    {
      var b = new List<byte> { 0xA5, 0x5A, address, (byte)EDir.Get, (byte)type, (byte)(offset >> 8), (byte)offset, (byte)(data.Length >> 8), (byte)data.Length };
      b.AddRange(data);
      b.Add((byte)b.Sum(x => x));
      return b.ToArray();
    }
    public override int Read(byte[] buffer, int offset, int count)
    {
      if (Replies.Count == 0) throw new TimeoutException();
      byte[] r = Replies.Dequeue();
      Array.Copy(r, 0, buffer, offset, r.Length);
      return r.Length;
    }
    public override void Write(byte[] buffer, int offset, int count) { Written.Write(buffer, offset, count); }
    public override bool CanRead => true;
    public override bool CanSeek => false;
    public override bool CanWrite => true;
    public override long Length => throw new NotSupportedException();
    public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
    public override void Flush() { }
    public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
    public override void SetLength(long value) { throw new NotSupportedException(); }
  }
}
