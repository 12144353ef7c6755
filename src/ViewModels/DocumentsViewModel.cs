/*
 * Backs a documents screen, where Documents mirrors AppDatabase and is rebuilt after each change.
 * Adding asks DialogService for unlock and metadata, checks the document cap, and then has
 * DocumentStorageService import a picked file before the record is saved. Viewing navigates to a
 * page by id. Opening hands the stored file to the system launcher with a MIME type chosen from
 * its extension. Rename and delete need unlock and apply only to custom documents, and delete also
 * removes the stored file.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using LeftForYou.Data;
using LeftForYou.Models;
using LeftForYou.Services;
using System.Collections.ObjectModel;

namespace LeftForYou.ViewModels;

public partial class DocumentsViewModel : BaseViewModel
{
    private readonly AppDatabase _database;
    private readonly DocumentStorageService _storage;
    private readonly SessionService _session;
    private readonly DialogService _dialogs;

    [ObservableProperty]
    private bool canEdit;

    /// <summary>
    /// RefreshAsync rebuilds this collection in place, keeping one instance for bindings.
    /// </summary>
    public ObservableCollection<GuideDocument> Documents { get; } = [];

    public DocumentsViewModel(AppDatabase database, DocumentStorageService storage, SessionService session, DialogService dialogs)
    {
        _database = database;
        _storage = storage;
        _session = session;
        _dialogs = dialogs;
    }

    [RelayCommand]
    private async Task RefreshAsync()
    {
        var items = await _database.GetDocumentsAsync();
        Documents.Clear();
        foreach (var item in items)
            Documents.Add(item);
    }

    [RelayCommand]
    private async Task AddAsync()
    {
        if (!await _dialogs.RequireUnlockAsync())
            return;

        // The metadata prompt runs before the limit check, so the user fills it in before learning
        // the list is full.
        var result = await _dialogs.PromptDocumentAsync("Add Document");
        if (result is null)
            return;
        var current = await _database.GetDocumentsAsync();
        // The cap is checked before CreateFromPickedFileAsync runs, so a full list stops the import
        // before the storage service is called.
        if (PersonListLimits.DocumentsAreFull(current))
        {
            await _dialogs.AlertAsync("Limit Reached", $"You can save up to {PersonListLimits.MaxDocuments} documents only.");
            return;
        }

        // The prompt's title, category and person name are passed on. A null result means no valid
        // file was imported, and no record is saved.
        var imported = await _storage.CreateFromPickedFileAsync(result.Title, result.Category, result.PersonName);
        if (imported is null)
        {
            await _dialogs.AlertAsync("Validation", "Choose a valid PDF or SQLite file to import.");
            return;
        }

        await _database.SaveDocumentAsync(imported);
        await RefreshAsync();
    }

    [RelayCommand]
    private Task ViewAsync(GuideDocument document)
    {
        // Navigates with the document's Id as a query parameter, for example
        // DocumentViewPage?id=7. The navigation task is returned to the command rather than
        // awaited here.
        return Shell.Current.GoToAsync($"{nameof(Pages.DocumentViewPage)}?id={document.Id}");
    }

    [RelayCommand]
    private async Task OpenAsync(GuideDocument document)
    {
        try
        {
            // The stream is opened only to confirm the stored file can be read. A null result
            // shows the Missing alert instead of launching.
            var stream = await _storage.OpenReadAsync(document);
            if (stream is null)
            {
                await _dialogs.AlertAsync("Missing", "The selected file could not be found.");
                return;
            }

            // The stream is disposed once the launcher call finishes. The launcher receives the
            // file path, not this stream.
            using (stream)
            {
                // Example: a StoragePath ending in Guide.PDF gives "pdf", which GetMimeType maps
                // to application/pdf.
                var extension = Path.GetExtension(document.StoragePath).TrimStart('.').ToLowerInvariant();
                await Launcher.Default.OpenAsync(new OpenFileRequest
                {
                    Title = document.Title,
                    File = new ReadOnlyFile(document.StoragePath, GetMimeType(extension))
                });
            }
        }
        catch (Exception ex)
        {
            // Any exception from reading or launching ends up here, and its message is shown to
            // the user.
            await _dialogs.AlertAsync("Open Failed", ex.Message);
        }
    }

    [RelayCommand]
    private async Task DeleteAsync(GuideDocument document)
    {
        if (!await _dialogs.RequireUnlockAsync() || !CanModify(document))
            return;

        var confirmed = await _dialogs.ConfirmAsync("Delete", $"Remove {document.Title}?");
        if (!confirmed)
            return;

        // The record is removed before the file, so if DeleteFile throws, the database entry is
        // already gone and the list is not refreshed.
        await _database.DeleteDocumentAsync(document);
        _storage.DeleteFile(document.StoragePath);
        await RefreshAsync();
    }

    [RelayCommand]
    private async Task RenameAsync(GuideDocument document)
    {
        if (!await _dialogs.RequireUnlockAsync() || !CanModify(document))
            return;

        // The input is trimmed. A cancelled prompt (null), an empty title or a whitespace-only
        // title leaves the document unchanged.
        var title = (await _dialogs.PromptTextAsync("Rename", "New title", document.Title))?.Trim();
        if (string.IsNullOrEmpty(title))
            return;

        // The bound object is changed in place, then saved, and the list is reloaded.
        document.Title = title;
        await _database.SaveDocumentAsync(document);
        await RefreshAsync();
    }

    /// <summary>
    /// Custom documents are editable by anyone who unlocks; built-in ones are not.
    /// </summary>
    private bool CanModify(GuideDocument document)
    {
        return document.IsCustom;
    }

    private static string GetMimeType(string extension)
    {
        // Any extension not listed, including sqlite or an empty string, falls back to
        // application/octet-stream.
        return extension switch
        {
            "pdf" => "application/pdf",
            "doc" => "application/msword",
            "docx" => "application/vnd.openxmlformats-officedocument.wordprocessingml.document",
            "txt" => "text/plain",
            "jpg" or "jpeg" => "image/jpeg",
            "png" => "image/png",
            _ => "application/octet-stream"
        };
    }
}
