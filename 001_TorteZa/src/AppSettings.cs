namespace TorteZa
{
  /// <summary>
  /// App-wide settings that are fixed at build time.
  /// </summary>
  public static class AppSettings
  {
    /// <summary>
    /// Prefix of the embedded icon resources; a file name appended to it goes straight to
    /// ImageSource.FromResource.
    /// </summary>
    public const string ImagesFolder = "TorteZa.Images.icons.";
  }
}
