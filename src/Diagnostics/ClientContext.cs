namespace LeftForYou.Diagnostics;

/// <summary>What the app is showing, read when a feedback report is sent.</summary>
public sealed class ClientContext
{
    public static ClientContext Current { get; } = new();

    public static string StakeholderDisplayName { get; set; } = string.Empty;

    /// <summary>The step, account and section last opened.</summary>
    public int? EntryId { get; set; }
    public int? AccountId { get; set; }
    public string? TabId { get; set; }
}
