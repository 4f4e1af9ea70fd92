namespace Zalrator.Domain.Entities
{
    /// <summary>
    /// 這個字的「詞根A變化成B」各種變化類型 (如過去式、第三人稱)
    /// </summary>
    public class WordInflection
    {
        /// <summary>
        /// example: is
        /// </summary>
        public string Form { get; set; } = "";

        /// <summary>
        /// 變化類型 (時態等)
        /// </summary>
        public string Tense { get; set; } = "";

    }
}
