/*
 * The two reasons decryption can fail: an invalid key or no key at all.
 */
namespace MobileClient.ViewModels
{
    public enum DecryptionFailedReason { InvalidKey, NoKey }
}
