/*
 * Saves a whole lesson's spoken audio to a file. The handler marks the view model busy and opens a
 * save page, which reports the chosen folder item and file name back through a shared
 * TaskCompletionSource. It then asks the TTS service to render every lesson item into that file
 * using the current playback settings, records the file item on success, and reports the outcome
 * in alerts.
 */
using CommunityToolkit.Maui.Extensions;
using Zalrator.Application.Extensions;
using Zalrator.Contracts.Shared;
using Zalrator.Domain.Entities;
using RenraVel.Converters;
using RenraVel.Handler;
using RenraVel.Helpers;
using RenraVel.ViewModels;
using System.Threading.Tasks;

namespace RenraVel.Views;

public partial class LessonItemPage : ContentPage
{
    private async void ToSaveAudioAsync(object sender, EventArgs e)
    {
        if (BindingContext is LessonItemViewModel vm)
        {
            _vm.IsBusy = true;
            // Awaits a yield on the main thread so pending UI updates can run before the alert is
            // shown.
            await MainThread.InvokeOnMainThreadAsync(Task.Yield);
            await Shell.Current.DisplayAlertAsync("Info", "注意：請於系統通知完成後才可關閉頁面!", "OK");
            // The save page's view model completes this source with the chosen item and file name,
            // so it is handed over before the page is pushed.
            var tcs = new TaskCompletionSource<(AudioFileItem?, string?)>();
            var audioPage = App._serviceProvider.GetService<SaveAudioPage>();
            var page = audioPage.BindingContext as SaveAudioViewModel;
            page.SetTaskCompletionSource(tcs);
            await Navigation.PushAsync(audioPage);

            var (audioFile, fileName) = await tcs.Task;
            //null 就是直接按跳出不存檔
            if (audioFile == null && fileName == null)
            {
                _vm.IsBusy = false;
                return;
            }
            try
            {
                // Joins the folder from the chosen item with the file name entered on the save
                // page.
                var filePath = Path.Combine(audioFile.FilePath, fileName);

                // Looks up a voice for the target language and one for the native language, under
                // the same provider used for rendering below.
                string? keyIdTarget = VoiceHelper.GetVoiceByLanguage(AppSettings.TtsProvider,
                    AppSettings.LangTarget).Value;
                string? keyIdNative = VoiceHelper.GetVoiceByLanguage(AppSettings.TtsProvider,
                    AppSettings.LangNative).Value;

                // Each lesson item's entity is converted to a DTO and passed in order, with speed,
                // repeats, pause and chunking taken from the app settings.
                var bl = await _ttsService.SaveToFileAsync(AppSettings.TtsProvider, CurrentLesson.LessonUid, filePath,
                            vm.Items.Select(vm => vm.Entity.ToDto()),
                            keyIdTarget,
                            keyIdNative,
                            speed: AppSettings.Speed,
                            repeatFirst: AppSettings.RepeatFirst,
                            pauseMs: AppSettings.PauseMs,
                            playNative: AppSettings.PlayNative,
                            repeatLast: AppSettings.RepeatLast,
                            byChunk: AppSettings.ByChunk
                );

                // When the service returns false, no file item is recorded, yet the completion
                // alert below still appears.
                if (bl)
                {
                    //這邊只限整堂使用，個別一句使用不統計
                    await _audioManagerService.InsertAudioFileItemAsync(audioFile);
                }
                await Shell.Current.DisplayAlertAsync("完成", "存檔完成", "OK");
            }
            catch (CreditOverdrawnException ex)
            {
                // When the credit is overdrawn, the file entry is still recorded and success is
                // shown before the app's error hub reports the low balance, as for other credit errors.
                await _audioManagerService.InsertAudioFileItemAsync(audioFile);
                await Shell.Current.DisplayAlertAsync("完成", "存檔完成", "OK");
                //交由上一層提示用戶餘額不足
                App._serviceProvider.GetService<IGlobalErrorHub>()?.Raise(ex);
            }
            catch (Exception ex)
            {
                //走到這邊就是語音未知錯誤
                await Shell.Current.DisplayAlertAsync("錯誤", "存檔失敗", "OK");
            }
            finally
            {
                // Runs on every path, so the page never stays busy.
                _vm.IsBusy = false;
            }
        }
    }
}
