// Stand-in for the maker's utility library, which is not to be had: only the members that this
// program calls, written from their callers.
using System;
using System.Security.Cryptography;
using System.Text;

namespace DordeLin.Utilities
{
	/// <summary>
	/// Holds a text encrypted in memory with a key made for this store alone.
	/// </summary>
	class EncryptedStore
	{
		private readonly byte[] Key = new byte[32];
		private readonly byte[] IV = new byte[16];
		private byte[] Data;

		public EncryptedStore()
		{
			using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
			{
				rng.GetBytes(Key);
				rng.GetBytes(IV);
			}
		}

		public void SetData(char[] data)
		{
			byte[] plain = Encoding.Unicode.GetBytes(data);
			using (Aes aes = Aes.Create())
			using (ICryptoTransform enc = aes.CreateEncryptor(Key, IV))
				Data = enc.TransformFinalBlock(plain, 0, plain.Length);
			Array.Clear(plain, 0, plain.Length);
		}

		/// <summary>
		/// Returns the stored text, or null while nothing was stored.
		/// </summary>
		public string GetData()
		{
			if (Data == null)
				return null;
			using (Aes aes = Aes.Create())
			using (ICryptoTransform dec = aes.CreateDecryptor(Key, IV))
				return Encoding.Unicode.GetString(dec.TransformFinalBlock(Data, 0, Data.Length));
		}
	}

	static class HiResDateTime
	{
		public static DateTime UtcNow
		{
			get { return DateTime.UtcNow; }
		}
	}
}
