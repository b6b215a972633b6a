// A small replacement for Easy Save 2 (ES2), written from the game's callers; not the vendor's code.
// "name?encrypt=true&password=p" is the file name in Application.persistentDataPath; with encrypt=true the data
// is AES-256 encrypted with a key derived from the password (PBKDF2) and signed with HMAC-SHA256, so a wrong
// password throws a CryptographicException instead of reading back.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using UnityEngine;

public static class ES2
{
	public static bool Exists(string path)
	{
		return File.Exists(FilePath(path));
	}

	public static void Save<TKey, TValue>(Dictionary<TKey, TValue> data, string path)
	{
		MemoryStream stream = new MemoryStream();
		BinaryWriter writer = new BinaryWriter(stream);
		writer.Write(data.Count);
		foreach(KeyValuePair<TKey, TValue> pair in data)
		{
			writer.Write(Convert.ToString(pair.Key, CultureInfo.InvariantCulture));
			writer.Write(Convert.ToString(pair.Value, CultureInfo.InvariantCulture));
		}
		string password = Password(path);
		Directory.CreateDirectory(Application.persistentDataPath);
		File.WriteAllBytes(FilePath(path), password == null ? stream.ToArray() : Encrypt(stream.ToArray(), password));
	}

	public static Dictionary<TKey, TValue> LoadDictionary<TKey, TValue>(string path)
	{
		byte[] bytes = File.ReadAllBytes(FilePath(path));
		string password = Password(path);
		BinaryReader reader = new BinaryReader(new MemoryStream(password == null ? bytes : Decrypt(bytes, password)));
		Dictionary<TKey, TValue> data = new Dictionary<TKey, TValue>();
		for(int count = reader.ReadInt32(); count > 0; count--)
		{
			TKey key = (TKey)Convert.ChangeType(reader.ReadString(), typeof(TKey), CultureInfo.InvariantCulture);
			data[key] = (TValue)Convert.ChangeType(reader.ReadString(), typeof(TValue), CultureInfo.InvariantCulture);
		}
		return data;
	}

	static string FilePath(string path)
	{
		int query = path.IndexOf('?');
		return Path.Combine(Application.persistentDataPath, query < 0 ? path : path.Substring(0, query));
	}

	// The password when the path asks for encryption, else null.
	static string Password(string path)
	{
		int query = path.IndexOf('?');
		if(query < 0)
			return null;
		bool encrypt = false;
		string password = "";
		// Only encrypt and password are read from the query here. Any other parameter, such as the
		// tag Easy Save 2 uses to keep several values in one file, is ignored, so each save
		// replaces the whole file.
		foreach(string pair in path.Substring(query + 1).Split('&'))
		{
			int eq = pair.IndexOf('=');
			string key = eq < 0 ? pair : pair.Substring(0, eq), value = eq < 0 ? "" : pair.Substring(eq + 1);
			if(key == "encrypt") encrypt = value == "true";
			else if(key == "password") password = value;
		}
		return encrypt ? password : null;
	}

	// File layout: salt (16) | IV (16) | ciphertext | HMAC of all before it (32).
	static byte[] Encrypt(byte[] plain, string password)
	{
		byte[] salt = new byte[16];
		RandomNumberGenerator.Create().GetBytes(salt);
		using(Aes aes = Aes.Create())
		{
			byte[] macKey;
			aes.Key = Keys(password, salt, out macKey);
			aes.GenerateIV();
			byte[] cipher = aes.CreateEncryptor().TransformFinalBlock(plain, 0, plain.Length);
			byte[] body = new byte[32 + cipher.Length];
			Buffer.BlockCopy(salt, 0, body, 0, 16);
			Buffer.BlockCopy(aes.IV, 0, body, 16, 16);
			Buffer.BlockCopy(cipher, 0, body, 32, cipher.Length);
			byte[] mac = new HMACSHA256(macKey).ComputeHash(body);
			byte[] file = new byte[body.Length + 32];
			Buffer.BlockCopy(body, 0, file, 0, body.Length);
			Buffer.BlockCopy(mac, 0, file, body.Length, 32);
			return file;
		}
	}

	static byte[] Decrypt(byte[] file, string password)
	{
		if(file.Length < 64)
			throw new CryptographicException("ES2: the file is not an encrypted save");
		byte[] salt = new byte[16], iv = new byte[16];
		Buffer.BlockCopy(file, 0, salt, 0, 16);
		Buffer.BlockCopy(file, 16, iv, 0, 16);
		byte[] macKey;
		byte[] key = Keys(password, salt, out macKey);
		byte[] mac = new HMACSHA256(macKey).ComputeHash(file, 0, file.Length - 32);
		for(int i = 0; i < 32; i++)
			if(mac[i] != file[file.Length - 32 + i])
				throw new CryptographicException("ES2: wrong password or damaged file");
		using(Aes aes = Aes.Create())
		{
			aes.Key = key;
			aes.IV = iv;
			return aes.CreateDecryptor().TransformFinalBlock(file, 32, file.Length - 64);
		}
	}

	static byte[] Keys(string password, byte[] salt, out byte[] macKey)
	{
		byte[] keys = new Rfc2898DeriveBytes(password, salt, 1000).GetBytes(64);
		byte[] aesKey = new byte[32];
		macKey = new byte[32];
		Buffer.BlockCopy(keys, 0, aesKey, 0, 32);
		Buffer.BlockCopy(keys, 32, macKey, 0, 32);
		return aesKey;
	}
}
