// CONTACT EDIT VIEWMODEL
// Backs the Contact Details page: lets the user fill in or edit the contact record stored
// right on the PEOPLE row — person name, relationship, phone, email and an optional note.
//
// Mirrors models/item.py (get_personal_contact / update_personal_contact) and the behaviour
// of views/contact_edit_view.py:
//   - show_contact(item_id)                                      -> (auto load on ItemId)
//   - Name / Relationship / Notes (optional)                     -> PersonName / Relationship / Notes
//   - Phone with its country format                              -> Phone / PhoneRegionCode
//   - Email (optional, validated when filled in)                 -> Email
//   - Save (Python: a bottom Save button)                        -> SaveCommand
//   - Email button                                               -> EmailCommand
//   - Back                                                       -> BackButtonText + CancelCommand

using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using LeftForYou.Data;
using LeftForYou.Models;
using LeftForYou.Services;

namespace LeftForYou.ViewModels;

// Shell passes the item ID as an INT while navigating, so ItemId is declared as an int here.
[QueryProperty(nameof(ItemId), "ItemId")]
public partial class ContactEditViewModel : BaseViewModel
{
    readonly AppDatabase _database;
    readonly DialogService _dialogs;
    PersonContact _contact;

    // True while snapping Phone to a new format — keeps the OnPhoneChanged hook from recursing.
    bool _suppressPhoneFormat;

    [ObservableProperty] int itemId;
    [ObservableProperty] string personName;
    [ObservableProperty] string relationship;
    [ObservableProperty] string phone;
    [ObservableProperty] string email;
    [ObservableProperty] string notes;
    [ObservableProperty] string phoneRegionCode;
    [ObservableProperty] string phoneFieldLabel;
    [ObservableProperty] string phonePlaceholder;
    [ObservableProperty] string backButtonText;

    public ContactEditViewModel(AppDatabase database, DialogService dialogs)
    {
        _database = database;
        _dialogs = dialogs;
        Title = "Contact Details";
        Phone = "";
        PhoneRegionCode = AppConfig.DefaultCountryCode;
    }

    /// <summary>
    /// Not awaited, so the setter returns at once and the fields fill in when the load finishes.
    /// Every new ItemId reloads the page.
    /// </summary>
    partial void OnItemIdChanged(int value) => _ = RefreshAsync();

    public override Task LoadAsync() => RefreshAsync();

    // Every edit of the phone box is re-snapped into the region's format.
    partial void OnPhoneChanged(string value)
    {
        // SetPhone assigns Phone, which calls back into this hook. The flag makes that nested call
        // return at once.
        if (_suppressPhoneFormat)
            return;

        _suppressPhoneFormat = true;
        try
        {
            SetPhone(value);
        }
        finally
        {
            _suppressPhoneFormat = false;
        }
    }

    // Python's entry_phone_valid branch: digits-only inputs (USA e164) get the auto
    // "(XXX) XXX-XXXX" mask as the user types; every other input just trims whitespace.
    void SetPhone(string value)
    {
        var entry = value ?? "";
        // Regions without phone validation get no mask, only trimming.
        if (!FormInput.HasValidation(PhoneRegionCode, FormInput.PhoneDataType))
        {
            Phone = entry.Trim();
            return;
        }
        var digits = new string(entry.Where(char.IsDigit).ToArray());
        // For example, "1 555 123 4567" has 11 digits and becomes 5551234567.
        if (digits.Length > 10)
            digits = digits[^10..];   // keep the last 10 (Python keeps current_digits[-10:])

        // One wrap step: empty -> "(", then "(XXX", then "(XXX) XXX", then "(XXX) XXX-XXXX".
        string formatted;
        // Worked examples: "55" gives "(55", "555" gives "(555) ", "(555)" gives "(555", "55512"
        // gives "(555) 12", and "5551234567" gives "(555) 123-4567".
        if (digits.Length == 0)
            formatted = "(";
        else
        {
            int wrapAt = Math.Min(digits.Length, 3);
            formatted = "(" + digits[..wrapAt];
            // A box ending in ")" is a backspace over the space, so the bracket goes too.
            if (digits.Length > 3 || (digits.Length == 3 && !entry.EndsWith(')'))) formatted += ") ";
            if (digits.Length > 3) formatted += digits[3..Math.Min(digits.Length, 6)];
            if (digits.Length > 6) formatted += "-" + digits[6..];
        }
        // Skipping an equal value avoids a redundant change notification.
        if (formatted == Phone)
            return;
        Phone = formatted;
    }

    async Task RefreshAsync()
    {
        _contact = await _database.GetContactAsync(ItemId);
        var profile = await _database.GetProfileAsync();
        PersonName = _contact.Name ?? "";
        Relationship = _contact.Relationship ?? "";
        Notes = _contact.Notes;
        BackButtonText = AppConfig.IndexHistoryEnabled ? "Back to list" : "Back to Index";

        // The region goes first because SetPhone reads PhoneRegionCode to pick the mask. The flag
        // keeps these assignments from re-entering OnPhoneChanged.
        _suppressPhoneFormat = true;
        try
        {
            ApplyPhoneRegion(profile.PhoneRegionCode);
            SetPhone(_contact.Phone);     // Python load order: region first, then the phone
        }
        finally
        {
            _suppressPhoneFormat = false;
        }
        Email = _contact.Email;
    }

    static string DefaultPhoneRegion(string countryCode) =>
        FormInput.HasValidation(countryCode, FormInput.PhoneDataType)
            ? AppConfig.DefaultCountryCode
            : (countryCode ?? AppConfig.DefaultCountryCode);

    // Sets the region and repaints the phone label + placeholder for it.
    void ApplyPhoneRegion(string storedCode)
    {
        // A null or empty stored code falls back to the default region.
        PhoneRegionCode = storedCode is { Length: > 0 }
            ? storedCode
            : DefaultPhoneRegion(AppConfig.DefaultCountryCode);

        // Codes match trimmed and case-insensitively. With no match, the label and placeholder are
        // left blank.
        var match = FormInput.PhoneFormats.FirstOrDefault(format =>
            string.Equals((format.Code ?? "").Trim(), (PhoneRegionCode ?? "").Trim(), StringComparison.OrdinalIgnoreCase));
        PhoneFieldLabel = match?.Label ?? "";
        PhonePlaceholder = match?.Placeholder ?? "";
    }

    [RelayCommand]
    async Task SaveAsync()
    {
        PersonName = (PersonName ?? "").Trim();
        Relationship = (Relationship ?? "").Trim();
        // This assignment runs OnPhoneChanged, so in a masked region the value is re-formatted.
        // Trimming "(555) " gives "(555)", which snaps to "(555".
        Phone = (Phone ?? "").Trim();
        Email = (Email ?? "").Trim();
        Notes = (Notes ?? "").Trim();

        // Python's missing-field dialog, with the wording adjusted for the fields this page
        // actually has — Notes alone is optional.
        var missing = new List<string>();
        if (PersonName.Length == 0) missing.Add("Name");
        if (Relationship.Length == 0) missing.Add("Relationship");
        if (Phone.Length == 0) missing.Add(PhoneFieldLabel);
        if (missing.Count > 0)
        {
            // With Name and Relationship both missing, the text reads "Missing fields ⚠" followed
            // by "Name, Relationship box...".
            var possessive = missing.Count > 1 ? "s" : "";
            await _dialogs.AlertAsync(
                "Missing information",
                $"Error! Missing field{possessive} ⚠\n{string.Join(", ", missing)} box.{(missing.Count > 1 ? ".." : "")}",
                "OK");
            return;
        }
        if (!FormInput.IsValidPhone(Phone, PhoneRegionCode))
        {
            await _dialogs.AlertAsync(
                "Invalid phone number",
                $"Error! Invalid phone number ⚠\nReload page and use the numbers here ▼\n{FormInput.PhoneFormatNote(PhoneRegionCode)}" + Environment.NewLine +
                $"Example{(char.IsLetter(AppConfig.PhoneFormatExample.Last()) ? ":" : "")} {AppConfig.PhoneFormatExample}",
                "OK");
            return;
        }
        // Email stays optional — only validate it when the user actually typed one.
        if (Email.Length > 0 && !FormInput.IsValidEmail(Email))
        {
            await _dialogs.AlertAsync(
                "Invalid email",
                "Error! Invalid email ⚠\nReload page and use the letters here ▲\nname@domain.com",
                "OK");
            return;
        }

        // These are written onto the record loaded in RefreshAsync, so Save needs that load to
        // have finished. Columns this page doesn't show keep their stored values.
        _contact.Name = PersonName;
        _contact.Relationship = Relationship;
        _contact.Phone = Phone;
        _contact.PhoneRegionCode = PhoneRegionCode;
        _contact.Email = Email;
        _contact.Notes = Notes;
        await _database.SaveContactAsync(_contact);
        await _dialogs.FlashAsync("Saved", PersonName.Length > 0 ? $"Saved ✅\n{PersonName}" : "Saved ✅");
        await GoBackAsync();
    }

    [RelayCommand]
    async Task EmailAsync()
    {
        if (Email.Length > 0)
            await Microsoft.Maui.ApplicationModel.Communication.Email.Default.ComposeAsync(new EmailMessage { To = [Email] });
    }

    [RelayCommand]
    async Task CancelAsync() => await GoBackAsync();

    // The contact's edits are kept across visits, so back is a plain pop.
    async Task GoBackAsync()
    {
        await Shell.Current.GoToAsync("..");
    }
}
