/*
 * Shows the company and division the user is registered to, then lets them go on to onboarding or
 * to login; each button pushes a new page onto the navigation stack.
 */
using System;
using obroza.Resources.Localization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace obroza.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DivisionResultPage : ContentPage
    {
        public DivisionResultPage()
        {
            InitializeComponent();
            
            // Company and division are read once, at construction, so App.localDataManager must
            // already hold both before this page is created; later changes don't update the label.
            divisionResultLabel.Text = string.Format(AppResources.RegistrationStage1DivResultRegisteredTo,
                App.localDataManager.company.CompanyName,
                App.localDataManager.division.DivisionName);
        }

        private async void OnNextButtonClickedAsync(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new OnboardingPageOne());
        }

        private async void OnAlreadyHaveAccountButtonClicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new LoginPage());
        }
    }
}
