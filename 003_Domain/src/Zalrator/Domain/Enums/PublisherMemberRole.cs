/*
 * Member is 0, so an unset role defaults to the plain member role.
 */
namespace Zalrator.Domain.Enums
{
    /// <summary>出版商成員角色</summary>
    public enum PublisherMemberRole
    {
        Member = 0,
        Editor = 1,
        Admin = 2,
    }
}
