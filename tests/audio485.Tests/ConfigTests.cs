/*
 * Checks how AddDevice picks the last octet for a MAC. A known MAC keeps its entry, a requested
 * octet is used when free, and otherwise the lowest free octet is taken. Once 254 entries are in
 * use, null is returned.
 */
using System.Linq;
using Xunit;

namespace audio485.Tests
{
  public class ConfigTests
  {
    [Fact]
    public void AddDeviceKeepsAKnownMacAndPrefersTheDefaultAddress()
    {
      var config = new CConfig();
      // The last octet of the given address, 5, becomes the entry's IP.
      Assert.Equal(5, config.AddDevice("A", "192.168.1.5").IP);
      config.ClearDevice();
      // ClearDevice frees the entries, but MAC A still gets back 5 when no address is given.
      Assert.Equal(5, config.AddDevice("A", null).IP);
      Assert.Equal(9, config.AddDevice("B", "10.0.0.9").IP);
    }

    [Fact]
    public void AddDeviceSkipsAnAddressInUseAndTakesTheLowestFree()
    {
      var config = new CConfig();
      config.AddDevice("A", "1.1.1.1");
      config.AddDevice("B", "1.1.1.3");
      // 3 is held by B, and 1 by A, so C gets 2.
      Assert.Equal(2, config.AddDevice("C", "1.1.1.3").IP);
      // C is already known, so it keeps 2 even though it asks for 1.
      Assert.Equal(2, config.AddDevice("C", "1.1.1.1").IP);
      // 255 is not taken as an address, so the lowest free octet, 4, is used.
      Assert.Equal(4, config.AddDevice("D", "1.1.1.255").IP);
    }

    [Fact]
    public void AddDeviceReusesAFreedEntryAndGivesNullWhenAllAreInUse()
    {
      var config = new CConfig();
      for (int i = 1; i <= 254; i++)
        config.AddDevice("M" + i);
      // All 254 octets are in use, so the table is full.
      Assert.Null(config.AddDevice("X"));
      config.ClearDevice();
      Assert.All(config.Address, x => Assert.False(x.Used));
      var reused = config.AddDevice("X");
      Assert.Equal("X", reused.Mac);
      Assert.Equal(254, config.Address.Count);
    }
  }
}
