/*
 * Models the parameter set of a three-output device. The input side has pink noise, a gain, a
 * high-pass filter, a six-band EQ, a limiter and a delay, and each CConfOut has a gain, a
 * crossover, an EQ, a limiter and a delay. The constructor gives each part its 数据偏移 by walking a
 * running index in the same order the Bytes getter uses. The Bytes setter passes the whole list to
 * every part, which carries the offset it was given. A '#'-joined text form (ToString/FromString)
 * and a tab-separated readable dump are also provided.
 */
using StructLibrary;
using System;
using System.Collections.Generic;
using System.Linq;
using XUtility;

namespace audio485
{
  public class CConfLine : CBase
  {
    /// <summary>
    /// IP地址
    /// </summary>
    public string IPAddress { get; set; } = "";
    public CGain InVol;
    public CConfLine(EInOut input, byte channel, byte index)
      : base(input, channel, index)
    {

    }
    /// <summary>
    /// 继承类实现
    /// </summary>
    public virtual List<byte> ModeBytes { get; set; }

  }
  /// <summary>
  /// 线阵0-R1预留数据
  /// </summary>
  public class CConfLine612 : CConfLine
  {
    public const int 高 = 0;
    public const int 中 = 1;
    public const int 低 = 2;
    /// <summary>
    /// 设备当前密码
    /// </summary>
    public string DevicePassword { get; set; } = "";
    /// <summary>
    /// 控制密码
    /// </summary>
    public string XoverPassword { get; set; } = "";
    public CPink PinkNoice = new CPink(EInOut.Global, 0, 10, -60, -60);
    /// <summary>
    /// 输入滤波
    /// </summary>
    public CHlpf In1Hpf = new CHlpf(20, EInOut.Global, 2, 1) { 数据偏移 = 1 };
    public CEqs InEQ = new CEqs(EInOut.Global, 0, new ushort[] { 200, 500, 1000, 2000, 5000, 10000 });
    public CLimiter InLimiter = new CLimiter(EInOut.Global, 0);
    public CDelay InDelay = new CDelay(EInOut.Global, 0);
    /// <summary>
    /// 输出电平检测(0-10)
    /// </summary>
    public CLevel[] Levels = {
        new CLevel(6, -80),
        new CLevel(6, -80),
        new CLevel(6, -80),
        new CLevel(6, -80),
        new CLevel(6, -60),
        new CLevel(80,0),
      };

    /// <summary>
    /// 输出三通道
    /// </summary>
    public CConfOut[] Out = new[] { new CConfOut(6), new CConfOut(6), new CConfOut(4) };
    /// <summary>
    /// 对输入和输出数据结构的简要描述
    /// </summary>
    public CConfLine612()
      : base(EInOut.In, 0, 0)
    {
      InVol = new CGain(EInOut.Global, 0, 20, -40, 0);
      // With these defaults, Out[0] passes above 2000, Out[1] passes 200–2000 and Out[2] passes
      // below 200. This matches the 高, 中 and 低 indices 0, 1 and 2.
      Out[0].Xover.Hpf.Fc.Value = Out[1].Xover.Lpf.Fc.Value = 2000;
      Out[1].Xover.Hpf.Fc.Value = Out[2].Xover.Lpf.Fc.Value = 200;

      // idx must go through the parts in exactly the order the Bytes getter appends them. The
      // input EQ bands here sit where the getter inserts ModeBytes. Changing one sequence without
      // the other gives parts the wrong offsets.
      ushort idx = 0;

      PinkNoice.数据偏移 = idx;
      idx += (ushort)PinkNoice.Bytes.Count;
      InVol.数据偏移 = idx;
      idx += (ushort)InVol.Bytes.Count;

      foreach (var m in Out)
      {
        m.Vol.数据偏移 = idx;
        idx += (ushort)m.Vol.Bytes.Count;
      }
      In1Hpf.数据偏移 = idx;
      idx += (ushort)In1Hpf.Bytes.Count;
      for (int j = 0; j < Out.Length; j++)
      {
        Out[j].Xover.Hpf.数据偏移 = idx;
        idx += (ushort)Out[j].Xover.Hpf.Bytes.Count;
      }
      for (int j = 0; j < Out.Length; j++)
      {
        Out[j].Xover.Lpf.数据偏移 = idx;
        idx += (ushort)Out[j].Xover.Lpf.Bytes.Count;
      }
      for (int j = 0; j < InEQ.AllEQ.Count; j++)
      {
        InEQ.AllEQ[j].数据偏移 = idx;
        idx += (ushort)InEQ.AllEQ[j].Bytes.Count;
      }
      for (int i = 0; i < Out.Length; i++)
      {
        for (int j = 0; j < Out[i].EQ.AllEQ.Count; j++)
        {
          Out[i].EQ.AllEQ[j].数据偏移 = idx;
          idx += (ushort)Out[i].EQ.AllEQ[j].Bytes.Count;
        }
      }
      InDelay.数据偏移 = idx;
      idx += (ushort)InDelay.Bytes.Count;

      for (int j = 0; j < Out.Length; j++)
      {
        Out[j].Delay.数据偏移 = idx;
        idx += (ushort)Out[j].Delay.Bytes.Count;
      }
      InLimiter.数据偏移 = idx;
      idx += (ushort)InLimiter.Bytes.Count;

      for (int i = 0; i < Out.Length; i++)
      {
        Out[i].Limiter.数据偏移 = idx;
        idx += (ushort)Out[i].Limiter.Bytes.Count;
      }
    }
    /// <summary>
    /// 数据结构转换为字节流，保存在磁盘的数据结构就是这个
    /// </summary>
    public override List<byte> Bytes
    {
      get
      {
        List<byte> ls = new List<byte>();
        ls.AddRange(PinkNoice.Bytes);
        ls.AddRange(InVol.Bytes);
        foreach (var m in Out)
        {
          ls.AddRange(m.Vol.Bytes);
        }
        ls.AddRange(In1Hpf.Bytes);
        for (int j = 0; j < Out.Length; j++)
        {
          ls.AddRange(Out[j].Xover.Hpf.Bytes);
        }
        for (int j = 0; j < Out.Length; j++)
        {
          ls.AddRange(Out[j].Xover.Lpf.Bytes);
        }
        // Goes after the low-pass filters, where the constructor placed the input EQ offsets.
        ls.AddRange(ModeBytes.ToArray());
        for (int i = 0; i < Out.Length; i++)
        {
          for (int j = 0; j < Out[i].EQ.AllEQ.Count; j++)
          {
            ls.AddRange(Out[i].EQ.AllEQ[j].Bytes);
          }
        }
        ls.AddRange(InDelay.Bytes);
        for (int j = 0; j < Out.Length; j++)
        {
          ls.AddRange(Out[j].Delay.Bytes);
        }
        ls.AddRange(InLimiter.Bytes);
        for (int i = 0; i < Out.Length; i++)
        {
          ls.AddRange(Out[i].Limiter.Bytes);
        }
        return ls;
      }
      set
      {
        // A list shorter than the current serialized length is ignored, and nothing is changed or
        // logged.
        if (value.Count < Bytes.Count) return;
        PinkNoice.Bytes = value;
        InVol.Bytes = value;
        foreach (var m in Out)
        {
          m.Vol.Bytes = value;
        }
        In1Hpf.Bytes = value;
        for (int j = 0; j < Out.Length; j++)
        {
          Out[j].Xover.Hpf.Bytes = value;
        }
        for (int j = 0; j < Out.Length; j++)
        {
          Out[j].Xover.Lpf.Bytes = value;
        }
        // Calls the virtual ModeBytes, which in this class fills the input EQ bands.
        ModeBytes = value;
        for (int i = 0; i < Out.Length; i++)
        {
          for (int j = 0; j < Out[i].EQ.AllEQ.Count; j++)
          {
            Out[i].EQ.AllEQ[j].Bytes = value;
          }
        }
        InDelay.Bytes = value;
        for (int j = 0; j < Out.Length; j++)
        {
          Out[j].Delay.Bytes = value;
        }
        InLimiter.Bytes = value;
        for (int i = 0; i < Out.Length; i++)
        {
          Out[i].Limiter.Bytes = value;
        }
        // Logged only after every part has received the list.
        CFile.WriteLog("完成同步", false);
      }
    }
    public override List<byte> ModeBytes
    {
      get
      {
        List<byte> ls = new List<byte>();
        for (int j = 0; j < InEQ.AllEQ.Count; j++)
        {
          ls.AddRange(InEQ.AllEQ[j].Bytes);
        }
        return ls;
      }
      set
      {
        for (int j = 0; j < InEQ.AllEQ.Count; j++)
        {
          InEQ.AllEQ[j].Bytes = value;
        }
      }
    }
    /// <summary>
    /// Copies only the input EQ bands, which make up the ModeBytes part, and expects the target to
    /// have at least as many bands.
    /// </summary>
    public void CopyModeTo(CConfLine612 me)
    {
      for (int j = 0; j < InEQ.AllEQ.Count; j++)
      {
        InEQ.AllEQ[j].CopyTo(me.InEQ.AllEQ[j]);
      }
    }
    /// <summary>
    /// 转换为字符串
    /// </summary>
    /// <returns></returns>
    public override string ToString()
    {
      // Writes the six input parts and then the five parts of each output, all separated by '#'.
      // FromString reads them back in this same order.
      return string.Join("#", PinkNoice, InVol, In1Hpf, InEQ, InLimiter, InDelay, string.Join("#", Out.ToList()));
    }
    /// <summary>
    /// 从字符串恢复
    /// </summary>
    /// <param name="ini"></param>
    public void FromString(string ini)
    {
      // index starts at -1 and is pre-incremented, so missing trailing fields leave those parts
      // unchanged. When no part's text holds a '#', inputs use items 0–5 and the outputs use 6–10,
      // 11–15 and 16–20.
      var xs = ini.Split('#');
      int index = -1;
      if (xs.Length > ++index) PinkNoice.FromString(xs[index]);
      if (xs.Length > ++index) InVol.FromString(xs[index]);
      if (xs.Length > ++index) In1Hpf.FromString(xs[index]);
      if (xs.Length > ++index) InEQ.FromString(xs[index]);
      if (xs.Length > ++index) InLimiter.FromString(xs[index]);
      if (xs.Length > ++index) InDelay.FromString(xs[index]);
      for (int j = 0; j < Out.Length; j++)
      {
        index = Out[j].FromString(xs, index);
      }
    }
    /// <summary>
    /// 适合人眼阅读的方式输出整个对象
    /// </summary>
    /// <returns></returns>
    public override string ToHumanString()
    {
      List<string> html = new List<string>();
      html.Add("Pink\t" + PinkNoice.ToHumanString());
      html.Add("InVol\t" + InVol.ToHumanString());
      html.Add("InHpf\t" + In1Hpf.ToHumanString());
      for (int i = 0; i < InEQ.AllEQ.Count; i++)
      {
        html.Add($"InEQ[{i}]\t{InEQ.AllEQ[i].ToHumanString()}");
      }
      html.Add("InLimit\t" + InLimiter.ToHumanString());
      html.Add("InDelay\t" + InDelay.ToHumanString());
      for (int i = 0; i < Out.Length; i++)
      {
        html.Add($"Out[{i}]");
        html.Add(Out[i].ToHumanString());
      }
      return string.Join("\n", html);
    }
  }
  /// <summary>
  /// 输出通道
  /// </summary>
  public class CConfOut : CBase
  {
    public CGain Vol = new CGain(EInOut.Out, 0, 20, -40, 0);
    public CXover Xover = new CXover(EInOut.Out, 0);
    public CEqs EQ;
    public CLimiter Limiter = new CLimiter(EInOut.Out, 0);
    public CDelay Delay = new CDelay(EInOut.Out, 0);
    /// <summary>
    /// The frequency list is cut down from the end to count. A count of 6 or more keeps all six,
    /// and 4 keeps 200–2000.
    /// </summary>
    public CConfOut(int count = 6)
    {
      var fs = new List<ushort>() { 200, 500, 1000, 2000, 5000, 10000 };
      while (fs.Count > count)
      {
        fs.Remove(fs.Last());
      }
      EQ = new CEqs(EInOut.Out, 0, fs.ToArray());
    }
    public override string ToString()
    {
      return string.Join("#", Vol, Xover, EQ, Limiter, Delay);
    }
    /// <summary>
    /// Returns the last index it used, so the next channel carries on from there.
    /// </summary>
    public int FromString(string[] xs, int index)
    {
      if (xs.Length > ++index) Vol.FromString(xs[index]);
      if (xs.Length > ++index) Xover.FromString(xs[index]);
      if (xs.Length > ++index) EQ.FromString(xs[index]);
      if (xs.Length > ++index) Limiter.FromString(xs[index]);
      if (xs.Length > ++index) Delay.FromString(xs[index]);
      return index;
    }
    public override string ToHumanString()
    {
      List<string> html = new List<string>();
      html.Add("Gain\t" + Vol.ToHumanString());
      html.Add("Hpf\t" + Xover.Hpf.ToHumanString());
      html.Add("Lpf\t" + Xover.Lpf.ToHumanString());
      for (int i = 0; i < EQ.AllEQ.Count; i++)
      {
        html.Add($"EQ[{i}]\t{EQ.AllEQ[i].ToHumanString()}");
      }
      html.Add("Limit\t" + Limiter.ToHumanString());
      html.Add("Delay\t" + Delay.ToHumanString());
      return string.Join("\n", html);
    }
  }

}
