/*
 * Shared fixed settings: the database file name and version, a date format string, label-to-value
 * lists for option pickers, and the Azure Speech output formats for MP3 and WAV.
 */
using System;
using System.Collections.Generic;

namespace RenraVel.Helpers;

public static class Constants
{
    public const string DatabaseFilename = "ECKODB.db3";
    public const int DatabaseVersion = 1;
    public const string DateFormat = "yyyy-MM-dd HH:mm:ss";

    /// <summary>
    /// Speed choices run from 200 down to 70 in list order, with 100 paired with the fourth label.
    /// </summary>
    public static readonly List<KeyValuePair<string, int>> SpeedOptions = new()
    {
        new("最快", 200),
        new("較快", 150),
        new("稍快", 125),
        new("正常", 100),
        new("稍慢", 90),
        new("較慢", 80),
        new("最慢", 70),
    };

    /// <summary>
    /// Each label "n" maps to n × 1000 ms, so the range is 0 to 10000 ms in whole seconds.
    /// </summary>
    public static readonly List<KeyValuePair<string, int>> PauseMsOptions = new()
    {
        new("0", 0),
        new("1", 1000),
        new("2", 2000),
        new("3", 3000),
        new("4", 4000),
        new("5", 5000),
        new("6", 6000),
        new("7", 7000),
        new("8", 8000),
        new("9", 9000),
        new("10", 10000),
    };


    /// <summary>
    /// The integers in this list and the next are the positions of their entries, starting at 0.
    /// </summary>
    public static readonly List<KeyValuePair<string, int>> FlashcarSourceOptions = new()
    {
        new("This Lesson", 0),
        new("My Learning Book", 1),
    };

    public static readonly List<KeyValuePair<string, int>> FlashcarOrderOptions = new()
    {
        new("Time(Old to New)", 0),
        new("Time(New to Old)", 1),
        new("Random", 2),
    };

    public static readonly Microsoft.CognitiveServices.Speech.SpeechSynthesisOutputFormat configMp3 = Microsoft.CognitiveServices.Speech.SpeechSynthesisOutputFormat.Audio16Khz32KBitRateMonoMp3;
    public static readonly Microsoft.CognitiveServices.Speech.SpeechSynthesisOutputFormat configWav = Microsoft.CognitiveServices.Speech.SpeechSynthesisOutputFormat.Riff16Khz16BitMonoPcm;
}
