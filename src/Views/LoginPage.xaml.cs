/*
 * Runs the sign-in screen. Every edit to either entry normalises the text and enables the login
 * button only when both fields hold something. A login tap shows the loading overlay and repeats
 * the check with a format test and an alert. If that passes, it awaits the backend sign-in and
 * turns the returned status string into either a new root page or a localized alert. The other
 * buttons push the password-reset or registration pages.
 */
using obroza.Classes;
using obroza.Resources.Localization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Utils = obroza.Classes.Utils;

namespace obroza.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : ContentPage
    {
        public LoginPage()
        {
            InitializeComponent();
            // Fields start empty in the usual case, so the button normally begins disabled until
            // TextChanged re-evaluates it.
            loginButton.IsEnabled = ValidateInputNoAlert();
        }
        private async void OnForgotPasswordButtonClicked(object sender, System.EventArgs e)
        {
            await Navigation.PushAsync(new PasswordResetPage());
        }
        private async void OnRegisterButtonClickedAsync(object sender, System.EventArgs e)
        {
            await Navigation.PushAsync(new DivisionCodePage());
            // Removing the login page after the push means going back from the registration flow
            // does not land on this screen again.
            Navigation.RemovePage(this);
        }
        private async void OnLoginButtonClickedAsync(object sender, System.EventArgs e)
        {
            ToggleLoadingState(true);
            if (ValidateInput())
            {
                string response = await App.backendManager.SignInAsync(emailEntry.Text, passwordEntry.Text);
                HandleLoginResponse(response);
            }
            // Runs after both the failed-validation path and the awaited sign-in, so the overlay
            // is cleared either way.
            ToggleLoadingState(false);
        }
        private void HandleLoginResponse(string response)
        {
            switch (response)
            {
                case "SUCCESS":
                    // Replacing MainPage discards the whole navigation stack, so back cannot
                    // return to login after success.
                    App.instance.MainPage = new MainTabbedPage();
                    break;
                case "EMAIL_NOT_FOUND":
                    Utils.DisplayAlert(AppResources.LogInAlertOops, AppResources.LogInAlertSomethingWentWrong, AppResources.LogInAlertOK);
                    break;
                case "INCORRECT_PASSWORD":
                    Utils.DisplayAlert(AppResources.LogInAlertIncorrectPass, AppResources.LogInAlertPleaseEnsurePass, AppResources.LogInAlertOK);
                    break;
                case "REQUEST_TIMED_OUT":
                    Utils.DisplayAlert(AppResources.LogInAlertTimeOut, AppResources.LogInAlertCheckConnection, AppResources.LogInAlertOK);
                    break;
                case "SOMETHING_WENT_WRONG":
                    Utils.DisplayAlert(AppResources.LogInAlertOops, AppResources.LogInAlertSomethingWentWrong, AppResources.LogInAlertOK);
                    break;
                // Any status not listed above gets the same generic alert as EMAIL_NOT_FOUND and
                // SOMETHING_WENT_WRONG.
                default:
                    Utils.DisplayAlert(AppResources.LogInAlertOops, AppResources.LogInAlertSomethingWentWrong, AppResources.LogInAlertOK);
                    break;
            }
        }
        private bool ValidateInputNoAlert()
        {
            // Writes the cleaned text back into the entry, so the user sees the trimmed,
            // lower-cased email and the backend receives exactly that text.
            emailEntry.Text = Utils.RemoveWhiteSpace(emailEntry.Text)?.ToLower();
            passwordEntry.Text = Utils.RemoveWhiteSpace(passwordEntry.Text);
            if (string.IsNullOrEmpty(emailEntry.Text) || string.IsNullOrEmpty(passwordEntry.Text))
            {
                return false;
            }
            return true;
        }
        private bool ValidateInput()
        {
            emailEntry.Text = Utils.RemoveWhiteSpace(emailEntry.Text)?.ToLower();
            passwordEntry.Text = Utils.RemoveWhiteSpace(passwordEntry.Text);
            // Unlike ValidateInputNoAlert, this also rejects a badly formatted email.
            if (string.IsNullOrEmpty(emailEntry.Text) ||
                !Utils.ValidEmailFormat(emailEntry.Text) ||
                string.IsNullOrEmpty(passwordEntry.Text))
            {
                Utils.DisplayAlert(AppResources.LogInAlertInvalidEmailPass, AppResources.LogInAlertCheckEmailPass, AppResources.LogInAlertOK);
                // Puts the button back into a usable state so the user can correct the input and
                // retry.
                loginButton.IsEnabled = loginButton.IsVisible = true;
                loadingSpinner.IsVisible = false;
                return false;
            }
            return true;
        }
        private void Entry_TextChanged(object sender, TextChangedEventArgs e)
        {
            loginButton.IsEnabled = ValidateInputNoAlert();
        }
        private void ToggleLoadingState(bool isLoading)
        {
            loadingOverlay.IsVisible = isLoading;
            loadingSpinner.IsRunning = isLoading;
        }
    }
}
