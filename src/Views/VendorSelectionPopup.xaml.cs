/*
 * Shows a popup listing the given vendors and closes it with the tapped vendor as its result, or
 * with null on cancel.
 */
using CommunityToolkit.Maui.Views;
using System.Collections.Generic;
using valtevik.Services;

namespace valtevik.Views;

public partial class VendorSelectionPopup : Popup
{
	public VendorSelectionPopup(IEnumerable<VendorFilterDto> vendors)
	{
		InitializeComponent();
		VendorsList.ItemsSource = vendors; 
	}

	private void OnVendorSelected(object sender, TappedEventArgs e)
	{
		var selectedVendor = e.Parameter as VendorFilterDto;
		// A tap whose parameter is not a VendorFilterDto leaves the popup open.
		if (selectedVendor != null)
		{
			Close(selectedVendor);
		}
	}

	private void OnCancelClicked(object sender, EventArgs e)
	{
		Close(null);
	}
}
