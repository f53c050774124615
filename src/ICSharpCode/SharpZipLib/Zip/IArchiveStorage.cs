using System;
using System.IO;



namespace ICSharpCode.SharpZipLib.Zip
{
	/// <summary>
	/// This interface is used to handle temporary storage of a file when updating.
	/// </summary>
	/// <remarks>
	/// Implementations of this interface can control where temporary files are stored or change their behaviour
	/// to gain further levels of efficiency.  The utilities supplied by ICSharpCode.SharpZipLib do not always need to store
	/// temporary data.  Adding new entries that are not the result of criteria applied to the original zip file or replacing
	/// entries that are larger than the original do not require any temporary files.  In these situations the  update data
	/// is written directly to the output file.
	/// <para>
	/// When there is a need to use temporary storage any specified <see cref="IArchiveStorage">storage</see> 
	/// implementation is used.
	/// Two implementations are supplied, one uses the <see cref="FileStream">disk based</see> and other
	/// <see cref="MemoryStream">memory based</see> for temporary storage.  
	/// </para>
	/// <para>By implementing your own storage class updates can pass through a database or virtual
	/// file system for example.</para>
	/// </remarks>
	public interface IArchiveStorage 
	{
		/// <summary>
		/// Defines the <see cref="FileUpdateMode">desired update mode</see>.
		/// </summary>
		FileUpdateMode UpdateMode {
			// Implementations choose Safe or Direct once for the whole update. In Safe mode
			// GetTemporaryOutput may return null when no temporary store is needed, and
			// ConvertTemporaryToFinal must hand back the same stream on every call. In Direct mode
			// OpenForDirectUpdate returns null if it cannot supply a stream, so callers have to
			// check for null before writing in either mode.
			get;
		}

		/// <summary>
		/// Get a stream to use for temporary storage purposes.
		/// </summary>
		/// <returns>A <see cref="Stream"/> to use for storage.</returns>
		/// <remarks>
		/// The value returned may be <see langword="null"/> if a temporary store is neither
		/// needed or wanted.</remarks>
		Stream GetTemporaryOutput();
		
		/// <summary>
		/// Convert a temporary output stream to a final stream.
		/// </summary>
		/// <returns>The resulting final <see cref="Stream"/>.  Every call should return the same value.</returns>
		Stream ConvertTemporaryToFinal();
		
		/// <summary>
		/// Make a temporary copy of a stream.
		/// </summary>
		/// <param name="stream">The <see cref="Stream"/> to copy.</param>
		/// <returns>A <see cref="Stream"/> that is a temporary copy of the input.</returns>
		Stream MakeTemporaryCopy(Stream stream);
		
		/// <summary>
		/// Return a stream suitable for performing direct updates on the original source.
		/// </summary>
		/// <param name="stream">The <see cref="Stream"/> to open for direct update.</param>
		/// <returns>A <see cref="Stream"/> suitable for direct updating.</returns>
		/// <remarks>If the implementation cannot supply such a stream a null value should be returned.</remarks>
		Stream OpenForDirectUpdate(Stream stream);
		
		/// <summary>
		/// Dispose of this instance.
		/// </summary>
		void Dispose();
	}
}
