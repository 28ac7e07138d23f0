using System.IO;

namespace SYTAREX.Services
{
  public static class sytarexFileSpec
  {
    /// <summary>
    /// The file's name without its folder and extension: "C:\img\Save.png" gives "Save".
    /// </summary>
    public static string ExtractName(string FileSpec)
    {
      return Path.GetFileNameWithoutExtension(FileSpec);
    }
  }
}
