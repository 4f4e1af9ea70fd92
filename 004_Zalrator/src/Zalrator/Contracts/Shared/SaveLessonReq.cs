/*
 * Carries only the parameters a client sends to save a lesson. These are an optional lesson uid,
 * the items, and text-to-speech settings, each with a default used when omitted.
 */
using System.Collections.Generic;

namespace Zalrator.Contracts.Shared;

/// <summary>
/// 前端只送參數的 DTO
/// </summary>
public class SaveLessonReq
{
  public string? LessonUid { get; set; }
  public string Provider { get; set; } = "google"; // TTS provider
  public List<LessonItemDto> Items { get; set; } = new();

  // TTS 相關參數
  public string LangTarget { get; set; } = "en";
  public string TargetVoice { get; set; } = "zh-TW-HsiaoChenNeural";
  public string NativeVoice { get; set; } = "en-US-JennyNeural";
  public int Speed { get; set; } = 100;
  public int RepeatFirst { get; set; } = 1;
  public int RepeatLast { get; set; } = 0;
  /// <summary>
  /// The value is in milliseconds, so the default of 1500 is 1.5 seconds.
  /// </summary>
  public int PauseMs { get; set; } = 1500;
  public bool ByChunk { get; set; } = false;
  public bool PlayNative { get; set; } = false;
}
