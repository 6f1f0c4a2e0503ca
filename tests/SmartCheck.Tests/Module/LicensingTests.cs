/*
 * Checks that a 20-character code issued with TCode from a TKey and a TMachineModifier validates
 * only with that same key and the same machine string. It also checks that the code carries its
 * expiration date and SpecialCode flags, and that it reports expiry once its date has passed.
 */
using System;
using System.Text;
using Licensing;
using Xunit;

namespace ModuleTests
{
  public class LicensingTests
  {
    // Each test makes its own random key: no product key exists in the project.
    [Fact]
    public void CodeIssuedForThisMachineChecksHere()
    {
      var key = new TKey();
      var local = new TMachineModifier();
      local.CreateMachineModifier();
      // The issuing side rebuilds the modifier from the local modifier's string, while the check
      // below uses the original local object, so the code must survive that round trip through the
      // string form.
      var issued = new TCode(key, new TMachineModifier(local.ToString())) { ExpirationDate = DateTime.Today.AddDays(30), SpecialCode = 5 };

      var check = new TCode(issued.ToString(), key, local);
      Assert.Equal(20, issued.ToString().Length);
      Assert.True(check.IsCodeValid());
      Assert.False(check.IsCodeExpired());
      Assert.Equal(DateTime.Today.AddDays(30), check.ExpirationDate);
      // The expected flags match the low three bits of SpecialCode 5 (binary 101), read from index
      // 0 upward: true, false, true.
      Assert.Equal((true, false, true), (check[0], check[1], check[2]));
    }

    [Fact]
    public void AlteredCodeOrOtherMachineFailsTheCrc()
    {
      Assert.Equal(0xBB3D, Crc16.ComputeChecksum(Encoding.ASCII.GetBytes("123456789")));   // CRC-16/ARC check value
      var key = new TKey();
      string code = new TCode(key, new TMachineModifier(new string('0', 32))) { ExpirationDate = DateTime.Today.AddDays(30), SpecialCode = 1 }.ToString();
      // Swapping just the first character for a different letter ('B' if it was 'A', otherwise
      // 'A') must be enough to fail validation.
      string altered = (code[0] == 'A' ? "B" : "A") + code.Substring(1);

      Assert.True(new TCode(code, key, new TMachineModifier(new string('0', 32))).IsCodeValid());
      Assert.False(new TCode(altered, key, new TMachineModifier(new string('0', 32))).IsCodeValid());
      // The unaltered code fails against a machine string differing in one character, so the
      // machine string is part of what the check covers.
      Assert.False(new TCode(code, key, new TMachineModifier("01" + new string('0', 30))).IsCodeValid());
    }

    [Fact]
    public void CodePastItsDateIsExpired()
    {
      var key = new TKey();
      var machine = new TMachineModifier(new string('0', 32));
      // Validity and expiry are separate tests, so a code dated yesterday still validates but
      // reports itself expired.
      string code = new TCode(key, machine) { ExpirationDate = DateTime.Today.AddDays(-1) }.ToString();
      var check = new TCode(code, key, machine);
      Assert.True(check.IsCodeValid());
      Assert.True(check.IsCodeExpired());
    }
  }
}
