/*
 * Maps friend-link and friend data between DTOs and entities; FriendLink converts both ways,
 * Friend only from DTO to entity.
 */
using Zalrator.Contracts.Shared;
using Zalrator.Domain.Entities;

namespace Zalrator.Contracts.Extensions;

public static class UserExtensions
{
    public static FriendLinkDto ToDto(this FriendLink item) => new FriendLinkDto()
    {
        LinkUid = item.LinkUid,
        AddresseeUserId = item.AddresseeUserId,
        Note = item.Note,
    };

    public static FriendLink ToClass(this FriendLinkDto dto) => new FriendLink()
    {
        LinkUid = dto.LinkUid,
        AddresseeUserId = dto.AddresseeUserId,
        Note = dto.Note,
    };

    /// <summary>
    /// FriendUserId, FriendName and FriendEmail land in UserId, DisplayName and Email, so the
    /// friend's own id becomes the entity's UserId.
    /// </summary>
    public static Friend ToClass(this FriendDto dto) => new Friend()
    {
        UserId = dto.FriendUserId,
        DisplayName = dto.FriendName,
        Email = dto.FriendEmail,
        TimeZoneId = dto.TimeZoneId,
    };
}
