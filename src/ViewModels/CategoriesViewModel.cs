// CATEGORIES VIEWMODEL
// Backs the Categories page: lists every account category (Social Media, Work, etc.), lets
// the user add new categories, and rename/delete the ones they made themselves.
//
// Mirrors models/category.py (with the rename methods that model doesn't have yet) and the
// behaviour of views/categories_view.py:
//   - List                                 -> Categories
//   - Add (text box + button)              -> Add
//   - Rename (✏ pencil on the card)        -> Edit
//   - Delete (🗑 trash, with undo)         -> Delete
//
// Stock categories (seeded, is_stock = true) can't be renamed or deleted, and cards start
// out read-only (like the Python view) until the user switches on the pencil/trash icons.
// This page sits behind the login-required wrapper, so SessionService.Current is always
// there to hand back here.

using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using LeftForYou.Data;
using LeftForYou.Models;
using LeftForYou.Services;

namespace LeftForYou.ViewModels;

[QueryProperty(nameof(ParentTitle), "ParentTitle")]
[QueryProperty(nameof(ParentPopup), "ParentPopup")]
public partial class CategoriesViewModel : BaseViewModel
{
    readonly AppDatabase _database;
    readonly SessionService _session;
    readonly DialogService _dialogs;

    public ObservableCollection<AccountCategory> Categories { get; } = new();

    // Cards (and the add bar) stay read-only unless the session is unlocked and editing is not
    // locked; set on every refresh.
    [ObservableProperty] bool canEdit;

    // The "what is this account for?" box at the bottom of the page.
    [ObservableProperty] string newCategoryName;

    // Where the page was opened from, for the way back.
    [ObservableProperty] string parentTitle;
    [ObservableProperty] bool parentPopup;

    public CategoriesViewModel(AppDatabase database, SessionService session, DialogService dialogs)
    {
        _database = database;
        _session = session;
        _dialogs = dialogs;
        Title = "Categories";
    }

    [RelayCommand]
    async Task RefreshAsync()
    {
        CanEdit = _session.IsUnlocked && !_session.EditingLocked;
        var rows = await _database.GetCategoriesAsync();

        // Rebuild the list the way Python draws the cards after an add/rename/delete.
        Categories.Clear();
        foreach (var category in rows)
            Categories.Add(category);
    }

    // True when another category (any but exceptId) already uses this name, case-insensitively.
    async Task<bool> IsNameTakenAsync(string name, int exceptId)
    {
        var existing = await _database.GetCategoriesAsync();
        return existing.Any(category =>
            category.Id != exceptId
            && string.Equals(category.Name ?? "", name, StringComparison.OrdinalIgnoreCase));
    }

    // Python's add flow: strip whitespace; ignore an empty field, warn about a name that
    // already exists (case-insensitively); otherwise save it and reset the box.
    [RelayCommand]
    async Task AddAsync()
    {
        // A null box counts as empty, so nothing is saved and no alert is shown.
        string name = (NewCategoryName ?? "").Trim();
        if (name.Length == 0)
            return;

        // An exceptId of 0 excludes nothing, as long as no stored category has Id 0.
        bool duplicate = await IsNameTakenAsync(name, 0);
        if (duplicate)
        {
            await _dialogs.AlertAsync("Duplicate", $"A category named '{name}' already exists.", "OK");
            return;
        }

        await _database.SaveCategoryAsync(new AccountCategory
        {
            Name = name,
            SortOrder = Categories.Count,
        });

        NewCategoryName = "";
        // Awaited so the new card is already on the list when the command completes.
        await RefreshCommand.ExecuteAsync(null);
    }

    [RelayCommand]
    async Task EditAsync(AccountCategory category)
    {
        // Checked here as well as in the UI, because the command can still be invoked with a stock
        // card or a null parameter.
        if (category == null || category.IsStock) return;

        string newName = await _dialogs.PromptTextAsync(
            "Rename Category",
            $"Rename \"{category.Name}\" to:",
            category.Name);
        if (newName == null) return;                     // cancelled

        // The prompt's text is passed on untrimmed. Acceptance rests only on the returned flag,
        // and one alert covers every refusal.
        var accepted = await _database.UpdateCategoryNameAsync(category.Id, newName);
        if (!accepted)
            await _dialogs.AlertAsync("Can't rename", "Invalid name or already in use.", "OK");
        else
            await RefreshCommand.ExecuteAsync(null);
    }

    [RelayCommand]
    async Task DeleteAsync(AccountCategory category)
    {
        if (category == null || category.IsStock) return;

        bool confirmed = await _dialogs.ConfirmAsync(
            "Delete Category",
            $"Delete category \"{category.Name}\"?",
            "Delete", "Cancel");
        if (!confirmed) return;

        // Python flash_item(undo=True) -> offer undo for 4 seconds — delete only for real
        // if the window closes without the user tapping "Undo!".
        bool keepDeleting = await _dialogs.UndoWindowAsync("Deleted 🗑", category.Name + " 🗑", Color.FromArgb(DialogService.Danger));
        // Tapping Undo means nothing was deleted, so the list needs no refresh.
        if (!keepDeleting)
            return;

        await _database.DeleteCategoryAsync(category.Id);
        await RefreshCommand.ExecuteAsync(null);
    }

    [RelayCommand]
    async Task GoBackAsync()
    {
        // Opened as a popup it pops back. Otherwise it takes the absolute route to settings with
        // the title escaped for the query string, or "Settings" when none was passed.
        if (ParentPopup)
            await Shell.Current.GoToAsync("..");
        else
            await Shell.Current.GoToAsync($"//Settings?ParentTitle={Uri.EscapeDataString(ParentTitle ?? "Settings")}");
    }
}
