/*
 * Encrypts and decrypts UTF-8 strings with AES in CBC mode with PKCS7 padding, and passes the
 * result around as Base64 text. Each encryption draws a fresh random IV and emits a 4-byte IV
 * length, then the IV, then the ciphertext. Decryption parses exactly that layout, so it only
 * accepts output of EncryptStringAES made with the same key. CryptoKeys exposes a key array
 * decoded from Base64 when the class is first used.
 */
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

public static class CryptoKeys
{
    public static readonly byte[] Key = Convert.FromBase64String("AAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAA=");
}
public class CryptoHelper
{
    public static string EncryptStringAES(string plainText, byte[] key)
    {
        // Null or empty input is rejected with ArgumentNullException, so an empty string cannot be
        // encrypted.
        if (string.IsNullOrEmpty(plainText))
            throw new ArgumentNullException("plainText");
        if (key == null || key.Length == 0)
            throw new ArgumentNullException("key");

        byte[] plainBytes = Encoding.UTF8.GetBytes(plainText);

        using (AesManaged aesAlg = new AesManaged())
        {
            aesAlg.Mode = CipherMode.CBC;
            aesAlg.Padding = PaddingMode.PKCS7;
            // The AES Key setter accepts only 16, 24 or 32 bytes and throws for any other length.
            aesAlg.Key = key;

            // BlockSize is 128 bits, so the IV is 16 bytes.
            byte[] iv = new byte[aesAlg.BlockSize / 8];
            using (var rng = new RNGCryptoServiceProvider())
            {
                rng.GetBytes(iv);
            }
            aesAlg.IV = iv;

            using (var encryptor = aesAlg.CreateEncryptor(aesAlg.Key, aesAlg.IV))
            {
                using (var ms = new System.IO.MemoryStream())
                {
                    // A 5-byte plaintext pads to one 16-byte block, giving 4 + 16 + 16 = 36 bytes,
                    // or 48 Base64 characters; the length prefix uses the machine's byte order.
                    ms.Write(BitConverter.GetBytes(iv.Length), 0, 4);
                    ms.Write(iv, 0, iv.Length);

                    using (var cs = new CryptoStream(ms, encryptor, CryptoStreamMode.Write))
                    {
                        cs.Write(plainBytes, 0, plainBytes.Length);
                        // Pads the data and writes the last block into ms before the array is
                        // taken.
                        cs.FlushFinalBlock();
                    }

                    // Clears the UTF-8 copy of the plaintext once it has been encrypted.
                    Array.Clear(plainBytes, 0, plainBytes.Length);
                    return Convert.ToBase64String(ms.ToArray());
                }
            }
        }
    }
    public static string DecryptStringAES(string cipherText, byte[] key)
    {
        if (string.IsNullOrEmpty(cipherText))
            throw new ArgumentNullException("cipherText");
        if (key == null || key.Length == 0)
            throw new ArgumentNullException("key");

        byte[] cipherBytes = Convert.FromBase64String(cipherText);

        using (AesManaged aesAlg = new AesManaged())
        {
            aesAlg.Mode = CipherMode.CBC;
            aesAlg.Padding = PaddingMode.PKCS7;
            aesAlg.Key = key;

            using (var ms = new System.IO.MemoryStream(cipherBytes))
            {
                byte[] lengthBytes = new byte[4];
                ms.Read(lengthBytes, 0, lengthBytes.Length);
                int ivLength = BitConverter.ToInt32(lengthBytes, 0);

                // Rejects a header whose stored length is not 16 before the IV setter sees it.
                if (ivLength != (aesAlg.BlockSize / 8))
                    throw new CryptographicException("Geçersiz IV uzunluğu.");

                byte[] iv = new byte[ivLength];
                ms.Read(iv, 0, iv.Length);
                aesAlg.IV = iv;

                // The stream now sits past the 20-byte header, so the decryptor reads only
                // ciphertext; a wrong key or altered data usually fails while reading, with a
                // padding CryptographicException.
                using (var decryptor = aesAlg.CreateDecryptor(aesAlg.Key, aesAlg.IV))
                using (var cs = new CryptoStream(ms, decryptor, CryptoStreamMode.Read))
                using (var msOut = new System.IO.MemoryStream())
                {
                    // Reads in 1024-byte chunks until Read returns 0.
                    byte[] buffer = new byte[1024];
                    int bytesRead;
                    while ((bytesRead = cs.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        msOut.Write(buffer, 0, bytesRead);
                    }

                    return Encoding.UTF8.GetString(msOut.ToArray());
                }
            }
        }
    }
}
