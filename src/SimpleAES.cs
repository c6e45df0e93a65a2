/*
 * Encrypts and decrypts byte arrays with Rijndael using a key and IV derived from a password.
 * PBKDF2 (Rfc2898DeriveBytes) runs with the fixed SALT and iteration count, so the same password
 * always yields the same key and IV. Decrypt only recovers data encrypted under the same password
 * with these same constants.
 */
using System.Text;
using System.Security.Cryptography;
using System.IO;


public  class SimpleAES {


	private static readonly byte[] SALT = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

	private static int _iterations = 10;


	public SimpleAES() {

	}


	public static byte[] Encrypt(byte[] plain, string password)
	{
		var cypher = Rijndael.Create();

		var rdb = new Rfc2898DeriveBytes(password, SALT, _iterations);
		// The first 32 derived bytes form a 256-bit key and the next 16 form the IV. Decrypt must
		// read them in the same order.
		cypher.Key = rdb.GetBytes(32);
		cypher.IV = rdb.GetBytes(16);

		MemoryStream ms = new MemoryStream();

		CryptoStream cs = new CryptoStream(ms, cypher.CreateEncryptor(), CryptoStreamMode.Write);
		cs.Write(plain, 0, plain.Length);
		// Closing the CryptoStream flushes the final padded block into ms. MemoryStream.ToArray
		// still works after the stream is closed.
		cs.Close();

		return ms.ToArray();

	}

	public static byte[] Decrypt(byte[] cipher, string password)
	{
		var cypher = Rijndael.Create();

		var rdb = new Rfc2898DeriveBytes(password, SALT, _iterations);
		cypher.Key = rdb.GetBytes(32);
		cypher.IV = rdb.GetBytes(16);

		MemoryStream ms = new MemoryStream();

		CryptoStream cs = new CryptoStream(ms, cypher.CreateDecryptor(), CryptoStreamMode.Write);
		cs.Write(cipher, 0, cipher.Length);
		// With a wrong password, the padding check on the final block usually throws a
		// CryptographicException here.
		cs.Close();

		return ms.ToArray();
	}



}
