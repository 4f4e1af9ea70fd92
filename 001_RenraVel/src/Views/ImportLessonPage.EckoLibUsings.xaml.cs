using RenraVel.ViewModels;
using RenraVel.ViewModels.Kelair;
using EckoLib.Helper;
using EckoLib.Services.AudioPlayer;
using EckoLib.Services.Web;
using EckoLib.Services.Web.Wrappers;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Media;
using Microsoft.Maui.Storage;

namespace RenraVel.Views
{
	public partial class ImportLessonPage : ContentPage, IQueryAttributable
	{
	}
}
