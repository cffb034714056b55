using BelneNor.BaseClasses;
using BelneNor.Services;
using BelneNor.ViewModels;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace BelneNor.Pages;

public partial class HomePage : BaseContentPage
{
	public HomePage()
	{
		InitializeComponent();
	}

#if ANDROID
    protected override void OnAppearing()
    {
        base.OnAppearing();
        MauiUIHelper.SetStatusBarColor(this, Color.FromArgb("#F4F4F4"), true);
    }
#endif

	private static DataTemplate CreateCarouselItemTemplate()
	{
		return new DataTemplate(() =>
		{
			var grid = new Grid();

			var tapGesture = new TapGestureRecognizer();
			tapGesture.SetBinding(TapGestureRecognizer.CommandProperty, nameof(CarouselContents.TapCommand));
			grid.GestureRecognizers.Add(tapGesture);

			var image = new Image
			{
				Aspect = Aspect.AspectFit
			};
			image.SetBinding(Image.SourceProperty, nameof(CarouselContents.ImageUrl));
			grid.Children.Add(image);

			return grid;
		});
	}
}
