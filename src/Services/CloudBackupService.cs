/*
 * Backs up the guide's data to a server and restores it from there, over the HTTP client
 * registered under GuideSettings.HttpClientName. BackupAsync asks DataBackupService for a zip
 * holding the database export and the documents and downloads folders, and PUTs its bytes to
 * BackupsUri. RestoreAsync GETs that zip, extracts it into a fresh cache folder, checks the data
 * file's version, replaces the database and both app folders, then raises the app refresh event.
 * GetStatusAsync reports whether a server copy exists and turns every failure into a message
 * instead of an exception.
 */
using System.IO.Compression;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using LeftForYou.Data;
using LeftForYou.Models;

namespace LeftForYou.Services;

public sealed record CloudBackupStatus(bool Exists, DateTime? UpdatedUtc, string ErrorMessage);

public sealed class CloudBackupService
{
    /// <summary>
    /// Used only to read the restored data file; the write options have no effect on reading, and
    /// names are matched case-sensitively, as DataBackupService writes them with default options.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new()
    {
        WriteIndented = false,
        DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull
    };

    private readonly HttpClient _http;
    private readonly AppDatabase _database;
    private readonly InstallIdService _installId;
    private readonly DataBackupService _dataBackup;

    public CloudBackupService(IHttpClientFactory httpClientFactory, AppDatabase database, InstallIdService installId, DataBackupService dataBackup)
    {
        _http = httpClientFactory.CreateClient(GuideSettings.HttpClientName);
        _database = database;
        _installId = installId;
        _dataBackup = dataBackup;
    }

    /// <summary>
    /// The "D" format gives the 36-character hyphenated form.
    /// </summary>
    public string InstallIdText => _installId.CurrentId.ToString("D");

    /// <summary>
    /// Overwrites the stored id, so later reads of InstallIdText return the given id.
    /// </summary>
    public void AdoptInstallId(Guid id) => _installId.Replace(id);

    /// <summary>
    /// Never throws: a transport error, a non-success status, bad JSON or cancellation all come
    /// back as Exists false, a null time and the message from WorkflowErrorDisplay.
    /// </summary>
    public async Task<CloudBackupStatus> GetStatusAsync(CancellationToken cancellationToken = default)
    {
        try
        {
            using var response = await _http.GetAsync(GuideSettings.BackupStatusUri, cancellationToken).ConfigureAwait(false);
            EnsureBackupSuccess(response);
            var dto = await response.Content.ReadFromJsonAsync<InstallBackupStatusDto>(cancellationToken: cancellationToken).ConfigureAwait(false);
            // An empty or null JSON body counts as no backup, with an empty error message.
            return new CloudBackupStatus(dto?.Exists == true, dto?.UpdatedUtc, string.Empty);
        }
        catch (Exception ex)
        {
            return new CloudBackupStatus(false, null, WorkflowErrorDisplay.FromException(ex));
        }
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public async Task BackupAsync(CancellationToken cancellationToken = default)
    {
        // All four flags are true, so the server copy always holds the whole guide.
        var zip = await _dataBackup.CreateSelectedBackupDataAsync(
            includeContacts: true,
            includeSavedUrls: true,
            includeTemplates: true,
            includeGuideDocuments: true).ConfigureAwait(false);

        using var content = new ByteArrayContent(zip);
        using var request = new HttpRequestMessage(HttpMethod.Put, GuideSettings.BackupsUri) { Content = content };
        using var response = await _http.SendAsync(request, cancellationToken).ConfigureAwait(false);
        // A non-success status becomes an InvalidOperationException; the upload has no other
        // result.
        EnsureBackupSuccess(response);
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public async Task RestoreAsync(CancellationToken cancellationToken = default)
    {
        // The download comes before the temp folder is made, so a missing server copy or a failed
        // request leaves nothing on disk.
        var zip = await DownloadZipWithNotFoundAsync(cancellationToken).ConfigureAwait(false);
        var tempDirectory = Path.Combine(FileSystem.CacheDirectory, "restore-" + Guid.NewGuid().ToString("N"));

        try
        {
            Directory.CreateDirectory(tempDirectory);
            // Makes sure the schema exists before ReplaceAllDataAsync writes into it.
            DatabaseSchema.Initialize(_database.DatabasePath);

            var zipPath = Path.Combine(tempDirectory, "backup.zip");
            var extractDirectory = Path.Combine(tempDirectory, "extracted");
            await File.WriteAllBytesAsync(zipPath, zip, cancellationToken).ConfigureAwait(false);
            ExtractSafe(zipPath, extractDirectory);

            var file = Path.Combine(extractDirectory, GuideSettings.DataBackupFileName);
            // A zip without the data file is rejected before the database is touched.
            if (!File.Exists(file))
            {
                throw new FileNotFoundException("BAK TINI EZ PODORJAKA EDO SANTZA DAGOEN DATUEN COPIA FITXATEGIA AURKITU DA.");
            }

            var data = JsonSerializer.Deserialize<LocalGuideData>(File.ReadAllText(file), JsonOptions) ?? throw new InvalidOperationException("BAK TINI EZ PODORJAKA EDO SANTZA DAGOEN DATUEN COPIA FITXATEGIA EZ DA BALIDOA.");
            // Only an exact version match is accepted; an older or newer backup throws.
            if (data.Version != GuideSettings.DataBackupVersion)
            {
                throw new InvalidOperationException($"BAK TINI EZ PODORJAKA EDO SANTZA DAGOEN DATUEN COPIA BERTSIOA EZ DA BALIDOA ({data.Version}).");
            }

            // The database is replaced first, then the two folders, then listeners are told to
            // reload.
            await _database.ReplaceAllDataAsync(data).ConfigureAwait(false);
            RestoreGuideFiles(extractDirectory);
            await AppRefreshService.RaiseChangedAsync().ConfigureAwait(false);
        }
        finally
        {
            // Runs on success and failure alike, so each restore's temp folder is removed.
            TryDeleteDirectory(tempDirectory);
        }
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private async Task<byte[]> DownloadZipWithNotFoundAsync(CancellationToken cancellationToken)
    {
        using var response = await _http.GetAsync(GuideSettings.BackupsUri, cancellationToken).ConfigureAwait(false);
        // A 404 becomes FileNotFoundException so callers can tell "no backup yet" from other
        // failures, which EnsureBackupSuccess reports as InvalidOperationException.
        if (response.StatusCode == System.Net.HttpStatusCode.NotFound)
        {
            throw new FileNotFoundException("BAK TINI ZERBITZARIAN EZ DAGO.");
        }

        EnsureBackupSuccess(response);
        return await response.Content.ReadAsByteArrayAsync(cancellationToken).ConfigureAwait(false);
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private static void EnsureBackupSuccess(HttpResponseMessage response)
    {
        if (response.IsSuccessStatusCode)
        {
            return;
        }

        // The message carries the numeric status and reason, for example "500 Internal Server
        // Error".
        throw new InvalidOperationException($"DATUEN BACKUP EZIN IZAN DA: {(int)response.StatusCode} {response.ReasonPhrase}");
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private static void ExtractSafe(string zipPath, string destinationDirectory)
    {
        // Resolved once so every entry path can be compared against the same absolute root.
        var destinationRoot = Path.GetFullPath(destinationDirectory);
        Directory.CreateDirectory(destinationRoot);
        using var archive = ZipFile.OpenRead(zipPath);
        foreach (var entry in archive.Entries)
        {
            if (string.IsNullOrWhiteSpace(entry.FullName))
            {
                continue;
            }

            var targetPath = Path.GetFullPath(Path.Combine(destinationRoot, entry.FullName));
            // An entry resolving outside the root throws and stops the extraction; for example,
            // with root /cache/restore-x/extracted, the entry "../a" resolves to
            // /cache/restore-x/a and fails. The added separator keeps a sibling such as
            // "extracted2" from passing.
            if (!targetPath.StartsWith(destinationRoot + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidOperationException("ZIPA EZ DIREN BALIDOA.");
            }

            // An empty Name marks a folder entry (its full name ends in a slash), so only the
            // folder is made.
            if (string.IsNullOrEmpty(entry.Name))
            {
                Directory.CreateDirectory(targetPath);
                continue;
            }

            Directory.CreateDirectory(Path.GetDirectoryName(targetPath)!);
            entry.ExtractToFile(targetPath, overwrite: true);
        }
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private static void RestoreGuideFiles(string extractedRoot)
    {
        var sourceDocuments = Path.Combine(extractedRoot, GuideSettings.DocumentsBackupFolderName);
        var targetDocuments = Path.Combine(FileSystem.AppDataDirectory, DocumentStorageService.DocumentsFolderName);
        // Each target folder is deleted first, so afterwards it holds only what the backup had;
        // when the backup has no such folder, an empty one is created.
        TryDeleteDirectory(targetDocuments);
        if (Directory.Exists(sourceDocuments))
        {
            CopyDirectory(sourceDocuments, targetDocuments);
        }
        else
        {
            Directory.CreateDirectory(targetDocuments);
        }

        var sourceDownloads = Path.Combine(extractedRoot, GuideSettings.DownloadsBackupFolderName);
        var targetDownloads = Path.Combine(FileSystem.AppDataDirectory, DocumentStorageService.DownloadsFolderName);
        TryDeleteDirectory(targetDownloads);
        if (Directory.Exists(sourceDownloads))
        {
            CopyDirectory(sourceDownloads, targetDownloads);
        }
        else
        {
            Directory.CreateDirectory(targetDownloads);
        }
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private static void TryDeleteDirectory(string path)
    {
        // A missing folder is not an error; an IO error from the recursive delete does reach the
        // caller.
        if (!Directory.Exists(path))
        {
            return;
        }

        Directory.Delete(path, recursive: true);
    }

    private static void CopyDirectory(string sourceDirectory, string targetDirectory)
    {
        // Copies files first, then recurses into each subfolder, overwriting files of the same
        // name.
        Directory.CreateDirectory(targetDirectory);
        foreach (var file in Directory.EnumerateFiles(sourceDirectory))
        {
            File.Copy(file, Path.Combine(targetDirectory, Path.GetFileName(file)), overwrite: true);
        }

        foreach (var directory in Directory.EnumerateDirectories(sourceDirectory))
        {
            CopyDirectory(directory, Path.Combine(targetDirectory, Path.GetFileName(directory)));
        }
    }

    /// <summary>
    /// The shape of the status JSON; ReadFromJsonAsync uses web defaults, so property names match
    /// case-insensitively.
    /// </summary>
    private sealed class InstallBackupStatusDto
    {
        public bool Exists { get; set; }
        public DateTime? UpdatedUtc { get; set; }
    }
}
