/*
 * Defines the concrete parameter parts. Each CPart subclass lists its value objects in Values, and
 * that order fixes its byte image and its comma text. CXover and CEqs derive straight from CBase
 * as composites: they join their sub-parts' texts with semicolons and pass parsing and copying
 * down to them. CLevel maps a meter reading into 0..1, CAddress keeps four bytes that double as
 * dotted text, and unitity holds a byte helper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace StructLibrary
{
  /// <summary>
  /// 粉红噪声电平 (dB)，默认值为关
  /// </summary>
  public class CPink : CPart
  {
    public CFloat Level;
    public CPink(EInOut io, byte channel, float max, float min, float def) : base(io, channel)
    {
      Level = new CFloat(def);
    }
    protected override CValue[] Values => new CValue[] { Level };
  }

  /// <summary>
  /// 增益、极性与静音：一帧发送三者
  /// </summary>
  public class CGain : CPart
  {
    public CFloat Gain;
    public CBool Pol_ = new CBool();
    public CBool Mute = new CBool();
    public CGain(EInOut io, byte channel, float max, float min, float def) : base(io, channel)
    {
      Gain = new CFloat(def);
    }
    /// <summary>
    /// Byte order is gain, polarity, mute: 4 + 1 + 1 = 6 bytes.
    /// </summary>
    protected override CValue[] Values => new CValue[] { Gain, Pol_, Mute };
  }

  /// <summary>
  /// 高通或低通滤波：Fc、类型码 (BW/LR/BS 12/18/24)、开关
  /// </summary>
  public class CHlpf : CPart
  {
    public CUShort Fc;
    public CByte Type;
    public CBool En = new CBool(true);
    public CHlpf(ushort fc, EInOut io, byte type, byte hpf) : base(io, 0)
    {
      Fc = new CUShort(fc);
      Type = new CByte(type);
    }
    /// <summary>
    /// Fc (2 bytes), type (1), enable (1): 4 bytes per filter.
    /// </summary>
    protected override CValue[] Values => new CValue[] { Fc, Type, En };
  }

  /// <summary>
  /// 分频：一个高通和一个低通，文本为一个字段
  /// </summary>
  public class CXover : CBase
  {
    public CHlpf Hpf;
    public CHlpf Lpf;
    public CXover(EInOut io, byte channel) : base(io, channel, 0)
    {
      // Both filters start with type code 2 and enabled; the high-pass is at 20 and the low-pass
      // at 20000.
      Hpf = new CHlpf(20, io, 2, 1);
      Lpf = new CHlpf(20000, io, 2, 0);
    }
    /// <summary>
    /// The two filters' comma texts joined by ';'. The defaults give "20,2,1;20000,2,1".
    /// </summary>
    public override string ToString() { return Hpf + ";" + Lpf; }
    public void FromString(string text)
    {
      // Split always yields at least one field, so xs[0] exists; a text without ';' updates only
      // the high-pass.
      var xs = (text ?? "").Split(';');
      Hpf.FromString(xs[0]);
      if (xs.Length > 1) Lpf.FromString(xs[1]);
    }
    public void CopyTo(CXover target)
    {
      Hpf.CopyTo(target.Hpf);
      Lpf.CopyTo(target.Lpf);
    }
    public override string ToHumanString() { return Hpf.ToHumanString() + " " + Lpf.ToHumanString(); }
  }

  /// <summary>
  /// 一段均衡：Type 0 PEQ, 1 LPF, 2 HPF
  /// </summary>
  public class CEq : CPart
  {
    public CByte Type = new CByte();
    public CUShort Fc;
    public CFloat Gain = new CFloat();
    public CFloat Q = new CFloat(1);
    public CBool En = new CBool(true);
    public CEq(EInOut io, byte channel, byte index, ushort fc) : base(io, channel, index)
    {
      Fc = new CUShort(fc);
    }
    /// <summary>
    /// Byte order Type, Fc, Gain, Q, En: 1 + 2 + 4 + 4 + 1 = 12 bytes per band.
    /// </summary>
    protected override CValue[] Values => new CValue[] { Type, Fc, Gain, Q, En };
  }

  /// <summary>
  /// 多段均衡：每个频率一段，文本为一个字段
  /// </summary>
  public class CEqs : CBase
  {
    public List<CEq> AllEQ;
    public CEqs(EInOut io, byte channel, ushort[] fcs) : base(io, channel, 0)
    {
      // Band i gets index i and centre frequency fcs[i].
      AllEQ = fcs.Select((f, i) => new CEq(io, channel, (byte)i, f)).ToList();
    }
    /// <summary>
    /// These arrays are fresh copies in band order; changing them does not change the bands.
    /// </summary>
    public float[] AllQ => AllEQ.Select(x => x.Q.Value).ToArray();
    public float[] AllGain => AllEQ.Select(x => x.Gain.Value).ToArray();
    public ushort[] AllFc => AllEQ.Select(x => x.Fc.Value).ToArray();
    public bool[] AllEn => AllEQ.Select(x => x.En.Enabled).ToArray();
    public byte[] AllType => AllEQ.Select(x => x.Type.Value).ToArray();
    /// <summary>
    /// Bands back to back at 12 bytes each, so six bands give 72 bytes.
    /// </summary>
    public override List<byte> Bytes { get { return AllEQ.SelectMany(x => x.Bytes).ToList(); } }
    /// <summary>
    /// Each band's comma text joined with ';'. A new band at 1000 Hz reads "0,1000,0,1,1".
    /// </summary>
    public override string ToString() { return string.Join(";", AllEQ); }
    public void FromString(string text)
    {
      var xs = (text ?? "").Split(';');
      // Fields beyond the band count are ignored; bands without a field keep their values.
      for (int i = 0; i < Math.Min(xs.Length, AllEQ.Count); i++)
        AllEQ[i].FromString(xs[i]);
    }
    public override string ToHumanString() { return string.Join(" | ", AllEQ.Select(x => x.ToHumanString())); }
  }

  /// <summary>
  /// 限幅器：阈值 dB，释放与启动 ms，压缩比
  /// </summary>
  public class CLimiter : CPart
  {
    public CFloat Threshole = new CFloat(0);
    public CFloat Release = new CFloat(100);
    public CFloat Attack = new CFloat(10);
    public CFloat Ratio = new CFloat(4);
    public CBool En = new CBool();
    public CLimiter(EInOut io, byte channel) : base(io, channel) { }
    /// <summary>
    /// Four floats, then the enable byte: 17 bytes.
    /// </summary>
    protected override CValue[] Values => new CValue[] { Threshole, Release, Attack, Ratio, En };
  }

  /// <summary>
  /// 延时 (ms)
  /// </summary>
  public class CDelay : CPart
  {
    public CFloat Ms = new CFloat();
    public CBool En = new CBool();
    public CDelay(EInOut io, byte channel) : base(io, channel) { }
    /// <summary>
    /// Delay float, then enable byte: 5 bytes.
    /// </summary>
    protected override CValue[] Values => new CValue[] { Ms, En };
  }

  /// <summary>
  /// 电平读数的范围
  /// </summary>
  public class CLevel
  {
    public float Max { get; }
    public float Min { get; }
    public CLevel(float max, float min)
    {
      Max = max;
      Min = min;
    }
    /// <summary>
    /// 读数在范围中的位置，0..1
    /// </summary>
    public float ToLevel(float v)
    {
      // Clamped to 0..1. With Max 0 and Min -60, a reading of -30 gives 0.5 and -70 gives 0.
      return Math.Max(0, Math.Min(1, (v - Min) / (Max - Min)));
    }
  }

  /// <summary>
  /// 设备地址：4字节，最后一个数是总线地址
  /// </summary>
  public class CAddress : CPart
  {
    readonly CByte[] ip = { new CByte(), new CByte(), new CByte(), new CByte() };
    public CAddress(EInOut io, byte channel) : base(io, channel) { }
    /// <summary>
    /// The four byte cells themselves are the values, so Bytes, text and IP all read and write the
    /// same array.
    /// </summary>
    protected override CValue[] Values => ip;
    public string IP
    {
      get { return string.Join(".", ip.Select(x => x.Value)); }
      set
      {
        // Only text that parses to a four-byte (IPv4) address is taken; anything else, null
        // included, leaves the bytes unchanged.
        if (IPAddress.TryParse(value ?? "", out IPAddress a) && a.GetAddressBytes().Length == 4)
          for (int i = 0; i < 4; i++) ip[i].Value = a.GetAddressBytes()[i];
      }
    }
  }

  /// <summary>
  /// EQ 模式：0..4 (4 = USER)
  /// </summary>
  public class CMode : CPart
  {
    public CByte Mode = new CByte();
    public CMode(EInOut io, byte channel) : base(io, channel) { }
    protected override CValue[] Values => new CValue[] { Mode };
  }

  public static class unitity
  {
    /// <summary>
    /// 取 offset 起的 count 个字节，倒序成新数组
    /// </summary>
    public static byte[] Reverse(byte[] src, int offset, int count)
    {
      // Array.Copy throws when offset + count runs past src. For src {1,2,3,4}, offset 1 and count
      // 2, the result is {3,2}.
      byte[] r = new byte[count];
      Array.Copy(src, offset, r, 0, count);
      Array.Reverse(r);
      return r;
    }
  }
}
