/*
 * Friend-link data shapes: immutable records for link summaries, friend details and a bare link
 * id, plus one mutable class with a link id, addressee and note.
 */
namespace Zalrator.Contracts.Shared;

public record FriendLinkSummary(
    string LinkUid,
    string FriendUserId,
    string FriendName,
    string FriendEmail,
    FriendStatus Status,
    bool IsIncomingRequest);

public record FriendDto(string FriendUserId, string FriendName, string FriendEmail, string TimeZoneId);

/// <summary>
/// Its string properties have no initializers, so each stays null until it is set.
/// </summary>
public class FriendLinkDto
{
    public string LinkUid { get; set; }
    public string AddresseeUserId { get; set; }
    public string Note { get; set; }
}

public record FriendLinkUidDto(string LinkUid);
