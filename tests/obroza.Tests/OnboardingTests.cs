/*
 * Walks the onboarding screens through the AppTest harness: language, division code, registration,
 * goals and profile. Each test checks the page it reaches and what lands on the local user, the
 * fake server data or preferences. Invalid inputs are tried one per loop pass, and each alert is
 * dismissed with a back step before the next pass. The last tests call the email, height and
 * weight helpers directly with worked values.
 */
using obroza.Classes;
using obroza.Helpers;
using obroza.Views;
using Xamarin.Forms;
using Xamarin.Forms.FirebaseWrapper;
using Xamarin.Forms.FirebaseWrapper.Auth;

namespace obroza.Tests
{
    public class OnboardingTests : AppTest
    {
        [Fact] // Job 2: choose the language
        public void JapaneseIsSpokenOnTheNextPagesAndKeptAfterARelaunch()
        {
            Launch();

            // Choosing picker index 1 switches the following pages to Japanese, stores "ja" under
            // "Language Code" and keeps Japanese after a restart.
            On("pick", "languagePicker", "1");
            Assert.Contains("企業認証", Tap("nextButton"));

            Assert.Equal("ja", Xamarin.Essentials.Preferences.Get("Language Code", null));
            Assert.Contains("ようこそ！", Phone.Run("restart"));
        }

        [Fact] // Job 3: enter a division code
        public void AKnownCodeShowsTheDivisionAndAnUnknownOneTheAlert()
        {
            Launch();
            Tap("nextButton");

            // The surrounding spaces are accepted, so the code is trimmed before lookup. A
            // whitespace-only code keeps Next disabled instead of raising the alert.
            Type("codeEntry", " test01 ");
            Assert.Contains("You are registered to Initech Osaka", Tap("nextButton"));

            Phone.Run("back");
            Type("codeEntry", "   ");
            Assert.False(Find<Button>("nextButton").IsEnabled);
            Type("codeEntry", "NOPE99");
            Assert.Contains("Please enter a valid division code.", Tap("nextButton"));
        }

        [Fact] // Job 4: onboarding and registration
        public async Task RegistrationCreatesTheAccountAndTheServerUser()
        {
            var email = NewEmail();

            WalkToRegistration(email);

            Assert.IsType<OnboardingPageTwo>(Top);
            var user = Assert.Single(Server.Data.Users);
            Assert.Equal((email, "Amy", "Lee", 1), (user.EmailAddress, user.FirstName, user.LastName, user.DivisionId));
            Assert.Equal(App.localDataManager.user.FirebaseUid, user.FirebaseUid);
            // The test relies on this sign-in succeeding, which shows that the account exists with
            // the chosen password.
            await new FirebaseAuthProvider(new FirebaseConfig("")).SignInWithEmailAndPasswordAsync(email, "secret1");
        }

        [Fact]
        public async Task EachInvalidRegistrationGetsItsAlert()
        {
            var used = NewEmail();
            // Creating the account first makes the last case reach the "already in use" alert.
            await new FirebaseAuthProvider(new FirebaseConfig("")).CreateUserWithEmailAndPasswordAsync(used, "secret1");
            WalkToRegistration();

            // A blank name keeps Next disabled, so its alert cannot be reached.
            FillRegistration("  ", "Lee", used, "secret1", "secret1");
            Assert.False(Find<Button>("nextButton").IsEnabled);
            // "amy@reg" has no dot after the at sign. "abc12" is five characters long, one short
            // of the minimum.
            var cases = new[]
            {
                ("amy@reg", "secret1", "secret1", "Please enter a valid email address."),
                (NewEmail(), "secret1", "secret2", "Passwords must match and be at least 6 characters long."),
                (NewEmail(), "abc12", "abc12", "Passwords must match and be at least 6 characters long."),
                (used, "secret1", "secret1", "This email address is already in use."),
            };
            foreach (var (email, password, confirm, alert) in cases)
            {
                FillRegistration("Amy", "Lee", email, password, confirm);
                Assert.Contains(alert, Tap("nextButton"));
                Phone.Run("back");
            }

            // After all four alerts the page is still Registration, and nothing has reached the
            // server.
            Assert.IsType<RegistrationPage>(Top);
            Assert.Empty(Server.Data.Users);
        }

        [Fact] // Job 5: pick goals while registering
        public void GoalsActiveDaysAndCoreHoursLandOnTheLocalUser()
        {
            WalkToRegistration(NewEmail());
            On("tap", "button");

            // Core hours first: coming back from them resets the unsaved goals.
            On("tap", "(transparent)");
            On("time", "startTimePicker", "07:30");
            Tap("saveButton");
            // Defaults are Monday to Friday, as the profile test's "1111100" shows, so tapping the
            // sixth and seventh weekday buttons gives all seven days.
            var days = Find<StackLayout>("weekdayButtonStack").Children;
            Phone.Tap(days[5]);
            Phone.Tap(days[6]);
            On("pick", "goalPicker", "2");
            On("pick", "goalPicker", "3");
            On("tap", "\"+\"");
            On("tap", "\"-\"", last: true);
            Tap("nextButton");

            var user = App.localDataManager.user;
            Assert.IsType<OnboardingPageThree>(Top);
            Assert.Equal(("1111111", "6555554"), (user.ActiveDays, user.DailyGoals));
            Assert.Equal(new TimeSpan(7, 30, 0), user.CoreStartTime);
        }

        [Fact] // Job 6: create the profile
        public void TheProfileIsSavedOnTheServerAndTheTabsShow()
        {
            WalkToRegistration(NewEmail());
            On("tap", "button");
            Tap("nextButton");
            On("tap", "button");

            // The name is saved trimmed as "amylee". Switching to imperial shows 180 cm as 5 ft 11
            // in and 80 kg as 176.4 lb.
            Fill(("userNameEntry", " amylee "), ("heightEntryCentimeters", "180"), ("weightEntry", "80"));
            Tap("radioImperial");
            Assert.Equal(("5", "11", "176.4"), (Find<Entry>("heightEntryFeet").Text, Find<Entry>("heightEntryInches").Text, Find<Entry>("weightEntry").Text));
            Type("heightEntryInches", "10");
            // The height is saved from the edited 5 ft 10 in: 70 × 2.54 = 177.8 cm. The weight is
            // converted back from the shown 176.4 lb, giving 80.01 kg rather than the 80 typed.
            Tap("nextButton");

            Assert.IsType<MainTabbedPage>(Phone.App.MainPage);
            var user = Assert.Single(Server.Data.Users);
            Assert.Equal(("amylee", 2), (user.UserName, user.MeasurementSystemId));
            Assert.Equal(177.8, user.HeightCm, 0.01);
            Assert.Equal(80.01, user.WeightKg, 0.01);
            var history = Assert.Single(Server.Data.SettingsHistory);
            // Without any picks the saved history has the default weekdays and a goal of 3 each
            // day.
            Assert.Equal((user.UserId, "1111100", "3333333"), (history.UserId, history.ActiveDays, history.DailyGoal));
        }

        [Fact]
        public void EachInvalidProfileEntryGetsItsAlert()
        {
            WalkToRegistration(NewEmail());
            On("tap", "button");
            Tap("nextButton");
            On("tap", "button");

            var cases = new[]
            {
                ("  ", "180", "80", "Please enter a user name."),
                ("amy", "tall", "80", "Please enter a valid height."),
                ("amy", "180", "", "Please enter a valid weight."),
            };
            foreach (var (name, height, weight, alert) in cases)
            {
                Fill(("userNameEntry", name), ("heightEntryCentimeters", height), ("weightEntry", weight));
                Assert.Contains(alert, Tap("nextButton"));
                Phone.Run("back");
            }
            Tap("radioImperial");
            Type("heightEntryFeet", "");
            Assert.Contains("Please enter a valid height.", Tap("nextButton"));

            // The registered user's height stays 0, so no rejected entry reached the server.
            Assert.Equal(0f, Server.Data.Users.Single().HeightCm);
        }

        [Fact] // Job 10: read terms, privacy and more-info pages
        public void MoreInfoOpensTheAddressOfTheCurrentLanguage()
        {
            Launch();
            Tap("nextButton");

            On("tap", "Learn more");
            // Two back steps return to the language page, after which the link label is in
            // Japanese.
            Assert.Equal(Config.MoreInfoURLs["en"], ((UrlWebViewSource)Find<WebView>("webView").Source).Url);
            Phone.Run("back");
            Phone.Run("back");
            On("pick", "languagePicker", "1");
            Tap("nextButton");
            On("tap", "詳しく見る");

            Assert.Equal(Config.MoreInfoURLs["ja"], ((UrlWebViewSource)Find<WebView>("webView").Source).Url);
        }

        /// <summary>
        /// The cases reject a one-letter top-level domain, a host without a dot, leading or doubled
        /// dots, hyphens at a label's edge, spaces, null and empty input.
        /// </summary>
        [Theory]
        [InlineData("first.last+tag@mail-1.example.com", true)]
        [InlineData(null, false)]
        [InlineData("", false)]
        [InlineData("amy@example.c", false)]
        [InlineData("amy@localhost", false)]
        [InlineData(".amy@example.com", false)]
        [InlineData("a..my@example.com", false)]
        [InlineData("amy@-example.com", false)]
        [InlineData("amy@example-.com", false)]
        [InlineData("amy lee@example.com", false)]
        public void EmailFormatFollowsItsRegexAndTldCheck(string email, bool valid)
        {
            Assert.Equal(valid, Utils.ValidEmailFormat(email));
        }

        [Theory]
        [InlineData(180.0, 5, 11)]
        [InlineData(182.6, 6, 0)]
        public void CentimetersConvertToWholeFeetAndInchesAndBack(double cm, int feet, int inches)
        {
            // 180 cm is 70.87 in, which rounds to 5 ft 11 in. 182.6 cm is 71.89 in, which rounds
            // to 72 and carries to 6 ft 0 in.
            MeasurementHelper.CentimetersToFeetInches(cm, out int ft, out int @in);

            Assert.Equal((feet, inches), (ft, @in));
            // 1.27 cm is half an inch, the most that rounding to whole inches can shift the value.
            Assert.InRange(MeasurementHelper.FeetInchesToCentimeters(ft, @in), cm - 1.27, cm + 1.27);
        }

        [Fact]
        public void KilogramsAndPoundsConvertBothWays()
        {
            // 150 lb × 0.4536 ≈ 68.04 kg, and 100 kg ÷ 0.4536 ≈ 220.46 lb, each checked to two
            // decimals.
            Assert.Equal(68.04, MeasurementHelper.PoundsToKilograms(150), 2);
            Assert.Equal(220.46, MeasurementHelper.KilogramsToPounds(100), 2);
        }
    }
}
