using System.IO.Compression;
using System.Text.Json;
using LeftForYou.Data;
using LeftForYou.Models;
using Microsoft.Maui.Storage;

namespace LeftForYou.Services;

/// <summary>
/// Holds the database used to build the local backup zip.
/// </summary>
public sealed class DataBackupService
{
    private readonly AppDatabase _database;

    public DataBackupService(AppDatabase database)
    {
        _database = database;
    }

    public const string BackupsFolderName = "backups";

    public static string BackupsFolder => Path.Combine(FileSystem.AppDataDirectory, BackupsFolderName);

    /// <summary>
    /// The backup zip: the LocalGuideData JSON plus the documents and downloads folders. The flags
    /// name the parts a partial backup could leave out; every part of this guide is always written.
    /// </summary>
    public async Task<byte[]> CreateSelectedBackupDataAsync(bool includeContacts, bool includeSavedUrls, bool includeTemplates, bool includeGuideDocuments)
    {
        var data = await _database.ExportAllDataAsync();
        using var stream = new MemoryStream();
        using (var zip = new ZipArchive(stream, ZipArchiveMode.Create, leaveOpen: true))
        {
            var entry = zip.CreateEntry(GuideSettings.DataBackupFileName);
            await using (var writer = entry.Open())
                await JsonSerializer.SerializeAsync(writer, data);
            AddFolder(zip, DocumentStorageService.DocumentsFolderName, GuideSettings.DocumentsBackupFolderName);
            AddFolder(zip, DocumentStorageService.DownloadsFolderName, GuideSettings.DownloadsBackupFolderName);
        }

        return stream.ToArray();
    }

    private static void AddFolder(ZipArchive zip, string folderName, string entryFolder)
    {
        var folder = Path.Combine(FileSystem.AppDataDirectory, folderName);
        if (!Directory.Exists(folder))
            return;
        foreach (var file in Directory.EnumerateFiles(folder, "*", SearchOption.AllDirectories))
            zip.CreateEntryFromFile(file, entryFolder + "/" + Path.GetRelativePath(folder, file).Replace('\\', '/'));
    }

    /// <summary>Writes a backup zip into the backups folder, named by the reason and the time.</summary>
    public async Task<string> BackupAppDataAsync(string reason)
    {
        Directory.CreateDirectory(BackupsFolder);
        var path = Path.Combine(BackupsFolder, $"{reason}_{DateTime.Now:yyyyMMdd_HHmmss_fff}.zip");
        await File.WriteAllBytesAsync(path, await CreateSelectedBackupDataAsync(true, true, true, true));
        return path;
    }

    public Task<string> ExportBackupAsync() => BackupAppDataAsync("export");
}
