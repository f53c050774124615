namespace ICSharpCode.SharpZipLib.Zip
{
	/// <summary>
	/// Enables control over whether files are compressed directly in place, or copied to a temporary location
	/// first.  Typically, using converting temporaray files is safer, but is less efficient and won't work with 
	/// some streams, especially w hen updating.
	/// <code>Safe</code> updates are made to an archive using a safe strategy of first
	/// saving to a temporary file.
	/// <code>Direct</code> updates operate directly ion the target archive. When using direct updates the result
	/// is undone in the case of an error, however the proactive strategy of <code>Safe</code> is more fool proof.
	/// </summary>
	public enum FileUpdateMode
	{
		/// <summary>
		/// Perform a safe update using a temporary file
		/// </summary>
		Safe,

		/// <summary>
		/// Perform a direct update on the archive without using a temporary file
		/// </summary>
		Direct
	}
}
