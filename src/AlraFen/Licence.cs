/*
 * Encrypts and decrypts licence strings with TripleDES in ECB mode under a key supplied by the
 * caller, producing and reading Base64. Both methods follow the same steps as the TripleDES pair
 * in Encryption, except that the key is a parameter rather than shared static state. The same key
 * must therefore be passed to each method, and any failure returns an empty string.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace AlraFen
{
    public static class Licence
    {
        public static string EncryptLicence(string input, string key)
        {
            try
            {

                // Keys shorter than 16 characters are padded with dashes; for example, "key1"
                // gains 12 dashes. A null key, or a key whose UTF-8 bytes are neither 16 nor 24
                // long, throws and ends in the empty-string return.
                key = key.PadRight(16, '-');
                var input_byte_array = Encoding.UTF8.GetBytes(input);
                TripleDESCryptoServiceProvider tripleDES = new TripleDESCryptoServiceProvider
                {
                    Key = Encoding.UTF8.GetBytes(key),
                    Mode = CipherMode.ECB,
                    Padding = PaddingMode.PKCS7
                };
                ICryptoTransform desencrypttransform = tripleDES.CreateEncryptor();
                byte[] des_output_byte_array = desencrypttransform.TransformFinalBlock(input_byte_array, 0, input_byte_array.Length);
                tripleDES.Clear();
                return Convert.ToBase64String(des_output_byte_array, 0, des_output_byte_array.Length);
            }
            catch (Exception e)
            {
                return "";
            }
        }

        public static string DecryptLicence(string input, string key)
        {
            try
            {
                // This padding matches EncryptLicence, so a short key given to both methods
                // produces the same 16-byte TripleDES key.
                key = key.PadRight(16, '-');
                var input_byte_array = Convert.FromBase64String(input);
                TripleDESCryptoServiceProvider tripleDES = new TripleDESCryptoServiceProvider
                {
                    Key = Encoding.UTF8.GetBytes(key),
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
                // A wrong key usually fails PKCS7 unpadding and lands here, though it can also
                // yield garbled text whose padding happens to check out.
                return "";
            }
        }

    }
}
