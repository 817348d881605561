/*
 * Holds the program settings, loaded once into the static Config and serialized as JSON under
 * short property keys. It also keeps a table that maps each device MAC to a last-octet IP number
 * from 1 to 254. AddDevice gives a MAC a number and marks the entry Used for the current session.
 * ClearDevice clears those marks so that later calls can hand the numbers out again.
 */
using Newtonsoft.Json;
using StructLibrary;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using XUtility;

namespace audio485
{
  [Serializable]
  [JsonObject]
  class CConfig
  {
    /// <summary>
    /// Check runs on the loaded object before anything reads Config, so an empty preset path and
    /// bad or duplicate IP entries are fixed first.
    /// </summary>
    public static CConfig Config = CFile.LoadConfig<CConfig>().Check();
    #region 配置项
    [JsonProperty("a01")]
    public string PortSelect { get; set; } = "";
    /// <summary>
    /// 预制存档的存放位置
    /// </summary>
    [JsonProperty("a02")]
    public string PresetPath { get; set; } = "";

    /// <summary>
    /// 登陆密码
    /// </summary>
    [JsonProperty("a03")]
    public string SoftwarePassword { get; set; } = "";

    /// <summary>
    /// IP与接收方的映射表
    /// </summary>
    [JsonProperty("a04")]
    public List<CMacIP> Address { get; set; } = new List<CMacIP>();


    [JsonProperty("a06")]
    public string W612DevicePassword { get; set; } = XUtility.CCrypto.ToMD5("0000");
    [JsonProperty("a07")]
    public string W612ControlPassword { get; set; } = XUtility.CCrypto.ToMD5("CONTROL_PASSWORD_PLACEHOLDER");


    private CConfig Check()
    {
      if (string.IsNullOrEmpty(PresetPath))
        PresetPath = Application.StartupPath;
      删除重复IP项();
      return this;
    }

    /// <summary>
    /// Drops entries whose IP is outside 1–254. If a MAC is given and found, it then removes the
    /// other MACs that share its IP. Finally it keeps only the earliest entry for each IP. For
    /// example, IPs [5,7,5,5] become [5,7].
    /// </summary>
    private void 删除重复IP项(string 保留MAC = null)
    {
      Address.RemoveAll(x => x.IP < 1 || x.IP > 254);
      if (!string.IsNullOrEmpty(保留MAC))
      {
        var the = Address.Find(x => x.Mac == 保留MAC);
        if (the != null)
          Address.RemoveAll(x => x.Mac != 保留MAC && x.IP == the.IP);
      }
      for (int i = 0; i < Address.Count; i++)
      {
        // Runs backwards so that RemoveAt(j) never shifts an index that has not been checked yet.
        for (int j = Address.Count - 1; j > i; j--)
        {
          if (Address[i].IP == Address[j].IP)
          {
            Address.RemoveAt(j);
          }
        }
      }
    }
    #endregion

    public CMacIP AddDevice(string mc, string defaultIP = null)
    {
      int ip = 0, i = 0;
      if (!string.IsNullOrEmpty(defaultIP))
      {
        var xs = defaultIP.Split('.');
        if (xs.Length == 4)
        {
          int.TryParse(xs.Last(), out ip);
          if (ip < 0 || ip >= 255)
            ip = 0;
        }
      }
      //同一MAC地址的已分配地址
      var m = Address.Find(x => x.Mac == mc);
      if (m != null)
      {
        // A default IP held by another device seen this session is not taken, so the MAC keeps
        // its own IP.
        if (ip > 0 && !Address.Exists(x => x.Mac != mc && x.IP == ip && x.Used))
        {
          m.IP = ip;
          // Passing mc makes this MAC keep the new IP over any entry not in use that holds it.
          删除重复IP项(mc);
        }
        m.Used = true;
        return m;
      }
      //有默认IP地址，优先分配
      if (ip > 0)
      {
        var m2 = Address.Find(x => x.IP == ip);
        if (m2 == null)
        {
          Address.Add(new CMacIP() { Mac = mc, IP = ip, Used = true });
          return Address.Last();
        }
        else
        {
          // A number held by a Used entry is skipped, and the search falls through to the
          // free-slot loop.
          if (m2.Used)
            //被占用，继续分配
            ip = 0;
          else
          {
            Address.RemoveAll(x => x.Mac == mc);
            m2.Mac = mc;
            if (!Address.Contains(m2))
              Address.Add(m2);
            删除重复IP项(mc);
            m2.Used = true;
            return m2;
          }
        }
      }

      //有空位


      for (i = 1; i < 255; i++)
      {
        if (Address.Find(x => x.IP == i) == null)
        {
          Address.Add(new CMacIP() { Mac = mc, IP = i,  Used = true });
          return Address.Last();
        }
      }

      //重用
      foreach (var p in Address)
      {
        if (!p.Used)
        {
          p.Mac = mc;
          p.Used = true;
          return p;
        }
      }
      return null;
    }
    public void ClearDevice()
    {
      Address.ForEach(x => x.Used = false);
    }

  }
  /// <summary>
  /// Used carries JsonIgnore, so every loaded entry starts as not Used until AddDevice marks it.
  /// </summary>
  class CMacIP
  {
    [JsonProperty("a01")]
    public string Mac { get; set; } = "";
    [JsonProperty("a02")]
    public int IP { get; set; }
    [JsonIgnore]
    public bool Used { get; set; }
  }
}
