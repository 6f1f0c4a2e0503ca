/*
 * Builds a 16-byte machine fingerprint used to modify a licence key. It starts from 16 copies of
 * the byte 'U' and, when UseMacAddress is set, XORs in the physical addresses of the machine's
 * network interfaces. The bytes can instead be parsed from hex text. ToString builds them on
 * demand before writing lowercase hex.
 */
using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text;

namespace Licensing
{
  public class TMachineModifier
  {
    private byte[] _Data;
    public byte[] Data => _Data;

    public bool UseMacAddress { get; set; }

    public TMachineModifier()
    {
      UseMacAddress = true;
    }
    public TMachineModifier(string Value)
    {
      UseMacAddress = true;
      Parse(Value);
    }

    public override string ToString()
    {
      if (Data == null) CreateMachineModifier();

      StringBuilder value = new StringBuilder();

      for (int n = 0; n < Data.Length; n++)
      {
        value.Append(Data[n].ToString("x2"));
      }

      return (value.ToString());
    }

    /// <summary>
    /// Modems, loopback adapters and interfaces of unknown type are left out of the fingerprint.
    /// </summary>
    private bool SkipNIC(NetworkInterface nic)
    {
      bool isModem = nic.NetworkInterfaceType == NetworkInterfaceType.GenericModem;
      bool isLoopback = nic.NetworkInterfaceType == NetworkInterfaceType.Loopback;
      bool isUnknown = nic.NetworkInterfaceType == NetworkInterfaceType.Unknown;

      return (isModem || isLoopback || isUnknown);
    }

    private string GetMacAddress()
    {
      string value = string.Empty;

      foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
      {
        if (SkipNIC(nic))
        {
          continue;
        }

        // PhysicalAddress.ToString gives hex digits without separators. Addresses are joined in
        // the order the system lists interfaces, so adding, removing or reordering adapters
        // changes the fingerprint.
        value += nic.GetPhysicalAddress().ToString();
      }
      return value;
    }

    public void CreateMachineModifier()
    {
      // With UseMacAddress off, the result is just the 16 'U' bytes and is the same on every
      // machine.
      byte[] modifier = Enumerable.Repeat((byte)'U', 16).ToArray();

      if (UseMacAddress)
      {
        string macAddress = GetMacAddress();

        byte[] mac = Enumerable
                      .Range(0, macAddress.Length)
                      .Where(x => x % 2 == 0)
                      .Select(x => Convert.ToByte(macAddress.Substring(x, 2), 16))
                      .ToArray();

        // Folds the address bytes cyclically into the 16-byte buffer. Two 6-byte addresses fill
        // positions 0–11; a third lands on 12–15 and then wraps its last two bytes onto positions
        // 0–1.
        int n = 0;
        foreach (byte b in mac)
        {
          modifier[n] = (byte)(modifier[n] ^ b);
          n++;
          if (!(n < modifier.Length)) n = 0;
        }
      }
      _Data = modifier;
    }

    public void Parse(string Text)
    {
      if (string.IsNullOrEmpty(Text)) throw new Exception("Text cannot be empty.");

      _Data = Enumerable
                  .Range(0, Text.Length)
                  .Where(x => x % 2 == 0)
                  .Select(x => Convert.ToByte(Text.Substring(x, 2), 16))
                  .ToArray();
    }

  }

}
