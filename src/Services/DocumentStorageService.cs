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

    public const string DocumentsFolderName = "documents";
    public const string DownloadsFolderName = "downloads";

    /// <summary>
    /// Lets the user pick a file and copies it into the documents folder. Null when the pick is
    /// cancelled or the file is not a PDF, a text file or a Word document.
    /// </summary>
    public async Task<GuideDocument?> CreateFromPickedFileAsync(string title, string category, string personName)
    {
        var picked = await FilePicker.Default.PickAsync(new PickOptions { PickerTitle = title });
        if (picked is null)
            return null;
        var extension = Path.GetExtension(picked.FileName).ToLowerInvariant();
        if (extension is not (".pdf" or ".txt" or ".docx"))
            return null;

        Directory.CreateDirectory(DocumentsFolder);
        var target = Path.Combine(DocumentsFolder, Guid.NewGuid().ToString("N") + extension);
        File.Copy(picked.FullPath, target);

        return new GuideDocument
        {
            Title = title,
            Category = category,
            PersonName = personName,
            FileType = extension.TrimStart('.').ToUpperInvariant(),
            StoragePath = target
        };
    }

    /// <summary>Null when the stored file is gone.</summary>
    public Task<Stream?> OpenReadAsync(GuideDocument document) =>
        Task.FromResult<Stream?>(File.Exists(document.StoragePath) ? File.OpenRead(document.StoragePath) : null);

    public void DeleteFile(string path)
    {
        if (File.Exists(path))
            File.Delete(path);
    }

    public async Task OpenExternallyAsync(GuideDocument document) =>
        await Launcher.Default.OpenAsync(new OpenFileRequest(document.Title, new ReadOnlyFile(document.StoragePath)));

    public async Task DeleteAsync(GuideDocument document)
    {
        await _database.DeleteDocumentAsync(document);
        DeleteFile(document.StoragePath);
    }

    /// <summary>
    /// A .txt shows its text and a .docx its paragraphs; a PDF is shown from its file, and any
    /// other kind is better opened outside the app.
    /// </summary>
    public async Task<DocumentPreview> PrepareAsync(GuideDocument document)
    {
        var path = document.StoragePath;
        if (!File.Exists(path))
            return new DocumentPreview("Missing", "The file could not be found.", true);
        switch (Path.GetExtension(path).ToLowerInvariant())
        {
            case ".txt":
                return new DocumentPreview("Text", await File.ReadAllTextAsync(path), false);
            case ".docx":
                using (var word = WordprocessingDocument.Open(path, false))
                {
                    var paragraphs = word.MainDocumentPart?.Document?.Body?
                        .Descendants<DocumentFormat.OpenXml.Wordprocessing.Paragraph>()
                        .Select(p => p.InnerText) ?? [];
                    return new DocumentPreview("Word", string.Join(Environment.NewLine, paragraphs), false);
                }
            case ".pdf":
                return new DocumentPreview("PDF", string.Empty, false);
            default:
                return new DocumentPreview(document.FileType, string.Empty, true);
        }
    }
}
