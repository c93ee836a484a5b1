// Stand-in for PCLCrypto (not served): RSA key pairs made and exported by System.Security.Cryptography.
using System.Security.Cryptography;

namespace PCLCrypto
{
    public enum AsymmetricAlgorithm
    {
        RsaOaepSha256,
    }

    public interface IAsymmetricKeyAlgorithmProviderFactory
    {
        IAsymmetricKeyAlgorithmProvider OpenAlgorithm(AsymmetricAlgorithm algorithm);
    }

    public interface IAsymmetricKeyAlgorithmProvider
    {
        ICryptographicKey CreateKeyPair(int keySize);
    }

    public interface ICryptographicKey
    {
    }

    /// <summary>
    /// An RSA key's parts, big-endian.
    /// </summary>
    public struct RSAParameters
    {
        public byte[] D;
        public byte[] DP;
        public byte[] DQ;
        public byte[] Exponent;
        public byte[] InverseQ;
        public byte[] Modulus;
        public byte[] P;
        public byte[] Q;
    }

    public static class WinRTCrypto
    {
        public static IAsymmetricKeyAlgorithmProviderFactory AsymmetricKeyAlgorithmProvider { get; } = new RsaProvider();
    }

    public static class WinRTExtensions
    {
        public static RSAParameters ExportParameters(this ICryptographicKey key, bool includePrivateParameters)
        {
            var p = ((RsaKey)key).Rsa.ExportParameters(includePrivateParameters);
            return new RSAParameters { D = p.D, DP = p.DP, DQ = p.DQ, Exponent = p.Exponent, InverseQ = p.InverseQ, Modulus = p.Modulus, P = p.P, Q = p.Q };
        }
    }

    sealed class RsaProvider : IAsymmetricKeyAlgorithmProviderFactory, IAsymmetricKeyAlgorithmProvider
    {
        /// <summary>
        /// The algorithm argument is ignored and this same RSA provider is returned for every call,
        /// whereas PCLCrypto opens a provider for the algorithm it is asked for.
        /// </summary>
        public IAsymmetricKeyAlgorithmProvider OpenAlgorithm(AsymmetricAlgorithm algorithm) => this;

        public ICryptographicKey CreateKeyPair(int keySize) => new RsaKey(RSA.Create(keySize));
    }

    sealed class RsaKey : ICryptographicKey
    {
        public RsaKey(RSA rsa)
        {
            Rsa = rsa;
        }

        public RSA Rsa { get; }
    }
}
