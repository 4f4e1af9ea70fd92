    /*
     * Carries one grammar group from a lesson analysis: rules, forms, markers, sections, examples,
     * and optional common errors and test questions, which default to null.
     */
    using System.Collections.Generic;

namespace Zalrator.Contracts.Shared
{
    public record GrammarGroup(
        string GroupId, string Title, string TopicKey, string Level,
        List<string> Rules, List<string> Forms, List<string> Markers,
        string Summary, List<Section> Sections, string HtmlBody, List<GrammarExample> Examples,
        string WhyGrouped, List<string> NoTranslateTerms, List<GrammarCommonError>? CommonErrors = null,
        // ✨ 每個分組的考題
        List<GrammarTestQuestion>? Tests = null
    );
}
