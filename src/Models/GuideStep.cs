using SQLite;

namespace LeftForYou.Models;

/// <summary>One step of the guide, shown in order of SortOrder.</summary>
[Table("GuideSteps")]
public sealed class GuideStep
{
    [PrimaryKey, AutoIncrement]
    public int Id { get; set; }

    [MaxLength(200)]
    public string Title { get; set; } = string.Empty;

    /// <summary>
    /// Plain text with [[account::Title]] and [[contact::Name]] links (StepLinkMarkup).
    /// </summary>
    public string Body { get; set; } = string.Empty;

    public int SortOrder { get; set; }

    public int TabId { get; set; }

    public int? LinkedAccountId { get; set; }

    public int? LinkedContactId { get; set; }

    public bool IsCompleted { get; set; }

    /// <summary>An edited body not yet saved; it is not a column.</summary>
    [Ignore]
    public string? PersistedBody { get; set; }
}
