/*
 * A contract for biometric checks: report which authentication type is available, authenticate
 * asynchronously, and query fingerprint status.
 */
using System.Threading.Tasks;

namespace MobileClient.Platforms
{
    /// <summary>
    /// None is the value for when no authentication method applies.
    /// </summary>
    public enum AuthenticationType { FaceId, TouchId, Fingerprint, PassCode, None }

    public interface IBiometricsService
    {
        AuthenticationType GetAuthenticationType();
        Task<bool> AuthenticateAsync();
        bool IsFingerprintEnabled();
    }
}
