/*
 * Gives one lesson's like count together with the current user's like state.
 */
namespace Zalrator.Contracts.Shared;

public record LessonLikeStatusDto(
    string LessonUid,
    bool   IsLikedByCurrentUser,
    int    LikeCount
);
