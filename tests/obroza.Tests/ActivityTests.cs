/*
 * Drives the signed-in app through its activity feed, barcode scanning, statistics, goal settings
 * and sleep and resume. It checks both the rendered screen text and the rows that the in-process
 * server holds. Each test seeds the server, usually puts sessions or a challenge join straight
 * into Server.Data under its lock, then taps, scans or refreshes and compares the result. The
 * helpers build on AppTest's Launch, NewUser and LogIn. In these tests, data added after login is
 * picked up by a refresh, a scan or a resume, while SignedInWithSessions adds sessions before
 * login so the first load already holds them.
 */
using System.Text.Json.Nodes;
using Backend;
using Microcharts.Forms;
using obroza.Views;
using ProgressRingControl.Forms.Plugin;
using Xamarin.Forms;

namespace obroza.Tests
{
    public class ActivityTests : AppTest
    {
        static DateTime Today => DateTime.Today;

        /// <summary>
        /// Adds to the base seed one individual challenge, Sprint, with id 1, offered to division
        /// 1. It spans StartDay -7 to EndDay 7, runs every weekday and asks for 2 sessions a day.
        /// Join below hard-codes challenge id 1, so it only makes sense with this seed.
        /// </summary>
        static JsonObject SeedWithSprint()
        {
            var seed = Seed();
            seed["Challenges"] = JsonNode.Parse("""[ { "ChallengeId": 1, "ChallengeName": "Sprint", "ChallengeTypeId": 1, "StartDay": -7, "EndDay": 7, "DailyGoal": 2, "ActiveDays": "1111111" } ]""");
            seed["Offers"] = JsonNode.Parse("""[ { "ChallengeId": 1, "DivisionId": 1 } ]""");
            return seed;
        }

        /// <summary>
        /// Ids and session types both follow the running count of Server.Data.Sessions, including
        /// sessions from earlier calls in the same test. Types therefore cycle 1, 2, 3 (Energize,
        /// Relax, Stretch in the seed): the first session added is Energize, the fourth is Energize
        /// again. The whole loop runs under the lock, so the count cannot shift between the id and
        /// the type.
        /// </summary>
        void AddSessions(int userId, params DateTime[] times)
        {
            lock (Server.Data)
            {
                foreach (var time in times)
                {
                    Server.Data.Sessions.Add(new Backend.Model.Session { SessionId = Server.Data.Sessions.Count + 1, UserId = userId, SessionTypeId = Server.Data.Sessions.Count % 3 + 1, DateAndTime = BackendData.Wall(time) });
                }
            }
        }

        /// <summary>
        /// Adds the user to challenge 1 with no team, dated at the given time.
        /// </summary>
        void Join(int userId, DateTime joined)
        {
            lock (Server.Data)
            {
                Server.Data.Participants.Add(new Backend.Model.ChallengeParticipant { ChallengeId = 1, UserId = userId, DateJoined = BackendData.Wall(joined) });
            }
        }

        /// <summary>
        /// Launch must come first, because NewUser writes into Server.Data. The sessions go in
        /// before LogIn so the app loads them with the user.
        /// </summary>
        Backend.Model.User SignedInWithSessions(string dailyGoals, params DateTime[] sessions)
        {
            Launch();
            var user = NewUser(NewEmail(), "secret1", "1111111", dailyGoals);
            AddSessions(user.UserId, sessions);
            LogIn(user.EmailAddress);
            return user;
        }

        /// <summary>
        /// Each search starts just past the end of the previous match, so the parts must appear in
        /// this order and must not overlap. A repeated part such as "Energize - 3 min" must
        /// therefore match two different places. For example, in "a b a" the parts "a", "b", "a"
        /// are found at 0, then 2, then 4.
        /// </summary>
        static void AssertInOrder(string text, params string[] parts)
        {
            int at = 0;
            foreach (var part in parts)
            {
                int found = text.IndexOf(part, at, StringComparison.Ordinal);
                Assert.True(found >= 0, $"\"{part}\" missing after position {at} in\n{text}");
                at = found + part.Length;
            }
        }

        /// <summary>
        /// The tab shown now. It is compared by reference with FirstTab through Assert.Same.
        /// </summary>
        Page CurrentTab => ((MainTabbedPage)Phone.App.MainPage).CurrentPage;

        Page FirstTab => ((MainTabbedPage)Phone.App.MainPage).Children[0];

        [Fact] // Job 11: activity feed
        public void FeedGroupsSessionsAndChallengeEventsByDayNewestFirst()
        {
            var user = SignedIn(SeedWithSprint(), dailyGoals: "2222222");
            Assert.Contains("Scan your first session!", Phone.Screen);
            // In count order, day -2 at 09:00 gets Energize, day -2 at 11:00 Relax, day -4
            // Stretch, and the session from 12 minutes ago Energize.
            AddSessions(user.UserId, Today.AddDays(-2).AddHours(9), Today.AddDays(-2).AddHours(11), Today.AddDays(-4).AddHours(10), DateTime.Now.AddMinutes(-12));
            Join(user.UserId, Today.AddDays(-3).AddHours(9));

            // Pulling the feed's list to refresh brings in the sessions and the join that were
            // added on the server after login.
            var screen = On("refresh", "list listView");

            // Sessions alternate Energize, Relax, Stretch; day -2 meets the challenge's goal of 2.
            AssertInOrder(screen, "Energize - 3 min", "2 of 2 sessions done", "Challenge goal achieved | Sprint", "Relax - 4 min", "Energize - 3 min",
                "0 of 2 sessions done", "You joined Sprint", "1 of 2 sessions done", "Stretch - 5 min");
            Assert.DoesNotContain("Scan your first session!", screen);
            Phone.Run("tab 4");
            // The countdown is the 30-minute spacing minus the 12 minutes since the newest
            // session: 30 - 12 = 18.
            Assert.Contains("Next session available in 18 min", Phone.Run("tab 1"));
        }

        [Fact] // Job 12: scan a session barcode
        public void ScanRecordsTheSessionAndShowsItWithTheDaysProgress()
        {
            // With a daily goal of 1, a single scan meets the goal, so the goal popup comes before
            // the results page.
            var user = SignedIn(dailyGoals: "1111111");
            Phone.Run("tab 3");

            Phone.Run("scan Energize");

            Assert.IsType<GoalAchievedPopup>(Top);
            Assert.Contains("You reached your daily goal!", Phone.Screen);
            lock (Server.Data)
            {
                // Exactly one session reaches the server, for this user and with type 1
                // (Energize).
                Assert.Equal((user.UserId, 1), Server.Data.Sessions.Select(s => (s.UserId, s.SessionTypeId)).Single());
            }
            var results = Tap("okButton");
            Assert.IsType<ResultsPage>(Top);
            AssertInOrder(results, "Energize - 3 min", "1 of 1 sessions done today");
            // The countdown is the full 30 minutes, because the session was just recorded. Done
            // returns the app to the first tab.
            Assert.Contains("Next session available in 30 min", Tap("doneButton"));
            Assert.Same(FirstTab, CurrentTab);
        }

        [Fact] // Job 12: an unknown code and a scan within the cool-down
        public void UnknownCodeAndCoolDownShowTheirPopups()
        {
            var user = SignedIn();
            Phone.Run("tab 3");

            // An unknown code shows its popup, records nothing and hands back to the first tab.
            Assert.Contains("This barcode is not recognised. Please scan a session barcode.", Phone.Run("scan Bogus"));
            Assert.Same(FirstTab, CurrentTab);
            lock (Server.Data)
            {
                Assert.Empty(Server.Data.Sessions);
            }

            Tap("okButton");
            AddSessions(user.UserId, DateTime.Now.AddMinutes(-12));
            // A session from another device, not yet in the local list, is the one shown.
            Phone.Run("tab 3");
            Assert.Contains("Energize - 3 min", Phone.Run("scan Bogus"));
            Assert.IsType<ResultsPage>(Top);
            Tap("doneButton");
            // After the refresh, the session from 12 minutes ago is in the local list. Opening the
            // scan tab then shows the cool-down popup straight away, without a scan.
            On("refresh", "list listView");
            Assert.Contains("Sessions can be logged 30 minutes apart.", Phone.Run("tab 3"));
            Tap("okButton");
            Assert.Same(FirstTab, CurrentTab);
        }

        [Fact] // Job 16: statistics
        public void StatisticsShowWeekRingsGraphsAndStreaks()
        {
            // ((int)DayOfWeek + 6) % 7 counts days since Monday (Monday 0, Sunday 6), and the
            // extra 7 moves back one week. On a Wednesday that is 2 + 7, so monday is nine days
            // ago.
            var monday = Today.AddDays(-(((int)Today.DayOfWeek + 6) % 7) - 7);
            var sessions = new[] { Today.AddDays(-1), Today.AddDays(-1), Today.AddDays(-2), Today.AddDays(-2), monday, monday, monday.AddDays(1) }
                .Select((day, i) => day.AddHours(9 + i)).ToArray();
            SignedInWithSessions("2222222", sessions);

            // Yesterday and the day before each hold 2 sessions, meeting the daily goal of 2.
            Assert.Contains("Current streak: 2 days", Phone.Run("tab 4"));
            Tap("dateBackButton");
            var layout = Find<AbsoluteLayout>("pageLayout");
            // Each ring's progress is that day's sessions divided by the goal of 2. Last Monday
            // gives 1.0 and last Tuesday 0.5. A day holding yesterday's or the day before's
            // sessions also scores 1.0 when it falls in last week, as happens when today is
            // Monday.
            Assert.Equal(Enumerable.Range(0, 7).Select(i => sessions.Count(s => s.Date == monday.AddDays(i)) / 2.0), layout.Children.OfType<ProgressRing>().Select(r => r.Progress));
            Assert.Equal(("Monday", "2/2"), (Find<Label>("weekdayLabel").Text, Find<Label>("sessionCounterText").Text));
            // The second day button is Tuesday, which holds one session.
            Phone.Tap(layout.Children.OfType<Button>().ElementAt(1));
            Assert.Equal(("Tuesday", "1/2"), (Find<Label>("weekdayLabel").Text, Find<Label>("sessionCounterText").Text));
            Tap("dateForwardButton");
            // Back in the current week, there is no later week to move to.
            Assert.False(Find<Button>("dateForwardButton").IsVisible);

            var month = Tap("monthButton");
            Assert.Contains($"Total: {sessions.Count(s => s.Year == Today.Year && s.Month == Today.Month)} sessions", month);
            Assert.Contains("Longest streak: 2 days", month);
            // The goal chart has one entry per day of the current month.
            Assert.Equal(DateTime.DaysInMonth(Today.Year, Today.Month), Find<ChartView>("goalChartView").Chart.Entries.Count());
            // (Month - 1) / 3 * 3 + 1 gives the quarter's first month. For August: 7 / 3 = 2, then
            // 2 * 3 + 1 = 7, so July.
            var quarterStart = new DateTime(Today.Year, (Today.Month - 1) / 3 * 3 + 1, 1);
            Assert.Contains($"Total: {sessions.Count(s => s >= quarterStart && s < quarterStart.AddMonths(3))} sessions", Tap("quarterButton"));
            Assert.Equal((quarterStart.AddMonths(3) - quarterStart).Days, Find<ChartView>("sessionChartView").Chart.Entries.Count());
        }

        [Fact] // Job 16: a week with a single goal day
        public void StatisticsPlaceASingleDaysRing()
        {
            // Today's index counted from Monday. The active-days string gets a single '1' there;
            // on a Wednesday it is "0010000".
            var today = ((int)Today.DayOfWeek + 6) % 7;
            SignedIn(activeDays: new string('0', 7).Remove(today, 1).Insert(today, "1"));
            Phone.Run("tab 4");
            var ring = Find<AbsoluteLayout>("pageLayout").Children.OfType<ProgressRing>().Single();
            // With one goal day, the only ring's layout X must be 0.1, checked to five decimals.
            Assert.Equal(0.1, AbsoluteLayout.GetLayoutBounds(ring).X, 5);
        }

        [Fact] // Job 19: edit goals and core hours
        public void GoalsAndCoreHoursAreSavedAndFeedAndStatisticsFollow()
        {
            // One session yesterday at 09:00 and one today at midnight, each under a goal of 3.
            var user = SignedInWithSessions("3333333", Today.AddDays(-1).AddHours(9), Today);
            Phone.Run("tab 5");
            Tap("goalsButton");
            On("tap", "button (transparent)");
            On("time", "startTimePicker", "09:30");
            On("time", "endTimePicker", "18:00");
            Tap("saveButton");
            Assert.Contains("09:30 - 18:00", Phone.Screen);

            // Tomorrow's index counted from Monday. It selects that day's button in the weekday
            // stack, and the saved active days expect that day switched off.
            var tomorrow = ((int)Today.AddDays(1).DayOfWeek + 6) % 7;
            Phone.Tap(Find<StackLayout>("weekdayButtonStack").Children[tomorrow]);
            On("pick", "goalPicker", "1");
            Tap("saveButton");

            var activeDays = new string('1', 7).Remove(tomorrow, 1).Insert(tomorrow, "0");
            lock (Server.Data)
            {
                var saved = Server.Data.Users.Single(u => u.UserId == user.UserId);
                // One save writes the goals, active days and core hours onto the user and appends
                // a settings-history entry dated today.
                Assert.Equal(("4444444", activeDays, new TimeSpan(9, 30, 0), new TimeSpan(18, 0, 0)), (saved.DailyGoals, saved.ActiveDays, saved.CoreStartTime, saved.CoreEndTime));
                var entry = Server.Data.SettingsHistory.Last();
                Assert.Equal((Today, "4444444", activeDays), (entry.DateAndTime.Date, entry.DailyGoal, entry.ActiveDays));
            }
            // Today's group follows the new goal of 4. Yesterday's keeps 3, taken from the
            // settings history that starts a week back.
            AssertInOrder(Phone.Run("tab 1"), "1 of 4 sessions done", "1 of 3 sessions done");
            Phone.Run("tab 4");
            // The statistics counter shows today's single session against the new goal.
            Assert.Equal("1/4", Find<Label>("sessionCounterText").Text);

            // A goal that is the same every day but no preset reopens as Custom with its rows.
            Phone.Run("tab 5");
            Tap("goalsButton");
            Phone.Tap(Find<StackLayout>("weekdayButtonStack").Children[tomorrow]);
            On("pick", "goalPicker", "3");
            // The target numbers of all "-" buttons are collected first, through ToList, so that
            // taps which redraw the screen do not change the list. Each row's "-" is tapped twice,
            // and the checks below expect every row at 2.
            foreach (var minus in Phone.Screen.Split('\n').Where(l => l.Contains("button \"-\"")).Select(l => l.Substring(1, l.IndexOf(']') - 1)).ToList())
            {
                Phone.Run("tap " + minus);
                Phone.Run("tap " + minus);
            }
            Tap("saveButton");
            var reopened = Tap("goalsButton");
            // The saved goals are read from the app's local user after the save.
            Assert.Equal("2222222", App.localDataManager.user.DailyGoals);
            Assert.Equal(3, Find<Picker>("goalPicker").SelectedIndex);
            // Seven lines reading exactly "2" show the custom rows, one per weekday.
            Assert.Equal(7, reopened.Split('\n').Count(l => l == "2"));
        }

        [Fact] // Job 23: sleep and resume; back on a tab
        public void ResumeRefreshesChallengesAndTheFlaggedPagesAndBackReturnsToTheFirstTab()
        {
            var user = SignedIn(SeedWithSprint());
            Phone.Run("tab 4");
            Tap("monthButton");

            Phone.Run("sleep");
            // The join happens on the server while the app sleeps, so only the resume can bring it
            // in.
            Join(user.UserId, DateTime.Now);
            Phone.Run("resume");

            Assert.Equal("Sprint", App.localDataManager.acceptedChallengeViews.Single().ChallengeName);
            // The month view was chosen before sleep, yet after resume the statistics page shows
            // its week content again.
            Assert.True(Find<AbsoluteLayout>("weekContent").IsVisible);
            // Back shows the first tab, whose feed now lists the join.
            Assert.Contains("You joined Sprint", Phone.Run("back"));
            Assert.Same(FirstTab, CurrentTab);
        }
    }
}
