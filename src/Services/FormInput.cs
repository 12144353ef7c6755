using System.Net.Mail;

namespace LeftForYou.Services;

public sealed record PhoneFormat(string Code, string Label, string Placeholder);

/// <summary>
/// Phone and email checks. Only the regions listed under validation get the phone mask and its
/// check; any other region takes the number as typed.
/// </summary>
public static class FormInput
{
    public const string PhoneDataType = "phone";

    public static readonly IReadOnlyList<PhoneFormat> PhoneFormats =
    [
        new("US", "Phone (US)", "(555) 123-4567"),
        .. PhoneRegionCatalog.All.Where(r => r.Code != "US").Select(r => new PhoneFormat(r.Code, $"Phone ({r.Code})", "")),
    ];

    static readonly HashSet<string> PhoneValidationRegions = new(StringComparer.OrdinalIgnoreCase) { "US" };

    public static bool HasValidation(string? regionCode, string dataType) =>
        dataType == PhoneDataType && PhoneValidationRegions.Contains(regionCode?.Trim() ?? string.Empty);

    /// <summary>A masked region needs all ten digits; elsewhere any number with digits passes.</summary>
    public static bool IsValidPhone(string? phone, string? regionCode)
    {
        var digits = (phone ?? string.Empty).Count(char.IsDigit);
        return HasValidation(regionCode, PhoneDataType) ? digits == 10 : digits > 0;
    }

    public static string PhoneFormatNote(string? regionCode) =>
        PhoneFormats.FirstOrDefault(f => f.Placeholder.Length > 0 && string.Equals(f.Code, regionCode?.Trim(), StringComparison.OrdinalIgnoreCase))?.Placeholder
        ?? "Digits, spaces, + ( ) -";

    public static bool IsValidEmail(string? email) =>
        MailAddress.TryCreate(email?.Trim(), out var address) && address.Address == email!.Trim() && address.Host.Contains('.');
}
