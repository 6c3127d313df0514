/*
 * Encrypts strings with DES into uppercase hexadecimal text and turns such text back into the
 * plain string. Both methods build the key and IV from the same constant and turn text into bytes
 * with Encoding.Default, so text encrypted on one machine decrypts to the same text there. Any
 * failure returns the input unchanged instead of throwing, so a caller gets the original text back
 * when encryption or decryption fails.
 */
using System;
using System.Security.Cryptography;

namespace DalveVan.UI.Common
{
    /// <summary>
    /// 加密解密类
    /// </summary>
    internal static class Encryption
    {
        /// <summary>
        /// 64位加密
        /// </summary>
        /// <param name="rs">待加密字符串</param>
        /// <returns>16进制加密字符串</returns>
        internal static string Encrypt(string rs)
        {
            // DES needs an 8-byte key and an 8-byte IV; setting an array of another length throws,
            // and the catch then returns the input.
            byte[] rgbKey = System.Text.Encoding.ASCII.GetBytes("ENCRYPTION_KEY_PLACEHOLDER");
            byte[] rgbIV = System.Text.Encoding.ASCII.GetBytes("ENCRYPTION_KEY_PLACEHOLDER");

            using (DESCryptoServiceProvider dsp = new DESCryptoServiceProvider())
            {
                try
                {
                    byte[] bytes = System.Text.Encoding.Default.GetBytes(rs);
                    dsp.Key = rgbKey;
                    dsp.IV = rgbIV;
                  
                    using ( System.IO.MemoryStream ms = new System.IO.MemoryStream())
                    {
                        using (CryptoStream cs
                        = new CryptoStream(ms, dsp.CreateEncryptor(), CryptoStreamMode.Write))
                        {
                            cs.Write(bytes, 0, bytes.Length);
                            // FlushFinalBlock writes the padded last block; reading the stream
                            // before it would drop the tail of the cipher text.
                            cs.FlushFinalBlock();

                            System.Text.StringBuilder sb = new System.Text.StringBuilder();
                            foreach (byte b in ms.ToArray())
                            {
                                // Each byte becomes two uppercase hex digits, e.g. 0x0A gives
                                // "0A"; a 5-byte input pads to one 8-byte block and yields 16
                                // characters.
                                sb.AppendFormat("{0:X2}", b);
                            }
                            return sb.ToString();
                        }
                    }
                }
                catch
                {
                    return rs;
                }
            }
        }
        /// <summary>
        /// 64位解密
        /// </summary>
        /// <param name="rs">16进制加密字符串</param>
        /// <returns>解密字符串</returns>
        internal static string Decrypt(string rs)
        {
            byte[] rgbKey = System.Text.Encoding.ASCII.GetBytes("ENCRYPTION_KEY_PLACEHOLDER");
            byte[] rgbIV = System.Text.Encoding.ASCII.GetBytes("ENCRYPTION_KEY_PLACEHOLDER");

            using (DESCryptoServiceProvider dsp = new DESCryptoServiceProvider())
            {
                try
                {
                    // Each pair of characters is read as one hex byte, e.g. "0A" gives 10; an odd
                    // last character is left out, and non-hex text throws into the catch.
                    byte[] bytes = new byte[rs.Length / 2];
                    for (int i = 0; i < rs.Length / 2; i++)
                    {
                        int x = Convert.ToInt32(rs.Substring(i * 2, 2), 16);
                        bytes[i] = (byte)x;
                    }
                    dsp.Key = rgbKey;
                    dsp.IV = rgbIV;
                    using (System.IO.MemoryStream ms = new System.IO.MemoryStream())
                    {
                        using (CryptoStream cs
                        = new CryptoStream(ms, dsp.CreateDecryptor(), CryptoStreamMode.Write))
                        {
                            cs.Write(bytes, 0, bytes.Length);
                            cs.FlushFinalBlock();
                            
                            // Decryption only works with the same key, IV and padding; a wrong
                            // block size or wrong padding throws, and the input is returned
                            // unchanged.
                            return System.Text.Encoding.Default.GetString(ms.ToArray());
                        }
                    }
                }
                catch
                {
                    return rs;
                }
            }
        }
    }
}
