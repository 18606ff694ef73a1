/*
 * Code-behind for a page built from its compiled XAML, whose close button dismisses it as a modal.
 */
using obroza.Classes;
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace obroza.Views.Challenges
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TeamMembersPage : ContentPage
    {
        public TeamMembersPage()
        {
            InitializeComponent();

        }

        void closeButton_Clicked(System.Object sender, System.EventArgs e)
        {
            // Pops whatever modal page is topmost on the main page's navigation stack.
            Application.Current.MainPage.Navigation.PopModalAsync();
        }
    }
}
