/*
 * Edits the current user's note attached to a source record, identified by a source table and uid
 * that SetSource stores before loading or saving. LoadAsync fills the bound Title, HTML and delta
 * JSON properties from the note service. SaveAsync reads the delta and HTML back from the editor
 * on the current UserNotePage, not from the bound properties, and sends them with Title to the
 * service. SpeakAsync reads text aloud with a voice fixed at construction.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Zalrator.Domain.Entities;
using RenraVel;
using RenraVel.Helpers;
using RenraVel.Models;
using RenraVel.Services;
using RenraVel.Views;
using Microsoft.Maui.Controls;

namespace RenraVel.ViewModels
{
	using System.Threading.Tasks;
	using System.Threading;
	using Microsoft;

	public partial class UserNoteViewModel : ObservableObject
	{
		private readonly TTSService _ttsService;
		private string? _targetVoice;
		private readonly IUserNoteLocalService _noteService;
		public string? SourceTable = null;
		public string? SourceUid = null;
		public string? LessonUid = null;

		[ObservableProperty] private string title = "";
		[ObservableProperty] private string htmlSanitized = "";
		[ObservableProperty] private string deltaJson = "{\"ops\":[]}";

		public UserNoteViewModel(
			IUserNoteLocalService noteService,
			TTSService ttsService)
		{
			_noteService = noteService;
			_ttsService = ttsService;
			// The voice is resolved once here, so later changes to the provider or target language
			// do not reach this view model.
			_targetVoice = RenraVel.Helpers.VoiceHelper.GetVoiceByLanguage(AppSettings.TtsProvider, AppSettings.LangTarget).Value;
		}

		public async Task SetSource(string sourceTable, string sourceUid, string lessonUid, CancellationToken ct = default)
		{
			this.SourceTable = sourceTable;
			this.SourceUid = sourceUid;
			this.LessonUid = lessonUid;
		}

		public async Task<string> LoadAsync(CancellationToken ct = default)
		{
			var userId = UserSession.Instance.UserId;
			// A missing note leaves the properties at their empty defaults rather than failing.
			UserNote note = await _noteService.GetMineAsync(SourceTable, SourceUid, userId, ct);

			if (note is null)
			{
				this.Title = "";
				this.HtmlSanitized = "";
				this.DeltaJson = "{\"ops\":[]}";
			}

			this.Title = note?.Title ?? "";
			this.HtmlSanitized = note?.HtmlSanitized ?? "";
			// A null or whitespace delta becomes an empty ops object, so the editor gets a
			// document instead of nothing.
			this.DeltaJson = string.IsNullOrWhiteSpace(note?.DeltaJson) ? "{\"ops\":[]}" : note.DeltaJson;
			return this.HtmlSanitized;
		}

		[RelayCommand]
		private async Task SaveAsync()
		{			
			if (this.SourceUid is null)
				return;

			try
			{
				// Saving works only while the Shell's current page is a UserNotePage; from any
				// other page it returns without saving.
				var currentPage = (Microsoft.Maui.Controls.Application.Current?.MainPage as Shell)?.CurrentPage;
				var page = currentPage as UserNotePage;
				if (page is null)
					return;
				var deltaJson = await page.GetDeltaJsonAsync();
				var html = await page.GetHtmlFromEditorAsync();

				await _noteService.SaveAsync(
				  userId: UserSession.Instance.UserId,
				  sourceTable: SourceTable,
				  sourceUid: SourceUid,
				  lessonUid: LessonUid,
				  title: Title,
				  deltaJson: deltaJson,
				  htmlRaw: html
				);
			}
			catch (Exception se)
			{
				// Any error from the editor or the service is shown as an alert instead of
				// escaping the command.
				await Shell.Current.DisplayAlertAsync("Error", se.Message ?? "", "OK");
			}
		}

		public async Task SpeakAsync(string text, string lessonItemUid = null)
		{
			if (!string.IsNullOrEmpty(text))
			{
				// Notes are always read at rate 100, once and with no pause, ignoring the playback
				// settings.
				await _ttsService.PlayTextAsync(this.LessonUid,
					AppSettings.TtsProvider,
					text,
					_targetVoice,
					false,
					speed: 100,
					repeatFirst: 1,
					pauseMs: 0,
					ct: default);
			}
		}
	}
}
