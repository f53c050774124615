using System;

namespace ICSharpCode.SharpZipLib.Zip
{
	/// <summary>
	/// Delegate invoked to report the status of a test.
	/// </summary>
	public delegate void ZipTestResultHandler(TestStatus status, string message);
}
