using System.Threading.Tasks;
#if ANDROID
using Android.Views;
#endif
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using valtevik.ViewModels;

namespace valtevik.Views
{
    public partial class LoginView : ContentPage
    {
        private Task _loaderAnimation = Task.CompletedTask;

        public LoginView(LoginViewModel viewModel)
        {
            InitializeComponent();
            BindingContext = viewModel;

            viewModel.PropertyChanged += (s, e) =>
            {
                // Starts only on the change to true, so a second start needs IsBusy to go false
                // first, and the last sweep to end: two loops would abort each other's sweep.
                if (e.PropertyName == nameof(LoginViewModel.IsBusy) && viewModel.IsBusy && _loaderAnimation.IsCompleted)
                {
                    LineLoader.Progress = 0;
                    _loaderAnimation = AnimateLoader();
                }
            };
        }

        /// <summary>
        /// Restarts the bar from 0 every 800 ms until IsBusy turns false. A false IsBusy only stops
        /// it after the current sweep, so the bar can still move briefly once it is hidden.
        /// </summary>
        private async Task AnimateLoader()
        {
            while ((BindingContext as LoginViewModel)?.IsBusy == true)
            {
                await LineLoader.ProgressTo(1, 800, Microsoft.Maui.Easing.Linear);
                LineLoader.Progress = 0;
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
#if ANDROID
            var window = Microsoft.Maui.ApplicationModel.Platform.CurrentActivity?.Window;
            // Paired with the ClearFlags in OnDisappearing, so edge-to-edge layout applies only
            // while this page is shown.
            window?.AddFlags(WindowManagerFlags.LayoutNoLimits);
#endif
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
#if ANDROID
            var window = Microsoft.Maui.ApplicationModel.Platform.CurrentActivity?.Window;
            window?.ClearFlags(WindowManagerFlags.LayoutNoLimits);
#endif
        }
    }
}
