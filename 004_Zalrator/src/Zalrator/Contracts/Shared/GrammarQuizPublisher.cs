/*
 * Converts a grammar group's test questions into quiz DTOs, lazily yielding one per test in list
 * order. The stem and each option use their stored HTML when it is present and otherwise
 * HTML-encode the plain text, so every DTO carries markup that can be rendered. Each result is
 * tagged with origin "Grammar" and an origin id of the form GroupId:QuestionId.
 */
using Zalrator.Contracts.Helpers;
using Zalrator.Domain.Entities;
using System.Net;

namespace Zalrator.Contracts.Shared;

/// <summary>
/// DTO orgin
/// </summary>
/// <param name="Origin">Grammar; Words</param>
/// <param name="OriginId">GroupId:QuestionId;SentenceUid:IndexId:SentenceItemId</param>
public record QuizQuestionDto(
    string QuestionId,
    string Origin,              // 來源類別：Grammar 或 Words
    string OriginId,            // 來源ID：Grammar=GroupId:QuestionId；Words=SentenceUid:IndexId:SentenceItemId
    string StemHtml,
    IReadOnlyList<QuizOptionDto> Options,
    int CorrectIndex,
    string? Explanation
);

public record QuizOptionDto(
    string HtmlOrText,
    string? AudioPath = null,
    string? ImagePath = null
);

public static class GrammarQuizPublisher
{
    public static IEnumerable<QuizQuestionDto> PublishFromGrammarGroup(GrammarGroup g)
    {
        // A null Tests list gives an empty sequence instead of throwing. Because this is an
        // iterator, the check runs only when enumeration starts.
        if (g.Tests == null)
            yield break;

        foreach (var q in g.Tests)
        {
            // Whitespace-only StemHtml counts as missing, and a null Stem then encodes to an empty
            // string.
            var stemHtml = !string.IsNullOrWhiteSpace(q.StemHtml)
                ? q.StemHtml
                : System.Net.WebUtility.HtmlEncode(q.Stem ?? "");

            // Options stay in their stored order, so the CorrectIndex copied below still points at
            // the same option. Audio and image paths pass through unchanged.
            var opts = q.Options.Select(op =>
                new QuizOptionDto(
                    string.IsNullOrWhiteSpace(op.Html)
                        ? WebUtility.HtmlEncode(op.Text ?? "")
                        : op.Html,
                    op.AudioPath,
                    op.ImagePath
                )
            ).ToList();

            // For example, group "g1" with question "q3" gets OriginId "g1:q3".
            yield return new QuizQuestionDto(
                QuestionId: q.QuestionId,
                Origin: "Grammar",                                 //  來源類別
                OriginId: $"{g.GroupId}:{q.QuestionId}",           //  來源ID => Grammar=GroupId:QuestionId
                StemHtml: stemHtml,
                Options: opts,
                CorrectIndex: q.CorrectIndex,
                Explanation: q.Explanation
            );
        }
    }
}
