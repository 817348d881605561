/*
 * Decodes device data into readable fields. CDeviceSimple keys a device by port name, device name
 * and address, and its Bytes setter only decodes UTF-8 text into Device. CDeviceInfo maps a
 * fixed-layout info block onto its fields. Its Bytes getter writes the fields in one order, and
 * the setter reads them back in the same order with a running offset. The product text is split on
 * '|' to derive DeviceType and DeviceTypeExtand, and SetIPBytes sends the MAC followed by the id
 * bytes.
 */
using StructLibrary;
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using XUtility;

namespace audio485
{
  public class CDeviceSimple : CBase
  {
    public SerialPort Serial { get; set; }
    public string Device { get; set; }
    public string Address { get; set; }
    public string Key
    {
      get
      {
        // Serial must be set before Key is read.
        return Serial.PortName + "-" + Device + "-" + Address;
      }
    }

    public override List<byte> Bytes
    {
      get
      {
        return base.Bytes;
      }
      set
      {
        // The setter stores nothing in the base bytes. The incoming bytes only become the trimmed
        // Device text.
        Device = System.Text.Encoding.UTF8.GetString(value.ToArray()).Trim();
      }
    }
  }

  public class CDeviceInfo
  {
    public CAddress id = new CAddress(EInOut.Global, 0) { 数据偏移 = 4 };
    public byte[] Mac = new byte[6];
    byte[] cv = new byte[4];
    byte[] hv = new byte[4];
    byte[] dv = new byte[4];
    byte[] date = new byte[4];
    byte[] product = new byte[16];
    byte[] manufacturer = new byte[16];
    public byte[] sn = new byte[20];
    byte[] pwd = new byte[6];
    byte[] group = new byte[3];
    public CMode EQMode = new CMode(EInOut.Global, 0) { 数据偏移 = 93 };
    public byte lowcut = 40;
    uint powerOnCnt;
    byte powerOnPromIndex;
    byte promValidFlag;
    byte reserve2;
    byte reserve3;
    byte limiterOffset;//软压限幅点值

    public string MacString()
    {
      return Mac.ToHexString(":");
    }

    public byte[] Bytes
    {
      get
      {
        List<byte> ls = new List<byte>();
        // Field order here is the layout the setter expects. Apart from id, the fields add up to
        // 94 bytes, with the 4-byte powerOnCnt first.
        ls.AddRange(unitity.Reverse(BitConverter.GetBytes(powerOnCnt), 0, 4));
        ls.AddRange(id.Bytes);
        ls.AddRange(Mac);
        ls.AddRange(cv);
        ls.AddRange(hv);
        ls.AddRange(dv);
        ls.AddRange(date);
        ls.AddRange(product);
        ls.AddRange(manufacturer);
        ls.AddRange(sn);
        ls.AddRange(pwd);
        ls.Add(powerOnPromIndex);
        ls.Add(promValidFlag);
        ls.AddRange(group);
        ls.Add(EQMode.Mode.Value);
        ls.Add(lowcut);
        ls.Add(reserve2);
        ls.Add(reserve3);
        ls.Add(limiterOffset);
        return ls.ToArray();
      }
      set
      {
        // The required length is the current serialized length. Shorter input is ignored and
        // leaves every field unchanged.
        if (value.Length < Bytes.Length)
          return;

        List<byte> ls = new List<byte>(value);
        // k advances by the size of the previous field before each read, so each field starts
        // where the last one ended. Reordering a line here without doing the same in the getter
        // misaligns every later field.
        int k = 0;
        powerOnCnt = BitConverter.ToUInt32(unitity.Reverse(value, k, 4), 0);
        id.Bytes = ls.Skip(k += 4).Take(id.Bytes.Count).ToList();
        ls.CopyTo(k += id.Bytes.Count, Mac, 0, Mac.Length);
        ls.CopyTo(k += Mac.Length, cv, 0, cv.Length);
        ls.CopyTo(k += cv.Length, hv, 0, hv.Length);
        ls.CopyTo(k += hv.Length, dv, 0, dv.Length);
        ls.CopyTo(k += dv.Length, date, 0, date.Length);
        ls.CopyTo(k += date.Length, product, 0, product.Length);
        ls.CopyTo(k += product.Length, manufacturer, 0, manufacturer.Length);
        ls.CopyTo(k += manufacturer.Length, sn, 0, sn.Length);
        ls.CopyTo(k += sn.Length, pwd, 0, pwd.Length);
        powerOnPromIndex = value[k += pwd.Length];
        promValidFlag = value[k += 1];
        ls.CopyTo(k += 1, group, 0, group.Length);
        EQMode.Mode.Value = value[k += group.Length];
        lowcut = value[k += 1];
        reserve2 = value[k += 1];
        reserve3 = value[k += 1];
        limiterOffset = value[k += 1];
      }
    }
    public byte[] SetIPBytes
    {
      get
      {
        List<byte> ls = new List<byte>();
        ls.AddRange(Mac);
        ls.AddRange(id.Bytes);
        return ls.ToArray();
      }
    }
    public static readonly string MyProduct = "blg2x2dsp2018";
    public string IPAddress
    {
      get
      {
        return id.IP;
      }
      set
      {
        id.IP = value;
      }
    }
    public string Product
    {
      get
      {
        return System.Text.Encoding.UTF8.GetString(product).Trim('\0').Trim();
      }
      set
      {
        for (int i = 0; i < product.Length; i++)
        {
          product[i] = 0;
        }
        // The buffer is zeroed first so that shorter text leaves trailing zeros. Longer text is
        // cut off at 16 bytes.
        System.Text.Encoding.UTF8.GetBytes(value).Take(product.Length).ToArray().CopyTo(product, 0);
      }
    }
    public EDeviceType DeviceType
    {
      get
      {
        // Only the lowercased text before the first '|' is compared. For example, "BLA-Line612|3"
        // gives Line612, and any unmatched text gives BW218A.
        switch (Product.ToLower().Split('|').First())
        {
          case "bla-line612":
            return EDeviceType.Line612;
          case "bw26-806a":
            return EDeviceType.BW806A;
          default:
            return EDeviceType.BW218A;
        }
      }
    }
    public EDeviceTypeExtand DeviceTypeExtand
    {
      get
      {
        // Parses the text after the last '|', or the whole text if there is no '|'. A failed parse
        // gives 0, and the result is clamped to the enum's range of 0–6. For example,
        // "bw26-806a|9" gives FBT6UCPROMKII, and "bw26-806a" gives BW806A.
        int.TryParse(Product.ToLower().Split('|').Last(), out int x);
        var e =
          ((EDeviceTypeExtand[])Enum.GetValues(typeof(EDeviceTypeExtand))).
          Select(m => (short)m);
        x = Math.Min(e.Max(), Math.Max(x, e.Min()));
        return (EDeviceTypeExtand)(short)x;
      }
    }
    public string ProductText
    {
      get
      {
        return System.Text.Encoding.UTF8.GetString(sn).Trim('\0').Trim();
      }
      set
      {
        // Replaces the array with a new zeroed one of the same length before copying in at most 20
        // bytes.
        sn = new byte[sn.Length];
        System.Text.Encoding.UTF8.GetBytes(value).Take(sn.Length).ToArray().CopyTo(sn, 0);
      }
    }
    public string FirmwareVersion
    {
      get
      {
        // Uses only the first three bytes of hv.
        return $"{hv[0]}.{hv[1]}.{hv[2]}";
      }
    }
    public string[] ToLines()
    {
      List<string> ls = new List<string>();
      ls.Add("Product: " + System.Text.Encoding.UTF8.GetString(product).Trim('\0'));
      ls.Add("运行次数:" + powerOnCnt.ToString());
      ls.Add("Version: " + cv[0].ToString() + "." + cv[1].ToString() + "." + cv[2].ToString() + "." + cv[3].ToString());
      ls.Add("硬件版本:" + hv[0].ToString() + "." + hv[1].ToString() + "." + hv[2].ToString() + "." + hv[3].ToString());
      ls.Add("DSP版本:" + dv[0].ToString() + "." + dv[1].ToString() + "." + dv[2].ToString() + "." + dv[3].ToString());
      // The first two date bytes are joined with no separator, so bytes 1,2,3,4 print as "12-3-4".
      ls.Add("Build:   " + date[0].ToString() + date[1].ToString()
        + "-" + date[2].ToString() + "-" + date[3].ToString());
      ls.Add("制造商:" + System.Text.Encoding.UTF8.GetString(manufacturer).Trim('\0'));
      // Unlike the product and manufacturer lines, trailing zero bytes are not trimmed here.
      ls.Add("serial number:" + System.Text.Encoding.UTF8.GetString(sn));
      ls.Add("机器密码:" + System.Text.Encoding.UTF8.GetString(pwd).Trim());
      ls.Add("开机存档号:" + powerOnPromIndex.ToString());
      // Printed in base 16 after the "0x" prefix, so 26 shows as "0x1a".
      ls.Add("有效存档标志:0x" + Convert.ToString(promValidFlag, 16));
      return ls.ToArray();
    }
  }
}

namespace audio485
{
  public enum EDeviceType { Line612, BW806A, BW218A }
  /// <summary>
  /// The number after the last '|' of the product text.
  /// </summary>
  public enum EDeviceTypeExtand : short { BW806A = 0, BLA3AII, ACS1500MKII, BC17_18A, BW609A, BW609B, FBT6UCPROMKII }
}
