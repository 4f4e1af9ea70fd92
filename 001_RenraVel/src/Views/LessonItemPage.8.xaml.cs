using RenraVel.ViewModels;
using Microsoft.Maui.Controls;

namespace RenraVel.Views;

public partial class LessonItemPage : ContentPage
{
}
