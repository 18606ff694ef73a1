/*
 * Compiled XAML onboarding page whose click handler pushes a new registration page onto the
 * navigation stack.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace obroza.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OnboardingPageOne : ContentPage
    {
        public OnboardingPageOne()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Async void matches the event-handler signature; each click creates a fresh
        /// RegistrationPage.
        /// </summary>
        private async void OnNextButtonClickedAsync(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new RegistrationPage());
        }
    }
}
