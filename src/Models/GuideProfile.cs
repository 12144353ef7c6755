namespace LeftForYou.Models;

/// <summary>
/// The guide's own settings, kept as AppSettings rows (one key a property). UnlockCode is never
/// stored: it only carries a new code to VaultService.
/// </summary>
public sealed class GuideProfile
{
    public string RecipientName { get; set; } = string.Empty;
    public string AuthorName { get; set; } = string.Empty;
    public string WelcomeTitle { get; set; } = string.Empty;
    public string WelcomeMessage { get; set; } = string.Empty;
    public string UnlockHint { get; set; } = string.Empty;
    public string PhoneRegionCode { get; set; } = string.Empty;
    public bool EditingLocked { get; set; }
    public bool SetupWizardCompleted { get; set; }
    public DateTime UpdatedAt { get; set; }
    public int? ElectricPasswordKeyId { get; set; }
    public int? WaterPasswordKeyId { get; set; }
    public int? GasPasswordKeyId { get; set; }
    public int? WifiPasswordKeyId { get; set; }

    [System.Text.Json.Serialization.JsonIgnore]
    public string UnlockCode { get; set; } = string.Empty;
}
