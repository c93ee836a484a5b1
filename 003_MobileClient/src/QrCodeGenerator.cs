using System;
using System.IO;
using System.Threading.Tasks;
using MobileClient.Platforms;
using QRCoder;

namespace MobileClient
{
	/// <summary>
	/// Draws the link as a black and white PNG no larger than the size asked.
	/// </summary>
	public class QrCodeGenerator : IQrCodeGenerator
	{
		public Task<Stream> GetQrCodeAsync(Uri uri, int width, int height)
		{
			using QRCodeData data = QRCodeGenerator.GenerateQrCode(uri.AbsoluteUri, QRCodeGenerator.ECCLevel.M);
			int pixelsPerModule = Math.Max(1, Math.Min(width, height) / data.ModuleMatrix.Count);
			return Task.FromResult<Stream>(new MemoryStream(new PngByteQRCode(data).GetGraphic(pixelsPerModule)));
		}
	}
}
