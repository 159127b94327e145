/*
 * UTF-8 versions of the hex helpers: text is hex-encoded byte by byte from its UTF-8 form and
 * decoded back the same way. Each character is XORed with the sum of the key's char codes.
 */
using System;
using System.Linq;
using System.Text;

namespace TaldeFen.utils
{
    class Utf8
    {
        public static String StringToHex(String input)
        {
            StringBuilder sb = new StringBuilder();
            byte[] bytes = UTF8Encoding.UTF8.GetBytes(input);
            foreach (byte b in bytes)
            {
                // The hex is written per UTF-8 byte, so 'é' gives "c3a9".
                sb.Append(String.Format("{0:x2}", b));
            }
            return sb.ToString();
        }

        public static String HexToString(String input)
        {
            byte[] bytes = new byte[input.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
            {
                bytes[i] = Convert.ToByte(input.Substring(i * 2, 2), 16);
            }
            // Byte sequences that are not valid UTF-8 are decoded to replacement characters.
            return Encoding.UTF8.GetString(bytes);
        }

        public static String XORCrypt(String text, String key)
        {
            var result = "";
            // The key is folded the same way as in AsciiUtils, so "ab" gives 195.
            int keyValue = key.Sum(t => t);
            for (int i = 0; i < text.Length; i++)
            {
                int c_i = System.Convert.ToInt32(text[i]);
                c_i = c_i ^ keyValue;
                // The full int result is kept. ConvertFromUtf32 throws if the value lands in the
                // surrogate range or above 0x10FFFF.
                result += Char.ConvertFromUtf32(c_i);
            }
            return result;
        }
    }
}
