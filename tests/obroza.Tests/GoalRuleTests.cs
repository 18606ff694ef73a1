/*
 * Checks LocalDataManager's daily-goal rules by setting its sessions and activitySettingsHistory
 * lists directly and reading what it computes for given dates. xUnit builds a fresh instance, and
 * so a fresh manager, for each test case and then calls Dispose, which cleans the manager up. The
 * helpers build sessions and settings entries from invariant-culture date strings, so the weekdays
 * follow the fixed June 2024 calendar.
 */
using obroza.Classes;

namespace obroza.Tests
{
    public class GoalRuleTests : IDisposable
    {
        // Week of Monday 2024-06-03; fixed dates keep the weekdays known.
        readonly LocalDataManager manager = new LocalDataManager(false);

        public void Dispose() => manager.CleanUp();

        /// <summary>
        /// The invariant culture keeps "2024-06-04 09:00:10" parsing to the same date whatever the
        /// machine's culture is.
        /// </summary>
        static DateTime At(string time) => DateTime.Parse(time, System.Globalization.CultureInfo.InvariantCulture);

        static Session S(string time, int type = 1) => new Session { SessionTypeId = type, DateAndTime = At(time) };

        /// <summary>
        /// ActiveDays and DailyGoal hold one flag or digit per weekday, Monday first, as the
        /// expectations below read them.
        /// </summary>
        static ActivitySettingsHistory H(string time, string activeDays, string goals) => new ActivitySettingsHistory { DateAndTime = At(time), ActiveDays = activeDays, DailyGoal = goals };

        [Theory]
        [InlineData("2024-06-03", true, 0, -1)]
        [InlineData("2024-06-04", true, 2, 2)]
        [InlineData("2024-06-09", true, 1, 7)]
        [InlineData("2024-06-10", true, 1, -1)]
        [InlineData("2024-06-04", false, 2, 0)]
        public void DailyGoalProgressCountsTheDaysSessionsAgainstItsGoal(string day, bool withHistory, int completed, int goal)
        {
            // The same type in the same minute is one session; Sunday is the last flag.
            manager.sessions = new List<Session> { S("2024-06-04 09:00:10"), S("2024-06-04 09:00:40"), S("2024-06-04 09:00:20", 2), S("2024-06-09 23:59:59"), S("2024-06-10 00:00:00") };
            // Without any history the goal is 0, and on an inactive day it is -1. On Tuesday Jun 4
            // the two type-1 sessions inside 09:00 merge and the type-2 one adds, giving 2 against
            // the second digit, 2. Sunday Jun 9 reads the seventh digit, 7. Monday Jun 10 has flag
            // 0 and so -1, yet its midnight session still counts for Monday and not for Sunday.
            if (withHistory)
            {
                manager.activitySettingsHistory = new List<ActivitySettingsHistory> { H("2024-05-01 10:00", "0111111", "9234567") };
            }

            var progress = manager.GetDailyGoalProgress(At(day));

            Assert.Equal((completed, goal), (progress.SessionsCompleted, progress.SessionGoal));
        }

        [Theory]
        [InlineData("2024-04-01", 2)]
        [InlineData("2024-06-05", 2)]
        [InlineData("2024-06-06", 3)]
        [InlineData("2024-06-08", -1)]
        [InlineData("2024-06-10", 4)]
        public void TheSettingsInForceOnADayAreTheLatestFromOnOrBeforeItsDate(string day, int goal)
        {
            // Changed on Thursday afternoon, it counts for all of Thursday; before any entry, the oldest holds.
            manager.activitySettingsHistory = new List<ActivitySettingsHistory>
            {
                H("2024-06-08 08:00", "1111100", "4444444"),
                H("2024-05-01 10:00", "1111111", "2222222"),
                H("2024-06-06 14:00", "1111111", "3333333")
            };

            // The list is unsorted, so the entry is chosen by date, not position. Jun 6 takes 3
            // from its own 14:00 entry. Saturday Jun 8 falls under "1111100", whose sixth flag is
            // 0, so -1. Apr 1 predates every entry and takes the May entry's 2.
            Assert.Equal(goal, manager.GetDailyGoalProgress(At(day)).SessionGoal);
        }

        [Theory]
        [InlineData("2024-06-10", 0, 5, 5)]
        [InlineData("2024-06-10", 30, 5, 6)]
        [InlineData("2024-06-11", 0, 1, 1)]
        public void GoalStreaksSkipInactiveDaysAndEndAtAMissedDay(string day, int days, int current, int max)
        {
            // Goal 2, Wednesdays off. Met: May 24-30, Jun 4, Jun 6-9, Jun 11; missed: May 31 - Jun 3, Jun 10.
            manager.activitySettingsHistory = new List<ActivitySettingsHistory> { H("2024-05-01 10:00", "1101111", "2222222") };
            manager.sessions = new List<Session>();
            foreach (var date in new[] { "05-24", "05-25", "05-26", "05-27", "05-28", "05-29", "05-30", "06-04", "06-06", "06-07", "06-08", "06-09", "06-11" })
            {
                manager.sessions.Add(S($"2024-{date} 09:00"));
                manager.sessions.Add(S($"2024-{date} 10:00"));
            }
            manager.sessions.Add(S("2024-06-03 09:00"));
            manager.sessions.Add(S("2024-06-10 09:00"));

            // Jun 10 is the day asked about, and its single session does not end the streak: Jun 4
            // and Jun 6-9 give 5, with Wednesday Jun 5 skipped. A 30-day look-back reaches May
            // 24-30, whose six active met days (Wednesday May 29 skipped) give a max of 6. With 0
            // days the max equals the current streak. On Jun 11 a met day follows the missed Jun
            // 10, giving 1.
            var streak = manager.GetGoalStreakLengthAtDay(At(day), days);

            Assert.Equal((current, max), (streak.CurrentStreak, streak.MaxStreak));
        }

        [Theory]
        [InlineData(12.0, 18)]
        [InlineData(29.5, 1)]
        [InlineData(30.0, 0)]
        [InlineData(null, 0)]
        public void NextSessionIsAvailableThirtyMinutesAfterTheLatest(double? minutesAgo, int wait)
        {
            // The second session is three hours old, so the wait is taken from the latest one. 12
            // minutes ago leaves 18, 29.5 minutes leaves half a minute that shows as 1, and 30
            // minutes or no session gives 0.
            manager.sessions = minutesAgo is double m
                ? new List<Session> { new Session { DateAndTime = DateTime.Now.AddMinutes(-m) }, new Session { DateAndTime = DateTime.Now.AddHours(-3) } }
                : new List<Session>();

            Assert.Equal(wait, manager.NextSessionAvailableInMins());
        }

        [Theory]
        [InlineData(1, "2024-06-04 09:00:10", 1, "2024-06-04 09:00:50", true)]
        [InlineData(1, "2024-06-04 09:00:50", 1, "2024-06-04 09:01:10", false)]
        [InlineData(1, "2024-06-04 09:00:00", 2, "2024-06-04 09:00:00", false)]
        [InlineData(1, "2024-06-04 09:00:00", 1, "2024-06-05 09:00:00", false)]
        public void SessionsAreEqualWithTheSameTypeInTheSameMinute(int typeA, string timeA, int typeB, string timeB, bool equal)
        {
            // The ids and users differ, so equality rests on type and minute alone. 09:00:50 and
            // 09:01:10 are only 20 seconds apart yet unequal, because they fall in different
            // minutes.
            var a = new Session { SessionId = 1, UserId = 1, SessionTypeId = typeA, DateAndTime = At(timeA) };
            var b = new Session { SessionId = 2, UserId = 2, SessionTypeId = typeB, DateAndTime = At(timeB) };

            Assert.Equal(equal, a.Equals(b));
            // Equal sessions must hash alike, while unequal ones may share a hash.
            Assert.True(!equal || a.GetHashCode() == b.GetHashCode());
            Assert.False(a.Equals(null));
        }
    }
}
