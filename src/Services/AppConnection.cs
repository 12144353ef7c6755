namespace LeftForYou.Services;

/// <summary>Where the guide's SQLite file lives.</summary>
public static class AppConnection
{
    public const string DatabaseFileName = "leftforyou.db3";

    public static string DatabaseFilePath => Path.Combine(FileSystem.AppDataDirectory, DatabaseFileName);
}
