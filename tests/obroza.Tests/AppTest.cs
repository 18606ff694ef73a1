using System.Text.Json.Nodes;
using Backend;
using PhoneHost;
using Xamarin.Forms;
using Xamarin.Forms.FirebaseWrapper;
using Xamarin.Forms.FirebaseWrapper.Auth;

// The app keeps static state (App.instance, the managers, preferences): one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace obroza.Tests
{
    /// <summary>
    /// Starts the REST server stand-in on a free loopback port with data the test makes, launches
    /// the app on the phone host, and drives it by x:Name or by the text of a numbered target.
    /// </summary>
    public abstract class AppTest : IDisposable
    {
        protected BackendServer Server;
        protected Phone Phone;

        /// <summary>A country, a company, division TEST01, the three session types, the
        /// participant and challenge types; tests add challenges, offers, teams and users.</summary>
        protected static JsonObject Seed() => JsonNode.Parse("""
        {
          "Countries": [ { "CountryId": 1, "CountryName": "Japan" } ],
          "Companies": [ { "CompanyId": 1, "CompanyName": "Initech", "CountryId": 1 } ],
          "Divisions": [ { "DivisionId": 1, "DivisionCode": "TEST01", "CompanyId": 1, "DivisionName": "Osaka" } ],
          "SessionTypes": [
            { "SessionTypeId": 1, "SessionTypeName": "Energize", "TimeSeconds": 180, "Theme": 1 },
            { "SessionTypeId": 2, "SessionTypeName": "Relax", "TimeSeconds": 240, "Theme": 0 },
            { "SessionTypeId": 3, "SessionTypeName": "Stretch", "TimeSeconds": 300, "Theme": 2 } ],
          "ParticipantTypes": [ { "ParticipantTypeId": 1, "ParticipantTypeName": "user" }, { "ParticipantTypeId": 2, "ParticipantTypeName": "team" } ],
          "ChallengeTypes": [
            { "ChallengeTypeId": 1, "ChallengeTypeName": "Individual", "ParticipantTypeId": 1, "PointsPerObjective": 10 },
            { "ChallengeTypeId": 2, "ChallengeTypeName": "Team", "ParticipantTypeId": 2, "PointsPerObjective": 10 } ],
          "Challenges": [], "Offers": [], "Teams": [], "Users": [], "Participants": [], "Sessions": []
        }
        """).AsObject();

        /// <summary>Starts the server with the seed and the app, which shows the language page.</summary>
        protected void Launch(JsonObject seed = null)
        {
            Xamarin.Essentials.Preferences.Clear();
            Server = BackendServer.StartAsync("http://127.0.0.1:0/", (seed ?? Seed()).ToJsonString()).GetAwaiter().GetResult();
            Phone = Phone.Start(Server.Url);
        }

        public void Dispose()
        {
            Phone?.Stop();
            Server?.StopAsync().GetAwaiter().GetResult();
        }

        protected T Find<T>(string name) where T : Element => Phone.Find<T>(name) ?? throw new Xunit.Sdk.XunitException($"no {name} on\n{Phone.Screen}");

        protected string Tap(string name) => Phone.Tap(Find<Element>(name));

        protected string Type(string name, string text) => Phone.Type(Find<Element>(name), text);

        /// <summary>Runs a host command on the first (or last) numbered target, list items and
        /// nested cells included, whose line holds text.</summary>
        protected string On(string command, string text, string argument = null, bool last = false)
        {
            var lines = Phone.Screen.Split('\n').Select(l => l.Trim()).Where(l => l.StartsWith("[") && l.Contains(text));
            var line = (last ? lines.LastOrDefault() : lines.FirstOrDefault())
                ?? throw new Xunit.Sdk.XunitException($"no target \"{text}\" on\n{Phone.Screen}");
            return Phone.Run($"{command} {line.Substring(1, line.IndexOf(']') - 1)} {argument}");
        }

        protected Page Top => Phone.LastScreen.Surface;

        /// <summary>An account on the sign-in stand-in and its user on the server, with a settings
        /// history from a week ago, so that the goals hold from then on.</summary>
        protected Backend.Model.User NewUser(string email, string password = "secret1", string activeDays = "1111111", string dailyGoals = "3333333")
        {
            var link = new FirebaseAuthProvider(new FirebaseConfig("")).CreateUserWithEmailAndPasswordAsync(email, password).GetAwaiter().GetResult();
            lock (Server.Data)
            {
                var user = new Backend.Model.User
                {
                    UserId = Server.Data.Users.Select(u => u.UserId).DefaultIfEmpty().Max() + 1,
                    EmailAddress = email, UserName = "Amy", FirstName = "Amy", LastName = "Lee", HeightCm = 170, WeightKg = 60,
                    DivisionId = 1, FirebaseUid = link.User.LocalId, ActiveDays = activeDays, DailyGoals = dailyGoals
                };
                Server.Data.Users.Add(user);
                Server.Data.SettingsHistory.Add(new Backend.Model.ActivitySettingsHistory { UserId = user.UserId, DateAndTime = DateTime.Today.AddDays(-7), ActiveDays = activeDays, DailyGoal = dailyGoals });
                return user;
            }
        }

        /// <summary>From the language page through the division code page to the login page.</summary>
        protected string ToLogInPage()
        {
            Tap("nextButton");
            return On("tap", "Already have an account");
        }

        /// <summary>Logs in through the language, division code and login pages.</summary>
        protected string LogIn(string email, string password = "secret1")
        {
            ToLogInPage();
            Type("emailEntry", email);
            Type("passwordEntry", password);
            return Tap("loginButton");
        }

        protected static string NewEmail() => Guid.NewGuid().ToString("N") + "@test.example";

        /// <summary>Language, division code and onboarding to the registration page; with an e-mail,
        /// registers too.</summary>
        protected string WalkToRegistration(string email = null)
        {
            Launch();
            On("pick", "languagePicker", "0");
            Tap("nextButton");
            Type("codeEntry", "TEST01");
            Tap("nextButton");
            Tap("nextButton");
            On("tap", "button");
            if (email == null)
                return Phone.Screen;
            FillRegistration("Amy", "Lee", email, "secret1", "secret1");
            return Tap("nextButton");
        }

        protected void FillRegistration(string first, string last, string email, string password, string confirm) =>
            Fill(("firstNameEntry", first), ("lastNameEntry", last), ("emailEntry", email), ("passwordEntry", password), ("confirmPasswordEntry", confirm));

        /// <summary>Types into several entries as the keyboard does, then waits for idle once.</summary>
        protected void Fill(params (string name, string text)[] fields)
        {
            var entries = fields.Select(f => (entry: Find<Entry>(f.name), f.text)).ToList();
            Phone.Invoke(() => entries.ForEach(f => ((IElementController)f.entry).SetValueFromRenderer(InputView.TextProperty, f.text)));
        }

        /// <summary>Launches the app for a new user with the given goals and logs in.</summary>
        protected Backend.Model.User SignedIn(JsonObject seed = null, string activeDays = "1111111", string dailyGoals = "3333333")
        {
            Launch(seed);
            var user = NewUser(NewEmail(), "secret1", activeDays, dailyGoals);
            LogIn(user.EmailAddress);
            return user;
        }
    }
}
