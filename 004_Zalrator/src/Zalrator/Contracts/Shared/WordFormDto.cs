/*
 * Holds one form of a lexeme in a mutable class whose text fields start empty rather than null.
 */
using System;
using Zalrator.Domain;

namespace Zalrator.Contracts.Shared
{
    public sealed class WordFormDto
    {
        public string FormId { get; set; } = "";
        public string LangTarget { get; set; } = "";
        public string LexemeId { get; set; } = "";
        public string FormText { get; set; } = "";
        public string FormTextNorm { get; set; } = "";
        public string Tense { get; set; } = "";    
        public string Note { get; set; } = "";
        public SenseSourceType Source { get; set; }
        /// <summary>
        /// These two are init-only, so they can be set only when the object is created, and they
        /// stay null when left out.
        /// </summary>
        public string? CreatedBy { get; init; }
        public string? UpdatedBy { get; init; }
        public DateTime UpdatedAt { get; set; }
    }
}
