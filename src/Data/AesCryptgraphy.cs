/*
 * Wraps AES in CBC mode with PKCS7 padding for strings, passing the IV, key and ciphertext around
 * as Base64 text. A caller gets an IV and key from one of the CreateKey overloads, either random
 * or derived from two passwords. It then hands that same pair to Encrypt and Decrypt. BlockSize
 * and KeySize are in bits and must match the byte lengths of the IV and key that are passed in.
 */
using System;
using System.IO;
using System.Security.Cryptography;


namespace IxbeZo.Data
{
    class AesCryptgraphy
    {
        /// <summary>
        /// Divides the bit sizes into byte counts, so 128 becomes 16 and 256 becomes 32.
        /// </summary>
        private const int OneByteBits = 8;

        /// <summary>
        /// AESのブロックサイズを取得・設定する
        /// （128、192、256のいずれかの数字を入力）
        /// </summary>
        public int BlockSize { get; set; }

        /// <summary>
        /// AESのキーサイズを取得・設定する
        /// AESのキーサイズは鍵の長さともいえる
        /// キーサイズが小さいとブルートフォース攻撃で解読される可能性があるので、32以上を推奨
        /// （128、192、256のいずれかの数字が入る）
        /// </summary>
        public int KeySize { get; set; }

        public AesCryptgraphy()
        {
            BlockSize = 128;
            KeySize = 256;
        }

        /// <summary>
        /// Only the key length can be chosen here; the block size stays at 128 bits, the only block
        /// size AES defines.
        /// </summary>
        public AesCryptgraphy(int keySize)
        {
            BlockSize = 128;
            KeySize = keySize;
        }

        /// <summary>
        /// ランダムでキーと初期化ベクトルを作る
        /// </summary>
        public void CreateKey(out string iv, out string key)
        {
            var aes = new AesCryptoServiceProvider()
            {
                BlockSize = BlockSize,
                KeySize = KeySize,
                Mode = CipherMode.CBC,
                Padding = PaddingMode.PKCS7
            };
            aes.GenerateIV();
            aes.GenerateKey();
            iv = Convert.ToBase64String(aes.IV);
            key = Convert.ToBase64String(aes.Key);
        }

        /// <summary>
        /// パスワードから初期化ベクトルと共通鍵を作る
        /// </summary>
        public void CreateKey(string ivPassword, out string iv, string keyPassword, out string key)
        {

            // The second argument of Rfc2898DeriveBytes is a salt length in bytes, not an output
            // length; the output length is the GetBytes argument on the next line.
            var ivGen = new Rfc2898DeriveBytes(ivPassword, KeySize / OneByteBits);
            // With the default 128-bit block this yields a 16-byte IV.
            var ivByte = ivGen.GetBytes(BlockSize / OneByteBits);
            iv = Convert.ToBase64String(ivByte);

            var keyGen = new Rfc2898DeriveBytes(keyPassword, KeySize / OneByteBits);
            // With KeySize 256 this yields a 32-byte key, which becomes a 44-character Base64
            // string.
            var keyByte = keyGen.GetBytes(KeySize / OneByteBits);
            key = Convert.ToBase64String(keyByte);
        }

        /// <summary>
        /// 暗号化
        /// </summary>
        /// <param name="plainText">暗号化したい文字</param>
        public string Encrypt(string plainText, string iv, string key)
        {
            var cipherText = string.Empty;

            var aes = new AesCryptoServiceProvider()
            {
                BlockSize = BlockSize,
                KeySize = KeySize,
                Mode = CipherMode.CBC,
                Padding = PaddingMode.PKCS7,
                IV = Convert.FromBase64String(iv),
                Key = Convert.FromBase64String(key)
            };

            using (var mmStream = new MemoryStream())
            using (var encryptor = aes.CreateEncryptor())
            using (var ctStream = new CryptoStream(mmStream, encryptor, CryptoStreamMode.Write))
            {
                // Disposing the writer here closes the CryptoStream, which writes the final padded
                // block into mmStream; reading mmStream before this point would lose that block.
                using (var streamWriter = new StreamWriter(ctStream))
                {
                    streamWriter.Write(plainText);
                }
                // PKCS7 rounds the output up to the next multiple of 16 bytes: a 5-byte text gives
                // 16 bytes (24 Base64 characters), and an empty text still gives one 16-byte
                // padding block.
                cipherText = Convert.ToBase64String(mmStream.ToArray());
            }
            return cipherText;
        }

        /// <summary>
        /// 復号化
        /// </summary>
        /// <param name="cipherText">暗号化されている文字</param>
        public string Decrypt(string cipherText, string iv, string key)
        {
            var plainText = string.Empty;

            var aes = new AesCryptoServiceProvider()
            {
                BlockSize = BlockSize,
                KeySize = KeySize,
                Mode = CipherMode.CBC,
                Padding = PaddingMode.PKCS7,
                IV = Convert.FromBase64String(iv),
                Key = Convert.FromBase64String(key)
            };

            // The iv and key must be the ones used by Encrypt; a mismatch often throws a
            // CryptographicException at the padding check instead of returning wrong text.
            using (var mmStream = new MemoryStream(Convert.FromBase64String(cipherText)))
            using (var decryptor = aes.CreateDecryptor())
            using (var ctStream = new CryptoStream(mmStream, decryptor, CryptoStreamMode.Read))
            using (var streamReader = new StreamReader(ctStream))
            {
                plainText = streamReader.ReadToEnd();
            }
            return plainText;
        }
    }
}
