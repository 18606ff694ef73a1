/*
 * Picks the app's first real screen when the splash appears: a stored "Logged In" flag leads to
 * backend session verification, then the tabbed main page or a logout; without the flag, language
 * selection opens inside a navigation page.
 */
using System;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace obroza.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SplashPage : ContentPage
    {
        public SplashPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {

            base.OnAppearing();

            AttemptSkipLogin();
        }

        /// <summary>
        /// OnAppearing calls this async void method without awaiting it, so it handles its own
        /// failures.
        /// </summary>
        async void AttemptSkipLogin()
        {
            if (Preferences.Get("Logged In", false))
            {
                try
                {
                    if (await App.backendManager.VerifyLoggedInAsync())
                        App.Current.MainPage = new MainTabbedPage();
                    else
                        App.instance.LogOut();
                }
                catch (Exception)
                {
                    // A verification call that throws is treated the same as one that reports the
                    // user is not logged in.
                    App.instance.LogOut();
                }
            }
            else
            {
                App.Current.MainPage = new NavigationPage(new LanguageSelectPage());
            }
        }
    }
}
