// Stand-in for the app's REST server: an in-memory ASP.NET Core minimal API answering the calls
// of src/Classes/BackendManager.cs under Config.BACKEND_API_URL (http://127.0.0.1:{port}/api/).
// The "a=b&c=d" parts of the paths are path segments, as the app builds them.
using System.Net;
using Backend.Model;
using Microsoft.AspNetCore.Mvc;

namespace Backend
{
    public sealed class BackendServer
    {
        /// <summary>Minutes after a session during which the next one is refused (Config.SESSION_COOLDOWN_TIME_MINUTES).</summary>
        public const int SessionCooldownMinutes = 30;

        readonly WebApplication app;

        BackendServer(WebApplication app, BackendData data)
        {
            this.app = app;
            this.Data = data;
        }

        /// <summary>The store; lock it while changing it under a running server.</summary>
        public BackendData Data { get; }

        /// <summary>The bound address, e.g. http://127.0.0.1:5080 (the real port when started on port 0).</summary>
        public string Url { get; private set; }

        public static async Task<BackendServer> StartAsync(string url, string seedJson)
        {
            var host = new Uri(url).Host;
            if (host != "localhost" && !(IPAddress.TryParse(host, out var ip) && IPAddress.IsLoopback(ip)))
            {
                throw new ArgumentException("The backend stand-in binds to loopback only: " + url);
            }
            var builder = WebApplication.CreateSlimBuilder(new WebApplicationOptions { EnvironmentName = "Production", ContentRootPath = AppContext.BaseDirectory });
            builder.Logging.ClearProviders();
            // The host process keeps its own Ctrl+C handling.
            builder.Services.AddSingleton<IHostLifetime, NoLifetime>();
            builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.PropertyNamingPolicy = null);
            builder.WebHost.UseUrls(url);
            var server = new BackendServer(builder.Build(), BackendData.FromSeed(seedJson));
            server.MapRoutes();
            await server.app.StartAsync();
            server.Url = server.app.Urls.First();
            return server;
        }

        public async Task StopAsync()
        {
            await this.app.StopAsync();
            await this.app.DisposeAsync();
        }

        void MapRoutes()
        {
            var d = this.Data;
            var api = this.app.MapGroup("/api");

            // Users
            api.MapPost("/users", (User user) =>
            {
                lock (d)
                {
                    if (string.IsNullOrEmpty(user.FirebaseUid) || d.Users.Any(u => u.FirebaseUid == user.FirebaseUid))
                    {
                        return Results.BadRequest("firebaseUid missing or in use");
                    }
                    user.UserId = d.Users.Select(u => u.UserId).DefaultIfEmpty().Max() + 1;
                    user.PictureUrl = null;
                    d.Users.Add(user);
                    return Results.Ok(user);
                }
            });
            api.MapPut("/users", (User user) =>
            {
                lock (d)
                {
                    var index = d.Users.FindIndex(u => u.UserId == user.UserId);
                    if (index < 0)
                    {
                        return Results.NotFound();
                    }
                    // The picture belongs to the picture route, whatever the app still holds.
                    user.PictureUrl = d.Users[index].PictureUrl;
                    d.Users[index] = user;
                    return Results.Ok(user);
                }
            });
            api.MapGet("/users/firebaseUid={uid}", (string uid) => Found(d, () => d.Users.Find(u => u.FirebaseUid == uid)));

            // Profile pictures (a real query string here)
            api.MapPut("/users/profile-picture", async (HttpRequest request, int userId) =>
            {
                if (!request.HasFormContentType)
                {
                    return Results.BadRequest("multipart form expected");
                }
                var file = (await request.ReadFormAsync()).Files["profile-picture"];
                if (file == null || file.Length == 0)
                {
                    return Results.BadRequest("profile-picture missing");
                }
                using var bytes = new MemoryStream();
                await file.CopyToAsync(bytes);
                lock (d)
                {
                    var user = d.Users.Find(u => u.UserId == userId);
                    if (user == null)
                    {
                        return Results.NotFound();
                    }
                    d.Pictures[userId] = bytes.ToArray();
                    user.PictureUrl = $"users/profile-picture?userId={userId}";
                    return Results.Ok();
                }
            });
            api.MapGet("/users/profile-picture", (int userId) =>
            {
                lock (d)
                {
                    return d.Pictures.TryGetValue(userId, out var bytes) ? Results.File(bytes, "image/jpeg") : Results.NotFound();
                }
            });
            api.MapDelete("/users/profile-picture", (int userId) =>
            {
                lock (d)
                {
                    var user = d.Users.Find(u => u.UserId == userId);
                    if (user == null)
                    {
                        return Results.NotFound();
                    }
                    d.Pictures.Remove(userId);
                    user.PictureUrl = null;
                    return Results.NoContent();
                }
            });

            // Activity settings history: one entry per user and day, the latest kept
            api.MapPut("/activitySettingsHistory", (ActivitySettingsHistory entry) =>
            {
                lock (d)
                {
                    if (!d.Users.Any(u => u.UserId == entry.UserId))
                    {
                        return Results.NotFound();
                    }
                    entry.DateAndTime = BackendData.Wall(entry.DateAndTime);
                    d.SettingsHistory.RemoveAll(h => h.UserId == entry.UserId && h.DateAndTime.Date == entry.DateAndTime.Date);
                    d.SettingsHistory.Add(entry);
                    return Results.Ok(entry);
                }
            });
            api.MapGet("/activitySettingsHistory/userId={userId:int}", (int userId) =>
                Found(d, () => d.Users.Any(u => u.UserId == userId) ? d.SettingsHistory.Where(h => h.UserId == userId).OrderBy(h => h.DateAndTime).ToList() : null));

            // Reference data
            api.MapGet("/divisions/divisionCode={code}", (string code) =>
                Found(d, () => d.Divisions.Find(v => string.Equals(v.DivisionCode, code.Trim(), StringComparison.OrdinalIgnoreCase))));
            api.MapGet("/divisions/divisionId={id:int}", (int id) => Found(d, () => d.Divisions.Find(v => v.DivisionId == id)));
            api.MapGet("/companies/companyId={id:int}", (int id) => Found(d, () => d.Companies.Find(c => c.CompanyId == id)));
            api.MapGet("/sessionTypes", () => Found(d, () => d.SessionTypes.ToList()));

            // Sessions
            api.MapPost("/sessions", (Session session) =>
            {
                lock (d)
                {
                    if (!d.Users.Any(u => u.UserId == session.UserId))
                    {
                        return Results.NotFound();
                    }
                    if (!d.SessionTypes.Any(t => t.SessionTypeId == session.SessionTypeId))
                    {
                        return Results.BadRequest("unknown session type");
                    }
                    session.DateAndTime = BackendData.Wall(session.DateAndTime);
                    var last = LastSession(d, session.UserId);
                    if (last != null && session.DateAndTime < last.DateAndTime.AddMinutes(SessionCooldownMinutes))
                    {
                        return Results.BadRequest($"cool-down: next session from {last.DateAndTime.AddMinutes(SessionCooldownMinutes):s}");
                    }
                    session.SessionId = d.Sessions.Select(s => s.SessionId).DefaultIfEmpty().Max() + 1;
                    d.Sessions.Add(session);
                    return Results.Ok(session);
                }
            });
            api.MapGet("/sessions/userId={userId:int}", (int userId) =>
                Found(d, () => d.Users.Any(u => u.UserId == userId) ? d.Sessions.Where(s => s.UserId == userId).OrderBy(s => s.DateAndTime).ToList() : null));
            api.MapGet("/sessions/lastsession={userId:int}", (int userId) => Found(d, () => LastSession(d, userId)));

            // Challenges
            api.MapGet("/challengeViews/userId={userId:int}", (int userId, long? clientDateTime) =>
            {
                // The app sends its wall clock marked UTC as Unix seconds.
                var now = clientDateTime is long t ? DateTimeOffset.FromUnixTimeSeconds(t).DateTime : DateTime.Now;
                return Found(d, () => ChallengeViews(d, userId, now.Date));
            });
            api.MapPost("/participants/users/challengeId={challengeId:int}&userId={userId:int}", (int challengeId, int userId, [FromBody] DateTime? joined) =>
                Join(d, challengeId, null, userId, joined));
            api.MapPost("/participants/users/challengeId={challengeId:int}&teamId={teamId:int}&userId={userId:int}", (int challengeId, int teamId, int userId, [FromBody] DateTime? joined) =>
                Join(d, challengeId, teamId, userId, joined));
            api.MapDelete("/participants/users/challengeId={challengeId:int}&userId={userId:int}", (int challengeId, int userId) =>
            {
                lock (d)
                {
                    return d.Participants.RemoveAll(p => p.ChallengeId == challengeId && p.UserId == userId) > 0 ? Results.NoContent() : Results.NotFound();
                }
            });
        }

        static IResult Found(BackendData d, Func<object> find)
        {
            lock (d)
            {
                var found = find();
                return found == null ? Results.NotFound() : Results.Ok(found);
            }
        }

        static Session LastSession(BackendData d, int userId) =>
            d.Sessions.Where(s => s.UserId == userId).OrderByDescending(s => s.DateAndTime).FirstOrDefault();

        static IResult Join(BackendData d, int challengeId, int? teamId, int userId, DateTime? joined)
        {
            lock (d)
            {
                var challenge = d.Challenges.Find(c => c.ChallengeId == challengeId);
                if (challenge == null || !d.Users.Any(u => u.UserId == userId))
                {
                    return Results.NotFound();
                }
                var isTeam = ParticipantTypeOf(d, challenge)?.ParticipantTypeName == "team";
                if (isTeam != (teamId != null) || (teamId != null && !d.Teams.Any(t => t.TeamId == teamId && t.ChallengeId == challengeId)))
                {
                    return Results.BadRequest(isTeam ? "a team of this challenge is needed" : "not a team challenge");
                }
                var when = BackendData.Wall(joined ?? DateTime.Now);
                if (challenge.EndDate.Date < when.Date || d.Participants.Any(p => p.ChallengeId == challengeId && p.UserId == userId))
                {
                    return Results.BadRequest("finished or already joined");
                }
                var participant = new ChallengeParticipant { ChallengeId = challengeId, UserId = userId, TeamId = teamId, DateJoined = when };
                d.Participants.Add(participant);
                return Results.Ok(participant);
            }
        }

        static ParticipantType ParticipantTypeOf(BackendData d, Challenge challenge)
        {
            var type = d.ChallengeTypes.Find(t => t.ChallengeTypeId == challenge.ChallengeTypeId);
            return d.ParticipantTypes.Find(p => p.ParticipantTypeId == type?.ParticipantTypeId);
        }

        /// <summary>
        /// Every challenge offered to the user's division or to its company's country, one view
        /// per offer, as the app's ChallengeViewModel.
        /// </summary>
        static List<ChallengeView> ChallengeViews(BackendData d, int userId, DateTime today)
        {
            var user = d.Users.Find(u => u.UserId == userId);
            if (user == null)
            {
                return null;
            }
            var companyId = d.Divisions.Find(v => v.DivisionId == user.DivisionId)?.CompanyId;
            var countryId = d.Companies.Find(c => c.CompanyId == companyId)?.CountryId;
            var views = new List<ChallengeView>();
            // Country offers come first: the app's country list keeps the last view of a challenge
            // offered twice, and so leaves out one its division is offered too.
            foreach (var offer in d.Offers.Where(o => o.DivisionId != null ? o.DivisionId == user.DivisionId : o.CountryId != null && o.CountryId == countryId).OrderBy(o => o.DivisionId != null))
            {
                var challenge = d.Challenges.Find(c => c.ChallengeId == offer.ChallengeId);
                if (challenge == null)
                {
                    continue;
                }
                var type = d.ChallengeTypes.Find(t => t.ChallengeTypeId == challenge.ChallengeTypeId);
                var participantType = ParticipantTypeOf(d, challenge);
                var users = d.Participants.Where(p => p.ChallengeId == challenge.ChallengeId).OrderBy(p => p.DateJoined).Select(p =>
                {
                    var days = ChallengeDays(d, challenge, p.UserId);
                    var participant = d.Users.Find(u => u.UserId == p.UserId);
                    return new ParticipantView
                    {
                        ParticipantName = participant?.UserName ?? "",
                        PictureUrl = participant?.PictureUrl ?? "",
                        Points = days.Values.Sum() * (type?.PointsPerObjective ?? 1),
                        UserId = p.UserId,
                        TeamId = p.TeamId,
                        IsLocalParticipant = p.UserId == userId,
                        DateJoined = p.DateJoined,
                        ChallengeStreak = Streak(challenge, days, today)
                    };
                }).ToList();
                var teams = participantType?.ParticipantTypeName != "team" ? new List<ParticipantView>() : d.Teams.Where(t => t.ChallengeId == challenge.ChallengeId).Select(t =>
                {
                    var members = users.Where(u => u.TeamId == t.TeamId).ToList();
                    return new ParticipantView
                    {
                        ParticipantName = t.TeamName ?? "",
                        PictureUrl = t.PictureUrl ?? "",
                        Points = members.Sum(m => m.Points),
                        TeamId = t.TeamId,
                        IsLocalParticipant = members.Any(m => m.IsLocalParticipant),
                        DateJoined = members.Select(m => m.DateJoined).DefaultIfEmpty().Min()
                    };
                }).ToList();
                views.Add(new ChallengeView
                {
                    ChallengeId = challenge.ChallengeId,
                    ChallengeName = challenge.ChallengeName,
                    StartDate = challenge.StartDate,
                    EndDate = challenge.EndDate,
                    ChallengeTypeId = challenge.ChallengeTypeId,
                    DailyGoal = challenge.DailyGoal,
                    ChallengeTypeName = type?.ChallengeTypeName,
                    Description = challenge.Description,
                    ParticipantTypeId = participantType?.ParticipantTypeId ?? 0,
                    ParticipantTypeName = participantType?.ParticipantTypeName,
                    ActiveDays = challenge.ActiveDays,
                    DivisionId = offer.DivisionId,
                    CountryId = offer.CountryId,
                    SessionCount = users.Any(u => u.IsLocalParticipant) ? ChallengeDays(d, challenge, userId).Values.Sum() : 0,
                    UserParticipants = users,
                    TeamParticipants = teams
                });
            }
            return views;
        }

        /// <summary>The user's session count per day, for sessions inside the challenge dates on its active days.</summary>
        static Dictionary<DateTime, int> ChallengeDays(BackendData d, Challenge challenge, int userId) =>
            d.Sessions.Where(s => s.UserId == userId && IsActiveDay(challenge, s.DateAndTime.Date))
                .GroupBy(s => s.DateAndTime.Date).ToDictionary(g => g.Key, g => g.Count());

        static bool IsActiveDay(Challenge challenge, DateTime day) =>
            day >= challenge.StartDate.Date && day <= challenge.EndDate.Date
            && challenge.ActiveDays?.Length == 7 && challenge.ActiveDays[((int)day.DayOfWeek + 6) % 7] == '1';

        /// <summary>
        /// Active days in a row, back from today, on which the daily goal was met; today counts
        /// once met and does not break the run before. No streak when the goal is "max sessions".
        /// </summary>
        static int Streak(Challenge challenge, Dictionary<DateTime, int> days, DateTime today)
        {
            var streak = 0;
            for (var day = Min(today, challenge.EndDate.Date); challenge.DailyGoal > 0 && day >= challenge.StartDate.Date; day = day.AddDays(-1))
            {
                if (!IsActiveDay(challenge, day))
                {
                    continue;
                }
                if (days.GetValueOrDefault(day) >= challenge.DailyGoal)
                {
                    streak++;
                }
                else if (day != today)
                {
                    break;
                }
            }
            return streak;
        }

        static DateTime Min(DateTime a, DateTime b) => a < b ? a : b;

        /// <summary>
        /// Both methods return at once and hook no signals, unlike ASP.NET Core's default console
        /// lifetime, which stops the host on Ctrl+C or SIGTERM; the host is stopped through
        /// BackendServer.StopAsync instead.
        /// </summary>
        sealed class NoLifetime : IHostLifetime
        {
            public Task WaitForStartAsync(CancellationToken cancellationToken) => Task.CompletedTask;

            public Task StopAsync(CancellationToken cancellationToken) => Task.CompletedTask;
        }
    }

    public static class Program
    {
        /// <summary>Runs the stand-in alone: --seed path (default seed.json beside the binary), port BACKEND_PORT or 5080.</summary>
        public static async Task Main(string[] args)
        {
            var index = Array.IndexOf(args, "--seed");
            var seedPath = index >= 0 && index + 1 < args.Length ? args[index + 1] : Path.Combine(AppContext.BaseDirectory, "seed.json");
            var port = Environment.GetEnvironmentVariable("BACKEND_PORT") is string p && p.Length > 0 ? p : "5080";
            var server = await BackendServer.StartAsync($"http://127.0.0.1:{port}/", await File.ReadAllTextAsync(seedPath));
            Console.WriteLine($"Backend stand-in on {server.Url}/api/ (seed {seedPath}); Ctrl+C stops it.");
            var stop = new TaskCompletionSource();
            Console.CancelKeyPress += (_, e) =>
            {
                e.Cancel = true;
                stop.TrySetResult();
            };
            AppDomain.CurrentDomain.ProcessExit += (_, _) => stop.TrySetResult();
            await stop.Task;
            await server.StopAsync();
        }
    }
}
