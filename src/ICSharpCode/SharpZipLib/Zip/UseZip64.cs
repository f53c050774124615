#pragma warning disable 1591


namespace ICSharpCode.SharpZipLib.Zip
{
  /// <summary>
  /// Off, On and Dynamic take the implicit values 0, 1 and 2.
  /// </summary>
  public enum UseZip64
  {
    /// <summary>
    /// ZIP64 extensions are disabled.
    /// </summary>
    Off,

    /// <summary>
    /// ZIP64 extensions are always used.
    /// </summary>
    On,

    /// <summary>
    /// Use of ZIP64 extensions is decided from the entries themselves.
    /// </summary>
    Dynamic,
  }
}

#pragma warning restore 1591
