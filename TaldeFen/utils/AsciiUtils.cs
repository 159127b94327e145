/*
 * Static helpers that turn text into hex with one hex pair per character, turn such hex back into
 * ASCII text, and XOR text with a single value taken from a key.
 */
using System;
using System.Linq;
using System.Text;

namespace TaldeFen.utils
{
    class AsciiUtils
    {
        public static string StringToHex(String asciiString)
        {
            string hex = "";
            foreach (char c in asciiString)
            {
                // Each char code is written as at least two lowercase hex digits. For example, 'A'
                // gives "41", and codes above 255 give more than two digits.
                hex += String.Format("{0:x2}", (uint)c);
            }
            return hex;
        }

        public static String HexToString(String hexString)
        {
            // Integer division drops an odd trailing digit. A non-hex pair makes Convert.ToByte
            // throw.
            byte[] bytes = new byte[hexString.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
            {
                bytes[i] = Convert.ToByte(hexString.Substring(i * 2, 2), 16);
            }
            return Encoding.ASCII.GetString(bytes);
        }

        public static String XORCrypt(String textToEncrypt, String key)
        {
            var outSb = new StringBuilder(textToEncrypt.Length);
            char c;
            // The key is folded into one number by summing its char codes. For example, "ab" gives
            // 97 + 98 = 195.
            int keyValue = key.Aggregate(0, (current, t) => current + t);
            for (int i = 0; i < textToEncrypt.Length; i++)
            {
                c = textToEncrypt[i];
                // Only the low 8 bits of the XOR are kept, so every output char falls in 0..255.
                c = (char)(byte)(c ^ keyValue);
                outSb.Append(c);
            }
            return outSb.ToString();
        }
    }
}
