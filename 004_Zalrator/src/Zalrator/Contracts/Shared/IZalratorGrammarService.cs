/*
 * Records for grammar output: groups, titled bullet sections, examples and test questions linked
 * to sentence items by uid, wrong/fix error pairs, and multiple-choice options.
 */
using System.Collections.Generic;
using Zalrator.Domain;

namespace Zalrator.Contracts.Shared;

public record GrammarGroupsResult(
    List<GrammarGroup> Groups
);

public record Section(
    string Id,
    string Title,
    List<string> Bullets
);

public record GrammarExample(
    string SentenceItemUid,
    string Snippet,
    string Note
);

public record GrammarCommonError(
    string Wrong,
    string Fix
);

/// <summary>
/// Only Text is required, and the HTML, audio and image fields default to null.
/// </summary>
public record GrammarTestOption(
    string Text,
    string? Html = null,
    string? AudioPath = null,
    string? ImagePath = null
);

public record GrammarTestQuestion(
    string QuestionId,
    string Stem,
    string? StemHtml,
    string SentenceItemUid,
    List<GrammarTestOption> Options,
    int CorrectIndex,
    string? Explanation = null,
    string? Difficulty = null,
    List<string>? Tags = null
);
