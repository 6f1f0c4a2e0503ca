/*
 * Holds a licence code as a byte buffer of at least ten bytes. Bytes 0–3 hold the expiry month,
 * day and little-endian year, and bytes 4–7 hold a 32-bit special code. The last two bytes hold a
 * CRC16 of the first eight bytes. Every setter rewrites that checksum, and IsCodeValid recomputes
 * it to check a decoded code. The text form is uppercase hex of the buffer XORed with a key, which
 * each constructor derives from a TKey and a machine modifier.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Text;

namespace Licensing
{
  public class TCode
  {
    /// <summary>
    /// Four date bytes, four special-code bytes and two checksum bytes.
    /// </summary>
    const int MinSize = 10;

    public byte[] Data => _Data;

    public DateTime ExpirationDate
    {
      get
      {
        int year;
        DateTime result;

        try
        {
          year = Data[3] << 8;
          year += Data[2];
          result = new DateTime(year, Data[0], Data[1]);
        }
        catch (Exception error)
        {
          Trace.WriteLine(error.ToString());
          // Any stored date that DateTime rejects (for example, month 0) yields yesterday, so
          // IsCodeExpired reports the code as expired.
          result = DateTime.Now.AddDays(-1);
        }

        return result;
      }
      set
      {
        Data[0] = (byte)value.Month;
        Data[1] = (byte)value.Day;
        // The year is split low byte first; for example, 2025 = 0x07E9 stores 0xE9 in byte 2 and
        // 0x07 in byte 3.
        Data[2] = (byte)(value.Year & 0x000000ff);
        Data[3] = (byte)((value.Year >> 8) & 0x000000ff);
        CalculateChecksum();
      }
    }

    public uint SpecialCode
    {
      // Bytes 4–7, read in the byte order BitConverter uses on this platform; the setter writes
      // them back the same way.
      get { return BitConverter.ToUInt32(Data, 4); }
      set
      {
        byte[] buffer = BitConverter.GetBytes(value);
        for (int n = 0; n < buffer.Length; n++)
        {
          Data[n + 4] = buffer[n];
        }
        CalculateChecksum();
      }
    }

    /// <summary>
    /// Tests one bit of SpecialCode; for example, index 3 checks mask 0x8. The C# shift uses only
    /// the low five bits of index, so index 32 tests the same bit as index 0.
    /// </summary>
    public bool this[int index]
    {
      get
      {
        bool result = false;
        uint flag;

        flag = (uint)(1 << index);
        result = ((SpecialCode & flag) == flag);
        return (result);
      }
    }

    private byte[] _Data;
    private TKey key = null;

    /// <summary>
    /// The key is combined with the machine modifier once, and every later encrypt or decrypt uses
    /// that derived key.
    /// </summary>
    public TCode(TKey Key, TMachineModifier Modifier)
    {
      key = Key.ApplyModifier(Modifier);
      _Data = new byte[MinSize];
      Clear();
    }

    public TCode(int Size, TKey Key, TMachineModifier Modifier)
    {
      key = Key.ApplyModifier(Modifier);

      // Smaller sizes are raised to MinSize, so the two checksum bytes at the end never overlap
      // bytes 0–7.
      if (Size < MinSize) _Data = new byte[MinSize];
      else _Data = new byte[Size];
      Clear();
    }

    /// <summary>
    /// The buffer comes entirely from Parse, so its length equals the number of decoded hex pairs.
    /// </summary>
    public TCode(string Code, TKey Key, TMachineModifier Modifier)
    {
      key = Key.ApplyModifier(Modifier);
      Clear();
      Parse(Code);
    }

    public void Clear()
    {
      if (_Data != null)
      {
        for (int n = 0; n < _Data.Length; n++) Data[n] = 0;
      }
    }

    /// <summary>
    /// Covers only bytes 0–7 and stores the result low byte first in the final two bytes. Any
    /// change to the date or special code must be followed by this call, or IsCodeValid fails.
    /// </summary>
    private void CalculateChecksum()
    {
      byte[] temp = new byte[8];
      Array.Copy(Data, temp, 8);
      var result = Crc16.ComputeChecksum(temp);
      Data[Data.Length - 2] = (byte)(result & 0xff);
      Data[Data.Length - 1] = (byte)((result >> 8) & 0xff);
    }

    public bool IsCodeExpired()
    {
      var expired = ExpirationDate;
      return DateTime.Now > ExpirationDate;
    }

    /// <summary>
    /// Repeats CalculateChecksum's computation and compares the result with the stored pair.
    /// </summary>
    public bool IsCodeValid()
    {
      byte[] temp = new byte[8];
      Array.Copy(Data, temp, 8);
      ushort result = Crc16.ComputeChecksum(temp);
      byte b1 = (byte)(result & 0xff);
      byte b2 = (byte)((result >> 8) & 0xff);
      return (b1 == Data[Data.Length - 2] && b2 == Data[Data.Length - 1]);
    }

    public void Parse(string Text)
    {
      if (string.IsNullOrEmpty(Text)) throw new Exception("Text cannot be empty.");

      // Each pair of hex digits becomes one byte; for example, "0A1F" gives 0x0A, 0x1F. An odd
      // length makes the last Substring throw, and a non-hex character makes Convert.ToByte throw.
      byte[] bytes = Enumerable
                    .Range(0, Text.Length)
                    .Where(x => x % 2 == 0)
                    .Select(x => Convert.ToByte(Text.Substring(x, 2), 16))
                    .ToArray();

      _Data = Decrypt(bytes);
    }

    /// <summary>
    /// XORs each byte with the key bytes in turn, wrapping back to the key's start; with a 16-byte
    /// key, byte 16 uses key byte 0. Because XOR undoes itself, Encrypt and Decrypt reverse each
    /// other.
    /// </summary>
    private byte[] Decrypt(byte[] Value)
    {
      byte[] result = new byte[Value.Length];

      int n = 0;
      for (int i = 0; i < Value.Length; i++)
      {
        byte keyByte = key.Data[n];
        byte valueByte = Value[i];
        result[i] = (byte)(keyByte ^ valueByte);
        n++;
        if (!(n < key.Data.Length)) n = 0;
      }

      return result;
    }

    private byte[] Encrypt(byte[] Value)
    {
      byte[] result = new byte[Value.Length];

      int n = 0;
      for (int i = 0; i < Value.Length; i++)
      {
        byte keyByte = key.Data[n];
        byte valueByte = Value[i];
        result[i] = (byte)(keyByte ^ valueByte);
        n++;
        if (!(n < key.Data.Length)) n = 0;
      }

      return result;
    }

    /// <summary>
    /// Produces the form Parse accepts: two uppercase hex digits per encrypted byte, so a ten-byte
    /// code gives 20 characters.
    /// </summary>
    public override string ToString()
    {
      if (Data == null) return base.ToString();

      byte[] encryptedBytes = Encrypt(Data);
      StringBuilder text = new StringBuilder();
      for (int n = 0; n < encryptedBytes.Length; n++)
      {
        text.Append(encryptedBytes[n].ToString("x2"));
      }
      var code = text.ToString();
      return code.ToUpper();
    }
  }

}
