/*
 * Keeps one GUID per install in MAUI Preferences under PreferencesKey. CurrentId hands back the
 * stored value, or makes, stores and returns a new one, and Replace overwrites it.
 */
using System.IO;
using Microsoft.Maui.Storage;

namespace LeftForYou.Services;

public sealed class InstallIdService
{
    public const string FileName = "install-id.txt";
    public const string PreferencesKey = "LeftForYou.InstallId";

    public static string FilePath => Path.Combine(FileSystem.AppDataDirectory, FileName);

    /// <summary>The stored id; the first read makes one and stores it.</summary>
    public Guid CurrentId
    {
        get
        {
            // A missing or unparsable value falls through, so a damaged entry is replaced by a new
            // id.
            if (Guid.TryParse(Preferences.Default.Get(PreferencesKey, string.Empty), out var id))
                return id;
            id = Guid.NewGuid();
            Persist(id);
            return id;
        }
    }

    public void Replace(Guid id) => Persist(id);

    private void Persist(Guid id)
    {
        WritePreferences(id);
    }

    private static void WritePreferences(Guid id)
    {
        Preferences.Default.Set(PreferencesKey, id.ToString("D"));
    }
}
