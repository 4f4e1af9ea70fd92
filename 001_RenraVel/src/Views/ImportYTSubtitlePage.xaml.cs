using RenraVel.ViewModels;

namespace RenraVel.Views;

public partial class ImportYTSubtitlePage : ContentPage
{
	public ImportYTSubtitlePage(ImportYTSubtitleViewModel vm)
	{
		InitializeComponent();
		BindingContext = vm;
		vm.ClearContent();
	}

	void OnScrolled(object sender, ScrolledEventArgs e)
	{
		// Maps scroll offset to 0..1 of the scrollable range; if content is no taller than the
		// view the divisor is zero or negative and the ratio is meaningless.
		var yRatio = e.ScrollY / (MyScroll.ContentSize.Height - MyScroll.Height);
		FakeScrollbar.TranslationY = yRatio * (MyScroll.Height - FakeScrollbar.Height);
	}


	double panStartY;

	void OnScrollBarPan(object sender, PanUpdatedEventArgs e)
	{
		if (e.StatusType == GestureStatus.Started)
			panStartY = FakeScrollbar.TranslationY;
		if (e.StatusType == GestureStatus.Running)
		{
			// TotalY is measured from the pan start, so it is added to the thumb's position at
			// that start.
			var newScrollY = (panStartY + e.TotalY) / (MyScroll.Height - FakeScrollbar.Height) * (MyScroll.ContentSize.Height - MyScroll.Height);
			MyScroll.ScrollToAsync(0, newScrollY, false);
		}
	}
}
