/*
 * Backs a detail page for one saved document. Setting ItemId loads the record from AppDatabase and
 * fills the bound title, kind and notes fields. It also asks DocumentStorageService for a preview,
 * which decides whether a PDF web view or plain text is shown. The commands then act on the record
 * held in _document: saving notes writes it back, while opening and deleting pass it to the
 * storage service. Every command except GoBack does nothing until a load has set _document.
 */
using System.Diagnostics;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using LeftForYou.Data;
using LeftForYou.Models;
using LeftForYou.Services;
using Microsoft.Maui.Controls;

namespace LeftForYou.ViewModels;

public partial class DocumentViewViewModel : BaseViewModel
{
    private readonly AppDatabase _database;
    private readonly DocumentStorageService _storage;
    private readonly SessionService _session;
    private readonly DialogService _dialogs;
    /// <summary>
    /// Set only by LoadDocumentAsync, and null before a load or when the id has no record.
    /// </summary>
    private GuideDocument? _document;

    [ObservableProperty]
    private int itemId;

    [ObservableProperty]
    private string documentTitle = "Document";

    [ObservableProperty]
    private string kind = string.Empty;

    [ObservableProperty]
    private string body = string.Empty;

    [ObservableProperty]
    private string notes = string.Empty;

    [ObservableProperty]
    private bool canEdit;

    [ObservableProperty]
    private bool canRemove;

    [ObservableProperty]
    private bool showPdf;

    [ObservableProperty]
    private UrlWebViewSource? pdfSource;

    public DocumentViewViewModel(AppDatabase database, DocumentStorageService storage, SessionService session, DialogService dialogs)
    {
        _database = database;
        _storage = storage;
        _session = session;
        _dialogs = dialogs;
        Title = "Saved Document";
    }

    partial void OnItemIdChanged(int value)
    {
        // The generated setter can't await, so the load runs unobserved; its errors are caught and
        // logged inside LoadDocumentAsync instead.
        _ = LoadDocumentAsync();
    }

    [RelayCommand]
    private async Task SaveNotesAsync()
    {
        if (_document is null)
        {
            return;
        }

        try
        {
            // The bound text is copied onto the record first, so _document keeps the new notes
            // even if the save then throws.
            _document.Notes = Notes;
            await _database.SaveDocumentAsync(_document);
            await _dialogs.AlertAsync("Saved", "Your notes were saved.");
        }
        catch (Exception ex)
        {
            Debug.WriteLine($"[DocumentView] Save notes failed: {ex}");
            await _dialogs.AlertAsync("Save failed", ex.Message);
        }
    }

    [RelayCommand]
    private async Task OpenExternallyAsync()
    {
        if (_document is null)
        {
            return;
        }

        try
        {
            await _storage.OpenExternallyAsync(_document);
        }
        catch (Exception ex)
        {
            Debug.WriteLine($"[DocumentView] OpenExternally failed: {ex}");
        }
    }

    [RelayCommand]
    private async Task DeleteAsync()
    {
        // As on the list, removing needs the session unlocked, and only removable kinds go.
        if (_document is null || !CanRemove || !await _dialogs.RequireUnlockAsync())
        {
            return;
        }

        // Confirmation is asked only after the unlock succeeds.
        if (!await _dialogs.ConfirmAsync("Remove document", $"Delete \"{_document.Title}\"? This cannot be undone.", "Remove", "Cancel"))
        {
            return;
        }

        try
        {
            await _storage.DeleteAsync(_document);
            // Navigation happens only after a successful delete; if DeleteAsync throws, the page
            // stays and an alert is shown.
            if (Shell.Current is not null)
            {
                await Shell.Current.GoToAsync("//Files");
            }
        }
        catch (Exception ex)
        {
            Debug.WriteLine($"[DocumentView] Delete failed: {ex}");
            await _dialogs.AlertAsync("Remove failed", ex.Message);
        }
    }

    [RelayCommand]
    private Task GoBackAsync()
    {
        if (Shell.Current is null)
        {
            return Task.CompletedTask;
        }

        return Shell.Current.GoToAsync("//Files");
    }

    private async Task LoadDocumentAsync()
    {
        try
        {
            IsRefreshing = true;
            // For an unknown id, _document becomes null and the bound fields keep whatever an
            // earlier load put there.
            _document = await _database.GetDocumentAsync(ItemId);
            if (_document is null)
            {
                return;
            }

            DocumentTitle = string.IsNullOrWhiteSpace(_document.Title) ? "Document" : _document.Title;
            Kind = _document.Kind;
            Notes = _document.Notes;
            // Editing and removing follow the same rule: only CustomPaper and Note records
            // qualify, so all other kinds are read-only.
            CanEdit = _document.Kind is GuideDocumentKind.CustomPaper or GuideDocumentKind.Note;
            CanRemove = _document.Kind is GuideDocumentKind.CustomPaper or GuideDocumentKind.Note;

            var preview = await _storage.PrepareAsync(_document);
            // A PDF shows in the web view from its file; other kinds show the preview's text.
            Body = preview.Text;
            ShowPdf = preview.Kind == "PDF";
            // ShowPdf is set before the Uri is built. If the stored path can't be parsed, the
            // catch leaves ShowPdf true and PdfSource at its earlier value.
            PdfSource = ShowPdf
                ? new UrlWebViewSource { Url = new Uri(_document.StoragePath).AbsoluteUri }
                : null;
        }
        catch (Exception ex)
        {
            Debug.WriteLine($"[DocumentView] Load failed: {ex}");
        }
        finally
        {
            // Runs on every path, including the early return for a missing record, so the refresh
            // indicator never stays on.
            IsRefreshing = false;
        }
    }
}
