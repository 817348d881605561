/*
 * Defines the value cells that parameter parts are built from and the byte order they all share.
 * Each CValue subclass knows its fixed byte size, writes itself to bytes, reads itself from a byte
 * array at a position, and converts to and from invariant-culture text. CPart lays its Values out
 * back to back, so its Bytes, its comma text and CopyTo all walk the same ordered list. The static
 * Reveb flag sets the order of multi-byte numbers for every part at once.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace StructLibrary
{
  public enum EInOut { In, Out, Global }

  /// <summary>
  /// 所有参数部件的基类：数据偏移是部件在其数据块中的位置
  /// </summary>
  public class CBase
  {
    /// <summary>
    /// true = 大端 (high byte first), false = 小端
    /// </summary>
    public static bool Reveb { get; set; } = true;
    public ushort 数据偏移 { get; set; }
    public CBase() { }
    public CBase(EInOut io, byte channel, byte index) { }
    public virtual List<byte> Bytes { get { return new List<byte>(); } set { } }
    public virtual string ToHumanString() { return ToString(); }

    /// <summary>
    /// 多字节数值按 Reveb 的字节顺序
    /// </summary>
    public static byte[] Order(byte[] b)
    {
      // The same call serves encoding and decoding because a reversal undoes itself. It reverses
      // only when the machine's order differs from the wanted one: on a little-endian PC with
      // Reveb true, the ushort 0x1234 turns from 34 12 into 12 34. The array passed in is reversed
      // in place and returned.
      if (BitConverter.IsLittleEndian == Reveb)
        Array.Reverse(b);
      return b;
    }
  }

  /// <summary>
  /// 一个数值：固定字节数，文本为不变区域格式
  /// </summary>
  public abstract class CValue
  {
    internal abstract int Size { get; }
    internal abstract byte[] Get();
    internal abstract void Set(byte[] b, int at);
    /// <summary>
    /// Setters ignore text that does not parse and keep the old value, so a bad field in FromString
    /// or CopyTo changes nothing.
    /// </summary>
    internal abstract string Text { get; set; }
  }
  public class CByte : CValue
  {
    public byte Value { get; set; }
    public CByte(byte v = 0) { Value = v; }
    internal override int Size => 1;
    internal override byte[] Get() => new[] { Value };
    internal override void Set(byte[] b, int at) { Value = b[at]; }
    internal override string Text { get => Value.ToString(CultureInfo.InvariantCulture); set { if (byte.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out byte v)) Value = v; } }
  }
  public class CUShort : CValue
  {
    public ushort Value { get; set; }
    public CUShort(ushort v = 0) { Value = v; }
    internal override int Size => 2;
    internal override byte[] Get() => CBase.Order(BitConverter.GetBytes(Value));
    /// <summary>
    /// The two bytes at 'at' are copied into a new array first, so Order's in-place reversal never
    /// touches the caller's buffer.
    /// </summary>
    internal override void Set(byte[] b, int at) { Value = BitConverter.ToUInt16(CBase.Order(b.Skip(at).Take(2).ToArray()), 0); }
    internal override string Text { get => Value.ToString(CultureInfo.InvariantCulture); set { if (ushort.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out ushort v)) Value = v; } }
  }
  public class CFloat : CValue
  {
    public float Value { get; set; }
    public CFloat(float v = 0) { Value = v; }
    internal override int Size => 4;
    internal override byte[] Get() => CBase.Order(BitConverter.GetBytes(Value));
    internal override void Set(byte[] b, int at) { Value = BitConverter.ToSingle(CBase.Order(b.Skip(at).Take(4).ToArray()), 0); }
    /// <summary>
    /// The round-trip format "R" keeps every bit of the float, so text written here and parsed
    /// back, as CopyTo does, gives the same value.
    /// </summary>
    internal override string Text { get => Value.ToString("R", CultureInfo.InvariantCulture); set { if (float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out float v)) Value = v; } }
  }
  public class CBool : CValue
  {
    public bool Enabled { get; set; }
    public CBool(bool v = false) { Enabled = v; }
    internal override int Size => 1;
    internal override byte[] Get() => new[] { (byte)(Enabled ? 1 : 0) };
    internal override void Set(byte[] b, int at) { Enabled = b[at] != 0; }
    /// <summary>
    /// Only the exact strings "1" and "0" are accepted; "true" or "" leave Enabled unchanged.
    /// </summary>
    internal override string Text { get => Enabled ? "1" : "0"; set { if (value == "1" || value == "0") Enabled = value == "1"; } }
  }

  /// <summary>
  /// 由若干数值组成的部件：字节、文本与复制都按数值的顺序
  /// </summary>
  public abstract class CPart : CBase
  {
    public CPart(EInOut io, byte channel, byte index = 0) : base(io, channel, index) { }
    /// <summary>
    /// The order of this array is both the byte order and the text order.
    /// </summary>
    protected abstract CValue[] Values { get; }
    public override List<byte> Bytes
    {
      // Concatenates each value's bytes; a part made of a float and two bools gives 4 + 1 + 1 = 6
      // bytes.
      get { return Values.SelectMany(v => v.Get()).ToList(); }
      set
      {
        // 整块时从数据偏移读，只给自己的字节时从0读
        int size = Values.Sum(v => v.Size);
        // Example: a 6-byte part at offset 10 reads from index 10 of a 20-byte block, but from
        // index 0 of a 6- or 8-byte list, since 8 < 10 + 6.
        int at = value.Count >= 数据偏移 + size ? 数据偏移 : 0;
        // With too few bytes even from index 0, the part keeps all its values.
        if (value.Count < at + size) return;
        byte[] b = value.ToArray();
        foreach (var v in Values)
        {
          v.Set(b, at);
          at += v.Size;
        }
      }
    }
    /// <summary>
    /// One field per value in Values order, joined by commas; a float 1.5 and two bools false and
    /// true give "1.5,0,1".
    /// </summary>
    public override string ToString() { return string.Join(",", Values.Select(v => v.Text)); }
    public void FromString(string text)
    {
      var xs = (text ?? "").Split(',');
      // Extra fields are ignored and missing ones keep their value; a null text becomes one empty
      // field, which no value type accepts.
      for (int i = 0; i < Math.Min(xs.Length, Values.Length); i++)
        Values[i].Text = xs[i].Trim();
    }
    public override string ToHumanString() { return GetType().Name + " " + ToString(); }
    /// <summary>
    /// 只复制数值，不复制数据偏移
    /// </summary>
    public void CopyTo(CPart target)
    {
      // Copies through Text, so the target must have at least as many values and accept the same
      // text; the target's 数据偏移 stays as it was.
      for (int i = 0; i < Values.Length; i++)
        target.Values[i].Text = Values[i].Text;
    }
  }
}
