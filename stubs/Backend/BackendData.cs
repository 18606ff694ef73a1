// Stand-in for the app's REST server: the in-memory store, its rows and the seed that fills it.
// Times are the phone's wall clock (the app sends local time marked UTC), kept unmarked.
using System.Text.Json;
using System.Text.Json.Serialization;
using Backend.Model;

namespace Backend
{
    /// <summary>
    /// Everything the server holds. Handlers lock this object; tests that change it while the
    /// server runs should do the same.
    /// </summary>
    public sealed class BackendData
    {
        public List<Country> Countries { get; set; } = new();
        public List<Company> Companies { get; set; } = new();
        public List<CompanyDivision> Divisions { get; set; } = new();
        public List<SessionType> SessionTypes { get; set; } = new();
        public List<ParticipantType> ParticipantTypes { get; set; } = new();
        public List<ChallengeType> ChallengeTypes { get; set; } = new();
        public List<Challenge> Challenges { get; set; } = new();
        public List<ChallengeOffer> Offers { get; set; } = new();
        public List<ChallengeTeam> Teams { get; set; } = new();
        public List<User> Users { get; set; } = new();
        public List<Session> Sessions { get; set; } = new();
        public List<ChallengeParticipant> Participants { get; set; } = new();
        public List<ActivitySettingsHistory> SettingsHistory { get; set; } = new();
        /// <summary>Profile pictures by UserId.</summary>
        public Dictionary<int, byte[]> Pictures { get; set; } = new();

        internal static readonly JsonSerializerOptions Json = new()
        {
            PropertyNamingPolicy = null,
            ReadCommentHandling = JsonCommentHandling.Skip,
            AllowTrailingCommas = true
        };

        /// <summary>
        /// Reads seed JSON: the lists above, with challenge dates, join dates and session times
        /// given as day offsets from today (StartDay, EndDay, JoinedDay, Day + Time).
        /// </summary>
        public static BackendData FromSeed(string seedJson)
        {
            var seed = JsonSerializer.Deserialize<Seed>(seedJson, Json) ?? new Seed();
            var today = DateTime.Today;
            foreach (var c in seed.Challenges)
            {
                c.StartDate = Wall(today.AddDays(c.StartDay));
                c.EndDate = Wall(today.AddDays(c.EndDay));
            }
            foreach (var p in seed.Participants)
            {
                p.DateJoined = Wall(today.AddDays(p.JoinedDay).AddHours(9));
            }
            var data = new BackendData
            {
                Countries = seed.Countries, Companies = seed.Companies, Divisions = seed.Divisions,
                SessionTypes = seed.SessionTypes, ParticipantTypes = seed.ParticipantTypes,
                ChallengeTypes = seed.ChallengeTypes, Offers = seed.Offers, Teams = seed.Teams,
                Users = seed.Users, Challenges = seed.Challenges.Cast<Challenge>().ToList(),
                Participants = seed.Participants.Cast<ChallengeParticipant>().ToList()
            };
            var id = 0;
            foreach (var s in seed.Sessions)
            {
                data.Sessions.Add(new Session { SessionId = ++id, UserId = s.UserId, SessionTypeId = s.SessionTypeId, DateAndTime = Wall(today.AddDays(s.Day) + s.Time) });
            }
            return data;
        }

        /// <summary>Drops the time-zone mark so the value goes out as the wall clock it is.</summary>
        public static DateTime Wall(DateTime time) => DateTime.SpecifyKind(time, DateTimeKind.Unspecified);

        sealed class Seed
        {
            public List<Country> Countries { get; set; } = new();
            public List<Company> Companies { get; set; } = new();
            public List<CompanyDivision> Divisions { get; set; } = new();
            public List<SessionType> SessionTypes { get; set; } = new();
            public List<ParticipantType> ParticipantTypes { get; set; } = new();
            public List<ChallengeType> ChallengeTypes { get; set; } = new();
            public List<SeedChallenge> Challenges { get; set; } = new();
            public List<ChallengeOffer> Offers { get; set; } = new();
            public List<ChallengeTeam> Teams { get; set; } = new();
            public List<User> Users { get; set; } = new();
            public List<SeedSession> Sessions { get; set; } = new();
            public List<SeedParticipant> Participants { get; set; } = new();
        }

        sealed class SeedChallenge : Challenge
        {
            public int StartDay { get; set; }
            public int EndDay { get; set; }
        }

        sealed class SeedParticipant : ChallengeParticipant
        {
            public int JoinedDay { get; set; }
        }

        sealed class SeedSession
        {
            public int UserId { get; set; }
            public int SessionTypeId { get; set; }
            public int Day { get; set; }
            public TimeSpan Time { get; set; }
        }
    }
}

namespace Backend.Model
{
    // Rows as the app's classes in src/Classes name them.
    public class Country
    {
        public int CountryId { get; set; }
        public string CountryName { get; set; }
    }

    public class Company
    {
        public int CompanyId { get; set; }
        public string CompanyName { get; set; }
        public int CountryId { get; set; }
    }

    public class CompanyDivision
    {
        public int DivisionId { get; set; }
        public string DivisionCode { get; set; }
        public int CompanyId { get; set; }
        public string DivisionName { get; set; }
    }

    public class SessionType
    {
        public int SessionTypeId { get; set; }
        public string SessionTypeName { get; set; }
        public int TimeSeconds { get; set; }
        public int Theme { get; set; }
    }

    public class ParticipantType
    {
        public int ParticipantTypeId { get; set; }
        public string ParticipantTypeName { get; set; }
    }

    public class ChallengeType
    {
        public int ChallengeTypeId { get; set; }
        public string ChallengeTypeName { get; set; }
        public int ParticipantTypeId { get; set; }
        public int PointsPerObjective { get; set; }
    }

    public class Challenge
    {
        public int ChallengeId { get; set; }
        public string ChallengeName { get; set; }
        public string Description { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public int ChallengeTypeId { get; set; }
        /// <summary>Sessions a day; 0 means as many as possible.</summary>
        public int DailyGoal { get; set; }
        /// <summary>One flag per weekday, Monday first.</summary>
        public string ActiveDays { get; set; } = "1111100";
    }

    /// <summary>Where a challenge is offered: a division, or (DivisionId null) a whole country.</summary>
    public class ChallengeOffer
    {
        public int ChallengeId { get; set; }
        public int? DivisionId { get; set; }
        public int? CountryId { get; set; }
    }

    public class ChallengeTeam
    {
        public int TeamId { get; set; }
        public int ChallengeId { get; set; }
        public string TeamName { get; set; }
        public string PictureUrl { get; set; }
    }

    public class ChallengeParticipant
    {
        public int UserId { get; set; }
        public int? TeamId { get; set; }
        public int ChallengeId { get; set; }
        public DateTime DateJoined { get; set; }
    }

    public class User
    {
        public int UserId { get; set; }
        public string EmailAddress { get; set; }
        public string UserName { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public float HeightCm { get; set; }
        public float WeightKg { get; set; }
        public int DivisionId { get; set; }
        public string ActiveDays { get; set; } = "1111100";
        public string DailyGoals { get; set; } = "3333333";
        public int AccessLevel { get; set; }
        public string FirebaseUid { get; set; }
        public string PictureUrl { get; set; }
        public TimeSpan CoreStartTime { get; set; } = new TimeSpan(8, 0, 0);
        public TimeSpan CoreEndTime { get; set; } = new TimeSpan(17, 0, 0);
        public int LanguageId { get; set; } = 1;
        public int MeasurementSystemId { get; set; } = 1;
    }

    public class Session
    {
        public int SessionId { get; set; }
        public int UserId { get; set; }
        public DateTime DateAndTime { get; set; }
        public int SessionTypeId { get; set; }
    }

    public class ActivitySettingsHistory
    {
        public int UserId { get; set; }
        public DateTime DateAndTime { get; set; }
        public string ActiveDays { get; set; }
        public string DailyGoal { get; set; }
    }

    /// <summary>The app's ChallengeViewModel: only its settable members go over the wire.</summary>
    public class ChallengeView
    {
        public int ChallengeId { get; set; }
        public string ChallengeName { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public int ChallengeTypeId { get; set; }
        public int DailyGoal { get; set; }
        public string ChallengeTypeName { get; set; }
        public string Description { get; set; }
        public int ParticipantTypeId { get; set; }
        public string ParticipantTypeName { get; set; }
        public string ActiveDays { get; set; }
        public int? DivisionId { get; set; }
        public int? CountryId { get; set; }
        public int SessionCount { get; set; }
        public List<ParticipantView> UserParticipants { get; set; }
        public List<ParticipantView> TeamParticipants { get; set; }
    }

    /// <summary>The app's ChallengeParticipantViewModel: a user or a team on a leaderboard.</summary>
    public class ParticipantView
    {
        public string ParticipantName { get; set; } = "";
        public string PictureUrl { get; set; } = "";
        public int Points { get; set; }
        public int UserId { get; set; }
        public int? TeamId { get; set; }
        public bool IsLocalParticipant { get; set; }
        public DateTime DateJoined { get; set; }
        public int ChallengeStreak { get; set; }
        public double ChallengeStreakMultiplier { get; set; } = 1;
    }
}
