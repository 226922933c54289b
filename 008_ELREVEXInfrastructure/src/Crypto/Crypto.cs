using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace ELREVEX.Infrastructure.Crypto;

/// <summary>
/// Password-based string encryption. The key and IV both come from the password and a fixed salt,
/// so equal inputs always give equal output.
/// </summary>
public class Crypto
{
    public static string AppPassword = "<app-password>";
    private static byte[] _salt = Encoding.ASCII.GetBytes("<salt>");

    /// <summary>
    /// Encrypts plaintext using AES 256bit key.
    /// </summary>
    /// <param name="plainText">Text to be encrypted</param>
    /// <param name="sharedSecret">A password used to generate a key for encryption</param>
    public static string EncryptStringAES(string plainText, string sharedSecret)
    {
        // Empty text is rejected as well as null, so empty ciphertext is never produced.
        if (string.IsNullOrEmpty(plainText))
        {
            throw new ArgumentNullException(nameof(plainText));
        }

        if (string.IsNullOrEmpty(sharedSecret))
        {
            throw new ArgumentNullException(nameof(sharedSecret));
        }

        string? outStr = null; // Encrypted string to return
        RijndaelManaged? aesAlg = null; // RijndaelManaged object used to encrypt the data.

        try
        {
            // generate the key from the shared secret and the salt
            var key = new Rfc2898DeriveBytes(sharedSecret, _salt);

            // Create a RijndaelManaged object
            aesAlg = new RijndaelManaged();
            // The key and IV are read one after the other from the same derived byte stream.
            // Decryption must read them in this same order and with the same sizes, or it will not
            // get the same values back.
            aesAlg.Key = key.GetBytes(aesAlg.KeySize / 8);
            aesAlg.IV = key.GetBytes(aesAlg.BlockSize / 8);

            // Create an encryptor to perform the stream transform.
            var encryptor = aesAlg.CreateEncryptor(aesAlg.Key, aesAlg.IV);

            // Create the streams used for encryption.
            using (var msEncrypt = new MemoryStream())
            {
                // The writers must be disposed before the buffer is read, because disposing
                // flushes the final padded block into msEncrypt.
                using (var csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                using (var swEncrypt = new StreamWriter(csEncrypt))
                {
                    //Write all data to the stream.
                    swEncrypt.Write(plainText);
                }

                // Base64, so the result can be stored as text and passed back to DecryptStringAES.
                outStr = Convert.ToBase64String(msEncrypt.ToArray());
            }
        }
        finally
        {
            // Clear the RijndaelManaged object.
            aesAlg?.Clear();
        }

        // Return the encrypted bytes from the memory stream.
        return outStr;
    }

    /// <summary>
    /// Decrypts a string using AES 256.
    /// </summary>
    /// <param name="cipherText">Text to be decrypted</param>
    /// <param name="sharedSecret">Password to generate key for decryption</param>
    public static string DecryptStringAES(string cipherText, string sharedSecret)
    {
        // The input must be Base64 text produced by EncryptStringAES using the same secret. Bad
        // Base64 or a wrong secret makes the calls below throw.
        if (string.IsNullOrEmpty(cipherText))
        {
            throw new ArgumentNullException(nameof(cipherText));
        }

        if (string.IsNullOrEmpty(sharedSecret))
        {
            throw new ArgumentNullException(nameof(sharedSecret));
        }

        // Declare the RijndaelManaged object
        // used to decrypt the data.
        RijndaelManaged? aesAlg = null;

        // Declare the string used to hold
        // the decrypted text.
        string? plaintext = null;

        try
        {
            // generate the key from the shared secret and the salt
            var key = new Rfc2898DeriveBytes(sharedSecret, _salt);

            // Create the streams used for decryption.
            byte[] bytes = Convert.FromBase64String(cipherText);
            using (var msDecrypt = new MemoryStream(bytes))
            {
                // Create a RijndaelManaged object
                // with the specified key and IV.
                aesAlg = new RijndaelManaged();
                // This must match the key and IV derivation order used in EncryptStringAES.
                aesAlg.Key = key.GetBytes(aesAlg.KeySize / 8);
                aesAlg.IV = key.GetBytes(aesAlg.BlockSize / 8);

                // Create a decrytor to perform the stream transform.
                var decryptor = aesAlg.CreateDecryptor(aesAlg.Key, aesAlg.IV);
                using (var csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
                using (var srDecrypt = new StreamReader(csDecrypt))
                {
                    // Read the decrypted bytes from the decrypting
                    // stream and place them in a string.
                    plaintext = srDecrypt.ReadToEnd();
                }
            }
        }
        finally
        {
            // Clear the RijndaelManaged object.
            aesAlg?.Clear();
        }

        return plaintext;
    }
}
