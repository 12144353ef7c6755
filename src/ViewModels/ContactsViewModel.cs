/*
 * Backs a contacts screen. The Contacts list is reloaded from AppDatabase after each change. Add,
 * edit and delete first pass a DialogService unlock check, then take the user's input before
 * anything is saved. Adding stops at the PersonListLimits cap, and edit and delete act only on
 * custom entries. The profile's phone region code is loaded in the background when the view model
 * is built and is used when dialing.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using LeftForYou.Data;
using LeftForYou.Models;
using LeftForYou.Services;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using System.Collections.ObjectModel;
using System.Linq;

namespace LeftForYou.ViewModels;

public partial class ContactsViewModel : BaseViewModel
{
    private readonly AppDatabase _database;
    private readonly SessionService _session;
    private readonly DialogService _dialogs;
    /// <summary>
    /// Set by the background task started in the constructor and null until GetProfileAsync
    /// completes. CallAsync passes whatever value it holds at that moment to ToDialNumber.
    /// </summary>
    private string? _phoneRegionCode;

    [ObservableProperty]
    private bool canEdit;

    /// <summary>
    /// RefreshAsync clears and refills this collection in place, so bound views keep the same
    /// instance.
    /// </summary>
    public ObservableCollection<PersonContact> Contacts { get; } = [];
    public ContactsViewModel(AppDatabase database, SessionService session, DialogService dialogs)
    {
        _database = database;
        _session = session;
        _dialogs = dialogs;

        // This task is not awaited, so the constructor returns before the profile has been read.
        Task.Run(async () => _phoneRegionCode = (await _database.GetProfileAsync()).PhoneRegionCode);
    }

    [RelayCommand]
    private async Task RefreshAsync()
    {
        var items = await _database.GetContactsAsync();
        Contacts.Clear();
        foreach (var item in items)
            Contacts.Add(item);
    }

    [RelayCommand]
    private async Task AddAsync()
    {
        // The unlock check comes first. If it fails, nothing else runs, including the limit check.
        if (!await _dialogs.RequireUnlockAsync())
            return;

        // The count is read from the database rather than from Contacts, so it is current even if
        // the list was never refreshed.
        var current = await _database.GetContactsAsync();
        if (PersonListLimits.ContactsAreFull(current))
        {
            await _dialogs.AlertAsync("Limit Reached", $"You can save up to {PersonListLimits.MaxContacts} contacts only.");
            return;
        }

        var result = await _dialogs.PromptContactAsync("Add Contact");
        // Null means the prompt was dismissed, and nothing is saved.
        if (result is null)
            return;

        await _database.SaveContactAsync(result);
        await RefreshAsync();
    }

    [RelayCommand]
    private async Task EditAsync(PersonContact contact)
    {
        // Unlock is asked before the custom check. A built-in contact still raises the unlock
        // prompt, then returns without any change.
        if (!await _dialogs.RequireUnlockAsync() || !CanModify(contact))
            return;

        // The current contact is handed to the prompt, and whatever object the prompt returns is
        // what gets saved.
        var result = await _dialogs.PromptContactAsync("Edit Contact", contact);
        if (result is null)
            return;

        await _database.SaveContactAsync(result);
        await RefreshAsync();
    }

    [RelayCommand]
    private async Task CallAsync(PersonContact contact)
    {
        try
        {
            // The stored number is converted with the region code before dialing. Only
            // FeatureNotSupportedException is handled here.
            PhoneDialer.Default.Open(PhoneNumberFormatter.ToDialNumber(contact.Phone, _phoneRegionCode));
        }
        catch (FeatureNotSupportedException)
        {
            await _dialogs.AlertAsync("Unsupported", "Phone dialing is not supported on this device.");
        }
    }

    [RelayCommand]
    private async Task DeleteAsync(PersonContact contact)
    {
        if (!await _dialogs.RequireUnlockAsync() || !CanModify(contact))
            return;

        var confirmed = await _dialogs.ConfirmAsync("Delete", $"Remove {contact.Name} from your contacts?");
        if (!confirmed)
            return;

        // The contact is removed only after the user confirms, and the list is then reloaded from
        // the database.
        await _database.DeleteContactAsync(contact);
        await RefreshAsync();
    }

    /// <summary>
    /// Anyone who unlocks may change custom entries; built-in ones are not changed.
    /// </summary>
    private bool CanModify(PersonContact contact)
    {
        return contact.IsCustom;
    }
}
