/*
 * Code-behind for an onboarding screen whose next button opens the goal selection page.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using obroza.Classes;
using System.Resources;

namespace obroza.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OnboardingPageTwo : ContentPage
    {
        public OnboardingPageTwo()
        {
            InitializeComponent();
        }

        async void OnNextButtonClickedAsync(object sender, System.EventArgs e)
        {
            // PushAsync needs this page inside a NavigationPage, and leaves it on the stack so
            // back returns here.
            await Navigation.PushAsync(new GoalSelectPage());
        }
    }
}
