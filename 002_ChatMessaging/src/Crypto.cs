/*
 * Collects the symmetric and key-agreement primitives for chat content. HashThenEncryptAsync
 * encrypts a message body with AES-256-CBC after appending the body's SHA-256 hash.
 * DecryptThenVerifyAsync reverses this and rejects data whose trailing hash does not match.
 * GenerateKey makes 32-byte per-message keys, and HashThenEncryptKey or EncryptKey wrap them under
 * a key-encryption key using ECB without padding. Rebex provides the Curve25519 key pairs and
 * shared secrets, CombineKeys hashes two keys into one, and GetKeyUrl and GetKeyInfo carry a key
 * in a URL query.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Chat.Common;
using Rebex.Security.Cryptography;

namespace Chat.Messaging
{
    public static class Crypto
    {
        /// <summary>
        /// Length in bytes of generated and unwrapped keys, i.e. the 256-bit size both AES
        /// configurations use.
        /// </summary>
        private const int KeySize = 32;
        private const int BitsPerByte = 8;
        private const string SenderQueryParameterKey = "s";
        private const string RecipientQueryParameterKey = "r";
        private const string KeyIdQueryParameterKey = "kid";
        private const string KeyQueryParameterKey = "k";
        /// <summary>
        /// One shared generator serves every GenerateKey call.
        /// </summary>
        private static readonly RandomNumberGenerator Rng = RandomNumberGenerator.Create();

        public const string KeyPath = "key";

        /// <summary>
        /// Output layout is CBC(plaintext || SHA-256(plaintext)). The plaintext stream must be
        /// seekable and positioned at 0, because it is read once for encryption, then rewound and
        /// read again for the hash. Example: 10 bytes of plaintext plus a 32-byte hash is 42 bytes,
        /// which PKCS7 pads to 48 bytes of ciphertext.
        /// </summary>
        public static async Task HashThenEncryptAsync(Stream plaintext, Stream ciphertext, byte[] key)
        {
            using (var aes = CreateAes())
            {
                // AES uses a 128-bit block, so this is a 16-byte IV. The IV is not written to the
                // output, so DecryptThenVerifyAsync must build the same one.
                var iv = new byte[aes.BlockSize / BitsPerByte];

                using (var encryptor = aes.CreateEncryptor(key, iv))
                using (var cipher = new CryptoStream(ciphertext, encryptor, CryptoStreamMode.Write))
                {
                    await plaintext.CopyToAsync(cipher).ConfigureAwait(false);
                    // Rewinds so ComputeHash reads the whole plaintext; without this it would hash
                    // only the empty remainder.
                    plaintext.Position = 0;

                    using (var sha = new SHA256Managed())
                    {
                        var hash = sha.ComputeHash(plaintext);
                        // The hash goes through the same cipher stream, so it is encrypted and
                        // appended after the plaintext.
                        await cipher.WriteAsync(hash, 0, hash.Length).ConfigureAwait(false);
                    }

                    // Emits the final padded block. Disposing the CryptoStream then also closes
                    // the ciphertext stream; MemoryStream.ToArray still works after that, which
                    // the byte-array overload relies on.
                    cipher.FlushFinalBlock();
                }
            }
        }

        /// <summary>
        /// Content encryption settings: AES-256 in CBC with PKCS7 padding, so any plaintext length
        /// is accepted.
        /// </summary>
        private static AesManaged CreateAes()
        {
            return new AesManaged
                   {
                       Padding = PaddingMode.PKCS7,
                       Mode = CipherMode.CBC,
                       KeySize = 256 // bits per key
                   };
        }

        /// <summary>
        /// Key-wrapping settings: ECB with no padding, so input must be whole 16-byte blocks. A
        /// 32-byte key is two blocks, and a key plus its 32-byte hash is four.
        /// </summary>
        private static AesManaged CreateAesForKey()
        {
            return new AesManaged
                   {
                       Padding = PaddingMode.None,
                       Mode = CipherMode.ECB,
                       KeySize = 256 // bits per key
                   };
        }

        public static async Task<byte[]> HashThenEncryptAsync(byte[] plaintext, byte[] key)
        {
            var plaintextStream = new MemoryStream(plaintext);
            var ciphertextStream = new MemoryStream();
            await HashThenEncryptAsync(plaintextStream, ciphertextStream, key).ConfigureAwait(false);
            return ciphertextStream.ToArray();
        }

        /// <summary>
        /// Encodes the text as UTF-8 before encrypting, so the receiver must decode the plaintext
        /// as UTF-8.
        /// </summary>
        public static Task<byte[]> HashThenEncryptAsync(string plaintext, byte[] key)
        {
            return HashThenEncryptAsync(System.Text.Encoding.UTF8.GetBytes(plaintext), key);
        }

        /// <summary>
        /// Decrypts the whole ciphertext into memory, treats the last 32 bytes as the SHA-256 hash,
        /// and writes only the preceding bytes once the hash matches. On a mismatch it throws
        /// InvalidDataException and writes nothing. A wrong key or corrupted input can fail earlier
        /// with a padding error from the CryptoStream.
        /// </summary>
        public static async Task DecryptThenVerifyAsync(Stream ciphertext, Stream plaintext, byte[] key)
        {
            using (var aes = CreateAes())
            {
                var iv = new byte[aes.BlockSize / BitsPerByte];

                using (var decryptor = aes.CreateDecryptor(key, iv))
                using (var cipher = new CryptoStream(ciphertext, decryptor, CryptoStreamMode.Read))
                using (var sha = new SHA256Managed())
                {
                    var decryptedMessageBytes = new MemoryStream();
                    await cipher.CopyToAsync(decryptedMessageBytes).ConfigureAwait(false);

                    var hashSize = sha.HashSize / BitsPerByte;
                    // Example: 42 decrypted bytes minus a 32-byte hash leaves plaintextSize 10,
                    // and the hash occupies bytes 10 to 41.
                    var plaintextSize = (int)decryptedMessageBytes.Length - hashSize;
                    var receivedDecryptedMessageBytes = decryptedMessageBytes.ToArray();
                    var computedHash = sha.ComputeHash(receivedDecryptedMessageBytes, 0, plaintextSize);

                    var receivedHash = new byte[hashSize];
                    Array.Copy(receivedDecryptedMessageBytes, plaintextSize, receivedHash, 0, hashSize);

                    if (!computedHash.SequenceEqual(receivedHash))
                    {
                        throw new InvalidDataException();
                    }
                    else
                    {
                        await plaintext.WriteAsync(receivedDecryptedMessageBytes, 0, plaintextSize).ConfigureAwait(false);
                    }
                }
            }
        }

        public static async Task<byte[]> DecryptThenVerifyAsync(byte[] ciphertext, byte[] key)
        {
            var ciphertextStream = new MemoryStream(ciphertext);
            var plaintextStream = new MemoryStream();
            await DecryptThenVerifyAsync(ciphertextStream, plaintextStream, key).ConfigureAwait(false);
            return plaintextStream.ToArray();
        }

        /// <summary>
        /// Holds the public and private halves returned by GeneratePublicPrivatePair.
        /// </summary>
        public readonly struct PublicPrivateKeyPair
        {
            public PublicPrivateKeyPair(byte[] publicKey, byte[] privateKey)
            {
                PublicKey = publicKey;
                PrivateKey = privateKey;
            }

            public byte[] PublicKey { get; }
            public byte[] PrivateKey { get; }
        }

        /// <summary>
        /// Wraps a key as ECB(key || SHA-256(key)) with no padding, so the key length must be a
        /// multiple of 16; a 32-byte key yields 64 bytes. DecryptThenVerifyKey expects exactly this
        /// layout.
        /// </summary>
        public static byte[] HashThenEncryptKey(byte[] key, byte[] keyEncryptionKey)
        {
            // Add the key hash to ensure that we're not just decrypting random bytes.
            using (var sha = new SHA256Managed())
            {
                var hash = sha.ComputeHash(key, 0, key.Length);

                var encryptedMessageBytes = new MemoryStream();
                using (var aes = CreateAesForKey())
                {
                    using (var encryptor = aes.CreateEncryptor(keyEncryptionKey, aes.IV))
                    using (var cipher = new CryptoStream(encryptedMessageBytes, encryptor, CryptoStreamMode.Write))
                    {
                        // Key first, then hash, in the order DecryptThenVerifyKey reads them.
                        cipher.Write(key, 0, key.Length);
                        cipher.Write(hash, 0, hash.Length);
                        cipher.FlushFinalBlock();
                    }
                }

                return encryptedMessageBytes.ToArray();
            }
        }

        /// <summary>
        /// Reads back the HashThenEncryptKey layout: a 32-byte key, then a 32-byte hash. Throws
        /// InvalidDataException if either part is short or the recomputed hash differs, which is
        /// how a wrong key-encryption key is detected. Bytes after the first 64 are never read.
        /// </summary>
        public static byte[] DecryptThenVerifyKey(byte[] encryptedKey, byte[] keyEncryptionKey)
        {
            var encryptedMessageBytes = new MemoryStream(encryptedKey);
            using (var aes = CreateAesForKey())
            {
                using (var decryptor = aes.CreateDecryptor(keyEncryptionKey, aes.IV))
                using (var cipher = new CryptoStream(encryptedMessageBytes, decryptor, CryptoStreamMode.Read))
                using (var sha = new SHA256Managed())
                {
                    var key = new byte[KeySize];
                    if (cipher.Read(key, 0, key.Length) != key.Length)
                    {
                        throw new InvalidDataException("Invalid key length");
                    }

                    var hash = new byte[sha.HashSize / BitsPerByte];
                    if (cipher.Read(hash, 0, hash.Length) != hash.Length)
                    {
                        throw new InvalidDataException("Invalid hash length");
                    }

                    var computedHash = sha.ComputeHash(key, 0, key.Length);

                    if (!hash.SequenceEqual(computedHash))
                    {
                        throw new InvalidDataException("Invalid hash value");
                    }

                    return key;
                }
            }
        }

        /// <summary>
        /// Wraps a key with no integrity hash; the output is as long as the key, which must be a
        /// multiple of 16 bytes.
        /// </summary>
        public static byte[] EncryptKey(byte[] key, byte[] keyEncryptionKey)
        {
            var encryptedMessageBytes = new MemoryStream();
            using (var aes = CreateAesForKey())
            {
                using (var encryptor = aes.CreateEncryptor(keyEncryptionKey, null))
                using (var cipher = new CryptoStream(encryptedMessageBytes, encryptor, CryptoStreamMode.Write))
                {
                    cipher.Write(key, 0, key.Length);
                    cipher.FlushFinalBlock();
                }
            }

            return encryptedMessageBytes.ToArray();
        }

        /// <summary>
        /// Returns the first 32 decrypted bytes unchecked. Unlike DecryptThenVerifyKey it has no
        /// hash to compare, so a wrong key-encryption key yields different bytes rather than an
        /// exception.
        /// </summary>
        public static byte[] DecryptKey(byte[] encryptedKey, byte[] keyEncryptionKey)
        {
            var encryptedMessageBytes = new MemoryStream(encryptedKey);
            using (var aes = CreateAesForKey())
            {
                using (var decryptor = aes.CreateDecryptor(keyEncryptionKey, null))
                using (var cipher = new CryptoStream(encryptedMessageBytes, decryptor, CryptoStreamMode.Read))
                {
                    var key = new byte[KeySize];
                    if (cipher.Read(key, 0, key.Length) != key.Length)
                    {
                        throw new InvalidDataException("Invalid key length");
                    }

                    return key;
                }
            }
        }

        /// <summary>
        /// Returns 32 random bytes, the size both AES configurations and the unwrap methods expect.
        /// </summary>
        public static byte[] GenerateKey()
        {
            var result = new byte[KeySize];
            Rng.GetBytes(result);
            return result;
        }

        /// <summary>
        /// Builds baseUri/key?s=..&amp;r=..&amp;kid=..&amp;k=.. with the key as base64url and the
        /// other values inserted as given; GetKeyInfo reads the same parameter names back.
        /// </summary>
        public static Uri GetKeyUrl(string baseUri, string sender, string recipient, string keyId, byte[] key)
        {
            var encodedKey = Utilities.EncodeBase64Url(key);
            return new Uri($"{baseUri}/key?{SenderQueryParameterKey}={sender}&{RecipientQueryParameterKey}={recipient}&{KeyIdQueryParameterKey}={keyId}&{KeyQueryParameterKey}={encodedKey}");
        }

        /// <summary>
        /// Parses a URL built by GetKeyUrl. Sender and recipient lengths must lie in the inclusive
        /// range minUsernameLength to maxUsernameLength, otherwise InvalidDataException is thrown.
        /// With a range of 3 to 20, a 2-character sender fails and a 20-character one passes. The
        /// key id is not checked, and the key is decoded from base64url.
        /// </summary>
        public static void GetKeyInfo(Uri keyUrl, out string sender, out string recipient, out string keyId, out byte[] key, int minUsernameLength, int maxUsernameLength)
        {
            var queryParameters = System.Web.HttpUtility.ParseQueryString(keyUrl.Query);
            sender = queryParameters[SenderQueryParameterKey];
            recipient = queryParameters[RecipientQueryParameterKey];

            if (sender.Length < minUsernameLength || sender.Length > maxUsernameLength ||
                recipient.Length < minUsernameLength || recipient.Length > maxUsernameLength)
            {
                throw new InvalidDataException();
            }

            keyId = queryParameters[KeyIdQueryParameterKey];
            var encodedKey = queryParameters[KeyQueryParameterKey];
            key = Utilities.DecodeBase64Url(encodedKey);
        }

        /// <summary>
        /// A freshly created Rebex curve instance supplies both halves of a new pair;
        /// GetSharedSecret must use the same curve name.
        /// </summary>
        public static PublicPrivateKeyPair GeneratePublicPrivatePair()
        {
            var curve = Curve25519.Create("curve25519-sha256");
            var publicKey = curve.GetPublicKey();
            var privateKey = curve.GetPrivateKey();
            return new PublicPrivateKeyPair(publicKey, privateKey);
        }

        /// <summary>
        /// Loads the caller's private key and combines it with the other party's public key; each
        /// side derives the same secret from its own private key and the other's public key.
        /// </summary>
        public static byte[] GetSharedSecret(byte[] otherPublicKey, byte[] privateKey)
        {
            var curve = Curve25519.Create("curve25519-sha256");
            curve.FromPrivateKey(privateKey);
            return curve.GetSharedSecret(otherPublicKey);
        }

        /// <summary>
        /// Returns SHA-256(key1 || key2), which is 32 bytes. Swapping the arguments gives a
        /// different result, so both sides must pass the keys in the same order.
        /// </summary>
        public static byte[] CombineKeys(byte[] key1, byte[] key2)
        {
            using (var sha = new SHA256Managed())
            {
                sha.TransformBlock(key1, 0, key1.Length, null, 0);
                sha.TransformFinalBlock(key2, 0, key2.Length);
                return sha.Hash;
            }
        }
    }
}
