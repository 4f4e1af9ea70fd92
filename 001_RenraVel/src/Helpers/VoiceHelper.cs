/*
 * Picks text-to-speech voice names for lesson languages and converts Azure-style names such as
 * en-US-GuyNeural into Google voice names. LanguageVoices holds one ordered list per language
 * code, and a position in one list selects the voice at the same position in another, which is how
 * GetNativeVoice carries a speaker's en-US voice over to a native language. GetVoiceByLanguage and
 * GetVoicesByLanguage read those lists, and the Google path sends the chosen name through
 * MapToWavenet, which reads VoiceMap. GetAllVoicesByLanguage instead asks the Google
 * Text-to-Speech service for its own voice list.
 */
using Google.Cloud.TextToSpeech.V1;

namespace RenraVel.Helpers;

public static class VoiceHelper
{
  /// <summary>
  /// Lists may repeat a name and have 10 entries, except "ja" with 8. List.IndexOf returns the
  /// first match, so a repeated name only ever yields its first position: en-US-DavisNeural sits at
  /// 2 and 5, so a Davis speaker always lands on slot 2. GetNativeVoice clamps a slot past the end
  /// of a shorter list to that list's last entry.
  /// </summary>
  private static readonly Dictionary<string, List<string>> LanguageVoices = new()
  {
    ["en"] =
    [
      "en-US-BrianNeural",
      "en-US-GuyNeural",
      "en-US-DavisNeural",
      "en-US-AdamMultilingualNeural",
      "en-US-AlloyTurboMultilingualNeural",
      "en-US-DavisNeural",
      "en-US-AriaNeural",
      "en-US-AvaNeural",
      "en-US-EmmaMultilingualNeural",
      "en-US-AmberNeural"
    ],
    ["zh-TW"] =
    [
      "zh-TW-YunJheNeural",
      "zh-TW-YunJheNeural",
      "zh-TW-YunJheNeural",
      "zh-CN-YunhaoNeural",
      "zh-CN-YunhaoNeural",
      "zh-TW-HsiaoChenNeural",
      "zh-TW-HsiaoYuNeural",
      "zh-TW-HsiaoYuNeural",
      "zh-TW-HsiaoChenNeural",
      "zh-TW-HsiaoYuNeural"
    ],
    ["ja"] =
    [
      "ja-JP-KeitaNeural",
      "ja-JP-DaichiNeural",
      "ja-JP-NaokiNeural",
      "ja-JP-NaokiNeural",
      "ja-JP-NanamiNeural",
      "ja-JP-AoiNeural",
      "ja-JP-MayuNeural",
      "ja-JP-ShioriNeural"
    ],
    ["fr"] =
    [
      "fr-FR-HenriNeural",
      "fr-FR-AlainNeural",
      "fr-FR-ClaudeNeural",
      "fr-FR-AlainNeural",
      "fr-FR-ClaudeNeural",
      "fr-FR-DeniseNeural",
      "fr-FR-BrigitteNeural",
      "fr-FR-CelesteNeural",
      "fr-FR-CoralieNeural",
      "fr-FR-CoralieNeural"
    ],
    ["de"] =
    [
      "de-DE-ConradNeural",
      "de-DE-BerndNeural",
      "de-DE-ChristophNeural",
      "de-DE-KasperNeural",
      "de-DE-KasperNeural",
      "de-DE-KatjaNeural",
      "de-DE-AmalaNeural",
      "de-DE-ElkeNeural",
      "de-DE-GiselaNeural",
      "de-DE-GiselaNeural"
    ],
    ["ko"] =
    [
      "ko-KR-InJoonNeural",
      "ko-KR-BongJinNeural",
      "ko-KR-GookMinNeural",
      "ko-KR-BongJinNeural",
      "ko-KR-GookMinNeural",
      "ko-KR-SunHiNeural",
      "ko-KR-JiMinNeural",
      "ko-KR-SeoHyeonNeural",
      "ko-KR-SoonBokNeural",
      "ko-KR-YuJinNeural"
    ],
    ["es"] =
    [
      "es-ES-AlvaroNeural",
      "es-ES-ArnauNeural",
      "es-ES-DarioNeural",
      "es-ES-EliasNeural",
      "es-ES-EliasNeural",
      "es-ES-ElviraNeural",
      "es-ES-AbrilNeural",
      "es-ES-ElviraNeural",
      "es-ES-AbrilNeural",
      "es-ES-AbrilNeural"
    ],
    ["it"] =
    [
      "it-IT-BenignoNeural",
      "it-IT-DiegoNeural",
      "it-IT-DiegoNeural",
      "it-IT-DiegoNeural",
      "it-IT-BenignoNeural",
      "it-IT-ElsaNeural",
      "it-IT-IsabellaNeural",
      "it-IT-FabiolaNeural",
      "it-IT-FiammaNeural",
      "it-IT-ElsaNeural"
    ]
  };

  /// <summary>
  /// Read only by MapToWavenet. Several Google names appear under more than one key, and some keys,
  /// such as en-US-PhoebeMultilingualNeural, are not in any LanguageVoices list.
  /// </summary>
  private static readonly Dictionary<string, string> VoiceMap = new()
  {
    ["en-US-BrianNeural"] = "en-US-Wavenet-A",
    ["en-US-GuyNeural"] = "en-US-Wavenet-B",
    ["en-US-DavisNeural"] = "en-US-Wavenet-D",
    ["en-US-AdamMultilingualNeural"] = "en-US-Wavenet-I",
    ["en-US-AlloyTurboMultilingualNeural"] = "en-US-Wavenet-J",
    ["en-US-AvaNeural"] = "en-US-Wavenet-C",
    ["en-US-AriaNeural"] = "en-US-Wavenet-E",
    ["en-US-AmberNeural"] = "en-US-Wavenet-F",
    ["en-US-EmmaMultilingualNeural"] = "en-US-Wavenet-G",
    ["en-US-PhoebeMultilingualNeural"] = "en-US-Wavenet-H",
    ["zh-TW-YunJheNeural"] = "cmn-TW-Wavenet-B",
    ["zh-CN-YunxiaoMultilingualNeural"] = "cmn-CN-Wavenet-B",
    ["zh-CN-YunyiMultilingualNeural"] = "cmn-CN-Wavenet-C",
    ["zh-CN-YunfanMultilingualNeural"] = "cmn-CN-Wavenet-D",
    ["zh-CN-YunhaoNeural"] = "cmn-CN-Standard-B",
    ["zh-TW-HsiaoChenNeural"] = "cmn-TW-Wavenet-A",
    ["zh-TW-HsiaoYuNeural"] = "cmn-TW-Standard-A",
    ["zh-CN-XiaochenMultilingualNeural"] = "cmn-CN-Wavenet-A",
    ["zh-CN-XiaoxiaoMultilingualNeural"] = "cmn-CN-Standard-A",
    ["zh-CN-XiaoyuMultilingualNeural"] = "cmn-CN-Standard-B",
    ["ja-JP-KeitaNeural"] = "ja-JP-Wavenet-C",
    ["ja-JP-DaichiNeural"] = "ja-JP-Wavenet-D",
    ["ja-JP-NaokiNeural"] = "ja-JP-Standard-C",
    ["ja-JP-MasaruMultilingualNeural"] = "ja-JP-Standard-D",
    ["ja-JP-NanamiNeural"] = "ja-JP-Wavenet-A",
    ["ja-JP-AoiNeural"] = "ja-JP-Wavenet-B",
    ["ja-JP-MayuNeural"] = "ja-JP-Standard-A",
    ["ja-JP-ShioriNeural"] = "ja-JP-Standard-B",
    ["fr-FR-HenriNeural"] = "fr-FR-Wavenet-G",
    ["fr-FR-AlainNeural"] = "fr-FR-Standard-G",
    ["fr-FR-ClaudeNeural"] = "fr-CA-Wavenet-B",
    ["fr-FR-RemyMultilingualNeural"] = "fr-CA-Wavenet-D",
    ["fr-FR-LucienMultilingualNeural"] = "fr-FR-Wavenet-F",
    ["fr-FR-DeniseNeural"] = "fr-FR-Standard-F",
    ["fr-FR-BrigitteNeural"] = "fr-CA-Wavenet-A",
    ["fr-FR-CelesteNeural"] = "fr-CA-Wavenet-C",
    ["fr-FR-CoralieNeural"] = "fr-FR-Wavenet-F",
    ["fr-FR-VivienneMultilingualNeural"] = "fr-FR-Wavenet-G",
    ["de-DE-ConradNeural"] = "de-DE-Wavenet-H",
    ["de-DE-BerndNeural"] = "de-DE-Standard-H",
    ["de-DE-ChristophNeural"] = "de-DE-Wavenet-G",
    ["de-DE-KasperNeural"] = "de-DE-Standard-G",
    ["de-DE-FlorianMultilingualNeural"] = "de-DE-Wavenet-G",
    ["de-DE-KatjaNeural"] = "de-DE-Wavenet-G",
    ["de-DE-AmalaNeural"] = "de-DE-Standard-G",
    ["de-DE-ElkeNeural"] = "de-DE-Wavenet-H",
    ["de-DE-GiselaNeural"] = "de-DE-Standard-H",
    ["de-DE-SeraphinaMultilingualNeural"] = "de-DE-Wavenet-H",
    ["ko-KR-InJoonNeural"] = "ko-KR-Wavenet-C",
    ["ko-KR-BongJinNeural"] = "ko-KR-Wavenet-D",
    ["ko-KR-GookMinNeural"] = "ko-KR-Standard-C",
    ["ko-KR-HyunsuMultilingualNeural"] = "ko-KR-Standard-D",
    ["ko-KR-SunHiNeural"] = "ko-KR-Wavenet-A",
    ["ko-KR-JiMinNeural"] = "ko-KR-Wavenet-B",
    ["ko-KR-SeoHyeonNeural"] = "ko-KR-Standard-A",
    ["ko-KR-SoonBokNeural"] = "ko-KR-Standard-B",
    ["ko-KR-YuJinNeural"] = "ko-KR-Wavenet-C",
    ["es-ES-AlvaroNeural"] = "es-ES-Wavenet-E",
    ["es-ES-ArnauNeural"] = "es-ES-Wavenet-G",
    ["es-ES-DarioNeural"] = "es-ES-Standard-E",
    ["es-ES-EliasNeural"] = "es-ES-Standard-G",
    ["es-ES-TristanMultilingualNeural"] = "es-ES-Wavenet-E",
    ["es-ES-ElviraNeural"] = "es-ES-Wavenet-F",
    ["es-ES-AbrilNeural"] = "es-ES-Wavenet-H",
    ["es-ES-ArabellaMultilingualNeural"] = "es-ES-Standard-F",
    ["es-ES-IsidoraMultilingualNeural"] = "es-ES-Standard-H",
    ["es-ES-XimenaMultilingualNeural"] = "es-ES-Wavenet-F",
    ["it-IT-BenignoNeural"] = "it-IT-Wavenet-F",
    ["it-IT-DiegoNeural"] = "it-IT-Standard-F",
    ["it-IT-AlessioMultilingualNeural"] = "it-IT-Wavenet-E",
    ["it-IT-GiuseppeMultilingualNeural"] = "it-IT-Standard-E",
    ["it-IT-MarcelloMultilingualNeural"] = "it-IT-Wavenet-E",
    ["it-IT-ElsaNeural"] = "it-IT-Wavenet-E",
    ["it-IT-IsabellaNeural"] = "it-IT-Standard-E",
    ["it-IT-FabiolaNeural"] = "it-IT-Wavenet-F",
    ["it-IT-FiammaNeural"] = "it-IT-Standard-F",
    ["it-IT-IsabellaMultilingualNeural"] = "it-IT-Wavenet-F"
  };

  /// <summary>
  /// Each speaker maps to an en-US voice, and its position in LanguageVoices["en"] picks the native
  /// voice. "Doctor" is AdamMultilingual, at index 3 in "en", so with native "ja" it becomes
  /// ja-JP-NaokiNeural. Voices absent from the "en" list, such as Phoebe, give index -1,
  /// so GetNativeVoice falls back to a random native voice.
  /// </summary>
  private static readonly Dictionary<string, string> SpeakerVoiceMap = new()
  {
    ["Narrator"] = "en-US-AvaNeural",
    ["Customer"] = "en-US-AmberNeural",
    ["Pharmacist"] = "en-US-EmmaMultilingualNeural",
    ["Receptionist"] = "en-US-PhoebeMultilingualNeural",
    ["Clerk"] = "en-US-AvaNeural",
    ["Local"] = "en-US-AriaNeural",
    ["Seller"] = "en-US-AvaNeural",
    ["Waiter"] = "en-US-AlloyTurboMultilingualNeural",
    ["Nurse"] = "en-US-AriaNeural",
    ["Doctor"] = "en-US-AdamMultilingualNeural",
    ["Patient"] = "en-US-EmmaMultilingualNeural",
    ["Server"] = "en-US-AvaNeural",
    ["Traveler"] = "en-US-DavisNeural",
    ["Tourist"] = "en-US-BrianNeural",
    ["Anna"] = "en-US-AvaNeural",
    ["Mia"] = "en-US-AriaNeural",
    ["Lily"] = "en-US-AmberNeural",
    ["Nina"] = "en-US-EmmaMultilingualNeural",
    ["Emma"] = "en-US-PhoebeMultilingualNeural",
    ["Helen"] = "en-US-AvaNeural",
    ["Ruby"] = "en-US-AriaNeural",
    ["Sophie"] = "en-US-AmberNeural",
    ["Sara"] = "en-US-EmmaMultilingualNeural",
    ["Jenna"] = "en-US-PhoebeMultilingualNeural",
    ["Olivia"] = "en-US-AvaNeural",
    ["Nora"] = "en-US-AriaNeural",
    ["Hana"] = "en-US-AmberNeural",
    ["Jisoo"] = "en-US-EmmaMultilingualNeural",
    ["Zoey"] = "en-US-PhoebeMultilingualNeural",
    ["Jade"] = "en-US-AvaNeural",
    ["Maya"] = "en-US-AriaNeural",
    ["Mira"] = "en-US-AmberNeural",
    ["Mina"] = "en-US-EmmaMultilingualNeural",
    ["Rita"] = "en-US-PhoebeMultilingualNeural",
    ["Ivy"] = "en-US-AvaNeural",
    ["Naomi"] = "en-US-AriaNeural",
    ["Elena"] = "en-US-AmberNeural",
    ["Aiko"] = "en-US-EmmaMultilingualNeural",
    ["Julia"] = "en-US-PhoebeMultilingualNeural",
    ["Iris"] = "en-US-AvaNeural",
    ["Rosa"] = "en-US-AriaNeural",
    ["Sofia"] = "en-US-AmberNeural",
    ["Luna"] = "en-US-EmmaMultilingualNeural",
    ["Ella"] = "en-US-PhoebeMultilingualNeural",
    ["Lena"] = "en-US-AvaNeural",
    ["Aria"] = "en-US-AriaNeural",
    ["Mara"] = "en-US-AmberNeural",
    ["Hannah"] = "en-US-AvaNeural",
    ["Mila"] = "en-US-AriaNeural",
    ["Tara"] = "en-US-AmberNeural",
    ["Clara"] = "en-US-EmmaMultilingualNeural",
    ["Holly"] = "en-US-PhoebeMultilingualNeural",
    ["Tom"] = "en-US-BrianNeural",
    ["Sam"] = "en-US-GuyNeural",
    ["Leo"] = "en-US-DavisNeural",
    ["Ben"] = "en-US-AdamMultilingualNeural",
    ["Kevin"] = "en-US-AlloyTurboMultilingualNeural",
    ["Mark"] = "en-US-BrianNeural",
    ["Ryan"] = "en-US-GuyNeural",
    ["Mr.Carter"] = "en-US-DavisNeural",
    ["Evan"] = "en-US-AdamMultilingualNeural",
    ["Daniel"] = "en-US-AlloyTurboMultilingualNeural",
    ["Eric"] = "en-US-BrianNeural",
    ["Tim"] = "en-US-GuyNeural",
    ["Mason"] = "en-US-DavisNeural",
    ["Mr.Foster"] = "en-US-AdamMultilingualNeural",
    ["Zoe"] = "en-US-AlloyTurboMultilingualNeural",
    ["David"] = "en-US-BrianNeural",
    ["Jason"] = "en-US-GuyNeural",
    ["Ethan"] = "en-US-DavisNeural",
    ["Victor"] = "en-US-AdamMultilingualNeural",
    ["Kenji"] = "en-US-AlloyTurboMultilingualNeural",
    ["Luis"] = "en-US-BrianNeural",
    ["Alan"] = "en-US-GuyNeural",
    ["Sean"] = "en-US-DavisNeural",
    ["Ray"] = "en-US-AdamMultilingualNeural",
    ["Ms.Brown"] = "en-US-AlloyTurboMultilingualNeural",
    ["Dylan"] = "en-US-BrianNeural",
    ["Chris"] = "en-US-GuyNeural",
    ["Marcus"] = "en-US-DavisNeural",
    ["Jon"] = "en-US-AdamMultilingualNeural",
    ["Riley"] = "en-US-AlloyTurboMultilingualNeural",
    ["Jonas"] = "en-US-BrianNeural",
    ["Aiden"] = "en-US-GuyNeural",
    ["Noah"] = "en-US-DavisNeural",
    ["Cole"] = "en-US-AdamMultilingualNeural",
    ["Liam"] = "en-US-AlloyTurboMultilingualNeural",
    ["Arlo"] = "en-US-GuyNeural"
  };


  /// <summary>
  /// Returns one voice for lang as a SettingOption. An empty provider, "auto" in any case, or any
  /// provider containing "google" selects Google, which keeps Display and maps only Value through
  /// MapToWavenet. Every other string, including "Azure", returns the listed name unchanged.
  /// Example: ("auto", "en", 0) gives display "Brian" with value en-US-Wavenet-A, while ("Azure",
  /// "en", 0) keeps en-US-BrianNeural.
  /// </summary>
  public static SettingOption GetVoiceByLanguage(string ttsProvider, string lang, int index = -1)
  {
    var provider = string.IsNullOrEmpty(ttsProvider) || ttsProvider.ToLower() == "auto" || ttsProvider.Contains("google", StringComparison.OrdinalIgnoreCase)
      ? "google"
      : "azure";
    var voices = GetVoicesByLanguage(lang);

    var random = new Random();
    // A negative index draws a random position, and a caller's index is used as given. For a
    // language with no list, voices is empty, Next(0) returns 0 and the indexer throws
    // ArgumentOutOfRangeException. An index at or past Count throws the same way.
    index = index < 0 ? random.Next(voices.Count) : index;
    var selectedVoice = voices[index];

    // Map voice based on provider
    return provider.ToLower() switch
    {
      "azure" => selectedVoice,
      _ => new SettingOption(selectedVoice.Display, MapToWavenet(selectedVoice.Value))
    };
  }

  /// <summary>
  /// Unknown language codes give an empty list, and repeated names stay repeated in the result.
  /// With onlyMultilingual, only names containing "Multilingual" in any case are kept. For "en"
  /// that leaves Adam, AlloyTurbo and Emma, and every other listed language yields nothing.
  /// </summary>
  public static List<SettingOption> GetVoicesByLanguage(string lang, bool onlyMultilingual = false)
  {
    if (!LanguageVoices.TryGetValue(lang, out var voices) || voices == null)
    {
      return [];
    }

    return voices
      .Where(v => !onlyMultilingual || v.Contains("Multilingual", StringComparison.OrdinalIgnoreCase))
      // Strip the language prefix and return items
      .Select(v => new SettingOption(GetDisplayName(v), v))
      .ToList();
  }

  /// <summary>
  /// Keeps the text after the last hyphen and removes every "Neural" and "Multilingual" from it, so
  /// en-US-AlloyTurboMultilingualNeural becomes "AlloyTurbo". A name without hyphens is used whole.
  /// </summary>
  public static string GetDisplayName(string fullVoiceName)
{
    var displayName = fullVoiceName?.Split('-').LastOrDefault() ?? fullVoiceName;
    return displayName.Replace("Neural", "")
      .Replace("Multilingual", "");
}


  /// <summary>
  /// Creates a new Google TextToSpeechClient on each call, using the library's default credential
  /// lookup. It calls ListVoices with lang as the language code, blocks until the service answers
  /// and returns the whole response.
  /// </summary>
  public static ListVoicesResponse GetAllVoicesByLanguage(string lang, int take = 10)
  {
    var client = TextToSpeechClient.Create();
    var response = client.ListVoices(lang); // Filter by language code
    return response;
  }

  /// <summary>
  /// Returns "" for null or empty input, the VoiceMap entry for a known name, and otherwise the
  /// input unchanged. A name that is already a Google voice therefore passes straight through:
  /// en-US-GuyNeural gives en-US-Wavenet-B, and en-US-Wavenet-B stays as it is.
  /// </summary>
  public static string MapToWavenet(string inputVoice)
  {
    if (string.IsNullOrEmpty(inputVoice))
    {
      return "";
    }

    if (VoiceMap.TryGetValue(inputVoice, out var googleVoice))
    {
      return googleVoice;
    }


    return inputVoice;
  }

  /// <summary>
  /// Returns "" for an empty speaker or a native language with no listed voices, leaving the pick to
  /// the TTS service. Every other lookup that fails falls back to a random voice in the native
  /// language.
  /// </summary>
  public static string GetNativeVoice(string speaker, string langTarget, string langNative)
  {
    if (speaker == "")
    {
      return "";
    }

    // The native list is checked first, so every later fallback calls GetVoiceByLanguage on a
    // language with a non-empty list. Passing "Azure" makes those fallbacks return the Azure-style
    // name rather than a Google one.
    if (!LanguageVoices.TryGetValue(langNative, out var nativeVoices))
    {
      //Not Found language, no voice to pick from
      return "";
    }

    // Speaker keys match case-sensitively, so "doctor" is not found and gets a random native
    // voice.
    if (!SpeakerVoiceMap.TryGetValue(speaker, out var targetVoice))
    {
      //Not found speaker, return preferred
      return GetVoiceByLanguage("Azure",langNative).Value;
    }

    if (!LanguageVoices.TryGetValue(langTarget, out var targetVoices))
    {
      //Not found langTarget, return preferred
      return GetVoiceByLanguage("Azure",langNative).Value;
    }

    // Every SpeakerVoiceMap value is an en-US name, so only langTarget "en" can give an index
    // here, and any other listed target ends at -1 with a random voice. Example: Traveler maps to
    // Davis, found first at 2, so native "ko" gives ko-KR-GookMinNeural.
    var index = targetVoices.IndexOf(targetVoice);
    if (index < 0)
    {
      //Not Found voice in target, return preferred
      return GetVoiceByLanguage("Azure",langNative).Value;
    }

    // Only "ja" is shorter than "en": Customer is Amber at 9, so native "ja" clamps to
    // ja-JP-ShioriNeural.
    if (index >= nativeVoices.Count)
    {
      return nativeVoices.Last();
    }

    return nativeVoices[index];
  }
}
