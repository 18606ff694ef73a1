/*
 * Settings tab page: button and tap handlers push detail pages onto the navigation stack or show a
 * logout popup. A loading overlay covers the page while the profile photo control reports it is
 * updating. The username label is refreshed from the local data manager's user in OnAppearing and
 * again when the tabbed host calls OnShow. Pressing back switches the main tabbed page to its
 * first tab.
 */
using System;
using System.Threading.Tasks;
using obroza.Resources.Localization;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace obroza.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsPage : ContentPage, Interfaces.ITabPageContent
    {
        public SettingsPage()
        {
            // InitializeComponent must run first because it creates versionLabel and the other
            // named elements used below.
            InitializeComponent();
            // Bind the version label
            versionLabel.Text = AppResources.SettingsSettingsAppVersionCS + VersionTracking.CurrentVersion;
        }

        private async void OnUserDetailsButtonClicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new UserDetailsPage());
        }

        private async void OnGoalsButtonClicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new GoalsPage());
        }

        private async void OnNotificationsButtonClicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new NotificationsPage());
        }

        private async void OnPrivacyButtonClicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new WebViewPage(null, AppResources.PrivacyPolicy, AppResources.SettingsPrivacyTitleView));
        }

        private async void OnLogOutButtonClicked(object sender, EventArgs e)
        {
            await PopupNavigation.Instance.PushAsync(new LogoutConfirmationPopup());
        }

        /// <summary>
        /// The overlay's visibility and the spinner's running state are set from one flag so they
        /// always change together.
        /// </summary>
        private void ToggleLoadingState(bool isLoading)
        {
            loadingOverlay.IsVisible = isLoading;
            loadingSpinner.IsRunning = isLoading;
        }

        /// <summary>
        /// The start and end events work as a pair, so the overlay stays up until the photo control
        /// raises its end event.
        /// </summary>
        private void ProfilePhotoControl_OnStartUpdating(object sender, EventArgs e)
        {
            ToggleLoadingState(true);
        }

        private void ProfilePhotoControl_OnEndUpdating(object sender, EventArgs e)
        {
            ToggleLoadingState(false);
        }

        private async void OnUserNameTapped(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new UserNamePage());
        }

        protected override void OnAppearing()
        {
            // Bind the username label dynamically
            labelUserName.Text = App.localDataManager.user.UserName;
        }

        /**
         * Interface Implementation
         */
        public Task OnShow()
        {
            // Repeats the OnAppearing refresh so the name is also current when the tab host calls
            // OnShow.
            labelUserName.Text = App.localDataManager.user.UserName;
            return Task.CompletedTask;
        }

        public void OnHide()
        {
        }

        public Color PageColor()
        {
            // The indexer is used directly, so a missing SettingsPrimary resource raises an
            // exception instead of falling back to a default.
            return (Color)Xamarin.Forms.Application.Current.Resources["SettingsPrimary"];
        }

        protected override bool OnBackButtonPressed()
        {
            // The true returned below consumes the back press, so this page selects tab 0 instead
            // of popping or closing.
            MainTabbedPage.instance.SetCurrentTab(0);
            return true; // Prevent the default behavior
        }

    }
}
