/*
 * Covers the challenge cards, the find-new lists, joining with and without a team, leaving, the
 * team members page, goal progress and leaderboards. Each test writes its seed as JSON strings
 * through the row helpers C, Offer, Team, Joined and Sessions. Start wraps these rows in arrays,
 * adds three division users and signs Amy in as user 4 on the Challenges tab. Assertions read the
 * phone's screen text, the app's LocalDataManager lists, and Server.Data under its lock. Board
 * flattens the text under a card's participant list into a ranking string such as "1 Ben 20 2 Amy
 * 0".
 */
using System.Text.Json.Nodes;
using obroza.Classes;
using obroza.Views;
using obroza.Views.Challenges;
using Xamarin.Forms;

namespace obroza.Tests
{
    public class ChallengeTests : AppTest
    {
        // Ben (1), Cid (2) and Abe (3) share the division; the signed-in user Amy is 4.
        const int Me = 4;

        /// <summary>
        /// One challenge row. The defaults, StartDay -3 to EndDay 5 inclusive, make a nine-day
        /// challenge in which today is day 4 with 6 days left counting today, as the card
        /// assertions expect. Type 1 is Individual and 2 is Team in the seed.
        /// </summary>
        static string C(int id, string name, int type = 1, int start = -3, int end = 5, int goal = 2, string days = "1111111") =>
            $$"""{ "ChallengeId": {{id}}, "ChallengeName": "{{name}}", "Description": "{{name}} rules.", "ChallengeTypeId": {{type}}, "StartDay": {{start}}, "EndDay": {{end}}, "DailyGoal": {{goal}}, "ActiveDays": "{{days}}" }""";

        static string Offer(int id, bool country = false) => country ? $$"""{ "ChallengeId": {{id}}, "CountryId": 1 }""" : $$"""{ "ChallengeId": {{id}}, "DivisionId": 1 }""";

        static string Team(int id, int challenge, string name) => $$"""{ "TeamId": {{id}}, "ChallengeId": {{challenge}}, "TeamName": "{{name}}" }""";

        /// <summary>
        /// JoinedDay is a day offset like StartDay. Without a team, TeamId is written as the JSON
        /// literal null.
        /// </summary>
        static string Joined(int challenge, int user, int day = -3, int? team = null) =>
            $$"""{ "ChallengeId": {{challenge}}, "UserId": {{user}}, "JoinedDay": {{day}}, "TeamId": {{team?.ToString() ?? "null"}} }""";

        /// <summary>
        /// Times are 00:00:00, 00:01:00 and so on by index. The single-digit minute slot fits
        /// counts up to 10.
        /// </summary>
        static IEnumerable<string> Sessions(int user, int day, int count) =>
            Enumerable.Range(0, count).Select(i => $$"""{ "UserId": {{user}}, "SessionTypeId": 1, "Day": {{day}}, "Time": "00:0{{i}}:00" }""");

        /// <summary>Signs Amy in with the challenges (a list of JSON rows each) and shows the Challenges tab.</summary>
        void Start(IEnumerable<string> challenges, IEnumerable<string> offers, IEnumerable<string> teams = null, IEnumerable<string> joined = null, IEnumerable<string> sessions = null)
        {
            var seed = Seed();
            seed["Challenges"] = Rows(challenges);
            seed["Offers"] = Rows(offers);
            seed["Teams"] = Rows(teams);
            seed["Participants"] = Rows(joined);
            seed["Sessions"] = Rows(sessions);
            seed["Users"] = Rows(new[] { "Ben", "Cid", "Abe" }.Select((n, i) => $$"""{ "UserId": {{i + 1}}, "UserName": "{{n}}", "DivisionId": 1 }"""));
            // The seed users take ids 1 to 3, and NewUser picks the highest id plus one, so Amy
            // must be 4.
            Assert.Equal(Me, SignedIn(seed).UserId);
            Phone.Run("tab 2");
        }

        /// <summary>
        /// A null row list becomes an empty JSON array.
        /// </summary>
        static JsonNode Rows(IEnumerable<string> rows) => JsonNode.Parse("[" + string.Join(",", rows ?? Array.Empty<string>()) + "]");

        /// <summary>The leaderboard of the card named card: position, name and points of each participant.</summary>
        string Board(string card) => string.Join(" ", Phone.Screen.Split('\n').Select(l => l.Trim()).SkipWhile(l => l != card)
            .SkipWhile(l => l != "list participants:").Skip(1).TakeWhile(l => l.StartsWith("[") || !l.Contains(' ')).Where(l => !l.StartsWith("[")));

        /// <summary>
        /// Opens the find-new page, then taps the filter button whose line holds the given text.
        /// </summary>
        string NewList(string filter)
        {
            Tap("findNewButton");
            return On("tap", filter);
        }

        ChallengeViewModel Accepted(int id) => App.localDataManager.acceptedChallengeViews.Single(c => c.ChallengeId == id);

        /// <summary>
        /// Reads the server's participants under the lock, because the server serves the app's
        /// requests from the same lists.
        /// </summary>
        bool OnServer(int challenge)
        {
            lock (Server.Data)
            {
                return Server.Data.Participants.Any(p => p.ChallengeId == challenge && p.UserId == Me);
            }
        }

        [Fact] // Job 13: browse and accept challenges
        public void AcceptedChallengesMoveToTheCards()
        {
            // Nation Run has goal 0 and is offered only by country. Ben is in Walk Week and in
            // team Owls of Team Trek, with two sessions yesterday.
            Start(new[] { C(1, "Walk Week"), C(2, "Team Trek", type: 2), C(3, "Nation Run", goal: 0) },
                new[] { Offer(1), Offer(2), Offer(3, country: true) },
                new[] { Team(1, 2, "Owls"), Team(2, 2, "Foxes") },
                new[] { Joined(1, 1), Joined(2, 1, team: 1) },
                Sessions(1, -1, 2));
            Assert.Contains("You haven't joined any challenges yet", Phone.Screen);

            // The country list holds only country offers, so the division-offered Walk Week is
            // absent.
            Assert.Contains("Nation Run", NewList("Country challenges"));
            Assert.DoesNotContain("Walk Week", Phone.Screen);
            Tap("backButton");
            Assert.DoesNotContain("Nation Run", On("tap", "Company challenges"));
            On("item", "Walk Week");
            On("tap", "\"ACCEPT\"");
            NewList("Company challenges");
            On("item", "Team Trek");
            // Picker index 1 is Foxes, team id 2, which the server check below expects.
            On("pick", "modalTeamPicker", "1");
            var screen = On("tap", "\"ACCEPT\"");

            lock (Server.Data)
            {
                Assert.Contains(Server.Data.Participants, p => p.ChallengeId == 1 && p.UserId == Me && p.TeamId == null);
                Assert.Contains(Server.Data.Participants, p => p.ChallengeId == 2 && p.UserId == Me && p.TeamId == 2);
            }
            // The nine-day challenges with today on day 4 leave 6 days.
            Assert.Matches(@"(?s)Team Trek.*6 of 9 days left.*Walk Week.*6 of 9 days left", screen);
            // Ben's two sessions score 20 for him and for Owls. The ranks run 1 then 2.
            Assert.Equal("1 Owls 20 2 Foxes 0", Board("Team Trek"));
            Assert.Equal("1 Ben 20 2 Amy 0", Board("Walk Week"));
            Assert.DoesNotContain("Nation Run", screen);
            Assert.DoesNotContain("Walk Week", NewList("Company challenges"));

            // A join that the server refuses leaves the modal open.
            NewList("Country challenges");
            On("item", "Nation Run");
            lock (Server.Data)
            {
                // Removing the challenge from the server makes the join fail.
                Server.Data.Challenges.RemoveAll(c => c.ChallengeId == 3);
            }
            On("tap", "\"ACCEPT\"");
            Assert.True(Find<View>("challengeAcceptModal").IsVisible);
        }

        [Fact] // Job 14: see a team's members
        public void TappingATeamShowsItsMembersWithTheLocalUserFirst()
        {
            Start(new[] { C(1, "Team Trek", type: 2) }, new[] { Offer(1) },
                new[] { Team(1, 1, "Owls"), Team(2, 1, "Foxes") },
                new[] { Joined(1, 1, team: 1), Joined(1, 3, team: 2), Joined(1, Me, -2, team: 2), Joined(1, 2, team: 2) });
            var lines = Phone.Screen.Split('\n').Select(l => l.Trim()).ToList();
            // The first line after the "Foxes" heading that holds a button is that team's button.
            // Its target number is cut out from between "[" and "]".
            var button = lines.Skip(lines.IndexOf("Foxes")).First(l => l.Contains("button"));

            var screen = Phone.Run("tap " + button.Substring(1, button.IndexOf(']') - 1));

            Assert.IsType<TeamMembersPage>(Top);
            // Amy comes first although Abe and Cid joined a day before her. Ben is in Owls and
            // stays off the page.
            Assert.Matches(@"(?s)Foxes.*Amy.*Abe.*Cid", screen);
            Assert.DoesNotContain("Ben", screen);
            Tap("closeButton");
            Assert.IsType<ChallengesPage>(Top);
        }

        [Fact] // Job 15: leave a challenge
        public async Task LeavingDropsTheParticipationAndRefreshesTheLists()
        {
            Start(new[] { C(1, "Walk Week"), C(2, "Stay Put") }, new[] { Offer(1), Offer(2) }, joined: new[] { Joined(1, Me), Joined(2, Me) });

            // LeaveChallenge runs through Phone.Invoke and is awaited. It returns true when the
            // leave succeeds.
            Assert.True(await Phone.Invoke(() => App.localDataManager.LeaveChallenge(Accepted(1))));

            Assert.False(OnServer(1));
            Assert.True(OnServer(2));
            // The left challenge returns to the available list.
            Assert.Contains(App.localDataManager.availableChallengeViews, c => c.ChallengeId == 1);
            // "show" re-reads the screen after the leave.
            Assert.DoesNotContain("Walk Week", Phone.Run("show"));
            Assert.Contains("Stay Put", Phone.Screen);
            Assert.Contains("Walk Week", NewList("Company challenges"));
        }

        [Fact]
        public void ListsSplitByJoiningEndAndOffer()
        {
            // Amy has joined the first four: running, upcoming, ended six days ago and ended seven
            // days ago. The rest are not joined, and one of them is offered both by division and
            // by country.
            Start(new[] { C(1, "Running"), C(2, "Upcoming", start: 2, end: 6), C(3, "Ended", start: -9, end: -6), C(4, "Long Ended", start: -20, end: -7),
                    C(5, "Open Later", start: 1, end: 4), C(6, "Closed", start: -9, end: -1), C(7, "Teamless", type: 2), C(8, "Both Ways"), C(9, "Nationwide") },
                new[] { Offer(1), Offer(2), Offer(3), Offer(4), Offer(5), Offer(6), Offer(7), Offer(8), Offer(8, country: true), Offer(9, country: true) },
                joined: new[] { Joined(1, Me, -3), Joined(2, Me, -1), Joined(3, Me, -9), Joined(4, Me, -20) });
            var data = App.localDataManager;

            Assert.Equal(new[] { 1, 2 }, data.acceptedChallengeViews.Select(c => c.ChallengeId).OrderBy(i => i));
            // Only the challenge that ended six days ago counts as finished. The one that ended
            // seven days ago is on neither list nor the screen.
            Assert.Equal(new[] { 3 }, data.finishedChallengeViews.Select(c => c.ChallengeId));
            Assert.Matches(@"(?s)Upcoming.*Running.*Ended", Phone.Screen);
            Assert.DoesNotContain("Long Ended", Phone.Screen);
            var company = NewList("Company challenges");
            Assert.Matches(@"(?s)Open Later.*Both Ways", company);
            // An ended challenge, a team challenge with no teams and a country-only offer are all
            // missing from the company list.
            Assert.DoesNotContain("Closed", company);
            Assert.DoesNotContain("Teamless", company);
            Assert.DoesNotContain("Nationwide", company);
            var country = NewList("Country challenges");
            Assert.Contains("Nationwide", country);
            // Both Ways is offered both ways but shows only in the company list.
            Assert.DoesNotContain("Both Ways", country);
        }

        [Fact]
        public void CardsCountTheDaysBeforeTheStartAndLeft()
        {
            Start(new[] { C(1, "Running", start: -3, end: 5), C(2, "Last", start: -2, end: 0), C(3, "Tomorrow", start: 1, end: 3), C(4, "Later", start: 3, end: 6), C(5, "Ended", start: -9, end: -3) },
                Enumerable.Range(1, 5).Select(i => Offer(i)), joined: Enumerable.Range(1, 5).Select(i => Joined(i, Me, -9 + i)));
            // The date is formatted on the phone's thread so that its culture matches the card's.
            string ended = Phone.Invoke(() => DateTime.Today.AddDays(-3).ToString("d"));

            // In these rows the cards come in order of descending start day. The "\n" after "1
            // day" makes sure the singular is not "1 days". Regex.Escape keeps the separators of
            // the date literal.
            Assert.Matches(@"(?s)Later.*Starts in 3 days.*Tomorrow.*Starts in 1 day\n.*Last.*Final day!.*Running.*6 of 9 days left.*Ended.*Finished on " + System.Text.RegularExpressions.Regex.Escape(ended), Phone.Screen);
        }

        [Fact]
        public void ChallengeGoalProgressCountsTheDaysSessionsAgainstTheChallengeGoal()
        {
            // Today's index counted from Monday. Challenge 3 gets a '0' there, so it rests today.
            int today = ((int)DateTime.Today.DayOfWeek + 6) % 7;
            string offToday = new string('1', 7).Remove(today, 1).Insert(today, "0");
            Start(new[] { C(1, "Two A Day", goal: 2), C(2, "As Many", goal: 0), C(3, "Rest Today", goal: 1, days: offToday) },
                new[] { Offer(1), Offer(2), Offer(3) }, null, new[] { Joined(1, Me), Joined(2, Me), Joined(3, Me, -2) },
                Sessions(Me, 0, 2).Concat(new[] { -1, -3, -4 }.SelectMany(day => Sessions(Me, day, 1))));
            var data = App.localDataManager;
            (int, int) Progress(int id, int day)
            {
                // Progress for one accepted challenge on a given day, as sessions done and the
                // goal.
                var p = data.GetChallengeGoalProgress(Accepted(id), DateTime.Today.AddDays(day));
                return (p.SessionsCompleted, p.SessionGoal);
            }

            // Today has 2 sessions and yesterday 1, against challenge 1's goal of 2.
            Assert.Equal((2, 2), Progress(1, 0));
            Assert.Equal((1, 2), Progress(1, -1));
            Assert.Equal((2, 0), Progress(2, 0));
            // On its rest day, challenge 3 reports a goal of -1, while yesterday it reports 1 of
            // 1.
            Assert.Equal((2, -1), Progress(3, 0));
            Assert.Equal((1, 1), Progress(3, -1));
            // Only met goals above 0 count, from the later of start and join: challenge 3's start day is before Amy joined.
            Assert.Equal(new[] { (1, DateTime.Today), (3, DateTime.Today.AddDays(-1)) },
                data.challengeGoalAchievedHistory.Select(e => (e.ChallengeId, e.DateAndTime.Date)).OrderBy(e => e.ChallengeId));
            // For challenge 1, the sessions on days -3, -1 and two today make 4. The session on
            // day -4 falls before the start day.
            Assert.Equal(new[] { 4, 4, 2 }, new[] { 1, 2, 3 }.Select(id => Accepted(id).SessionCount));
            // Starting on day -3 makes today day 4.
            Assert.Matches(@"(?s)As Many.*Day 4 of the challenge\s+4 sessions completed", Phone.Screen);
        }

        [Fact]
        public void LeaderboardsRankByPointsWithTiesSharingAPlaceAndTheLocalParticipantFirst()
        {
            Start(new[] { C(1, "Solo"), C(2, "Teams", type: 2) }, new[] { Offer(1), Offer(2) },
                new[] { Team(1, 2, "Owls"), Team(2, 2, "Foxes"), Team(3, 2, "Bears"), Team(4, 2, "Ants") },
                new[] { Joined(1, 1), Joined(1, 2), Joined(1, 3), Joined(1, Me), Joined(2, 1, team: 1), Joined(2, 2, team: 3), Joined(2, Me, team: 2) },
                Sessions(1, -1, 3).Concat(Sessions(2, -1, 2)).Concat(Sessions(Me, -1, 2)));

            // Points track sessions here, 10 each: 3 give 30 and 2 give 20. The tied Amy and Cid
            // share place 2 with Amy first, and Abe's 0 takes place 3 rather than 4.
            Assert.Equal("1 Ben 30 2 Amy 20 2 Cid 20 3 Abe 0", Board("Solo"));
            // Ants has no members and scores 0.
            Assert.Equal("1 Owls 30 2 Foxes 20 2 Bears 20 3 Ants 0", Board("Teams"));
            Assert.All(Accepted(2).TeamParticipants, t => Assert.True(t.IsTeam));
        }

        [Fact]
        public void ServerChangesReachTheCardsByPullToRefreshAndByTheTwoMinuteTimer()
        {
            Start(new[] { C(1, "Walk Week"), C(2, "Late Join") }, new[] { Offer(1), Offer(2) });
            Assert.Contains("You haven't joined", Phone.Screen);
            lock (Server.Data)
            {
                Server.Data.Participants.Add(new Backend.Model.ChallengeParticipant { ChallengeId = 1, UserId = Me, DateJoined = DateTime.Today });
            }
            // The private timer is read by reflection. It must be running at 120000 ms, which is
            // two minutes.
            var timer = (System.Timers.Timer)typeof(LocalDataManager).GetField("timerChallengeDataRefresh", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(App.localDataManager);
            Assert.True(timer.Enabled);
            Assert.Equal(120000, timer.Interval);
            // A single firing after 50 ms lets a half-second wait show the join that was added on
            // the server.
            timer.AutoReset = false;
            timer.Interval = 50;
            var screen = Phone.Run("wait 0.5");
            Assert.Contains("Walk Week", screen);
            Assert.DoesNotContain("You haven't joined", screen);

            lock (Server.Data)
            {
                Server.Data.Participants.Add(new Backend.Model.ChallengeParticipant { ChallengeId = 2, UserId = Me, DateJoined = DateTime.Today });
            }
            // Pulling the accepted list to refresh brings in the second join. Afterwards the list
            // must stop showing the refresh indicator.
            Assert.Contains("Late Join", On("refresh", "acceptedListView"));
            Assert.False(Find<ListView>("acceptedListView").IsRefreshing);
        }

        [Fact]
        public void BackOrAcceptWithoutATeamLeavesTheChallengeUnjoined()
        {
            Start(new[] { C(1, "Team Trek", type: 2), C(2, "Walk Week") }, new[] { Offer(1), Offer(2) }, new[] { Team(1, 1, "Owls") });
            NewList("Company challenges");
            On("item", "Walk Week");
            // BACK closes the modal without joining.
            Assert.DoesNotContain("\"ACCEPT\"", On("tap", "\"BACK\""));
            On("item", "Team Trek");

            var screen = On("tap", "\"ACCEPT\"");

            // ACCEPT with no team picked shows the prompt and joins nothing.
            Assert.Contains("Pick your team to join", screen);
            Assert.False(OnServer(1));
            Assert.False(OnServer(2));
            Assert.Contains("You haven't joined", Tap("acceptedButton"));
        }
    }
}
