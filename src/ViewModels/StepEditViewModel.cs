/*
 * Backs the add-or-edit form for one guide step. LoadAsync either drafts a new step placed after
 * the existing ones or reads the stored one, copies it into the bound fields, then fills the
 * account and contact pickers. The private _step is the record every later command edits, so
 * commands that need it do nothing until a load has set it. The insert commands append a link
 * shortcode to Body, and SaveAsync validates the fields, writes them back into _step, stores it
 * and navigates back.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using LeftForYou.Data;
using LeftForYou.Models;
using LeftForYou.Services;

namespace LeftForYou.ViewModels;

public partial class StepEditViewModel : BaseViewModel
{
    private readonly AppDatabase _database;
    private readonly DialogService _dialogs;
    /// <summary>
    /// The record being edited; it is null until LoadAsync finds or drafts one, and it stays null
    /// when an existing id is not found.
    /// </summary>
    private GuideStep? _step;

    /// <summary>
    /// Zero means a new step; any other value is a stored step's id, and changing it retitles the
    /// page through OnItemIdChanged.
    /// </summary>
    [ObservableProperty]
    private int itemId;

    [ObservableProperty]
    private string stepTitle = string.Empty;

    [ObservableProperty]
    private string body = string.Empty;

    [ObservableProperty]
    private string sortOrderText = string.Empty;

    [ObservableProperty]
    private GuideLinkPickItem? selectedAccount;

    [ObservableProperty]
    private GuideLinkPickItem? selectedContact;

    [ObservableProperty]
    private bool hasAccounts;

    [ObservableProperty]
    private bool hasContacts;

    public ObservableCollection<GuideLinkPickItem> Accounts { get; } = [];
    public ObservableCollection<GuideLinkPickItem> Contacts { get; } = [];

    public StepEditViewModel(AppDatabase database, DialogService dialogs)
    {
        _database = database;
        _dialogs = dialogs;
        Title = "Add step";
    }

    partial void OnItemIdChanged(int value)
    {
        Title = value == 0 ? "Add step" : "Edit step";
    }

    public override async Task LoadAsync()
    {
        if (ItemId == 0)
        {
            // A new step takes the tab of the first listed step, or 0 when there is none, and goes
            // one past the highest order: orders 0, 2 and 5 give 6, and an empty guide gives 0.
            var steps = await _database.GetGuideStepsAsync();
            _step = new GuideStep
            {
                TabId = steps.FirstOrDefault()?.TabId ?? 0,
                SortOrder = steps.Count == 0 ? 0 : steps.Max(s => s.SortOrder) + 1,
            };
        }
        else
        {
            _step = await _database.GetStepAsync(ItemId);
        }

        if (_step is null)
            return;

        StepTitle = _step.Title;
        Body = _step.Body;
        SortOrderText = _step.SortOrder.ToString();

        await LoadLinkChoicesAsync();
    }

    /// <summary>Reads the step when none is loaded yet, and the pickers' accounts and contacts.</summary>
    public async Task LoadLinkPickersAsync()
    {
        if (_step is null)
            await LoadAsync();
        else
            await LoadLinkChoicesAsync();
    }

    private async Task LoadLinkChoicesAsync()
    {
        if (_step is null)
            return;

        Accounts.Clear();
        Contacts.Clear();

        foreach (var account in await _database.GetAccountsAsync())
            Accounts.Add(new GuideLinkPickItem { Id = account.Id, Title = account.Title });

        foreach (var contact in await _database.GetContactsAsync())
            Contacts.Add(new GuideLinkPickItem { Id = contact.Id, Title = contact.Name });

        HasAccounts = Accounts.Count > 0;
        HasContacts = Contacts.Count > 0;

        // A link id of null or 0 selects nothing, and an id no longer among the loaded items also
        // ends as null through FirstOrDefault.
        var accountId = _step.LinkedAccountId ?? 0;
        var contactId = _step.LinkedContactId ?? 0;

        SelectedAccount = accountId > 0
            ? Accounts.FirstOrDefault(a => a.Id == accountId)
            : null;
        SelectedContact = contactId > 0
            ? Contacts.FirstOrDefault(c => c.Id == contactId)
            : null;
    }

    [RelayCommand]
    private Task InsertAccountLinkAsync() =>
        InsertLinkAsync(SelectedAccount, StepLinkKind.Account, HasAccounts, "Accounts", "account");

    [RelayCommand]
    private Task InsertContactLinkAsync() =>
        InsertLinkAsync(SelectedContact, StepLinkKind.Contact, HasContacts, "Contacts", "contact");

    /// <summary>
    /// The checks run in this order, so an empty list is reported before a missing choice and the
    /// user is told to add an item rather than pick one.
    /// </summary>
    private async Task InsertLinkAsync(GuideLinkPickItem? selected, StepLinkKind kind, bool hasItems, string tabName, string noun)
    {
        if (!hasItems)
        {
            await _dialogs.AlertAsync($"No {noun} to link", $"Add a {noun} on the {tabName} tab first.");
            return;
        }

        if (selected is null)
        {
            await _dialogs.AlertAsync($"Choose a {noun}", $"Pick the {noun} to link before inserting it.");
            return;
        }

        // A "]]" inside a title, or a "]" at its end, would end the shortcode early. A space after
        // each such "]" keeps the token whole, so "A]]B" becomes "[[account::A] ]B]]".
        var label = System.Text.RegularExpressions.Regex.Replace(selected.Title ?? string.Empty, @"\](?=\]|$)", "] ");

        var shortcode = $"[[{(kind == StepLinkKind.Account ? StepLinkMarkup.AccountKind : StepLinkMarkup.ContactKind)}::{label}]]";
        var current = Body ?? string.Empty;
        // The shortcode starts on its own line unless Body is empty or already ends in a newline:
        // "Call" becomes "Call\n[[...]]", while "Call\n" gets no extra break.
        var separator = current.Length == 0 || current.EndsWith('\n') ? string.Empty : "\n";

        Body = $"{current}{separator}{shortcode}";
        // Inserting only changes the text in Body, and nothing is stored until SaveAsync runs; the
        // picker choice is saved separately as the linked id.
        ShowStatus($"Inserted {kind.ToString().ToLowerInvariant()} link. Tap Save step to publish it.");
    }

    [RelayCommand]
    private async Task SaveAsync()
    {
        if (_step is null)
            return;

        var title = (StepTitle ?? string.Empty).Trim();
        if (string.IsNullOrWhiteSpace(title))
        {
            await _dialogs.AlertAsync("Step required", "Give this step a title before saving.");
            return;
        }

        // Surrounding spaces are trimmed before parsing, so " 3 " is accepted as 3, while "-1",
        // "2.5" or empty text are refused.
        if (!int.TryParse(SortOrderText?.Trim(), out var sortOrder) || sortOrder < 0)
        {
            await _dialogs.AlertAsync("Invalid order", "Step order must be a zero-or-higher whole number.");
            return;
        }

        _step.Title = title;
        _step.Body = Body ?? string.Empty;
        _step.SortOrder = sortOrder;
        // Only a selected item with a positive id becomes a link; with no selection, null is
        // stored.
        _step.LinkedAccountId = SelectedAccount?.Id is > 0 ? SelectedAccount.Id : null;
        _step.LinkedContactId = SelectedContact?.Id is > 0 ? SelectedContact.Id : null;

        await _database.SaveStepAsync(_step);

        await _dialogs.AlertAsync(
            ItemId == 0 ? "Step added" : "Step saved",
            ItemId == 0
                ? "The full LeftForYou guide has been updated."
                : "Your checklist step changes are live in the Procedures.");

        await Services.NavigationPersistence.NavigateBackAsync(Shell.Current.GoToAsync);
    }

    [RelayCommand]
    private Task CancelAsync() => Services.NavigationPersistence.NavigateBackAsync(Shell.Current.GoToAsync);

    private sealed class LinkIds
    {
        public int accountId;
        public int contactId;
    }
}

/// <summary>
/// A minimal id and title pair shown in the account and contact pickers; contacts supply their Name
/// as the title.
/// </summary>
public sealed class GuideLinkPickItem
{
    public int Id { get; init; }

    public string Title { get; init; } = string.Empty;
}
