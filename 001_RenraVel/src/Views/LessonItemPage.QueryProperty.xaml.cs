using Microsoft.Maui.Controls;

namespace RenraVel.Views;

[QueryProperty("CurrentLesson", "CurrentLesson")]
public partial class LessonItemPage : ContentPage
{
}
