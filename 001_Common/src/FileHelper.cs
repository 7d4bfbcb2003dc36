/*
 * Handles common file and folder work: reading and writing UTF-8 text, copying, moving and
 * deleting files and folder trees, detecting a file's text encoding, checking installer and
 * executable files by their first two bytes and extension, and comparing two files by length and
 * SHA-256. Most reads, writes and copies take the static fileLock, so those calls run one at a
 * time across threads. Most failures are swallowed and come back as an empty result, false or a
 * marker string. Only WriteToFile logs its errors, through EventLogHelper.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using LannoBex.Common.Helper;

public class FileHelper : Singleton<FileHelper>
{
    /// <summary>
    /// Static, so every FileHelper object shares it, not only the Singleton instance.
    /// </summary>
    private static readonly object fileLock = new object();
    public void WriteToFile(string file, string content)
    {
        try
        {
            lock (fileLock)
            {
                // Replaces any existing content; with Encoding.UTF8, WriteAllText starts the file
                // with a byte order mark.
                File.WriteAllText(file, content, Encoding.UTF8);
            }
        }
        catch (Exception ex)
        {
            EventLogHelper.WriteError($"FileHelper WriteToFile {ex.Message}");
        }
    }
    public string ReadAllText(string file)
    {
        string data = string.Empty;
        // A missing file and a failed read both return an empty string, so callers cannot tell
        // them apart.
        if (file.IsExists())
        {
            try
            {
                lock (fileLock)
                {
                    data = File.ReadAllText(file, Encoding.UTF8);
                }
            }
            catch (Exception)
            {
            }
        }

        return data;
    }
    public List<string> ReadAllLines(string file)
    {
        var data = new List<string>();
        // Returns an empty list when the file is missing or cannot be read.
        if (file.IsExists())
        {
            try
            {
                lock (fileLock)
                {
                    data = File.ReadAllLines(file, Encoding.UTF8).ToList();
                }
            }
            catch (Exception)
            {
            }
        }

        return data;
    }
    public void DeleteDirectory(string directory)
    {
        if (!Directory.Exists(directory))
        {
            return;
        }

        try
        {
            var files = Directory.GetFiles(directory, "*.*");
            var dirs = Directory.GetDirectories(directory);

            foreach (var file in files)
            {
                // Clearing attributes first lets read-only files be deleted.
                File.SetAttributes(file, FileAttributes.Normal);
                File.Delete(file);
            }

            foreach (var subDir in dirs)
            {
                DeleteDirectory(subDir);
            }

            // A non-recursive delete succeeds only once the files and subfolders above are gone;
            // any exception ends the walk and leaves the rest in place.
            Directory.Delete(directory, false);
        }
        catch (Exception)
        {
        }
    }
    public string GetDirectoryName(string directory)
    {
        DirectoryInfo di = new DirectoryInfo(directory);
        return di.Name;
    }
    public string GetEncoding(string filename)
    {
        try
        {
            using (var reader = File.OpenRead(filename))
            {
                var encUtf8 = Encoding.GetEncoding("utf-8", new EncoderExceptionFallback(), new DecoderExceptionFallback());
                // The exception fallbacks make invalid UTF-8 throw during reading, and the true
                // flag lets a byte order mark switch the reader to another Unicode encoding; every
                // line is read so that the whole file is decoded before CurrentEncoding is taken.
                using (var s = new StreamReader(reader, encUtf8, true, 1024, true))
                {
                    var enc = "";
                    try
                    {
                        while (!s.EndOfStream)
                        {
                            s.ReadLine();
                        }

                        enc = s.CurrentEncoding.BodyName;
                    }
                    catch
                    {
                        // Any decode error marks the file as not UTF-8, and it is reported as ANSI
                        // without further checks.
                        enc = "ANSI";
                    }
                    finally
                    {
                        reader.Seek(0, SeekOrigin.Begin);
                        s.Close();
                        reader.Close();
                    }

                    // BodyName is lower case, such as utf-8, so a valid UTF-8 file returns UTF-8.
                    return enc.ToUpperEng();
                }
            }
        }
        catch
        {
            // Reached when the file cannot be opened, for example when the path does not exist.
            return "???";
        }
    }
    private bool CheckFileHeader(string file, byte[] header)
    {
        try
        {
            byte[] buffer = new byte[2];
            // FileShare.None fails if another handle has the file open, and that failure comes
            // back as false.
            using (FileStream fs = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.None))
            {
                fs.Read(buffer, 0, 2);
                fs.Close();
            }

            return buffer.SequenceEqual(header);
        }
        catch (Exception)
        {
        }

        return false;
    }
    public bool IsExeFile(string file)
    {
        // Both the first two bytes and the extension must match, so a renamed file fails either
        // way.
        return this.CheckFileHeader(file, new byte[] { 0x4D, 0x5A }) && file.GetExtension().ToLowerEng() == ".exe";
    }
    public bool IsMsiFile(string file)
    {
        // Accepts either of two signatures but still requires the .msi extension.
        return (this.CheckFileHeader(file, new byte[] { 0x4D, 0x5A }) || this.CheckFileHeader(file, new byte[] { 0xD0, 0xCF })) && file.GetExtension().ToLowerEng() == ".msi";
    }
    public bool IsMspFile(string file)
    {
        return (this.CheckFileHeader(file, new byte[] { 0x4D, 0x5A }) || this.CheckFileHeader(file, new byte[] { 0xD0, 0xCF })) && file.GetExtension().ToLowerEng() == ".msp";
    }
    public void CopyDir(string sourceDir, string targetDir, bool useRecursive)
    {
        try
        {
            // The target folder is created even when sourceDir does not exist.
            Directory.CreateDirectory(targetDir);
            if (Directory.Exists(sourceDir))
            {
                foreach (string file in Directory.GetFiles(sourceDir))
                {
                    // The lock covers one copy at a time, not the whole tree, so other locked
                    // calls can run between files.
                    lock (fileLock)
                    {
                        File.Copy(file, Path.Combine(targetDir, Path.GetFileName(file)), overwrite: true);
                    }
                }

                if (useRecursive)
                {
                    foreach (string directory in Directory.GetDirectories(sourceDir))
                    {
                        CopyDir(directory, Path.Combine(targetDir, Path.GetFileName(directory)), useRecursive: useRecursive);
                    }
                }
            }
        }
        catch (Exception)
        {
        }
    }
    public void CopyFile(string sourceFile, string targetFile)
    {
        try
        {
            // A missing source is skipped silently, and an existing target is overwritten.
            if (File.Exists(sourceFile))
            {
                lock (fileLock)
                {
                    Path.GetDirectoryName(targetFile).ToCreateDirectory();
                    File.Copy(sourceFile, targetFile, overwrite: true);
                }
            }
        }
        catch (Exception)
        {
        }
    }
    public void MoveFile(string sourceFile, string targetFile)
    {
        try
        {
            if (File.Exists(sourceFile))
            {
                lock (fileLock)
                {
                    // File.Move throws when targetFile already exists; the exception is swallowed
                    // and the source stays where it is.
                    File.Move(sourceFile, targetFile);
                }
            }
        }
        catch (Exception)
        {
        }
    }
    public void DeleteFile(string filePath)
    {
        try
        {
            lock (fileLock)
            {
                File.Delete(filePath);
            }
        }
        catch
        {
        }
    }
    public bool IsEqualTwoFile(string sourceFile, string targetFile)
    {
        // A missing source counts as equal.
        if (!File.Exists(sourceFile))
            return true;

        // Side effect: a missing target is created empty. A 10-byte source compared with this new
        // 0-byte target fails the length test and returns false.
        if (!File.Exists(targetFile))
            this.WriteToFile(targetFile, "");

        try
        {
            lock (fileLock)
            {
                var source = new FileInfo(sourceFile);
                var target = new FileInfo(targetFile);

                // Different sizes return false without hashing either file.
                if (source.Length != target.Length)
                {
                    return false;
                }

                var sourceHash = ComputeHash(sourceFile);
                var targetHash = ComputeHash(targetFile);

                // Compares the two 32-byte hashes element by element, where plain Equals would
                // compare only the references.
                return StructuralComparisons.StructuralEqualityComparer.Equals(sourceHash, targetHash);
            }
        }
        catch
        {
            return false;
        }
    }
    private byte[] ComputeHash(string filePath)
    {
        using (FileStream fileStream = File.OpenRead(filePath))
        using (SHA256 sha256 = SHA256.Create())
        {
            return sha256.ComputeHash(fileStream);
        }
    }
    private static byte[] LargeComputeHash(string filePath)
    {
        using (var fs = File.OpenRead(filePath))
        using (SHA256 sha256 = SHA256.Create())
        {

            byte[] buffer = new byte[8192];
            int bytesRead;
            while ((bytesRead = fs.Read(buffer, 0, buffer.Length)) > 0)
            {
                // Feeds the file in 8192-byte chunks; Hash is set only after TransformFinalBlock
                // ends the computation.
                sha256.TransformBlock(buffer, 0, bytesRead, null, 0);
            }
            sha256.TransformFinalBlock(Array.Empty<byte>(), 0, 0);
            return sha256.Hash;
        }
    }
}
