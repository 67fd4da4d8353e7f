/*
 * Code-behind for a MAUI page that binds to an injected view model, loads its data whenever the
 * page appears, toggles a new-ticket popup, and reloads tickets when a filter changes.
 */
using System;
using Microsoft.Maui.Controls;
using valtevik.ViewModels;

namespace valtevik.Views
{
    public partial class HelpdeskView : ContentPage
    {
        private readonly HelpdeskViewModel _viewModel;

        public HelpdeskView(HelpdeskViewModel viewModel)
        {
            InitializeComponent();
            _viewModel = viewModel;
            BindingContext = _viewModel;
        }

        /// <summary>
        /// Runs on every appearance, not only the first, so the view model reloads each time the
        /// page is shown.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            await _viewModel.LoadInitialData();
        }

        private void OnNewTicketClicked(object sender, EventArgs e)
        {
            NewTicketPopup.IsVisible = true;
        }

        private void OnClosePopupClicked(object sender, EventArgs e)
        {
            NewTicketPopup.IsVisible = false;
        }

        private void OnSubmitTicketClicked(object sender, EventArgs e)
        {
            // The popup closes only when subject, category and message are all non-empty;
            // otherwise it stays open.
            if (!string.IsNullOrEmpty(_viewModel.SelectedSubject) && !string.IsNullOrEmpty(_viewModel.SelectedCategory) && !string.IsNullOrEmpty(_viewModel.Message))
            {
                NewTicketPopup.IsVisible = false;
            }
        }

        private void OnFilterChanged(object sender, EventArgs e)
        {
            _viewModel.LoadTicketsCommand.Execute(null);
        }
    }
}
