/*
 * View model for a grammar page. Navigation passes a JSON list of group ids through the "ids"
 * query. LoadItemsAsync needs that value set first: it fills GrammarTopics for the target language
 * and loads HTML for those groups in the native language. SpeakAsync reads text aloud with the
 * configured provider and a voice for the target language. The selected tab text decides whether
 * the grammar or the note pane is shown.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Zalrator.Domain.Entities;
using RenraVel.Helpers;
using RenraVel.Services;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace RenraVel.ViewModels;

[QueryProperty(nameof(SerializedIds), "ids")]
public partial class GrammarViewModel : ObservableObject
{
    private readonly IGrammarService _grammarService;
    private readonly IGrammarTopicService _grammarTopicService;
    private readonly IGrammarUnitService _grammarUnitService;
    private readonly TTSService _ttsService;
    /// <summary>
    /// These strings must match the "Grammar" comparison in OnTabTextChanged, or the note pane is
    /// shown.
    /// </summary>
    public List<string> TabOptions { get; } = new() { "Grammar", "Note" };
    [ObservableProperty] private bool grammarIsVisible = true;
    [ObservableProperty] bool noteIsVisible = false;
    [ObservableProperty]
    private string grammarHtml = "<p>Loading...</p>";
    [ObservableProperty]
    string serializedIds;
    [ObservableProperty] GrammarTopic selectedTopic;
    [ObservableProperty] private string tabText = "Grammar";
    [RelayCommand]
    partial void OnTabTextChanged(string value)
    {
        // Only the exact text "Grammar" shows the grammar pane; any other value, null included,
        // shows the note pane.
        var t = value == "Grammar";
        GrammarIsVisible = t;
        NoteIsVisible = !t;
        OnPropertyChanged(nameof(GrammarIsVisible));
        OnPropertyChanged(nameof(NoteIsVisible));
    }
    public ObservableCollection<GrammarTopic> GrammarTopics { get; set; } = new();
    public GrammarViewModel(IGrammarService grammerService, IGrammarTopicService grammarTopicService, IGrammarUnitService grammarUnitService, TTSService ttsService)
    {
        
        GrammarHtml = "<p>Loading...</p>";
        _grammarService = grammerService;
        _grammarTopicService = grammarTopicService;
        _grammarUnitService = grammarUnitService;
        _ttsService = ttsService;
        
    }
    /// <summary>
    /// SerializedIds must hold a JSON string array, such as ["a","b"], before this runs.
    /// </summary>
    public async Task LoadItemsAsync()
    {
        // 回傳 ['topic1', 'topic2', 'topic3']
        var groupUids = JsonSerializer.Deserialize<List<string>>(SerializedIds);
        var lang = AppSettings.LangTarget;
        var langNative = AppSettings.LangNative;
        var items = await _grammarTopicService.GetListAsync(lang);
        // Topics are appended to the existing collection; nothing clears it first.
        foreach (var item in items)
        {
            GrammarTopics.Add(item);
        }
        // Topics are fetched for the target language, while this HTML uses the native language.
        var result = await _grammarService.GetHTMLByGroupIdsAsync(groupUids.ToList(), langNative);
        GrammarHtml = result;
        OnPropertyChanged(nameof(GrammarHtml));
    }
    public async Task SpeakAsync( string text )
    {
        var target = AppSettings.LangTarget;
        var provider = AppSettings.TtsProvider;
        // The voice comes from the provider and target-language pair, so changing either setting
        // changes the voice.
        var voiceId = VoiceHelper.GetVoiceByLanguage(provider, target).Value;
        await _ttsService.PlayTextAsync(
            null,
            provider,
            text,
            voiceId,
            false,
            100,
            1
        );
    }
}
