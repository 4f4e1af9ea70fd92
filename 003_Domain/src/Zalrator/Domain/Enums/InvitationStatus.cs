/*
 * Invitation lifecycle states, with None at 0 and Pending through Cancelled at 1 to 5.
 */
namespace Zalrator.Domain.Enums
{
    /// <summary>邀請狀態</summary>
    public enum InvitationStatus
    {
        None = 0,
        Pending = 1,
        Registered = 2,
        Completed = 3,
        Expired = 4,
        Cancelled = 5,
    }
}
