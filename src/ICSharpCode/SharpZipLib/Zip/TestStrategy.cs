namespace ICSharpCode.SharpZipLib.Zip
{
	/// <summary>
	/// Options for testing routines
	/// </summary>
	public enum TestStrategy
	{
		/// <summary>
		/// Find the first error only, end testing at this point.
		/// </summary>
		FindFirstError,

		/// <summary>
		/// Find all possible errors reporting each and every one.
		/// </summary>
		FindAllErrors,
	}
}
