/*
 * Checks the chat crypto helpers and the message serializer. Encrypted text must decrypt back to
 * the plain text and be refused once a bit is flipped. A wrapped key must be refused under the
 * wrong key-encryption key. Key agreement must give both sides one secret. A key link must give
 * back its names, key id and key, and must refuse a name outside the length limits. Messages must
 * serialize under their short wire field names.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Chat.Common;
using Chat.Messaging;
using Xunit;

namespace Chat.Tests
{
    public class CryptoTests
    {
        [Fact]
        public async Task MessageRoundTripsAndTamperedCiphertextIsRefused()
        {
            var key = Crypto.GenerateKey();
            var ciphertext = await Crypto.HashThenEncryptAsync("hello bobby", key);

            Assert.Equal("hello bobby", System.Text.Encoding.UTF8.GetString(await Crypto.DecryptThenVerifyAsync(ciphertext, key)));

            // Flips the lowest bit of the first byte. ThrowsAnyAsync passes for any exception
            // type, derived types included.
            ciphertext[0] ^= 1;
            await Assert.ThrowsAnyAsync<Exception>(() => Crypto.DecryptThenVerifyAsync(ciphertext, key));
        }

        [Fact]
        public void KeyWrapWithHashRefusesWrongKeyEncryptionKey()
        {
            var key = Crypto.GenerateKey();
            var keyEncryptionKey = Crypto.GenerateKey();

            Assert.Equal(key, Crypto.DecryptKey(Crypto.EncryptKey(key, keyEncryptionKey), keyEncryptionKey));
            var wrapped = Crypto.HashThenEncryptKey(key, keyEncryptionKey);
            Assert.Equal(key, Crypto.DecryptThenVerifyKey(wrapped, keyEncryptionKey));
            // A freshly generated key is the wrong key-encryption key here. Assert.Throws accepts
            // only InvalidDataException itself, not a subtype.
            Assert.Throws<InvalidDataException>(() => Crypto.DecryptThenVerifyKey(wrapped, Crypto.GenerateKey()));
        }

        [Fact]
        public void KeyAgreementGivesBothSidesTheSameSecret()
        {
            var alice = Crypto.GeneratePublicPrivatePair();
            var bobby = Crypto.GeneratePublicPrivatePair();

            Assert.Equal(32, alice.PublicKey.Length);
            // Each side pairs the other side's public key with its own private key. The public key
            // is passed first.
            Assert.Equal(Crypto.GetSharedSecret(bobby.PublicKey, alice.PrivateKey), Crypto.GetSharedSecret(alice.PublicKey, bobby.PrivateKey));
        }

        [Fact]
        public void KeyLinkIsReadBackAndNameOutOfBoundsRefused()
        {
            var key = Crypto.GenerateKey();
            var url = Crypto.GetKeyUrl("https://keys.example", "alice", "bobby", "kid1", key);

            Crypto.GetKeyInfo(url, out var sender, out var recipient, out var keyId, out var read, Validation.UsernameMinLength, Validation.UsernameMaxLength);
            Assert.Equal(("alice", "bobby", "kid1"), (sender, recipient, keyId));
            Assert.Equal(key, read);

            // "al" has two characters, so it must be shorter than Validation.UsernameMinLength.
            // GetKeyUrl builds the link without complaint, and only the read refuses it.
            var tooShort = Crypto.GetKeyUrl("https://keys.example", "al", "bobby", "kid1", key);
            Assert.Throws<InvalidDataException>(() => Crypto.GetKeyInfo(tooShort, out _, out _, out _, out _, Validation.UsernameMinLength, Validation.UsernameMaxLength));
        }

        [Fact]
        public void SerializerUsesTheWireFieldNames()
        {
            var json = MessageSerializer.Serialize(new ChatMessage
            {
                Id = "1",
                From = "alice",
                To = new System.Collections.Generic.List<string> { "bobby" },
                RoomId = "r",
                EncryptedPhotos = new System.Collections.Generic.List<ChatPhoto> { new ChatPhoto(new byte[] { 1 }, "blob") }
            });

            // RoomId is written as rid. A photo's bytes are written in base64 under enc-name, so
            // the single byte 1 gives AQ==. Its blob id is written as id. Properties left unset
            // must not appear.
            Assert.Equal("{\"id\":\"1\",\"from\":\"alice\",\"to\":[\"bobby\"],\"rid\":\"r\",\"photos\":[{\"enc-name\":\"AQ==\",\"id\":\"blob\"}]}", json);
            // The batch wraps messages in an m array beside an r array. Only the first photo's
            // blob id is checked after reading.
            Assert.Equal("blob", Assert.Single(MessageSerializer.DeserializeMessages("{\"m\":[" + json + "],\"r\":[{\"id\":\"1\",\"on\":\"x\"}]}").Messages).EncryptedPhotos[0].BlobId);
        }
    }
}
