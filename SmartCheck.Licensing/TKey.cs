/*
 * Holds the key bytes that TCode XORs with licence codes. A key is made randomly as 16 bytes, from
 * an MD5 hash of a string, or parsed from hex text, and ToString writes it back as lowercase hex.
 * ApplyModifier folds a machine modifier's bytes into a copy of the key; TCode calls it in each
 * constructor so that codes depend on the machine.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Licensing
{
  public class TKey
  {
    private byte[] _Data;

    public byte[] Data => _Data;

    public KeyTypes KeyType { get; protected set; }

    public TKey()
    {
      Initialize(16, KeyTypes.RandomKey, null);
    }

    public TKey(string Text)
    {
      Parse(Text);
    }

    public override string ToString()
    {
      if (Data == null) return base.ToString();

      StringBuilder value = new StringBuilder();

      for (int n = 0; n < Data.Length; n++)
      {
        value.Append(Data[n].ToString("x2"));
      }

      return value.ToString();
    }

    /// <summary>
    /// Allocates Size bytes and then fills them. The MD5 path replaces the buffer with the 16-byte
    /// hash, so Size matters only for the random and cleared cases.
    /// </summary>
    protected virtual void Initialize(int Size, KeyTypes KeyType, string KeyString)
    {
      _Data = new byte[Size];
      switch (KeyType)
      {
        case KeyTypes.RandomKey:
          GenerateRandomKey();
          break;
        case KeyTypes.MD5Key:
          GenerateMD5Key(KeyString);
          break;
        default:
          Clear();
          break;
      }
    }

    public void Clear()
    {
      for (int n = 0; n < _Data.Length; n++) Data[n] = 0;
    }

    public void GenerateRandomKey()
    {
      using (RandomNumberGenerator rand = RandomNumberGenerator.Create())
      {
        rand.GetBytes(Data);
      }
      KeyType = KeyTypes.RandomKey;
    }

    public void GenerateMD5Key(string KeyString)
    {
      if (string.IsNullOrEmpty(KeyString)) throw new Exception("Key string cannot be empty.");

      KeyType = KeyTypes.MD5Key;

      MD5 md5 = MD5.Create();
      try
      {
        // An MD5 hash is always 16 bytes, the same length as the default random key.
        _Data = md5.ComputeHash(Encoding.UTF8.GetBytes(KeyString));
      }
      finally
      {
        md5.Dispose();
      }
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

    public TKey ApplyModifier(TMachineModifier Modifier)
    {
      if (Modifier == null)
      {
        TKey result = new TKey();
        result.KeyType = KeyType;
        result._Data = _Data;
        return (result);
      }
      else
      {
        return ApplyModifier(Modifier.Data);
      }
    }

    /// <summary>
    /// A null or empty modifier returns this instance itself. Otherwise the modifier bytes are
    /// XORed into a copy, cycling over key positions; for example, a 20-byte modifier on a 16-byte
    /// key folds bytes 16–19 back onto positions 0–3.
    /// </summary>
    public TKey ApplyModifier(byte[] Modifier)
    {
      if ((Modifier == null) || (Modifier.Length < 1)) return this;

      // The random bytes made by new TKey() are replaced at once by a copy of this key, so only
      // the copy changes and the receiver stays intact.
      TKey result = new TKey();
      result.KeyType = KeyType;
      result._Data = Data.ToArray();

      if ((Modifier == null) || (Modifier.Length < 1) || (Data == null) || (Data.Length < 1)) return result;

      int n = 0;
      for (int i = 0; i < Modifier.Length; i++)
      {
        result._Data[n] = (byte)(result._Data[n] ^ Modifier[i]);
        n++;
        if (n >= result._Data.Length) n = 0;
      }

      return result;
    }
  }

}
