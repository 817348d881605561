/*
 * Builds raw information blocks and checks what CDeviceInfo reads from them: the MAC string, the
 * address, the product, the EQ mode, device type and extension taken from product text, and the
 * 20-byte limit on product text. InfoBlock is also used by LinkTests to fake scan replies.
 */
using System.Linq;
using System.Text;
using Xunit;

namespace audio485.Tests
{
  public class DeviceTests
  {
    /// <summary>
    /// A device's information block: MAC at 8, address at 4, product at 30, EQ mode at 93.
    /// </summary>
    internal static byte[] InfoBlock(byte mac, byte ip, string product, byte mode = 0)
    {
      // The block has the same size as a fresh CDeviceInfo, so the offsets below fall inside it.
      var b = new byte[new CDeviceInfo().Bytes.Length];
      new byte[] { 192, 168, 1, ip }.CopyTo(b, 4);
      // The first five MAC bytes are fixed, so only the last byte tells two test devices apart.
      new byte[] { 1, 2, 3, 4, 5, mac }.CopyTo(b, 8);
      Encoding.UTF8.GetBytes(product).CopyTo(b, 30);
      b[93] = mode;
      return b;
    }

    [Fact]
    public void InfoBlockSetsMacAddressProductAndMode()
    {
      var info = new CDeviceInfo { Bytes = InfoBlock(0x66, 9, "bw26-806a|2", 3) };
      Assert.Equal("01:02:03:04:05:66", info.MacString());
      Assert.Equal("192.168.1.9", info.IPAddress);
      Assert.Equal("bw26-806a|2", info.Product);
      Assert.Equal(3, info.EQMode.Mode.Value);
      Assert.Equal(new byte[] { 3 }, info.EQMode.Bytes);
      // Reading and writing back must give the same bytes, mode included.
      Assert.Equal(InfoBlock(0x66, 9, "bw26-806a|2", 3), info.Bytes);
    }

    [Fact]
    public void DeviceTypeAndExtensionComeFromTheProductText()
    {
      var info = new CDeviceInfo { Product = "BLA-Line612|3" };
      Assert.Equal(EDeviceType.Line612, info.DeviceType);
      // The number after the bar picks the extension, so 3 gives BC17_18A here.
      Assert.Equal(EDeviceTypeExtand.BC17_18A, info.DeviceTypeExtand);
      info.Product = "bw26-806a|99";
      Assert.Equal(EDeviceType.BW806A, info.DeviceType);
      Assert.Equal(EDeviceTypeExtand.FBT6UCPROMKII, info.DeviceTypeExtand);
      info.Product = "other|-4";
      // A product that matches neither named type falls to BW218A, and -4 gives BW806A as the
      // extension.
      Assert.Equal(EDeviceType.BW218A, info.DeviceType);
      Assert.Equal(EDeviceTypeExtand.BW806A, info.DeviceTypeExtand);
    }

    [Fact]
    public void ProductTextIsCutAtTwentyBytes()
    {
      var info = new CDeviceInfo { ProductText = "a long name for the hall speaker" };
      // Only the first 20 UTF-8 bytes are kept, cutting off after "the ".
      Assert.Equal("a long name for the ", Encoding.UTF8.GetString(info.sn));
      info.ProductText = "Hall";
      Assert.Equal("Hall", info.ProductText);
    }
  }
}
