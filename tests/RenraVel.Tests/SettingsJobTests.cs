/*
 * Covers the settings page and the log viewer through host commands. Results are checked in the
 * page dump, in AppSettings, in the application's merged resource dictionaries and in the log file
 * on disk.
 */
using RenraVel.Helpers;

namespace RenraVel.Tests;

/// <summary>The settings page and the log viewer.</summary>
[Collection("app")]
public sealed class SettingsJobTests(AppFixture fx)
{
    [Fact]
    public void The_log_viewer_shows_the_logs_lines_and_clears_them()
    {
        // A unique marker keeps log lines from other tests from passing the assertions.
        var marker = $"log line {Guid.NewGuid():N}";
        LogHelper.Error(marker);

        var page = fx.WaitFor(p => p.Contains("(LogViewerPage)"), TimeSpan.FromSeconds(20), "go LogViewerPage");
        // 🔄 reloads the viewer so the new line shows.
        page = fx.Host.Run($"tap {AppFixture.NumberNear(page, "🔄", "button")}");
        Assert.Contains(marker, page);

        // ❌ clears the viewer; the page text taken after the tap is checked below.
        page = fx.Host.Run($"tap {AppFixture.NumberNear(page, "❌", "button")}");
        fx.Host.Run("back");

        Assert.DoesNotContain(marker, page);
        // Clearing also empties the log file under the data directory, appdata/logs/log.txt.
        Assert.DoesNotContain(marker, File.ReadAllText(Path.Combine(fx.DataDir, "appdata", "logs", "log.txt")));
    }

    [Fact]
    public void The_reading_theme_picked_on_the_settings_page_applies_its_dictionary_and_is_kept()
    {
        var page = fx.WaitFor(p => p.Contains("(SettingPage)"), TimeSpan.FromSeconds(20), "go SettingPage");
        fx.Host.Run($"tap {AppFixture.NumberNear(page, "button \"Dark\"", "button")}");
        // The resource dictionaries are read on the UI thread through Ui.Invoke; picking Dark
        // merges a DarkTheme dictionary.
        var dark = fx.Host.Ui.Invoke(() => Task.FromResult(Microsoft.Maui.Controls.Application.Current.Resources.MergedDictionaries.OfType<RenraVel.Themes.DarkTheme>().Any()));
        // Light is picked last, so the stored reading mode ends as Light for the tests that
        // follow.
        page = fx.Host.Run($"tap {AppFixture.NumberNear(page, "button \"Light\"", "button")}");
        fx.Host.Run("back");

        Assert.True(dark);
        Assert.Equal("Light", AppSettings.ReadingMode);
        // The version "1.0.0" shows on the settings page.
        Assert.Contains(page.Split('\n'), l => l.Contains("1.0.0"));   // the version shows
    }

    [Fact]
    public void The_ask_to_share_and_cloze_switches_show_their_kept_values_on_the_next_start()
    {
        var page = fx.WaitFor(p => p.Contains("(SettingPage)"), TimeSpan.FromSeconds(20), "go SettingPage");
        // Each toggle flips whatever value is stored, so the test does not depend on the starting
        // values.
        fx.Host.Run($"toggle {AppFixture.NumberNear(page, "錄音後是否詢問分享", "switch")}");
        fx.Host.Run($"toggle {AppFixture.NumberNear(page, "Cloze for Flashcard and Quiz", "switch")}");
        fx.Host.Run("back");
        // The stored values are read after both toggles.
        var (share, mask) = (AppSettings.AskForShareAfterRecord, AppSettings.MaskByGradeEnabled);

        // The next start builds the view model afresh from the stored settings.
        var next = fx.Host.Ui.Invoke(() => Task.FromResult(Microsoft.Extensions.DependencyInjection.ActivatorUtilities.CreateInstance<RenraVel.ViewModels.SettingViewModel>(fx.Services)));
        Assert.Equal((share, mask), (next.AskForShareAfterRecord, next.MaskByGradeEnabled));
    }
}
