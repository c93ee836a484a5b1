using System;
using System.IO;
using System.Security.Cryptography;
using PAClientShared;

namespace DroidShared
{
    /// <summary>
    /// Seals data with AES-GCM under a key made once and kept in the app's private files, which
    /// only this app on this device can read. Sealed: 12-byte nonce, 16-byte tag, cipher text.
    /// </summary>
    public class DroidProtectData : IProtectData
    {
        const int NONCE = 12;
        const int TAG = 16;

        public byte[] Protect(byte[] data)
        {
            byte[] sealedData = new byte[NONCE + TAG + data.Length];
            RandomNumberGenerator.Fill(sealedData.AsSpan(0, NONCE));
            using (var aes = new AesGcm(Key(), TAG))
            {
                aes.Encrypt(sealedData.AsSpan(0, NONCE), data, sealedData.AsSpan(NONCE + TAG), sealedData.AsSpan(NONCE, TAG));
            }
            return sealedData;
        }

        public byte[] Unprotect(byte[] data)
        {
            byte[] plain = new byte[data.Length - NONCE - TAG];
            using (var aes = new AesGcm(Key(), TAG))
            {
                aes.Decrypt(data.AsSpan(0, NONCE), data.AsSpan(NONCE + TAG), data.AsSpan(NONCE, TAG), plain);
            }
            return plain;
        }

        static byte[] Key()
        {
            string path = Path.Combine(Android.App.Application.Context.FilesDir.AbsolutePath, "protect-data.key");
            if (!File.Exists(path))
            {
                File.WriteAllBytes(path, RandomNumberGenerator.GetBytes(32));
            }
            return File.ReadAllBytes(path);
        }
    }
}
