using System.IO.Compression;
using DocumentFormat.OpenXml.Packaging;
using LeftForYou.Models;
using Microsoft.Maui.Storage;

namespace LeftForYou.Services;

/// <summary>
/// PreferExternalViewer marks documents better opened outside the app.
/// </summary>
public sealed record DocumentPreview(string Kind, string Text, bool PreferExternalViewer);

public sealed partial class DocumentStorageService
{
    private readonly Data.AppDatabase _database;

    public DocumentStorageService(Data.AppDatabase database)
    {
        _database = database;
    }

    /// <summary>
    /// Same folder RestoreGuideFiles wipes and refills on a cloud restore.
    /// </summary>
    public string DocumentsFolder =>
        Path.Combine(FileSystem.AppDataDirectory, DocumentsFolderName);
}
