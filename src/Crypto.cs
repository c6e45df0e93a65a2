/*
 * Encrypts and decrypts byte arrays with Rijndael. The key and IV are both derived from a password
 * through Rfc2898DeriveBytes, using SALT and _iterations. Both methods derive them the same way,
 * so Decrypt only restores data that was encrypted with the same password and settings.
 */
using System.Security.Cryptography;
using System.Text;
using System.IO;
using UnityEngine;

public class Crypto
{
    
    private static readonly byte[] SALT = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
    private static int _iterations = 2;
        
    public static byte[] Encrypt(byte[] plain, string password)
    {
        Rijndael RijndaelCipher = Rijndael.Create();
        Rfc2898DeriveBytes SecretKey = new Rfc2898DeriveBytes(password, SALT, _iterations);
        // The first 32 bytes drawn become the key and the next 16 become the IV. Changing this
        // order, or these counts, in one method but not the other breaks decryption.
        RijndaelCipher.Key = SecretKey.GetBytes(32);
        RijndaelCipher.IV = SecretKey.GetBytes(16);

        MemoryStream memoryStream = new MemoryStream();
        CryptoStream encryptor = new CryptoStream(memoryStream, RijndaelCipher.CreateEncryptor(), CryptoStreamMode.Write);
                     
        encryptor.Write(plain, 0, plain.Length);
        encryptor.Close();
        return memoryStream.ToArray();
    }

    public static byte[] Decrypt(byte[] cipher, string password)
    {
        Rijndael RijndaelCipher = Rijndael.Create();
        Rfc2898DeriveBytes SecretKey = new Rfc2898DeriveBytes(password, SALT, _iterations);
        RijndaelCipher.Key = SecretKey.GetBytes(32);
        RijndaelCipher.IV = SecretKey.GetBytes(16);
        
        MemoryStream memoryStream = new MemoryStream();
        CryptoStream decryptor = new CryptoStream(memoryStream, RijndaelCipher.CreateDecryptor(), CryptoStreamMode.Write);
        
        decryptor.Write(cipher, 0, cipher.Length);
        decryptor.Close();
        return memoryStream.ToArray();
    }
        
}
