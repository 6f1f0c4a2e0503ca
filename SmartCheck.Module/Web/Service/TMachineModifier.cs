/*
 * Declares the KeyTypes enumeration with RandomKey and MD5Key values.
 */
using System.Security.Cryptography;
using Microsoft.Win32;


namespace Licensing{
    public enum KeyTypes{RandomKey=0,MD5Key=1}
}
