/*
 * Packs a directory tree into a password-protected zip, and reads entries back out of a zip.
 * ErzeugeZipFile creates the output file and adds every file recursively through CompressFolder,
 * with entry names relative to the root folder. ExtractPdfFromZipFile opens an archive, sets a
 * password when one is given, and reads its file entries as text.
 */
namespace Elrovia.Elster.Versendeliste;

using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip;
using System.IO;

internal class ZipFiles
 {

    public static void ErzeugeZipFile(string dirFalldaten, string ausgabedatei)

    {
        var zipOutputStream = new ZipOutputStream(System.IO.File.Create(ausgabedatei));
        zipOutputStream.SetLevel(3);
        zipOutputStream.Password = "<ZIP_PASSWORD>";
        // The offset strips the root path and its separator. For "C:\data" (length 7) it is 8, so
        // "C:\data\a\b.txt" becomes "a\b.txt". With a trailing backslash, the separator is already
        // counted in the length.
        int folderOffset = dirFalldaten.Length + (dirFalldaten.EndsWith("\\") ? 0 : 1);
        try
        {
            CompressFolder(dirFalldaten, zipOutputStream, folderOffset);
        }
        finally
        {
            // Close then also closes the file stream from File.Create, after an error too.
            zipOutputStream.IsStreamOwner = true;
            zipOutputStream.Close();
        }
    }


    private static void CompressFolder(string path, ZipOutputStream zipStream, int folderOffset)
    {

        // Files in der Stammordern des Client hinzufügen
        foreach (var filename in System.IO.Directory.GetFiles(path))
        {
            var fi = new System.IO.FileInfo(filename);
            var entry = new ZipEntry(ZipEntry.CleanName(filename.Substring(folderOffset)));
            entry.DateTime = fi.LastWriteTime;
            entry.Size = fi.Length;
            zipStream.PutNextEntry(entry);
            var buffer = new byte[4096];
            using (var fs = System.IO.File.OpenRead(filename))
            {
                StreamUtils.Copy(fs, zipStream, buffer);
            }
            zipStream.CloseEntry();
        }

        // Subfolders are handled after the folder's own files, depth first, all sharing the root
        // offset.
        foreach (var folder in System.IO.Directory.GetDirectories(path))
        {
            CompressFolder(folder, zipStream, folderOffset);
        }
    }

    public static string ExtractPdfFromZipFile(string archiveFilenameIn, string? password)
    {
        string? rData = null;
        ZipFile zipFile = null;
        try
        {
            zipFile = new ZipFile(System.IO.File.OpenRead(archiveFilenameIn));
            if (!string.IsNullOrEmpty(password))
                zipFile.Password = password;
            // Each file entry is read in turn and overwrites rData, so the text of the last file
            // entry is returned. An archive with no file entries gives null.
            foreach (ZipEntry zipEntry in zipFile)
            {
                if (zipEntry.IsFile)
                {
                    using (StreamReader stmr = new StreamReader(zipFile.GetInputStream(zipEntry), System.Text.Encoding.Default))
                        rData = stmr.ReadToEnd();
                }
            }
        }
        finally
        {
            if (zipFile != null)
            {
                zipFile.IsStreamOwner = true;
                zipFile.Close();
            }
        }
        return rData;
    }


}
