/*
 * Lets a user request a password reset for an email address. The click handler strips whitespace
 * from the entry, checks the address format, asks the backend to send the reset, alerts the user
 * and returns to the previous page. A loading overlay stays visible while this runs.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using obroza.Resources.Localization;

namespace obroza.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PasswordResetPage : ContentPage
    {
        public PasswordResetPage()
        {
            InitializeComponent();
        }

        private async void OnResetPasswordButtonClicked(object sender, System.EventArgs e)
        {
            try
            {
                ToggleLoadingState(true);

                // The cleaned text is written back into the entry, so the user sees exactly the
                // value that was checked and sent.
                emailEntry.Text = Classes.Utils.RemoveWhiteSpace(emailEntry.Text);

                if (!string.IsNullOrEmpty(emailEntry.Text) && Classes.Utils.ValidEmailFormat(emailEntry.Text))
                {
                    await App.backendManager.ResetPasswordAsync(emailEntry.Text);

                    Classes.Utils.DisplayAlert(
                        AppResources.PasswordResetAlertSent,
                        AppResources.PasswordResetAlertSentToEmail,
                        AppResources.PasswordResetAlertOK
                        );

                    // After success the page is popped. The return skips the invalid-email alert,
                    // but the finally block still runs.
                    await Navigation.PopAsync();

                    return;
                }

                Classes.Utils.DisplayAlert(
                    AppResources.PasswordResetAlertInvalidEmail,
                    AppResources.PasswordResetAlertEntrerValidEmail,
                    AppResources.PasswordResetAlertOK
                    );
            }
            catch (System.Exception)
            {
                // Exceptions from the backend call or from navigation end up here.
                Classes.Utils.DisplayAlert(
                    AppResources.LogInAlertSomethingWentWrong,
                    AppResources.PasswordResetAlertInvalidEmail,
                    AppResources.PasswordResetAlertOK);
            }
            finally
            {
                // Runs on every path, so the overlay is hidden even after a failure or after the
                // page is popped.
                ToggleLoadingState(false);
            }
        }

        private void ToggleLoadingState(bool isLoading)
        {
            // One flag sets both the overlay and the spinner, so they switch on and off together.
            loadingOverlay.IsVisible = isLoading;
            loadingSpinner.IsRunning = isLoading;
        }
    }
}
