/*
 * Checks the StructLibrary parts directly. A part keeps a fixed size and reads its slice from a
 * padded block by 数据偏移. CopyTo moves values but not offsets. Text round-trips, and short or bad
 * text leaves values unchanged. The global Reveb flag sets the byte order.
 */
using StructLibrary;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace audio485.Tests
{
  public class StructLibraryTests
  {
    [Fact]
    public void PartReadsItsBytesAtItsOffsetFromAWholeBlock()
    {
      var limiter = new CLimiter(EInOut.In, 0) { 数据偏移 = 3 };
      int size = limiter.Bytes.Count;
      limiter.Threshole.Value = -12.5f;
      limiter.Ratio.Value = 2.5f;
      limiter.En.Enabled = true;
      // Setting values must not change the part's byte length.
      Assert.Equal(size, limiter.Bytes.Count);

      // Three pad bytes before the limiter and one after make the read depend on the offset and
      // the part's length.
      var block = new List<byte> { 9, 9, 9 };
      block.AddRange(limiter.Bytes);
      block.Add(9);
      var back = new CLimiter(EInOut.In, 0) { 数据偏移 = 3 };
      back.Bytes = block;
      Assert.Equal(limiter.Bytes, back.Bytes);

      var address = new CAddress(EInOut.Global, 0) { 数据偏移 = 4 };
      // A list that is exactly the part's own size is read as the part itself, so 数据偏移 4 does not
      // shift it.
      address.Bytes = new List<byte> { 192, 168, 1, 7 };
      Assert.Equal("192.168.1.7", address.IP);
    }

    [Fact]
    public void CopyToCopiesValuesButNotTheOffset()
    {
      var eqs = new CEqs(EInOut.In, 0, new ushort[] { 200, 500 });
      eqs.AllEQ[0].数据偏移 = 10;
      eqs.AllEQ[1].数据偏移 = 30;
      eqs.AllEQ[0].Gain.Value = -3;
      eqs.AllEQ[0].CopyTo(eqs.AllEQ[1]);
      Assert.Equal(new float[] { -3, -3 }, eqs.AllGain);
      Assert.Equal(new ushort[] { 200, 200 }, eqs.AllFc);
      // The target keeps its own 数据偏移 of 30 after the copy.
      Assert.Equal(30, eqs.AllEQ[1].数据偏移);
    }

    [Fact]
    public void TextRoundTripsAndAShortTextLeavesLaterValues()
    {
      var xover = new CXover(EInOut.Out, 0);
      xover.Hpf.Fc.Value = 120;
      xover.Lpf.Type.Value = 7;
      string text = xover.ToString();
      Assert.DoesNotContain("#", text);
      var back = new CXover(EInOut.Out, 0);
      back.FromString(text);
      Assert.Equal(text, back.ToString());

      var gain = new CGain(EInOut.In, 0, 20, -40, 0);
      gain.Pol_.Enabled = true;
      // Text holding only the gain sets the gain and leaves Pol_ enabled.
      gain.FromString("-6.5");
      Assert.Equal(-6.5f, gain.Gain.Value);
      Assert.True(gain.Pol_.Enabled);
      // Text that cannot be parsed leaves the earlier value.
      gain.FromString("bad");
      Assert.Equal(-6.5f, gain.Gain.Value);
    }

    [Fact]
    public void RevebFlipsTheByteOrder()
    {
      var hpf = new CHlpf(0x1234, EInOut.In, 2, 1);
      bool reveb = CBase.Reveb;
      try
      {
        CBase.Reveb = true;
        // With Reveb true, 0x1234 is written high byte first.
        Assert.Equal(new byte[] { 0x12, 0x34 }, hpf.Bytes.Take(2));
        CBase.Reveb = false;
        Assert.Equal(new byte[] { 0x34, 0x12 }, hpf.Bytes.Take(2));
      }
      finally
      {
        // Reveb is global static state, so it is restored; the assembly also turns off parallel
        // tests.
        CBase.Reveb = reveb;
      }
    }
  }
}
