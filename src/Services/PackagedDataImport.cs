using System.Runtime.CompilerServices;
using SQLite;

namespace LeftForYou.Services;

/// <summary>Optional encrypted vault (build tool) plus legacy plaintext JSON.</summary>
public static class PackagedDataImport
{
    /// <summary>
    /// This method deliberately writes nothing, so no plaintext seed is ever bundled with the app.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void PackSeedIntoProject(string mauiProjectDirectory, string backupFolder)
    {
        // Intentionally no-op: shipping a plain seed leaks vault metadata (usernames, site names, extra sheets).
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void DeleteLiveDatabaseFiles()
    {
        var path = AppConnection.DatabaseFilePath;
        if (File.Exists(path))
            File.Delete(path);
        // Sidecar files are removed even when the main file is gone, so an orphaned WAL or journal
        // cannot be replayed into a fresh database.
        DeleteSidecarFiles(path);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static void DeleteSidecarFiles(string databasePath)
    {
        // These are the suffixes SQLite uses for its write-ahead log, shared-memory and rollback
        // journal files next to the database.
        foreach (var suffix in new[] { "-wal", "-shm", "-journal" })
        {
            var other = databasePath + suffix;
            if (File.Exists(other))
                File.Delete(other);
        }
    }
}
