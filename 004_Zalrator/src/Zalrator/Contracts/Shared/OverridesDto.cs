/*
 * Defines immutable records: OverrideDto holds one keyed text entry with a kind, a deleted flag
 * and a timestamp, and OverridesDto groups three such entries under shared keys.
 */
using System;
using Zalrator.Domain;

namespace Zalrator.Contracts.Shared
{
    public sealed record OverrideDto(
        OverrideKind Type,
        string UserId,
        string LessonUid,
        string ItemUid,
        string Text,
        string Lang,
        bool IsDeleted,
        DateTimeOffset UpdatedAt
    );

    public sealed record OverridesDto(
        bool IsOverride,
        string UserId,
        string LessonUid,
        string ItemUid,
        string Lang,
        OverrideDto TargetChunks,
        OverrideDto Native,
        OverrideDto NativeChunks
    );
}
