/*
 * Checks that AesCryptgraphy, given the app's IV and key constants, turns Japanese text into a
 * different cipher string and decrypts that string back to the same text.
 */
using IxbeZo.Constants;
using IxbeZo.Data;
using Xunit;

namespace IxbeZo.Tests
{
    public class AesCryptgraphyTests
    {
        [Fact]
        public void TextEncryptedWithTheAppKeyDecryptsBack()
        {
            // CloudService decrypts the stored cloud keys with these two constants.
            var aes = new AesCryptgraphy();
            string cipher = aes.Encrypt("アクセスキー-123", CommonConst.IV_PHRASE, CommonConst.KEY_PHRASE);

            Assert.NotEqual("アクセスキー-123", cipher);
            Assert.Equal("アクセスキー-123", aes.Decrypt(cipher, CommonConst.IV_PHRASE, CommonConst.KEY_PHRASE));
        }
    }
}
