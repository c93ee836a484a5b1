// Stand-in for Rebex.Security.Cryptography.Curve25519 (paid licence): X25519 through BouncyCastle.
using Org.BouncyCastle.Crypto.Agreement;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Security;

namespace Rebex.Security.Cryptography
{
    /// <summary>
    /// Each instance starts with a random X25519 private key from BouncyCastle, which
    /// FromPrivateKey replaces; shared secrets are computed from that key.
    /// </summary>
    public class Curve25519
    {
        private static readonly SecureRandom Random = new SecureRandom();
        private X25519PrivateKeyParameters _privateKey;

        private Curve25519()
        {
            _privateKey = new X25519PrivateKeyParameters(Random);
        }

        public static Curve25519 Create(string algorithm)
        {
            return new Curve25519();
        }

        public byte[] GetPublicKey()
        {
            return _privateKey.GeneratePublicKey().GetEncoded();
        }

        public byte[] GetPrivateKey()
        {
            return _privateKey.GetEncoded();
        }

        public void FromPrivateKey(byte[] privateKey)
        {
            _privateKey = new X25519PrivateKeyParameters(privateKey);
        }

        public byte[] GetSharedSecret(byte[] otherPublicKey)
        {
            var agreement = new X25519Agreement();
            agreement.Init(_privateKey);
            var secret = new byte[agreement.AgreementSize];
            agreement.CalculateAgreement(new X25519PublicKeyParameters(otherPublicKey), secret, 0);
            return secret;
        }
    }
}
