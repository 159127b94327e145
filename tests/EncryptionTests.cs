/*
 * Checks that TripleDESEncryption round-trips text, first with a caller-supplied key and IV, then
 * with a key and IV that the encrypt call hands back through out parameters.
 */
using System.Linq;
using Encryption;
using Xunit;

namespace IxviRia.Tests
{
    public class EncryptionTests
    {
        [Fact]
        public void EncryptedTextDecryptsBack()
        {
            // Repeating the 32-character sentence 20 times gives 640 characters, so the text spans
            // many cipher blocks.
            string text = string.Concat(Enumerable.Repeat("Meet me at the station at noon. ", 20));
            byte[] key = Enumerable.Range(1, 24).Select(i => (byte)i).ToArray();
            byte[] iv = Enumerable.Range(1, 8).Select(i => (byte)i).ToArray();

            Assert.Equal(text, TripleDESEncryption.DecryptData(TripleDESEncryption.EncryptData(key, iv, text), key, iv));

            string encrypted = TripleDESEncryption.EncryptData(text, out key, out iv);
            Assert.Equal(text, TripleDESEncryption.DecryptData(encrypted, key, iv));
        }
    }
}
