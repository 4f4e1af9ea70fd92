/*
 * One page of member list items, with a flag telling whether more results exist.
 */
using System.Collections.Generic;

namespace Zalrator.Contracts.Shared;

// 공용 DTO: 팀원 멤버 검색 응답
public sealed class MembersSearchResponse
{
    /// <summary>
    /// Pins the JSON names, overriding any serializer naming policy.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("items")]
    public List<MemberListItemDto> Items { get; set; } = new();

    [System.Text.Json.Serialization.JsonPropertyName("hasMore")]
    public bool HasMore { get; set; }
}
