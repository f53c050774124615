using System;

namespace ICSharpCode.SharpZipLib.Core
{
	#region Event declarations

	/// <summary>
	/// Delegate invoked before starting to process a file.
	/// </summary>
	public delegate void ProcessFileHandler(object sender, ScanEventArgs e);

	/// <summary>
	/// Delegate invoked during processing of a file or directory
	/// </summary>
	public delegate void ProgressHandler(object sender, ProgressEventArgs e);

	/// <summary>
	/// Delegate invoked when a file has been completly processed.
	/// </summary>
	public delegate void CompletedFileHandler(object sender, Core.ScanEventArgs e);

	/// <summary>
	/// Delegate invoked when a directory failure is detected.
	/// </summary>
	public delegate void DirectoryFailureHandler(object sender, Core.ScanFailureEventArgs e);

	/// <summary>
	/// Delegate invoked when a file failure is detected.
	/// </summary>
	public delegate void FileFailureHandler(object sender, Core.ScanFailureEventArgs e);

	/// <summary>
	/// Delegate invoked when a directory is processed.
	/// </summary>
	public delegate void ProcessDirectoryHandler(object sender, DirectoryEventArgs e);

	#endregion
}
