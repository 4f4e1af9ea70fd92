/*
 * Builds the quiz page from its XAML and binds it to the supplied view model.
 */
using RenraVel.ViewModels;
using Microsoft.Maui.Controls;

namespace RenraVel.Views;

public partial class QuizPage : ContentPage
{
    public QuizPage(QuizViewModel vm)
    {
        InitializeComponent();
        BindingContext = vm;
    }
}
