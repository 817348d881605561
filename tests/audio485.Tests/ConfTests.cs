/*
 * Checks each conf type by filling every part with its own marker byte, then checking that the
 * whole block carries each part at its offset and reads back. It also checks that a block one byte
 * short changes nothing, that preset text stays on one line and round-trips, and that CopyModeTo
 * moves only the mode bytes. Parts walks a conf's public fields by reflection, opening EQ sets,
 * crossovers and output arrays. Filled uses Parts to stamp the markers.
 */
using StructLibrary;
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace audio485.Tests
{
  public class ConfTests
  {
    /// <summary>
    /// Every part of a conf, walked through its fields.
    /// </summary>
    static IEnumerable<CBase> Parts(object o)
    {
      // Only public fields are walked, so parts held in properties are not visited.
      foreach (var f in o.GetType().GetFields())
      {
        switch (f.GetValue(o))
        {
          case CEqs eqs: foreach (var b in eqs.AllEQ) yield return b; break;
          case CXover x: yield return x.Hpf; yield return x.Lpf; break;
          // Each output conf is walked again through Parts, so its EQ and filters are reached too.
          case CConfOut[] outs: foreach (var p in outs.SelectMany(Parts)) yield return p; break;
          case CBase b: yield return b; break;
        }
      }
    }

    /// <summary>
    /// A conf whose every part holds a value of its own.
    /// </summary>
    static CConfLine Filled(Type t)
    {
      var conf = (CConfLine)Activator.CreateInstance(t);
      int i = 0;
      foreach (var p in Parts(conf))
      {
        var b = p.Bytes;
        // The first part gets 1, the second 2, and so on, so a part read from a wrong offset shows
        // up as a wrong marker.
        b[0] = (byte)++i;
        // The changed list is assigned back, because assigning Bytes is what stores the values.
        p.Bytes = b;
      }
      return conf;
    }

    [Theory]
    [InlineData(typeof(CConfLine612))]
    [InlineData(typeof(CConfLine806))]
    [InlineData(typeof(CConfBW218A))]
    public void BlockHoldsEveryPartAtItsOffsetAndReadsBack(Type t)
    {
      var conf = Filled(t);
      var block = conf.Bytes;
      foreach (var p in Parts(conf))
        Assert.Equal(p.Bytes, block.Skip(p.数据偏移).Take(p.Bytes.Count));

      var back = (CConfLine)Activator.CreateInstance(t);
      back.Bytes = block;
      Assert.Equal(block, back.Bytes);

      var shortBlock = (CConfLine)Activator.CreateInstance(t);
      var fresh = shortBlock.Bytes;
      // A block one byte too short must leave every value at its fresh default.
      shortBlock.Bytes = block.Take(block.Count - 1).ToList();
      Assert.Equal(fresh, shortBlock.Bytes);
    }

    [Theory]
    [InlineData(typeof(CConfLine612))]
    [InlineData(typeof(CConfLine806))]
    [InlineData(typeof(CConfBW218A))]
    public void PresetTextReadsBackIntoAFreshConf(Type t)
    {
      string text = Filled(t).ToString();
      // A newline would split one preset across several lines.
      Assert.DoesNotContain("\n", text);
      var back = Activator.CreateInstance(t);
      // FromString is called by reflection on the runtime type, because t is only known as a Type.
      t.GetMethod("FromString").Invoke(back, new object[] { text });
      Assert.Equal(text, back.ToString());
    }

    [Fact]
    public void CopyModeToCopiesOnlyTheInputEQ()
    {
      var from612 = (CConfLine612)Filled(typeof(CConfLine612));
      var to612 = new CConfLine612();
      from612.CopyModeTo(to612);
      Assert.Equal(from612.ModeBytes, to612.ModeBytes);
      // Values outside the mode, such as the input limiter and the output EQ, must stay at their
      // defaults.
      Assert.Equal(new CConfLine612().InLimiter.Bytes, to612.InLimiter.Bytes);
      Assert.Equal(new CConfLine612().Out[0].EQ.Bytes, to612.Out[0].EQ.Bytes);

      var from806 = (CConfLine806)Filled(typeof(CConfLine806));
      var to806 = new CConfLine806();
      from806.CopyModeTo(to806);
      Assert.Equal(from806.ModeBytes, to806.ModeBytes);
      Assert.Equal(new CConfLine806().Out[2].EQ.Bytes, to806.Out[2].EQ.Bytes);
    }
  }
}
