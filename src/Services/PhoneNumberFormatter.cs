namespace LeftForYou.Services;

public static class PhoneNumberFormatter
{
    /// <summary>
    /// The number as the dialer takes it: digits only, with a leading + kept; a ten-digit number of
    /// a US-format region (an unset region is the default) gets its +1.
    /// </summary>
    public static string ToDialNumber(string? phone, string? regionCode)
    {
        var text = (phone ?? string.Empty).Trim();
        var digits = new string(text.Where(char.IsDigit).ToArray());
        if (text.StartsWith('+'))
            return "+" + digits;
        return FormInput.HasValidation(string.IsNullOrWhiteSpace(regionCode) ? AppConfig.DefaultCountryCode : regionCode, FormInput.PhoneDataType) && digits.Length == 10
            ? "+1" + digits
            : digits;
    }
}
