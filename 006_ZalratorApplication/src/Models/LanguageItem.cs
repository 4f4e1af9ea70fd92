/*
 * The MVVM Toolkit generator turns both fields into observable Code and Display properties.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace Zalrator.Application.Models;

public partial class LanguageItem : ObservableObject
{
    [ObservableProperty]
    private string code = "";
    [ObservableProperty]
    private string display = "";
}
