/*
 * Lets the user pick daily core start and end times, seeded from and written back to the shared
 * user record in App.localDataManager. Saving persists the change only for existing users, then
 * leaves the page.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using obroza.Classes;
using obroza.Resources.Localization;

namespace obroza.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CoreHoursPage : ContentPage
    {
        public CoreHoursPage()
        {
            InitializeComponent();

            startTimePicker.Time = App.localDataManager.user.CoreStartTime;
            endTimePicker.Time = App.localDataManager.user.CoreEndTime;
        }


        /// <summary>
        /// When true, saving skips persistence and just pops the page; set it before Save is
        /// tapped.
        /// </summary>
        public bool NewUser { get; set; }


        void StartTime_Tapped(object sender, EventArgs e)
        {
            startTimePicker.Focus();
        }


        void EndTime_Tapped(object sender, EventArgs e)
        {
            endTimePicker.Focus();
        }


        async void saveButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                ToggleLoadingState(true);

                // The shared user object is updated before the save, so a failed save still leaves
                // these new times in memory.
                App.localDataManager.user.CoreStartTime = startTimePicker.Time;
                App.localDataManager.user.CoreEndTime = endTimePicker.Time;

                var successful = true;
                
                if (!NewUser)
                {
                    successful = await App.localDataManager.SaveUserChanges();
                }

                if (!successful)
                {
                    Utils.DisplayAlert(AppResources.SettingsCoreHoursError, AppResources.SettingsCoreHoursUnable2Save, AppResources.SettingsCoreHoursOk);
                    return;
                }

                await Navigation.PopAsync();
            }
            finally
            {
                // Runs on every exit, including the failure return and thrown exceptions, so the
                // overlay never stays stuck.
                ToggleLoadingState(false);
            }
        }


        private void ToggleLoadingState(bool isLoading)
        {
            loadingOverlay.IsVisible = isLoading;
            loadingSpinner.IsRunning = isLoading;
        }
    }
}
