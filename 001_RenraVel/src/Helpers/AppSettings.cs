/*
 * Static settings for the app: each property reads and writes one stored entry, and the entry's
 * key is the property's own name. The installation id, service URLs, user id, several boolean
 * flags, the balance value and the reading mode are stored through MAUI Preferences, and nearly
 * all other options are stored through UserSettings. The two Azure values are kept in memory only.
 * Every getter passes its own default, so an entry that was never set reads as that default.
 * Setting AppLanguage also applies the language at once through ApplyLanguage.
 */
using RenraVel;
using RenraVel.Services;
using System;

namespace RenraVel.Helpers;


/// <summary>
/// Keys come from nameof, so renaming a property changes its storage key and leaves any value saved
/// under the old name unread.
/// </summary>
public static class AppSettings
{
    /// <summary>
    /// The first read on an empty store generates a GUID and saves it, so later reads return the
    /// same string until the entry is removed or overwritten through the setter.
    /// </summary>
    public static string InstallationId
    {
        get
        {
            string id = Preferences.Get(nameof(InstallationId), "");
            if (string.IsNullOrEmpty(id))
            {
                // Assigning through the property setter, not only to the local, is what persists
                // the id; without that step every read would return a different GUID.
                id = Guid.NewGuid().ToString();
                InstallationId = id;
            }
            return id;
        }
        set => Preferences.Set(nameof(InstallationId), value);
    }
    /// <summary>
    /// Plain persisted flags that default to false; setting them has no side effect.
    /// </summary>
    public static bool MigratedFailed
    {
        get => Preferences.Get(nameof(MigratedFailed), false);
        set => Preferences.Set(nameof(MigratedFailed), value);
    }
    public static bool FirstLessonStart
    {
        get => Preferences.Get(nameof(FirstLessonStart), false);
        set => Preferences.Set(nameof(FirstLessonStart), value);
    }
    public static bool FirstAudioPlay
    {
        get => Preferences.Get(nameof(FirstAudioPlay), false);
        set => Preferences.Set(nameof(FirstAudioPlay), value);
    }
    public static bool FirstLearningSuccess
    {
        get => Preferences.Get(nameof(FirstLearningSuccess), false);
        set => Preferences.Set(nameof(FirstLearningSuccess), value);
    }
    public static bool LessonComplete
    {
        get => Preferences.Get(nameof(LessonComplete), false);
        set => Preferences.Set(nameof(LessonComplete), value);
    }
    /// <summary>
    /// An empty stored value means no language has been chosen, and ApplyLanguage then does
    /// nothing.
    /// </summary>
    public static string AppLanguage
    {
        get => Preferences.Get(nameof(AppLanguage), "");
        set
        {
            // The value must be saved before ApplyLanguage runs, because ApplyLanguage reads it
            // back through the getter instead of taking it as an argument.
            Preferences.Set(nameof(AppLanguage), value);
            ApplyLanguage();
        }
    }
    /// <summary>
    /// Can be called without setting AppLanguage, to reapply the language that is already stored.
    /// </summary>
    public static void ApplyLanguage()
    {
        try
        {
            if (string.IsNullOrEmpty(AppLanguage)) return;

            // A new LocalizationService is created on every call; no instance is kept between
            // calls.
            var loc = new LocalizationService();
            loc.SetLanguage(AppLanguage);
        }
        catch (Exception err)
        {
            // Any exception from the localization step is logged with its message and not
            // rethrown, so the AppLanguage setter does not throw from here.
            LogHelper.Error("ApplyLanguage Error: " + err.Message);
        }
    }



    /// <summary>
    /// Both base URLs read as an empty string until some value has been stored.
    /// </summary>
    public static string ApiBaseUrl
    {
        get => Preferences.Get(nameof(ApiBaseUrl), "");
        set => Preferences.Set(nameof(ApiBaseUrl), value);
    }

    public static string WebBaseUrl
    {
        get => Preferences.Get(nameof(WebBaseUrl), "");
        set => Preferences.Set(nameof(WebBaseUrl), value);
    }

    /// <summary>
    /// Unlike the settings around them, these two are in-memory properties: they start empty on
    /// each launch and are never written to Preferences.
    /// </summary>
    public static string AzureKey { get; set; } = "";
    public static string AzureRegion { get; set; } = "";



    /// <summary>
    /// Stored as a double in Preferences; it reads 2.0 when nothing has been saved.
    /// </summary>
    public static double SafeBalance
    {
        get => Preferences.Get(nameof(SafeBalance), 2.0);
        set => Preferences.Set(nameof(SafeBalance), value);
    }


    public static string UserId
    {
        get => Preferences.Get(nameof(UserId), "");
        set => Preferences.Set(nameof(UserId), value);
    }


    /// <summary>
    /// From here on, settings go through UserSettings instead of Preferences, with ReadingMode
    /// further down as the one exception.
    /// </summary>
    public static string LangTarget
    {
        get => UserSettings.Get(nameof(LangTarget), "en");
        set => UserSettings.Set(nameof(LangTarget), value);
    }
    public static string LangNative
    {
        // When unset, the default is the installed UI culture's name at read time, for example
        // "ko-KR" on a Korean system, so it follows the device language until a value is saved.
        get => UserSettings.Get(nameof(LangNative), System.Globalization.CultureInfo.InstalledUICulture.Name);
        set => UserSettings.Set(nameof(LangNative), value);
    }


    public static bool ToPlayCache
    {
        get => UserSettings.Get(nameof(ToPlayCache), true);
        set => UserSettings.Set(nameof(ToPlayCache), value);
    }

    public static string CurrentLearningBookUid
    {
        get => UserSettings.Get(nameof(CurrentLearningBookUid), "");
        set => UserSettings.Set(nameof(CurrentLearningBookUid), value);
    }

    public static bool ConditionChanged
    {
        get => UserSettings.Get(nameof(ConditionChanged), false);
        set => UserSettings.Set(nameof(ConditionChanged), value);
    }


    /// <summary>
    /// Reads 100 when unset; no range is enforced here, so any int a caller stores comes back
    /// unchanged.
    /// </summary>
    public static int Speed
    {
        get => UserSettings.Get(nameof(Speed), 100);
        set => UserSettings.Set(nameof(Speed), value);
    }
    public static bool ByChunk
    {
        get => UserSettings.Get(nameof(ByChunk), false);
        set => UserSettings.Set(nameof(ByChunk), value);
    }
    public static bool ShowNativeChunk
    {
        get => UserSettings.Get(nameof(ShowNativeChunk), false);
        set => UserSettings.Set(nameof(ShowNativeChunk), value);
    }
    public static bool ShowTarget
    {
        get => UserSettings.Get(nameof(ShowTarget), true);
        set => UserSettings.Set(nameof(ShowTarget), value);
    }
    /// <summary>
    /// RepeatFirst defaults to 1 and RepeatLast to 0; neither value is clamped by these properties.
    /// </summary>
    public static int RepeatFirst
    {
        get => UserSettings.Get(nameof(RepeatFirst), 1);
        set => UserSettings.Set(nameof(RepeatFirst), value);
    }
    /// <summary>
    /// Defaults to 0; negative values are not rejected here.
    /// </summary>
    public static int PauseMs
    {
        get => UserSettings.Get(nameof(PauseMs), 0);
        set => UserSettings.Set(nameof(PauseMs), value);
    }
    public static bool PlayNative
    {
        get => UserSettings.Get(nameof(PlayNative), true);
        set => UserSettings.Set(nameof(PlayNative), value);
    }
    public static bool ShowNative
    {
        get => UserSettings.Get(nameof(ShowNative), true);
        set => UserSettings.Set(nameof(ShowNative), value);
    }
    public static int RepeatLast
    {
        get => UserSettings.Get(nameof(RepeatLast), 0);
        set => UserSettings.Set(nameof(RepeatLast), value);
    }
    public static bool Loop
    {
        get => UserSettings.Get(nameof(Loop), false);
        set => UserSettings.Set(nameof(Loop), value);
    }
    public static bool LoopSentence
    {
        get => UserSettings.Get(nameof(LoopSentence), false);
        set => UserSettings.Set(nameof(LoopSentence), value);
    }


    /// <summary>
    /// Defaults to "Google"; whatever string is stored is returned unchecked against any list of
    /// providers.
    /// </summary>
    public static string TtsProvider
    {
        get => UserSettings.Get(nameof(TtsProvider), "Google");
        set => UserSettings.Set(nameof(TtsProvider), value);
    }


    /// <summary>
    /// All three reading features are enabled by default.
    /// </summary>
    public static bool ReadingHasAudio
    {
        get => UserSettings.Get(nameof(ReadingHasAudio), true);
        set => UserSettings.Set(nameof(ReadingHasAudio), value);
    }
    public static bool ReadingHasDict
    {
        get => UserSettings.Get(nameof(ReadingHasDict), true);
        set => UserSettings.Set(nameof(ReadingHasDict), value);
    }
    public static bool ReadingHasTranslate
    {
        get => UserSettings.Get(nameof(ReadingHasTranslate), true);
        set => UserSettings.Set(nameof(ReadingHasTranslate), value);
    }

    public static bool ShowKana
    {
        get => UserSettings.Get(nameof(ShowKana), true);
        set => UserSettings.Set(nameof(ShowKana), value);
    }

    /// <summary>
    /// Grade masking is on by default, while each per-grade mask flag below defaults to off.
    /// </summary>
    public static bool MaskByGradeEnabled
    {
        get => UserSettings.Get(nameof(MaskByGradeEnabled), true);
        set => UserSettings.Set(nameof(MaskByGradeEnabled), value);
    }
    public static bool MaskBlankShowFirstLetter
    {
        get => UserSettings.Get(nameof(MaskBlankShowFirstLetter), false);
        set => UserSettings.Set(nameof(MaskBlankShowFirstLetter), value);
    }
    public static bool MaskAgain
    {
        get => UserSettings.Get(nameof(MaskAgain), false);
        set => UserSettings.Set(nameof(MaskAgain), value);
    }
    public static bool MaskHard
    {
        get => UserSettings.Get(nameof(MaskHard), false);
        set => UserSettings.Set(nameof(MaskHard), value);
    }
    public static bool MaskGood
    {
        get => UserSettings.Get(nameof(MaskGood), false);
        set => UserSettings.Set(nameof(MaskGood), value);
    }
    public static bool MaskEasy
    {
        get => UserSettings.Get(nameof(MaskEasy), false);
        set => UserSettings.Set(nameof(MaskEasy), value);
    }
    public static bool GlobalColor
    {
        get => UserSettings.Get(nameof(GlobalColor), true);
        set => UserSettings.Set(nameof(GlobalColor), value);
    }


    public static bool AskForShareAfterRecord
    {
        get => UserSettings.Get(nameof(AskForShareAfterRecord), false);
        set => UserSettings.Set(nameof(AskForShareAfterRecord), value);
    }
    public static bool ChunkByAI
    {
        get => UserSettings.Get(nameof(ChunkByAI), false);
        set => UserSettings.Set(nameof(ChunkByAI), value);
    }
    /// <summary>
    /// Channel, option and provider are three separate entries with their own defaults ("Cloud",
    /// "Azure Translator", "Azure"); setting one does not change the others.
    /// </summary>
    public static string TranslatorChannel
    {
        get => UserSettings.Get(nameof(TranslatorChannel), "Cloud");
        set => UserSettings.Set(nameof(TranslatorChannel), value);
    }
    public static string TranslatorOption
    {
        get => UserSettings.Get(nameof(TranslatorOption), $"Azure Translator");
        set => UserSettings.Set(nameof(TranslatorOption), value);
    }
    public static string TranslatorProvider
    {
        get => UserSettings.Get(nameof(TranslatorProvider), "Azure");
        set => UserSettings.Set(nameof(TranslatorProvider), value);
    }
    /// <summary>
    /// TranslatorAIModel and DefaultTranslatorAIModel are separate stored entries that share one
    /// default model name; changing one leaves the other as it is.
    /// </summary>
    public static string TranslatorAIModel
    {
        get => UserSettings.Get(nameof(TranslatorAIModel), "gpt-5-nano");
        set => UserSettings.Set(nameof(TranslatorAIModel), value);
    }
    public static string DefaultTranslatorAIModel
    {
        get => UserSettings.Get(nameof(DefaultTranslatorAIModel), "gpt-5-nano");
        set => UserSettings.Set(nameof(DefaultTranslatorAIModel), value);
    }
    public static string AIChannel
    {
        get => UserSettings.Get(nameof(AIChannel), "Cloud");
        set => UserSettings.Set(nameof(AIChannel), value);
    }
    /// <summary>
    /// The general AI model has a different default model name from the translator model settings.
    /// </summary>
    public static string AIModel
    {
        get => UserSettings.Get(nameof(AIModel), "gpt-4o-mini");
        set => UserSettings.Set(nameof(AIModel), value);
    }

    /// <summary>
    /// Defaults: PromptSeconds 1, AnswerSeconds 2, PromptMask 2, AnswerMask 32.
    /// </summary>
    public static int PromptSeconds
    {
        get => UserSettings.Get(nameof(PromptSeconds), 1);
        set => UserSettings.Set(nameof(PromptSeconds), value);
    }
    public static int AnswerSeconds
    {
        get => UserSettings.Get(nameof(AnswerSeconds), 2);
        set => UserSettings.Set(nameof(AnswerSeconds), value);
    }
    public static int PromptMask
    {
        get => UserSettings.Get(nameof(PromptMask), 2);
        set => UserSettings.Set(nameof(PromptMask), value);
    }
    public static int AnswerMask
    {
        get => UserSettings.Get(nameof(AnswerMask), 32);
        set => UserSettings.Set(nameof(AnswerMask), value);
    }

    /// <summary>
    /// Font size is stored as a name string, "Middle" by default, not as a number.
    /// </summary>
    public static string FontSize
    {
        get => UserSettings.Get(nameof(FontSize), "Middle");
        set => UserSettings.Set(nameof(FontSize), value);
    }

    /// <summary>
    /// Kept in Preferences, unlike the display options around it, so it is stored apart from them;
    /// the default is "Dark".
    /// </summary>
    public static string ReadingMode
    {
        get => Preferences.Get(nameof(ReadingMode), "Dark");
        set => Preferences.Set(nameof(ReadingMode), value);
    }

    /// <summary>
    /// When unset, this reads true on every idiom except Phone and false on phones; once a value is
    /// saved, the saved value is used.
    /// </summary>
    public static bool TwoPanesMode
    {
        get => UserSettings.Get(nameof(TwoPanesMode),
            DeviceInfo.Idiom != DeviceIdiom.Phone);
        set => UserSettings.Set(nameof(TwoPanesMode), value);
    }
    /// <summary>
    /// Source and order are int selectors that default to 0; their meaning is set by the code that
    /// reads them.
    /// </summary>
    public static int FlashcardSource
    {
        get => UserSettings.Get(nameof(FlashcardSource), 0);
        set => UserSettings.Set(nameof(FlashcardSource), value);
    }
    public static int FlashcardOrder
    {
        get => UserSettings.Get(nameof(FlashcardOrder), 0);
        set => UserSettings.Set(nameof(FlashcardOrder), value);
    }
    /// <summary>
    /// Both filter flags default to true.
    /// </summary>
    public static bool FilterLikeGray
    {
        get => UserSettings.Get(nameof(FilterLikeGray), true);
        set => UserSettings.Set(nameof(FilterLikeGray), value);
    }
    public static bool FilterLikeRed
    {
        get => UserSettings.Get(nameof(FilterLikeRed), true);
        set => UserSettings.Set(nameof(FilterLikeRed), value);
    }


}
