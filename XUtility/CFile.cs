/*
 * Small shared helpers: JSON settings stored beside the program as <TypeName>.json, a timestamped
 * text log, an MD5 hex digest and byte-to-text formatters. LoadConfig and SaveConfig find the file
 * through ConfigPath, so a type's name decides its file. ToMD5 relies on the ToHexString
 * extension.
 */
using Newtonsoft.Json;
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace XUtility
{
  /// <summary>
  /// 程序旁的设置文件与日志
  /// </summary>
  public static class CFile
  {
    public static string ConfigPath<T>()
    {
      return System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, typeof(T).Name + ".json");
    }
    /// <summary>
    /// A missing or unreadable file gives a new T; it never throws.
    /// </summary>
    public static T LoadConfig<T>() where T : new()
    {
      try
      {
        // A file holding JSON null also gives a new T through the ?? fallback.
        return JsonConvert.DeserializeObject<T>(System.IO.File.ReadAllText(ConfigPath<T>())) ?? new T();
      }
      catch (Exception)
      {
        return new T();
      }
    }
    public static void SaveConfig<T>(T config)
    {
      // Overwrites the whole file; unlike LoadConfig, it lets I/O errors propagate.
      System.IO.File.WriteAllText(ConfigPath<T>(), JsonConvert.SerializeObject(config, Formatting.Indented));
    }
    /// <summary>
    /// 追加一行带时间的日志；show 为 true 时也写到调试输出
    /// </summary>
    public static void WriteLog(string text, bool show)
    {
      string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss ") + text;
      // Appends to log.txt beside the program and creates the file if needed.
      System.IO.File.AppendAllText(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "log.txt"), line + Environment.NewLine);
      if (show)
        System.Diagnostics.Trace.WriteLine(line);
    }
  }

  public static class CCrypto
  {
    /// <summary>
    /// UTF-8 文本的 MD5 (hex)；空文本为 ""
    /// </summary>
    public static string ToMD5(string text)
    {
      if (string.IsNullOrEmpty(text))
        return "";
      using (var md5 = MD5.Create())
        return md5.ComputeHash(Encoding.UTF8.GetBytes(text)).ToHexString("").ToLowerInvariant();
    }
  }

  public static class CBytes
  {
    public static string ToHexString(this byte[] b, string sep)
    {
      return string.Join(sep, b.Select(x => x.ToString("X2")));
    }
  }

  public static class CUtily
  {
    /// <summary>
    /// 字节数组的 C 源码声明
    /// </summary>
    public static string ToCString(byte[] data, string name)
    {
      var sb = new StringBuilder();
      sb.AppendLine($"const unsigned char {name}[{data.Length}] = {{");
      for (int i = 0; i < data.Length; i += 16)
        sb.AppendLine("  " + string.Join(", ", data.Skip(i).Take(16).Select(x => "0x" + x.ToString("X2"))) + ",");
      sb.AppendLine("};");
      return sb.ToString();
    }
  }
}
