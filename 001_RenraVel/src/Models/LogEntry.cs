namespace RenraVel.Models;

/// <summary>
/// One entry of LogViewModel.LogEntries. The log viewer shows the log as text (LogViewModel.Messages)
/// and nothing fills or reads the entries, so the type carries no members.
/// </summary>
public sealed class LogEntry
{
}
