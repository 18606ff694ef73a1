/*
 * Popup that confirms a logout: the back handler closes just this popup, while the logout handler
 * calls the app's LogOut and then clears the popup stack.
 */
using System;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms.Xaml;
using obroza.Resources.Localization;


namespace obroza.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LogoutConfirmationPopup : PopupPage
    {
        public LogoutConfirmationPopup()
        {
            InitializeComponent();
        }

        private async void backButton_Clicked(object sender, EventArgs e)
        {
            // Pops only the topmost popup, with animation.
            await PopupNavigation.Instance.PopAsync(true);
        }

        private async void logoutButton_Clicked(object sender, EventArgs e)
        {
            App.instance.LogOut();
            // PopAll rather than Pop, so any popups beneath this one are closed too.
            await PopupNavigation.Instance.PopAllAsync(true);
        }
    }
}
