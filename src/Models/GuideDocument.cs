using SQLite;

namespace LeftForYou.Models;

public static class GuideDocumentKind
{
    public const string CustomPaper = "Custom paper";
    public const string Note = "Note";
}

/// <summary>A file kept with the guide; the file itself lives under DocumentStorageService's folder.</summary>
[Table("Documents")]
public sealed class GuideDocument
{
    [PrimaryKey, AutoIncrement]
    public int Id { get; set; }

    [MaxLength(200)]
    public string Title { get; set; } = string.Empty;

    /// <summary>The stored file's extension in upper case, e.g. "PDF".</summary>
    public string FileType { get; set; } = string.Empty;

    public string StoragePath { get; set; } = string.Empty;

    public string Kind { get; set; } = GuideDocumentKind.CustomPaper;

    public string Category { get; set; } = string.Empty;

    public string PersonName { get; set; } = string.Empty;

    public string Notes { get; set; } = string.Empty;

    public bool IsCustom { get; set; } = true;

    [Ignore]
    public bool IsBuiltInHowTo => !IsCustom;
}
