/*
 * Defines the request and response shapes for looking up a word in a dictionary and for fetching
 * example sentences. A lookup request carries a word, a list of text items and a from/to language
 * pair. Its response returns meaning strings plus language-pair entries. The examples response
 * holds pairs of source and target sentences. Its list constructor builds a fresh ExampleEntry for
 * each incoming one, so later edits to the caller's entries do not reach the response.
 */
using System.Collections.Generic;
using System.Linq;

namespace Zalrator.Contracts.Shared
{
    /// <summary>
    /// 請求模型：查字典項目
    /// </summary>
    public sealed class DictionaryLookupItem
    {
      /// <summary>欲翻譯/查字典的文字（原文）</summary>
      public string Text { get; set; } = "";
    }

  /// <summary>請求模型：查字典請求</summary>
  public sealed class DictionaryLookupRequest
  {
    /// <summary>詞標（單字）</summary>
    public string Word { get; set; } = "";

    /// <summary>要查字典的句子/文本</summary>
    public List<DictionaryLookupItem> Items { get; set; } = new();

    /// <summary>來源語言</summary>
    public string From { get; set; } = "";

    /// <summary>目標語言</summary>
    public string To { get; set; } = "";
  }

  /// <summary>回應：查字典結果摘要</summary>
  public sealed class DictionaryDto
  {
    /// <summary>來源語言</summary>
    public string Source { get; set; } = "";

    /// <summary>目標語言</summary>
    public string Target { get; set; } = "";
  }

  /// <summary>回應：查字典回應</summary>
  public sealed class DictionaryLookupResponse
  {
    /// <summary>詞標（單字）的具體含義</summary>
    public List<string> Results { get; set; } = new();
    /// <summary>
    /// Summaries of source/target language pairs; the results-only constructor leaves this list
    /// empty.
    /// </summary>
    public List<DictionaryDto> Entries { get; set; } = new();

    /// <summary>物件初始化器用的預設建構子</summary>
    public DictionaryLookupResponse()
    {
    }

    /// <summary>可直接用建構子一次建立</summary>
    public DictionaryLookupResponse(List<string> results)
    {
      // Keeps the caller's list reference as is, so later changes to that list show up in Results.
      Results = results;
    }
  }

  /// <summary>請求：查字典例句</summary>
  public sealed class DictionaryExamplesRequest
  {
    /// <summary>詞標（單字）</summary>
    public string Word { get; set; } = "";

    /// <summary>翻譯後的句子</summary>
    public string Translation { get; set; } = "";

    /// <summary>來源語言</summary>
    public string From { get; set; } = "";

    /// <summary>目標語言</summary>
    public string To { get; set; } = "";

    /// <summary>是否將例句轉換為繁體中文</summary>
    public bool ToZhTW { get; set; } = false;

  }

  /// <summary>
  /// Example sentence pairs for a word; the entry type is nested, so outside code names it
  /// DictionaryExamplesResponse.ExampleEntry.
  /// </summary>
  public sealed class DictionaryExamplesResponse
  {
    /// <summary>
    /// 詞標（單字）的例句清單
    /// </summary>
    public List<ExampleEntry> Examples { get; set; } = new();


    /// <summary>
    /// 預設建構子（供物件初始化器使用）。
    /// </summary> 
    public DictionaryExamplesResponse() { }

    /// <summary>可直接用建構子建立。</summary>
    public DictionaryExamplesResponse(List<ExampleEntry> entries)
    {
      // A null argument yields an empty Examples list instead of an exception.
      var src = entries ?? new List<ExampleEntry>();
      // Each element is read directly and must be non-null; only Source and Target are copied into
      // the new entry.
      Examples = src.Select(e => new ExampleEntry
      {
        Source = e.Source,
        Target = e.Target
      }).ToList();
    }

    public sealed class ExampleEntry
    {
      /// <summary>來源語言例句</summary>
      public string Source { get; set; } = "";

      /// <summary>目標語言例句</summary>
      public string Target { get; set; } = "";
    }
  }
}
