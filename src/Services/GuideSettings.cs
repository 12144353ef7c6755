namespace LeftForYou.Services;

/// <summary>The cloud backup's addresses (for this install's id) and the backup zip's layout.</summary>
public static class GuideSettings
{
    public const string HttpClientName = AppConfig.ApiClientName;
    public const string DataBackupFileName = "guide-data.json";
    public const int DataBackupVersion = 1;
    public const string DocumentsBackupFolderName = "documents";
    public const string DownloadsBackupFolderName = "downloads";

    public static string BackupsUri => $"api/installs/{Uri.EscapeDataString(new InstallIdService().CurrentId.ToString("D"))}/backup";

    public static string BackupStatusUri => BackupsUri + "/status";
}
