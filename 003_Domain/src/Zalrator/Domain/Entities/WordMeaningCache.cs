/*
 * Entity for one cached structured translation. It holds a lemma with an optional part of speech
 * in a source language, rendered for one display language, and stores the whole result as one JSON
 * string in Json. New rows default to en as the source and zh-TW as the display language. The
 * four-field key in the summary is not the primary key. This class itself does not enforce that
 * those four fields are unique.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Zalrator.Domain.Entities
{
    /// <summary>
    /// 單字結構化翻譯快取。
    /// - 一個「意義」+「顯示語言」= 一筆 Json。
    /// - 鍵（Pos, Lemma, SourceLang, DisplayLang）。
    /// </summary>
    [Table("word_meaning_cache")]
    public sealed class WordMeaningCache
    {
        /// <summary>
        /// Each new instance gets a fresh GUID string of 36 characters, which fits
        /// StringLength(36). Assign it explicitly to refer to an existing row.
        /// </summary>
        [Key, Required, StringLength(36)]
        public string CacheId { get; set; } = Guid.NewGuid().ToString();

        /// <summary>學習語言：en / zh-TW</summary>
        [StringLength(10)]
        public string SourceLang { get; set; } = "en";

        /// <summary>翻譯時所用的語言：zh-TW / es …</summary>
        [StringLength(10)]
        public string DisplayLang { get; set; } = "zh-TW";

        /// <summary>詞幹 (Lemma)</summary>
        [StringLength(200)]
        public string Lemma { get; set; } = "";

        /// <summary>詞性</summary>
        [StringLength(20)]
        public string? Pos { get; set; }

        /// <summary>整包回傳的結構化翻譯 Json</summary>
        public string Json { get; set; } = "";

        /// <summary>新增時間戳記</summary>
        public DateTime CreatedAt { get; set; } = DateTime.UtcNow;

        /// <summary>異動時間</summary>
        public DateTime UpdatedAt { get; set; } = DateTime.UtcNow;
    }
}
