using System.IO;

namespace ICSharpCode.SharpZipLib.Zip
{
	/// <summary>
	/// Represents a source of data that can dynamically provide
	/// multiple <see cref="Stream">data sources</see> based on the contents
	/// of an <see cref="ZipEntry">entry</see>.
	/// </summary>		
	public interface IDynamicDataSource 
	{
		/// <summary>
		/// Returns a <see cref="Stream"/> for the use of a <see cref="ZipEntry">entry</see>.
		/// </summary>
		/// <param name="entry">The entry to open.</param>	
		/// <param name="name">The name of the file representing the data to open, describes the form of the name.</param>	
		/// <returns>Returns a <see cref="Stream">stream</see> for the requested file.</returns>
		Stream GetSource(ZipEntry entry, string name);
	}
}
