namespace LeftForYou.Services;

public static class WorkflowErrorDisplay
{
    /// <summary>The message of the innermost exception, the one that says what went wrong.</summary>
    public static string FromException(Exception ex) => ex.GetBaseException().Message;
}
