#pragma warning disable 1591

namespace ICSharpCode.SharpZipLib.Zip
{
  /// <summary>
  /// Phases passed to test progress reports. EntryHeader, EntryData and EntryComplete recur for
  /// each entry; the other members bracket the whole run.
  /// </summary>
  public enum TestOperation
  {
    /// <summary>
    /// Setting up testing.
    /// </summary>
    Initialising,

    /// <summary>
    /// Testing an individual entries header
    /// </summary>
    EntryHeader,

    /// <summary>
    /// Testing an individual entries data
    /// </summary>
    EntryData,

    /// <summary>
    /// Testing an individual entry has completed.
    /// </summary>
    EntryComplete,

    /// <summary>
    /// Running miscellaneous tests
    /// </summary>
    MiscellaneousTests,

    /// <summary>
    /// Testing is complete
    /// </summary>
    Complete,
  }
}

#pragma warning restore 1591
