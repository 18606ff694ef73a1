/*
 * Runs the registration form: it keeps the next button enabled only while the fields look filled,
 * checks them fully when tapped, stores the names and email on the local user and asks the backend
 * to create a login. The backend's string reply is turned into a localized alert or, on success,
 * into navigation to the onboarding page. That page replaces the whole navigation stack. A
 * translucent overlay with a spinner is shown for the duration of the request. Separate buttons
 * open the terms, privacy and login pages.
 */
using System;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using obroza.Classes;
using obroza.Resources.Localization;

namespace obroza.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RegistrationPage : ContentPage
    {
        public RegistrationPage()
        {
            // The entries referenced below exist only after the XAML is loaded, so the initial
            // button state must be computed afterwards.
            InitializeComponent();

            nextButton.IsEnabled = ValidInputNoAlert();
        }

        async void OnTosButtonClicked(object sender, EventArgs e)
        {
            // The URL is picked from a table keyed by the app's current language code.
            await Navigation.PushAsync(new WebViewPage(Config.TermsOfServiceURLs[App.instance.LanguageCode], null, null));
        }

        async void OnPpButtonClicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new WebViewPage(Config.PrivacyURLs[App.instance.LanguageCode], null, null));
        }

        /// <summary>
        /// Validation runs before any data is written, so invalid input leaves the local user
        /// untouched and only produces an alert.
        /// </summary>
        async void OnNextButtonClickedAsync(object sender, EventArgs e)
        {
            //User tapped registration button.
            ToggleLoadingState(true); //show progress indicator.

            if (ValidInput())
            {
                App.localDataManager.user.FirstName = firstNameEntry.Text;
                App.localDataManager.user.LastName = lastNameEntry.Text;
                // The email address doubles as the user name.
                App.localDataManager.user.EmailAddress = emailEntry.Text;
                App.localDataManager.user.UserName = emailEntry.Text;

                // The reply is a status string rather than an exception, and is interpreted by
                // HandleCreateNewLoginResponse.
                var response = await App.backendManager.CreateNewLoginAsync(emailEntry.Text, passwordEntry.Text);

                // This async void call is not awaited, so the overlay below is hidden as soon as
                // the handler yields, not after navigation finishes.
                HandleCreateNewLoginResponse(response);
            }

            ToggleLoadingState(false);//hide progress indicator.
        }

        void ToggleLoadingState(bool isLoading)
        {
            loadingOverlay.IsVisible = isLoading;
            loadingSpinner.IsRunning = isLoading;
        }


        /// <summary>
        /// Checks fields in order and alerts only for the first failure. Names and email are
        /// trimmed and written back, so "  Ann " is stored as "Ann".
        /// </summary>
        bool ValidInput()
        {
            firstNameEntry.Text = firstNameEntry.Text?.Trim();
            lastNameEntry.Text = lastNameEntry.Text?.Trim();
            emailEntry.Text = emailEntry.Text?.Trim();

            if (string.IsNullOrEmpty(firstNameEntry.Text))
            {
                Utils.DisplayAlert(AppResources.RegistrationStage2RegistrationAlertInvalidName, AppResources.RegistrationStage2RegistrationAlertEnterValidName, AppResources.RegistrationStage2RegistrationAlertOk);
                return false;
            }
            else if (string.IsNullOrEmpty(lastNameEntry.Text))
            {
                Utils.DisplayAlert(AppResources.RegistrationStage2RegistrationAlertInvalidLast, AppResources.RegistrationStage2RegistrationAlertEnterValidLast, AppResources.RegistrationStage2RegistrationAlertOk);
                return false;
            }
            else if (string.IsNullOrEmpty(emailEntry.Text) || !Utils.ValidEmailFormat(emailEntry.Text))
            {
                Utils.DisplayAlert(AppResources.RegistrationStage2RegistrationAlertInvalidEmail, AppResources.RegistrationStage2RegistrationAlertEnterValidEmail, AppResources.RegistrationStage2RegistrationAlertOk);
                return false;
            }
            else if (string.IsNullOrEmpty(passwordEntry.Text) || string.IsNullOrEmpty(confirmPasswordEntry.Text) || !(passwordEntry.Text == confirmPasswordEntry.Text) || !(passwordEntry.Text.Length >= 6))
            {
                // Passwords are not trimmed and must match and be at least 6 characters. "abc12"
                // fails, while "abc 12" passes if repeated exactly.
                Utils.DisplayAlert(AppResources.RegistrationStage2RegistrationAlertInvaildPass, AppResources.RegistrationStage2RegistrationAlertEnterValidPass, AppResources.RegistrationStage2RegistrationAlertOk);
                return false;
            }

            return true;
        }

        /// <summary>
        /// A lighter, silent check for enabling the button. Whitespace-only names or email count as
        /// empty, matching what trimming would yield, but email format and password length and
        /// match are left to ValidInput.
        /// </summary>
        bool ValidInputNoAlert()
        {
            if (string.IsNullOrWhiteSpace(firstNameEntry.Text))
            {
                return false;
            }
            else if (string.IsNullOrWhiteSpace(lastNameEntry.Text))
            {
                return false;
            }
            else if (string.IsNullOrWhiteSpace(emailEntry.Text))
            {
                return false;
            }
            else if (string.IsNullOrEmpty(passwordEntry.Text) || string.IsNullOrEmpty(confirmPasswordEntry.Text))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Maps each known backend status to an alert. SUCCESS is the only case that navigates.
        /// </summary>
        async void HandleCreateNewLoginResponse(string response)
        {
            switch (response) {
                case "SUCCESS":
                    await OnCreateNewLoginSuccess();
                    break;
                case "SOMETHING_WENT_WRONG":
                    Utils.DisplayAlert(AppResources.RegistrationStage2RegistrationAlertOops, AppResources.RegistrationStage2RegistrationAlertSomethingWentWrong, AppResources.RegistrationStage2RegistrationAlertOk);
                    break;
                case "EMAIL_IN_USE":
                    Utils.DisplayAlert(AppResources.RegistrationStage2RegistrationAlertEmailInUse, AppResources.RegistrationStage2RegistrationAlertEmailAlreadyBeingUsed, AppResources.RegistrationStage2RegistrationAlertOk);
                    break;
                case "WEAK_PASSWORD":
                    Utils.DisplayAlert(AppResources.RegistrationStage2RegistrationAlertPassNotStrongEnough, AppResources.RegistrationStage2RegistrationAlertPassMoreThan6, AppResources.RegistrationStage2RegistrationAlertOk);
                    break;
                case "REQUEST_TIMED_OUT":
                    Utils.DisplayAlert(AppResources.RegistrationStage2RegistrationAlertTimeOut, AppResources.RegistrationStage2RegistrationAlertCheckInternet, AppResources.RegistrationStage2RegistrationAlertOk);
                    break;
                default:
                    // Unknown statuses fall back to the same generic message as
                    // SOMETHING_WENT_WRONG.
                    Utils.DisplayAlert(AppResources.RegistrationStage2RegistrationAlertOops, AppResources.RegistrationStage2RegistrationAlertSomethingWentWrong, AppResources.RegistrationStage2RegistrationAlertOk);
                    break;
            }
        }

        async Task<bool> OnCreateNewLoginSuccess()
        {
            await ReplaceRoot(new OnboardingPageTwo());
            return true;
        }

        /// <summary>
        /// Inserting the page before the current root and then popping to root leaves the new page
        /// as the only page, so back cannot return to registration. It needs a non-empty stack.
        /// </summary>
        async Task ReplaceRoot(Xamarin.Forms.Page page)
        {
            Xamarin.Forms.Page first = Navigation.NavigationStack[0];
            Navigation.InsertPageBefore(page, first);
            await Navigation.PopToRootAsync(false);
        }

        void Entry_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Rechecked on each text change so the button tracks the fields live.
            nextButton.IsEnabled = ValidInputNoAlert();
        }

        async void OnAlreadyHaveAccountButtonClicked(object sender, System.EventArgs e)
        {
            // Pushed on top, so back returns to this form.
            await Navigation.PushAsync(new LoginPage());
        }
    }
}
