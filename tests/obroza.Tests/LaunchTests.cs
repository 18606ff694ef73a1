/*
 * Launches the app through the AppTest harness, then checks the first screen and that logging in
 * an existing server user brings up the main tabs with that user loaded locally.
 */
using obroza.Views;
using Xamarin.Forms;

namespace obroza.Tests
{
    public class LaunchTests : AppTest
    {
        [Fact] // Job 1: first launch
        public void FirstLaunchShowsTheLanguagePageInsideANavigationPage()
        {
            Launch();

            var navigation = Assert.IsType<NavigationPage>(Phone.App.MainPage);
            Assert.IsType<LanguageSelectPage>(navigation.CurrentPage);
            // The screen text records that the splash page came before the language page.
            Assert.Contains("(SplashPage was shown)", Phone.Screen);
        }

        [Fact] // Job 7: log in
        public void LogInShowsTheMainTabsWithTheUsersData()
        {
            Launch();
            var user = NewUser("amy@login.example");

            LogIn("amy@login.example");

            Assert.IsType<MainTabbedPage>(Phone.App.MainPage);
            Assert.Equal(user.UserId, App.localDataManager.user.UserId);
        }
    }
}
