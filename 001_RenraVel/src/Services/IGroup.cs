namespace RenraVel.Services;

/// <summary>
/// Taken by HistoryPage's constructor, which uses nothing of it; nothing else in the app names it
/// or implements it, so it has no members.
/// </summary>
public interface IGroup
{
}
