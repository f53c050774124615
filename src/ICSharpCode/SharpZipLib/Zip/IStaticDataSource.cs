using System.IO;

namespace ICSharpCode.SharpZipLib.Zip
{
	/// <summary>
	/// Represents a source of data that can be evaluated multiple times.
	/// </summary>
	public interface IStaticDataSource 
	{
		/// <summary>
		/// Get a <see cref="Stream"/> containing the data.
		/// </summary>
		/// <returns>Returns a <see cref="Stream"/> containing the data.</returns>
		Stream GetSource();
	}
}
