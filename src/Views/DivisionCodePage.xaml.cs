/*
 * Runs the division-code registration step: the entered code is looked up through the app's local
 * data manager, and a hit pushes the division result page while a miss shows an alert. An overlay
 * and spinner mark the lookup as busy.
 */
using System;

using Microsoft.AppCenter.Analytics;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using obroza.Classes;
using obroza.Resources.Localization;

namespace obroza.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class DivisionCodePage : ContentPage
	{
        public DivisionCodePage()
        {
            InitializeComponent();
        }

        async void OnAlreadyHaveAccountButtonClicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new LoginPage());
        }

        async void OnNextButtonClickedAsync(object sender, EventArgs e)
        {
            ToggleLoadingState(true);

            // Trims and upper-cases the code, so " ab12 " becomes "AB12". Null text gives a null
            // code, which is passed to the lookup unchanged.
            string code = codeEntry.Text?.Trim().ToUpper();

            if (await App.localDataManager.FetchCompanyAndDivision(code))
            {
                await Navigation.PushAsync(new DivisionResultPage());
                // The overlay is hidden only after the push has completed.
                ToggleLoadingState(false);
            }
            else
            {
                ToggleLoadingState(false);
                Classes.Utils.DisplayAlert(null, AppResources.RegistrationStage1DivCodeEnterValidCode, AppResources.RegistrationStage1DivCodeOk);
            }
        }

        async void OnMoreInfoButtonClicked(object sender, EventArgs e)
        {
            // The link is picked from the config table by the app's current language code.
            await Navigation.PushAsync(new WebViewPage(Config.MoreInfoURLs[App.instance.LanguageCode], null, null));
        }

        void ToggleLoadingState(bool isLoading)
        {
            loadingOverlay.IsVisible = isLoading;
            loadingSpinner.IsRunning = isLoading;
        }

        void codeEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Whitespace-only text such as "  " trims to length 0, so the button stays disabled.
            nextButton.IsEnabled = codeEntry.Text.Trim().Length > 0;
        }
	}
}
