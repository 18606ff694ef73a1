/*
 * Drives the app on a simulated phone through the account jobs: failed log-ins, password reset,
 * relaunch while signed in, editing the name, details and notification choice, profile photos and
 * logging out. Each test sets up its user and screen through Launch, NewUser or SignedIn. It then
 * sends text commands with Phone.Run and the Tap, Type and On helpers. The text Tap returns is
 * searched for the expected alert, and "back" dismisses that alert before the next step. Outcomes
 * are checked on the screen, in Preferences and in Server.Data, which is always read under its
 * lock.
 */
using obroza.Views;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace obroza.Tests
{
    public class AccountTests : AppTest
    {
        /// <summary>
        /// Fixed image bytes used as the photo; uploads are checked by comparing the server's or
        /// the local file's bytes with these.
        /// </summary>
        static readonly byte[] Png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNk+M9QDwADhgGAWjR9awAAAABJRU5ErkJggg==");

        /// <summary>
        /// Single throws unless exactly one user has this id, so a missing or duplicated user fails
        /// the test here.
        /// </summary>
        Backend.Model.User OnServer(int userId)
        {
            lock (Server.Data)
                return Server.Data.Users.Single(u => u.UserId == userId);
        }

        /// <summary>
        /// Only valid while MainPage is a NavigationPage; once the tabs are the main page the cast
        /// throws, which is why the relaunch test checks Phone.App.MainPage directly.
        /// </summary>
        Page Current => ((NavigationPage)Phone.App.MainPage).CurrentPage;

        /// <summary>
        /// Writes the image to one fixed temp path and tells the phone that the next photo is that
        /// file. It then opens the photo menu through the transparent button and picks the named
        /// option, returning the phone's text.
        /// </summary>
        string Photo(string option)
        {
            var path = Path.Combine(Path.GetTempPath(), "obroza-account-photo.png");
            File.WriteAllBytes(path, Png);
            Phone.Run("photo " + path);
            On("tap", "[1] button (transparent)");
            return Phone.Run("choose " + option);
        }

        [Fact] // Job 7: log in (the error paths)
        public void EachFailedLogInGetsItsAlert()
        {
            Launch();
            var user = NewUser(NewEmail());
            ToLogInPage();
            var cases = new[]
            {
                (user.EmailAddress, "wrong11", "Please make sure your password is correct."),
                ("nobody@fail.example", "secret1", "Something went wrong. Please try again."),
                ("amy@fail", "secret1", "Please check your email address and password."),
            };
            // Each case expects its own alert: a known address with a wrong password, an unknown
            // address, and an address with no dot in its domain.
            foreach (var (email, password, alert) in cases)
            {
                Type("emailEntry", email);
                Type("passwordEntry", password);
                Assert.Contains(alert, Tap("loginButton"));
                // Dismisses the alert so that the next case types into the log-in page again.
                Phone.Run("back");
            }

            Assert.IsType<LoginPage>(Current);
            Assert.False(Preferences.Get("Logged In", false));
        }

        [Fact] // Job 8: reset the password
        public void AResetForAKnownAddressIsSentAndGoesBack()
        {
            Launch();
            var user = NewUser(NewEmail());
            ToLogInPage();
            Tap("forgotPasswordButton");

            Type("emailEntry", $" {user.EmailAddress} ");

            Assert.Contains("We have sent a password reset link to your email address.", Tap("resetPasswordButton"));
            Assert.IsType<LoginPage>(Current);
        }

        [Fact]
        public void ABadlyFormedOrUnknownAddressGetsItsAlert()
        {
            Launch();
            ToLogInPage();
            Tap("forgotPasswordButton");

            // The badly formed address and the unknown one must give different alerts; the unknown
            // one is refused by the sign-in service's lookup.
            foreach (var (email, alert) in new[] { ("amy@reset", "Please enter a valid email address."), ("nobody@reset.example", "Invalid email address") })
            {
                Type("emailEntry", email);
                Assert.Contains(alert, Tap("resetPasswordButton"));
                Phone.Run("back");
            }

            Assert.IsType<PasswordResetPage>(Current);
        }

        [Fact] // Job 9: signed-in relaunch
        public void ARelaunchGoesStraightToTheTabs()
        {
            var user = SignedIn();

            Phone.Run("restart");

            // After a relaunch the tabs are the main page itself, not a page inside a
            // NavigationPage.
            Assert.IsType<MainTabbedPage>(Phone.App.MainPage);
            Assert.Equal(user.UserId, App.localDataManager.user.UserId);
        }

        [Fact]
        public void ARelaunchForAUserTheServerNoLongerKnowsLogsOut()
        {
            var user = SignedIn();
            // Removing the user on the server only; the phone still has "Logged In" set when it
            // restarts.
            lock (Server.Data)
                Server.Data.Users.RemoveAll(u => u.UserId == user.UserId);

            Phone.Run("restart");

            Assert.IsType<LanguageSelectPage>(Current);
            Assert.False(Preferences.Get("Logged In", false));
        }

        [Fact] // Job 17: edit the user name
        public void ANewUserNameIsSavedAndShownInSettings()
        {
            var user = SignedIn();
            Phone.Run("tab 5");
            Tap("labelUserName");

            // The surrounding spaces must be dropped both in the label and on the server.
            Type("userNameEntry", "  Bo  ");
            Tap("saveButton");

            Assert.Contains("labelUserName \"Bo\"", Phone.Screen);
            Assert.Equal("Bo", OnServer(user.UserId).UserName);
        }

        [Fact]
        public void ABlankUserNameGetsTheAlert()
        {
            var user = SignedIn();
            Phone.Run("tab 5");
            Tap("labelUserName");

            Type("userNameEntry", "   ");

            Assert.Contains("Please enter a user name.", Tap("saveButton"));
            // The signed-in user starts with the name Amy, so an unchanged name proves nothing was
            // saved.
            Assert.Equal("Amy", OnServer(user.UserId).UserName);
        }

        [Fact] // Job 18: edit user details
        public void NewDetailsAreSavedAndANewLanguageRebuildsTheTabs()
        {
            var user = SignedIn();
            var tabs = Phone.App.MainPage;
            Phone.Run("tab 5");
            Tap("userDetailsButton");

            Type("firstNameEntry", " Bea ");
            Type("lastNameEntry", "Kim");
            Tap("radioImperial");
            // The metric values 170 cm and 60 kg shown in imperial: 170 / 2.54 = 66.9 in, which is
            // 5 ft 7 in after rounding, and 60 × 2.2046 = 132.3 lb.
            Assert.Equal(("5", "7", "132.3"), (Find<Entry>("heightEntryFeet").Text, Find<Entry>("heightEntryInches").Text, Find<Entry>("weightEntry").Text));
            Type("heightEntryFeet", "6");
            Type("heightEntryInches", "0");
            Type("weightEntry", "150");
            On("pick", "languagePicker", "1");
            Tap("saveButton");

            var saved = OnServer(user.UserId);
            Assert.Equal(("Bea", "Kim", user.EmailAddress, 2, 2), (saved.FirstName, saved.LastName, saved.EmailAddress, saved.MeasurementSystemId, saved.LanguageId));
            // 6 ft 0 in is 72 in, and 72 × 2.54 = 182.88 cm; 150 lb × 0.4536 = 68.04 kg.
            Assert.Equal(182.88, saved.HeightCm, 0.01);
            Assert.Equal(68.04, saved.WeightKg, 0.01);
            // A new language must replace the tab page, and the new tab titles are in the chosen
            // language.
            Assert.NotSame(tabs, Phone.App.MainPage);
            Assert.Contains("5 設定", Phone.Screen);
            Assert.Equal("ja", Preferences.Get("Language Code", null));
        }

        [Fact]
        public void SwitchingUnitsBackAndForthKeepsHeightAndWeight()
        {
            var user = SignedIn();
            Phone.Run("tab 5");
            Tap("userDetailsButton");

            Tap("radioImperial");
            Tap("radioMetric");
            Tap("saveButton");

            Assert.IsType<SettingsPage>(Top);
            var saved = OnServer(user.UserId);
            // Exact values are expected. Converting back from the rounded imperial fields would
            // drift, for example 5 ft 7 in is 170.18 cm.
            Assert.Equal((170f, 60f, 1), (saved.HeightCm, saved.WeightKg, saved.MeasurementSystemId));
        }

        [Fact]
        public void EachInvalidDetailGetsItsAlert()
        {
            var user = SignedIn();
            Phone.Run("tab 5");
            Tap("userDetailsButton");
            Type("firstNameEntry", " ");
            Type("lastNameEntry", "");
            Type("heightEntryCentimeters", "tall");
            Type("weightEntry", "x");
            // Order matters: each save reports only the first invalid field, and fixing that field
            // after dismissing the alert moves the next save on to the next field.
            foreach (var (fix, text, alert) in new[]
            {
                ("firstNameEntry", "Bea", "Please enter your first name."),
                ("lastNameEntry", "Lee", "Please enter your last name."),
                ("heightEntryCentimeters", "170", "Please enter a valid height."),
                ("weightEntry", "60", "Please enter a valid weight."),
            })
            {
                Assert.Contains(alert, Tap("saveButton"));
                Phone.Run("back");
                Type(fix, text);
            }
            Tap("radioImperial");
            Type("heightEntryInches", "");
            // In imperial an empty inches field also counts as an invalid height, even with valid
            // feet.
            Assert.Contains("Please enter a valid height.", Tap("saveButton"));

            // None of the failed saves may reach the server: the first name and the metric system
            // (1) are unchanged.
            Assert.Equal(("Amy", 1), (OnServer(user.UserId).FirstName, OnServer(user.UserId).MeasurementSystemId));
        }

        [Fact] // Job 20: notifications switch
        public void TheNotificationChoiceIsKept()
        {
            SignedIn();
            Assert.True(Preferences.Get("AllowNotifications", false));
            Phone.Run("tab 5");
            Tap("notificationsButton");

            Tap("toggleSwitch");

            // The default here is true, so a false result means false was actually stored.
            Assert.False(Preferences.Get("AllowNotifications", true));
            // Preferences keep their values in memory across the restart, so the choice must be
            // read back by the relaunched app and shown on the switch.
            Phone.Run("restart");
            Assert.False(((App)Phone.App).GetNotificationPreference());
            Phone.Run("tab 5");
            Tap("notificationsButton");
            Assert.False(Find<Switch>("toggleSwitch").IsToggled);
        }

        [Fact] // Job 21: profile photo
        public void APhotoFromSettingsIsUploadedAndRemoved()
        {
            var user = SignedIn();
            Phone.Run("tab 5");

            Photo("Choose from library");

            lock (Server.Data)
                Assert.Equal(Png, Server.Data.Pictures[user.UserId]);
            Assert.NotNull(OnServer(user.UserId).PictureUrl);
            Photo("Remove current picture");
            lock (Server.Data)
                Assert.False(Server.Data.Pictures.ContainsKey(user.UserId));
            Assert.Null(OnServer(user.UserId).PictureUrl);
            // Removing the picture also has to delete the local copy, not only the server's copy.
            Assert.False(File.Exists(App.localDataManager.ProfilePhotoFilename));
        }

        [Fact]
        public void AFirstPhotoUploadedInSettingsIsShown()
        {
            SignedIn();
            Phone.Run("tab 5");

            Photo("Take photo");

            var shown = App.localDataManager.ProfilePhotoFilename;
            // The image control must show the local copy of the uploaded photo.
            Assert.Contains("profileImage File: " + shown, Phone.Screen);
            Assert.True(File.Exists(shown), "the uploaded photo is not shown");
            Assert.Equal(Png, File.ReadAllBytes(shown));
        }

        [Fact]
        public void AProfilePhotoTakenWhileRegisteringStaysLocalUntilTheProfileIsCreated()
        {
            WalkToRegistration(NewEmail());
            On("tap", "button");
            Tap("nextButton");
            On("tap", "button");

            Photo("Take photo");

            Assert.IsType<CreateProfilePage>(Current);
            Assert.Equal(Png, File.ReadAllBytes(App.localDataManager.ProfilePhotoFilename));
            // Until the profile exists there is no user to attach a picture to, so nothing may be
            // uploaded yet.
            lock (Server.Data)
                Assert.Empty(Server.Data.Pictures);
            Type("userNameEntry", "amy");
            Type("heightEntryCentimeters", "170");
            Type("weightEntry", "60");
            Tap("nextButton");
            lock (Server.Data)
                Assert.Equal(Png, Server.Data.Pictures[Server.Data.Users.Single().UserId]);
        }

        [Fact] // Job 22: log out
        public void LoggingOutReturnsToTheLanguagePageWithAFreshDataManager()
        {
            SignedIn();
            var manager = App.localDataManager;
            Phone.Run("tab 5");
            Tap("logOutButton");
            // The first log-out is cancelled, and the tabs must stay.
            Tap("backButton");
            Assert.IsType<MainTabbedPage>(Phone.App.MainPage);
            Tap("logOutButton");

            Assert.IsType<LogoutConfirmationPopup>(Top);
            Tap("logoutButton");

            Assert.IsType<LanguageSelectPage>(Current);
            Assert.NotSame(manager, App.localDataManager);
            // The fresh manager has no user loaded, so its user id is 0.
            Assert.Equal(0, App.localDataManager.user.UserId);
            Assert.False(Preferences.Get("Logged In", false));
        }
    }
}
