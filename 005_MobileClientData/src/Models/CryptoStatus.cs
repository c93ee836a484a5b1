namespace MobileClient.Data.Models
{
	/// <summary>
	/// The messaging layer writes the first six values; the names after them are what the views
	/// read for the same cases.
	/// </summary>
	public enum CryptoStatus
	{
		NotDelivered,
		NotDeliveredKeyed,
		Encrypted,
		EncryptedAndSigned,
		NotForMyKey,
		NotDecrypted,
		None = NotDelivered,
		Verified = EncryptedAndSigned,
		NotFound = NotForMyKey,
		InvalidKey = NotDecrypted,
		Failed = NotDecrypted,
		Tampered = NotDecrypted
	}
}
