#pragma warning disable 1591

namespace ICSharpCode.SharpZipLib.Zip
{
	/// <summary>
	/// The possible ways of <see cref="CompressionMethod">compressing</see> entries in an archive.
	/// </summary>
	/// <remarks>
	/// The Deflate method is the most common of the compression methods being defined by 'PKZip' and
	/// is supported by most archivers to varying degrees.
	/// </remarks>
	public enum CompressionMethod
	{
		/// <summary>
		/// No compression is being used.
		/// </summary>
		Stored = 0,

		/// <summary>
		/// Compressed using Deflate algorithm
		/// </summary>
		Deflated = 8,

		/// <summary>
		/// Deflate64 (tm)
		/// </summary>
		Deflate64 = 9,

		/// <summary>
		/// BZip2
		/// </summary>
		BZip2 = 12,

		/// <summary>
		/// WinZip special for Aes encrypted entries.
		/// </summary>
		WinZipAES = 99,
	}
}
#pragma warning restore 1591
