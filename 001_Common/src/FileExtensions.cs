using System.IO;

/// <summary>
/// File system helpers for paths held in strings.
/// </summary>
public static class FileExtensions
{
    /// <summary>
    /// True when the file exists; null or empty gives false.
    /// </summary>
    public static bool IsExists(this string path)
    {
        return !string.IsNullOrEmpty(path) && File.Exists(path);
    }

    /// <summary>
    /// Creates the directory, with its parents, when it is missing.
    /// </summary>
    public static void ToCreateDirectory(this string dir)
    {
        // The existence check skips the call when the directory is already there; null or empty
        // does nothing.
        if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
            Directory.CreateDirectory(dir);
    }
}
