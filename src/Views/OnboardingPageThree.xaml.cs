/*
 * Shows a XAML-built onboarding page whose click handler pushes a new CreateProfilePage onto the
 * navigation stack.
 */
using obroza.Classes;
using obroza.Resources.Localization;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace obroza.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OnboardingPageThree : ContentPage
    {
        public OnboardingPageThree()
        {
            InitializeComponent();
        }

        private async void OnNextButtonClickedAsync(object sender, EventArgs e)
        {
            // Pushing keeps this page beneath the new one, so going back returns here.
            await Navigation.PushAsync(new CreateProfilePage());
        }
    }
}
