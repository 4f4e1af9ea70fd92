using CommunityToolkit.Mvvm.ComponentModel;

namespace RenraVel.ViewModels;

/// <summary>
/// The binding context of ExamReviewPage. The page uses no member of it and its XAML binds
/// nothing, so it has none.
/// </summary>
public partial class ExamReviewPageViewModel : ObservableObject
{
}
