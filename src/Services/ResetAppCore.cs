using LeftForYou.Data;

namespace LeftForYou.Services;

public static class ResetAppCore
{
    /// <summary>
    /// Erases all local data (the database, the guide's files and backups) and locks the session,
    /// so the next start is a first run. The install id stays, so a cloud backup can be restored.
    /// </summary>
    public static async Task ResetToLaunchStateAsync()
    {
        await App.Services.GetRequiredService<AppDatabase>().CloseAsync();
        PackagedDataImport.DeleteLiveDatabaseFiles();
        foreach (var folder in new[] { DocumentStorageService.DocumentsFolderName, DocumentStorageService.DownloadsFolderName, DataBackupService.BackupsFolderName })
        {
            var path = Path.Combine(FileSystem.AppDataDirectory, folder);
            if (Directory.Exists(path))
                Directory.Delete(path, recursive: true);
        }

        App.Services.GetRequiredService<SessionService>().Lock();
    }
}
