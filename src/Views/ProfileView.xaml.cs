/*
 * Builds the page's XAML layout, then binds it to the profile view model passed into the
 * constructor.
 */
namespace valtevik.Views;

public partial class ProfileView : ContentPage
{
	public ProfileView(ViewModels.ProfileViewModel viewModel)
	{
		InitializeComponent();
		BindingContext = viewModel;
	}
}
