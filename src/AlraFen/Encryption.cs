/*
 * Turns strings into Base64 ciphertext and back with two schemes. One is TripleDES in ECB mode,
 * keyed by a static string field. The other is AES in CBC mode, with a constant key and IV. Each
 * encrypt method must be paired with its own decrypt method, because TripleDES works on UTF-8 text
 * while AES works on UTF-16. The TripleDES pair returns an empty string on any failure, whereas
 * the AES pair lets exceptions reach the caller.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace AlraFen
{
    public static class Encryption
    {
        /// <summary>
        /// Both TripleDES methods share this field and overwrite it with its padded form on every
        /// call, so after the first call the padding changes nothing.
        /// </summary>
        static string tripleDesKey = "TRIPLEDES_KEY_PLACEHOLDR";

        #region TripleDESEncrypt

        public static string TripleDESEncrypt(string input)
        {
            try
            {
                // PadRight only lengthens strings shorter than 16 characters; for example, "abc"
                // gains 13 dashes. The resulting UTF-8 bytes must number 16 or 24 for TripleDES,
                // otherwise setting Key throws and the catch returns an empty string.
                tripleDesKey = tripleDesKey.PadRight(16, '-');
                var input_byte_array = Encoding.UTF8.GetBytes(input);
                TripleDESCryptoServiceProvider tripleDES = new TripleDESCryptoServiceProvider
                {
                    Key = Encoding.UTF8.GetBytes(tripleDesKey),
                    Mode = CipherMode.ECB,
                    Padding = PaddingMode.PKCS7
                };
                ICryptoTransform desencrypttransform = tripleDES.CreateEncryptor();
                // PKCS7 always adds 1 to 8 bytes, so a 5-byte input becomes one 8-byte block,
                // which is 12 Base64 characters.
                byte[] des_output_byte_array = desencrypttransform.TransformFinalBlock(input_byte_array, 0, input_byte_array.Length);
                tripleDES.Clear();
                return Convert.ToBase64String(des_output_byte_array, 0, des_output_byte_array.Length);
            }
            catch (Exception e)
            {
                // Any failure, such as a null input or a bad key size, comes back as an empty
                // string, while an empty input still encrypts to a full padding block.
                return "";
            }
        }



        #endregion TripleDESEncrypt

        #region TripleDESDecrypt
        public static string TripleDESDecrypt(string input)
        {
            try
            {
                tripleDesKey = tripleDesKey.PadRight(16, '-');
                // Input that is not valid Base64, or whose decrypted bytes fail PKCS7 unpadding
                // under this key, throws and yields an empty string.
                var input_byte_array = Convert.FromBase64String(input);
                TripleDESCryptoServiceProvider tripleDES = new TripleDESCryptoServiceProvider
                {
                    Key = Encoding.UTF8.GetBytes(tripleDesKey),
                    Mode = CipherMode.ECB,
                    Padding = PaddingMode.PKCS7
                };
                ICryptoTransform desencrypttransform = tripleDES.CreateDecryptor();
                byte[] des_output_byte_array =
                desencrypttransform.TransformFinalBlock(input_byte_array, 0, input_byte_array.Length);
                tripleDES.Clear();
                return Encoding.UTF8.GetString(des_output_byte_array);
            }
            catch (Exception e)
            {
                return "";
            }
        }
        #endregion TripleDESDecrypt

        #region AES256

        const string AesIV256 = @"AES_IV_PLACEHOLD";
        const string AesKey256 = @"AES_KEY_256_PLACEHOLDER_32_CHARS";

        public static string AESEncrypt(string text)
        {
            AesCryptoServiceProvider aes = new AesCryptoServiceProvider();
            aes.BlockSize = 128;
            aes.KeySize = 256;

            // The UTF-8 bytes of the two constants must come to 16 for the IV and 32 for the key
            // to match the 128-bit block and 256-bit key, or these setters throw.
            aes.IV = Encoding.UTF8.GetBytes(AesIV256);
            aes.Key = Encoding.UTF8.GetBytes(AesKey256);
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;

            // Plaintext is encoded as UTF-16, so AESDecrypt must decode with the same encoding;
            // unlike the TripleDES methods, no exception is caught here.
            var bytes = Encoding.Unicode.GetBytes(text);

            using (ICryptoTransform encrypt = aes.CreateEncryptor())
            {
                return Convert.ToBase64String(encrypt.TransformFinalBlock(bytes, 0, bytes.Length));
            }
        }

        public static string AESDecrypt(string text)
        {
            AesCryptoServiceProvider aes = new AesCryptoServiceProvider();
            aes.BlockSize = 128;
            aes.KeySize = 256;
            aes.IV = Encoding.UTF8.GetBytes(AesIV256);
            aes.Key = Encoding.UTF8.GetBytes(AesKey256);
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;

            // Bad Base64 or bad padding throws to the caller rather than returning an empty
            // string.
            var bytes = Convert.FromBase64String(text);

            using (ICryptoTransform decrypt = aes.CreateDecryptor())
            {
                byte[] dest = decrypt.TransformFinalBlock(bytes, 0, bytes.Length);
                return Encoding.Unicode.GetString(dest);
            }
        }

        #endregion AES256
    }
}
