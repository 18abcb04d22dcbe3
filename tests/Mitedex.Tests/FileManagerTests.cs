/*
 * Tests of FileManager's check on whether a cached file needs downloading, and of its
 * temporary-folder cleanup. DownloadFromServer is checked on files in a random temporary folder,
 * with write times set by hand. The cleanup tests work on fixed folders under the user's
 * application data folder, so they act on real per-user files.
 */
using System;
using System.IO;
using mitedex;
using Xunit;

public class FileManagerTests
{
    static string Folder(string Name)
    {
        return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "BeltaroDisciplinary", Name);
    }

    [Fact]
    public void DownloadFromServerComparesWriteTimesThenSizes()
    {
        string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        Directory.CreateDirectory(dir);
        string local = Path.Combine(dir, "local.txt"), server = Path.Combine(dir, "server.txt");
        DateTime time = new DateTime(2026, 1, 1);

        File.WriteAllText(local, "cached");
        // A local copy with no server file gives false.
        Assert.False(FileManager.DownloadFromServer(local, server));
        File.WriteAllText(server, "served");
        File.Delete(local);
        // A server file with no local copy gives true.
        Assert.True(FileManager.DownloadFromServer(local, server));

        File.WriteAllText(local, "cached copy");
        File.SetLastWriteTime(local, time);
        File.SetLastWriteTime(server, time);
        // With equal write times, the size difference alone asks for a download.
        Assert.True(FileManager.DownloadFromServer(local, server));
        File.WriteAllText(local, "cached");
        File.SetLastWriteTime(local, time);
        // With equal times and sizes, no download is asked for.
        Assert.False(FileManager.DownloadFromServer(local, server));

        File.SetLastWriteTime(local, time.AddDays(-1));
        // "cached" and "served" have the same size here, so an older local write time alone gives
        // true.
        Assert.True(FileManager.DownloadFromServer(local, server));
        File.SetLastWriteTime(local, time.AddDays(1));
        // A newer local copy gives false.
        Assert.False(FileManager.DownloadFromServer(local, server));
        Directory.Delete(dir, true);
    }

    [Fact]
    public void DeleteTemporaryFilesKeepsIndex()
    {
        string index = Path.Combine(Folder("tmpDocs"), "index.html");
        if (File.Exists(index)) { File.Delete(index); }
        // With the index deleted first, this call has to recreate it.
        FileManager.DeleteTemporaryFiles();
        // The index it creates is closed again
        File.Open(index, FileMode.Open, FileAccess.ReadWrite, FileShare.None).Close();
        File.WriteAllText(Path.Combine(Folder("tmpDocs"), "letter.pdf"), "x");
        // The second call removes letter.pdf, but the index stays.
        FileManager.DeleteTemporaryFiles();
        Assert.Equal(new[] { "index.html" }, Array.ConvertAll(new DirectoryInfo(Folder("tmpDocs")).GetFiles(), f => f.Name));
    }

    [Fact]
    public void DeleteTemporaryLogoEmptiesTheFolder()
    {
        // The first call runs before the write, so the folder must exist afterwards or
        // WriteAllText would fail.
        FileManager.DeleteTemporaryLogo();
        File.WriteAllText(Path.Combine(Folder("tmpLogo"), "logo.png"), "x");
        FileManager.DeleteTemporaryLogo();
        Assert.Empty(Directory.GetFiles(Folder("tmpLogo")));
    }
}
