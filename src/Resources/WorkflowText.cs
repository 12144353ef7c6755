namespace LeftForYou.Resources;

/// <summary>The buttons of the app's dialogs.</summary>
public static class WorkflowText
{
    public const string Confirm = "OK";
    public const string Cancel = "Cancel";
    public const string Upload = "OK";
    public const string Undo = "Undo";
}
