using valtevik.Services;

namespace valtevik.Views;

public partial class InventoryView : ContentPage
{
	public InventoryView(valtevik.ViewModels.InventoryViewModel viewModel)
	{
		InitializeComponent();
		BindingContext = viewModel;
		AdCarousel.ItemTemplate = new DataTemplate(LoadDataTemplate);
		SuggestionsList.ItemTemplate = new DataTemplate(new SuggestionTemplate().LoadDataTemplate);
		
		// Subscribe to AdDisplayService page changes
		Services.AdDisplayService.CurrentAdPageChanged += (s, page) =>
		{
			System.Diagnostics.Debug.WriteLine($"[InventoryView] Ad page changed event received: {page}");
			// The handler replaces the carousel's items, so it is marshalled onto the main thread
			// whatever thread raised the event.
			MainThread.BeginInvokeOnMainThread(() => {
				// If the BindingContext is not an InventoryViewModel, the page change is ignored.
				if (BindingContext is valtevik.ViewModels.InventoryViewModel vm)
				{
					System.Diagnostics.Debug.WriteLine($"[InventoryView] Updating AdSectionsSource with NEW collection reference: {page}");
					
					// CRITICAL: Force a complete re-render by:
					// 1. Clearing the CarouselView temporarily
					// 2. Setting to new page after a brief delay
					// This prevents partially rendered pages from being cached
					
					// Clear immediately
					System.Diagnostics.Debug.WriteLine($"[InventoryView] Clearing CarouselView for fresh render");
					AdCarousel.ItemsSource = null;
					
					// Wait 150ms before re-setting to force DataTemplate re-instantiation
					Microsoft.Maui.Dispatching.Dispatcher.GetForCurrentThread().DispatchDelayed(TimeSpan.FromMilliseconds(150), () =>
					{
						// Page 0 selects home ads and 1 selects shop ads. Any other value, such as
						// 2 or -1, falls through to product ads.
						var collection = page == 0 ? vm.GetHomeAds() : 
							(page == 1 ? vm.GetShopAds() : vm.GetProductAds());
						
						System.Diagnostics.Debug.WriteLine($"[InventoryView] Re-setting ItemsSource to {page} with {collection.Count} items");
						AdCarousel.ItemsSource = collection;
						System.Diagnostics.Debug.WriteLine($"[InventoryView] Carousel rendering repaired for page {page}");
					});
				}
			});
		};
	}

	/// <summary>
	/// AspectFill crops each advertisement image to cover the whole slot rather than letterboxing
	/// it.
	/// </summary>
	private object LoadDataTemplate()
	{
		var image = new Image
		{
			Aspect = Aspect.AspectFill,
			HorizontalOptions = LayoutOptions.Fill,
			VerticalOptions = LayoutOptions.Fill
		};
		image.SetBinding(Image.SourceProperty, new Binding("ImageSrc"));
		return new Grid
		{
			Children =
			{
				image
			},
			Padding = new Thickness(0)
		};
	}

	/// <summary>
	/// Loads the ads and items each time the page appears.
	/// </summary>
	protected override void OnAppearing()
	{
		base.OnAppearing();
		if (BindingContext is valtevik.ViewModels.InventoryViewModel vm)
			vm.InitializeCommand.Execute(null);
	}
}
