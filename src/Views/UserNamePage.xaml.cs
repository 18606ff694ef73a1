using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using obroza.Resources.Localization;

namespace obroza.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UserNamePage : ContentPage
    {   
        /// <summary>
        /// InitializeComponent has to run first, because it creates the named controls that
        /// PopulateEntries fills in.
        /// </summary>
        public UserNamePage()
        {
            InitializeComponent();
            PopulateEntries();
        }  
        
        private void PopulateEntries()
        {
            userNameEntry.Text  = App.localDataManager.user.UserName;
        }

        /// <summary>
        /// Validation runs first, so ApplyChanges only ever sees trimmed, non-empty text.
        /// </summary>
        private async void OnSaveButtonClicked(object sender, EventArgs e)
        {
            if (ValidateInput()) await ApplyChanges();
        }

        private async System.Threading.Tasks.Task ApplyChanges()
        {
            try
            {
                ToggleLoadingState(true);
                // The new name is written into the shared user object before SaveUserChanges is
                // called, so the save uses it.
                App.localDataManager.user.UserName = userNameEntry.Text;
                // If the save reports false, an alert is shown and the page stays open; only a
                // successful save pops back to the previous page.
                if (!(await App.localDataManager.SaveUserChanges())) 
                {
                    Classes.Utils.DisplayAlert(
                        AppResources.SettingsUserAlertError,
                        AppResources.SettingsUserAlertUnable2Save,
                        AppResources.SettingsUserAlertOk
                    );
                    return;
                }
                await Navigation.PopAsync();
            } finally 
            {
                // Runs on success, on failure and on exceptions, so the loading overlay never
                // stays on screen.
                ToggleLoadingState(false);
            }
        }

        private bool ValidateInput()
        {
            // The trimmed value is written back into the entry, so "  abc " is saved as "abc" and
            // text made only of spaces becomes empty and is rejected.
            userNameEntry.Text = userNameEntry.Text?.Trim();

            if (string.IsNullOrEmpty(userNameEntry.Text))
            {
                Classes.Utils.DisplayAlert(
                    AppResources.SettingsUserAlertInvalidUsername,
                    AppResources.SettingsUserAlertEnterValidUsername,
                    AppResources.SettingsUserAlertOk
                );
                return false;
            }
            return true;
        }
        private void ToggleLoadingState(bool isLoading)
        {
            loadingOverlay.IsVisible = isLoading;
            loadingSpinner.IsRunning = isLoading;
        }
    }
}
