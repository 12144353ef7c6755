namespace LeftForYou.Models;

/// <summary>Every table of the local database, as written into a backup zip.</summary>
public sealed class LocalGuideData
{
    public int Version { get; set; }
    public List<AccountEntry> Accounts { get; set; } = [];
    public List<AccountCategory> AccountCategories { get; set; } = [];
    public List<AppSetting> AppSettings { get; set; } = [];
    public List<GuideStep> Steps { get; set; } = [];
    public List<PersonContact> Contacts { get; set; } = [];
    public List<GuideDocument> Documents { get; set; } = [];
}
