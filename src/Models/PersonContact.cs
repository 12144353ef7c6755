using SQLite;

namespace LeftForYou.Models;

/// <summary>A person to call.</summary>
[Table("Contacts")]
public sealed class PersonContact
{
    [PrimaryKey, AutoIncrement]
    public int Id { get; set; }

    [MaxLength(120)]
    public string Name { get; set; } = string.Empty;

    public string Relationship { get; set; } = string.Empty;

    public string Phone { get; set; } = string.Empty;

    /// <summary>The region whose format Phone was entered in; empty means the default.</summary>
    public string PhoneRegionCode { get; set; } = string.Empty;

    public string Email { get; set; } = string.Empty;

    public string Notes { get; set; } = string.Empty;

    /// <summary>Contacts added in the app are custom.</summary>
    public bool IsCustom { get; set; } = true;
}
