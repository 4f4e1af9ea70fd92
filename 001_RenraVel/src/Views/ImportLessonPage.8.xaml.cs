namespace RenraVel.Views;

public partial class ImportLessonPage : ContentPage, IQueryAttributable
{
}
