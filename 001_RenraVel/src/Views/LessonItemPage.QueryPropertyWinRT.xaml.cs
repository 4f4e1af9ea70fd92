namespace RenraVel.Views;

using Zalrator.Domain.Entities;
using RenraVel.Services;
using RenraVel.ViewModels;
using System.Runtime.InteropServices.WindowsRuntime;

[QueryProperty("CurrentLesson", "CurrentLesson")]
public partial class LessonItemPage : ContentPage
{
}
