/*
 * Keeps the signed-in user's data in memory and in step with the backend: profile, division and
 * company, sessions, session types, activity settings history and challenge lists. FetchUserData
 * loads these in parallel after the user record. Sessions are held newest first, and several
 * methods take sessions[0] as the latest. Challenge lists and their feed events are rebuilt one
 * caller at a time under a static semaphore, both from explicit calls and from a two-minute timer,
 * and each successful rebuild raises OnChallengesDataChange. Daily goals are read from
 * seven-character strings indexed Monday to Sunday, and streaks walk back through them day by day.
 */
using FFImageLoading.Forms;
using obroza.Interfaces;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace obroza.Classes
{
    public class LocalDataManager
    {
        /// <summary>
        /// Starts as an empty User and is replaced by each FetchUserData; FirebaseUid must be set
        /// before that call.
        /// </summary>
        public User user;
        public CompanyDivision division;
        public Company company;

        public List<Session> sessions = new List<Session>();
        public List<SessionType> sessionTypes = new List<SessionType>();
        public List<ActivitySettingsHistory> activitySettingsHistory = new List<ActivitySettingsHistory>();

        public List<ChallengeViewModel> acceptedChallengeViews = new List<ChallengeViewModel>();
        public List<ChallengeViewModel> availableChallengeViews = new List<ChallengeViewModel>();
        public List<ChallengeViewModel> finishedChallengeViews = new List<ChallengeViewModel>();
        /// <summary>
        /// The three history lists stay null until the first RefreshChallengeData gets far enough
        /// to rebuild them.
        /// </summary>
        public List<ChallengeJoinedEvent> challengeJoinedHistory;
        public List<ChallengeFinishedEvent> challengeFinishedHistory;
        public List<ChallengeGoalAchievedEvent> challengeGoalAchievedHistory;

        /// <summary>
        /// Both flags start false. RecordNewSession sets both, and RefreshChallengeData sets the
        /// feed flag, telling those pages to rebuild.
        /// </summary>
        public bool activityFeedRefreshNeeded;
        public bool statsPageRefreshNeeded;

        /// <summary>
        /// Invoked after each successful challenge rebuild while the lock is still held;
        /// timer-driven rebuilds raise it on a thread-pool thread.
        /// </summary>
        public EventHandler OnChallengesDataChange;

        private System.Timers.Timer timerChallengeDataRefresh;
        /// <summary>
        /// Static with a count of one, so every LocalDataManager instance shares it and only one
        /// challenge rebuild runs at a time across all of them.
        /// </summary>
        private static SemaphoreSlim semaphoreSlimRefreshChallengeData = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Unless told otherwise, removes any cached profile photo file (File.Delete ignores a
        /// missing file). It then starts the refresh timer at once; a tick while user.UserId is 0
        /// returns early in RefreshChallengeData.
        /// </summary>
        public LocalDataManager(bool deleteProfilePhoto = true)
        {
            user = new User();
            activityFeedRefreshNeeded = false;
            statsPageRefreshNeeded = false;

            if (deleteProfilePhoto)
            {
                System.IO.File.Delete(ProfilePhotoFilename);
            }

            InitChallengeDataRefreshing();
        }

        /// <summary>
        /// Reloads the user record by FirebaseUid, then fetches the rest in parallel tasks and
        /// returns true only when all of them finish. Any exception, including the first task fault
        /// rethrown by Task.WhenAll, returns false, and fields already assigned by other tasks keep
        /// their new values.
        /// </summary>
        public async Task<bool> FetchUserData(bool downloadProfilePhoto = true)
        {
            try
            {
                user = await App.backendManager.GetUser(user.FirebaseUid);

                // A day string shorter than seven characters is replaced whole, so "11111" becomes
                // "0000000" and every day reads as disabled.
                if (user.ActiveDays.Length < 7)
                {
                    user.ActiveDays = "0000000";
                }

                if (user.DailyGoals.Length < 7)
                {
                    user.DailyGoals = "0000000";
                }

                if (user == null)
                {
                    return false;
                }

                List<Task> tasks = new List<Task>();

                tasks.Add(Task.Run(async () =>
                {
                    // The company lookup needs the division's CompanyId, so the two calls run in
                    // sequence inside one task.
                    division = await App.backendManager.GetDivision(user.DivisionId);
                    company = await App.backendManager.GetCompany(division.CompanyId);
                }));

                tasks.Add(Task.Run(async () =>
                {
                    // Sessions load before challenge data because the rebuild counts sessions per
                    // challenge and finds the session that met each goal.
                    await RefreshSessions();
                    await RefreshChallengeData();
                }));


                tasks.Add(Task.Run(async () =>
                {
                    sessionTypes = await App.backendManager.GetSessionTypes();
                }));

                tasks.Add(Task.Run(async () =>
                {
                    activitySettingsHistory = await App.backendManager.GetActivitySettingsHistory(user.UserId);
                }));

                if (downloadProfilePhoto)
                {
                    tasks.Add(Task.Run(async () => await DownloadProfilePhoto()));
                }

                await Task.WhenAll(tasks);

                return true;
            }
            catch
            {
                return false;
            }
        }

        public string ProfilePhotoFilename => Path.Combine(FileSystem.AppDataDirectory, "profile.jpg");

        /// <summary>
        /// Download errors are caught and leave no photo file behind.
        /// </summary>
        public async Task DownloadProfilePhoto()
        {
            try
            {
                //clear cache so in case profile photo has changed, it will be re-downloaded
                await ClearProfilePictureCache();

                //load profile photo url into cache
                await App.backendManager.GetUserProfilePicture(user.PictureUrl, ProfilePhotoFilename);
            }
            catch
            {
                //failed to download image, delete it so broken link is not cached
                File.Delete(ProfilePhotoFilename);
            }
        }

        public async Task<bool> SaveUserChanges()
        {
            return await App.backendManager.UpdateUser(user);
        }

        /// <summary>
        /// Uploads the picture, and only on success re-reads the user record for the server's
        /// PictureUrl, which becomes null if that re-read returns no user. The cache is cleared in
        /// both cases, and the upload's result is returned.
        /// </summary>
        public async Task<bool> UpdateUserProfilePicture(Stream profileImage)
        {
            bool result = await App.backendManager.UpdateUserProfilePicture(profileImage, user.UserId);
            if (result)
            {
                // The server names the uploaded picture, and the next download reads it there.
                user.PictureUrl = (await App.backendManager.GetUser(user.FirebaseUid))?.PictureUrl;
            }
            await ClearProfilePictureCache();
            return result;
        }

        private async Task ClearProfilePictureCache()
        {
            // Invalidates all FFImageLoading cache levels for the profile-picture endpoint URL
            // built from the user id, so a later load of that URL is not served from cache.
            await CachedImage.InvalidateCache($"{Config.BACKEND_API_URL}users/profile-picture?userId={user.UserId}", FFImageLoading.Cache.CacheType.All, true);
        }

        /// <summary>
        /// The cache is cleared whatever the delete returned.
        /// </summary>
        public async Task<bool> DeleteUserProfilePicture()
        {
            bool result = await App.backendManager.DeleteUserProfilePicture(user.UserId);
            await ClearProfilePictureCache();
            return result;
        }
        /// <summary>
        /// Replaces the local list and sorts it newest first (y compared to x). RefreshLastSession
        /// and NextSessionAvailableInMins rely on this order for sessions[0].
        /// </summary>
        public async Task<List<Session>> RefreshSessions()
        {
            sessions = await App.backendManager.GetSessions(user.UserId);

            sessions.Sort(delegate (Session x, Session y)
            {
                return y.DateAndTime.CompareTo(x.DateAndTime);
            });

            return sessions;
        }

        /// <summary>
        /// Reconciles the server's newest session into the local list and returns the local head
        /// afterwards; it returns null only when the server has none.
        /// </summary>
        public async Task<Session> RefreshLastSession()
        {
            System.Console.WriteLine("REFRESH LAST SESSION");
            Session lastSession = await App.backendManager.GetLastSession(user.UserId);

            if (lastSession == null)
            {
                return null;
            }

            // Compares only the newest local session, so at most one session is replaced or
            // inserted per call; an empty local list takes the server's last session.
            if (sessions.Count == 0 || sessions[0].SessionId != lastSession.SessionId)
            {
                //one of the common ids doesn't match
                if (sessions.Count > 0 && lastSession.DateAndTime <= sessions[0].DateAndTime)
                {
                    //database and app have different ids
                    //happens when database has been resetted and a new session is submited
                    Console.WriteLine("Database app missmatch");
                    // The server's session takes the place of the local head instead of being
                    // added, so the list length stays the same.
                    sessions[0] = lastSession;
                }
                else
                {
                    //session was added to database from another client
                    sessions.Insert(0, lastSession);
                }
            }

            return sessions[0];
        }

        public async Task<Session> RecordNewSession(string name)
        {
            // Requires exactly one session type with this name; zero or several matches return
            // null before anything changes locally.
            if (sessionTypes.FindAll(item => item.SessionTypeName == name).Count != 1)
            {
                return null;
            }

            Session newSession = new Session
            {
                UserId = user.UserId,
                DateAndTime = DateTime.SpecifyKind(DateTime.Now, DateTimeKind.Utc),
                SessionTypeId = sessionTypes.Find(item => item.SessionTypeName == name).SessionTypeId
            };

            //update UI instantly for good user experience
            activityFeedRefreshNeeded = true;
            statsPageRefreshNeeded = true;
            // The list is newest first, so this optimistic entry becomes sessions[0] and starts
            // the cooldown at once.
            sessions.Insert(0, newSession);

            (bool, Session) response = await App.backendManager.PostNewSession(newSession);

            if (response.Item1)
            {
                // Only the id is copied from the response; the local entry keeps its own time and
                // type.
                newSession.SessionId = response.Item2.SessionId;

                Session lastSession = await App.backendManager.GetLastSession(user.UserId);

                await RefreshChallengeData();

                // The result is a separate fetch of the server's last session, not the local
                // entry, and challenge data is rebuilt before returning it.
                return lastSession;
            }

            return null;
        }

        /// <summary>
        /// Keeps one local entry per calendar day: earlier entries on the same date are dropped
        /// before the new one is added, and then the backend call's result is returned. Example:
        /// changes at 09:00 and 15:00 on one day leave only the 15:00 entry locally.
        /// </summary>
        public async Task<bool> RecordActivitySettingsHistory()
        {
            ActivitySettingsHistory newActivitySettings = new ActivitySettingsHistory
            {
                UserId = user.UserId,
                DateAndTime = DateTime.SpecifyKind(DateTime.Now, kind: DateTimeKind.Utc),
                ActiveDays = user.ActiveDays,
                DailyGoal = user.DailyGoals
            };

            List<ActivitySettingsHistory> existing = activitySettingsHistory.FindAll(item => item.DateAndTime.Date == newActivitySettings.DateAndTime.Date);

            foreach (ActivitySettingsHistory activity in existing)
            {
                activitySettingsHistory.Remove(activity);
            }

            activitySettingsHistory.Add(newActivitySettings);

            return await App.backendManager.RecordActivitySettingsHistory(newActivitySettings);
        }

        public async Task<List<ActivitySettingsHistory>> RefreshActivitySettingsHistory()
        {
            activitySettingsHistory = await App.backendManager.GetActivitySettingsHistory(user.UserId);
            return activitySettingsHistory;
        }

        public async Task<bool> RefreshChallengeData()
        {
            //lock so function runs only once at a time to prevent duplicate data and NullPointerException
            await semaphoreSlimRefreshChallengeData.WaitAsync();

            //wrap the code in a try/finally block to ensure that the lock is released even if an error occurs
            try
            {
                // Returns false without a fetch while no user id is known, for example when the
                // timer ticks before FetchUserData.
                if (user == null || user.UserId == 0)
                {
                    return false;
                }

                List<ChallengeViewModel> challenges = await App.backendManager.GetChallengeData(user.UserId);


                // Accepted means the user takes part and the end date is today or later, with
                // duplicates removed by ChallengeComparer; a null fetch gives empty lists here.
                acceptedChallengeViews = challenges?.Where(item => item.LocalParticipantUserOrTeam != null && item.EndDate.Date >= DateTime.Today).Distinct(new ChallengeComparer()).ToList() ?? new List<ChallengeViewModel>();


                // Available means the user takes no part and the challenge has not ended; no
                // duplicate filter is applied.
                availableChallengeViews = challenges?.Where(item => item.LocalParticipantUserOrTeam == null && item.EndDate.Date >= DateTime.Today).ToList() ?? new List<ChallengeViewModel>();


                // Finished keeps joined challenges that ended one to six days ago. A challenge
                // that ended six days back gives TotalDays 6 and stays; one that ended seven days
                // back gives 7 and drops out.
                finishedChallengeViews = challenges?.Where(item => item.LocalParticipantUserOrTeam != null && item.EndDate.Date < DateTime.Today && (DateTime.Today - item.EndDate.Date).TotalDays < 7).Distinct(new ChallengeComparer()).ToList() ?? new List<ChallengeViewModel>();


                // Unlike the accepted list, this joined set has no end-date filter, so join and
                // goal events come from past challenges too.
                List<ChallengeViewModel> joinedAndFinishedChallenges = challenges?.Where(item => item.LocalParticipantUserOrTeam != null).Distinct(new ChallengeComparer()).ToList();

                challengeJoinedHistory = new List<ChallengeJoinedEvent>();
                challengeGoalAchievedHistory = new List<ChallengeGoalAchievedEvent>();

                foreach (ChallengeViewModel cvm in joinedAndFinishedChallenges)
                {
                    cvm.InitData();

                    // The join date comes from First over UserParticipants, which throws when the
                    // user is not listed there; the catch then ends the whole rebuild with false.
                    ChallengeJoinedEvent cje = new ChallengeJoinedEvent
                    {
                        ChallengeId = cvm.ChallengeId,
                        ChallengeName = cvm.ChallengeName,
                        ChallengeTypeName = cvm.ChallengeTypeName,
                        DateAndTime = cvm.UserParticipants.First(item => item.UserId == user.UserId).DateJoined
                    };

                    challengeJoinedHistory.Add(cje);

                    //populate number of sessions done in challenge duration
                    cvm.SessionCount = GetChallengeSessionCount(cvm);

                    challengeGoalAchievedHistory.AddRange(GetChallengeGoalAchievedEvents(cvm));
                }

                // Finished events are dated at the challenge end date. Placement formats the local
                // participant's position and the participant count, for example position 2 among
                // 10 participants.
                challengeFinishedHistory = finishedChallengeViews.Select(x => new ChallengeFinishedEvent
                {
                    ChallengeId = x.ChallengeId,
                    ChallengeName = x.ChallengeName,
                    ChallengeTypeName = x.ChallengeTypeName,
                    DateAndTime = x.EndDate,
                    Placement = string.Format(Resources.Localization.AppResources.ActivityFeedYouPlaced, x.LocalParticipantUserOrTeam.Position, x.Participants.Count)
                }).ToList();

                activityFeedRefreshNeeded = true;

                OnChallengesDataChange?.Invoke(this, new EventArgs());

                // True only when the fetch returned a list.
                return challenges != null;
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                semaphoreSlimRefreshChallengeData.Release();
            }
        }

        /// <summary>
        /// Walks each day from the later of the join date and the challenge start to the earlier of
        /// the challenge end and today. Example: a start on the 1st, a join on the 3rd, an end on
        /// the 10th and today the 5th give days 3, 4 and 5. A day yields an event only when its
        /// goal is enabled and met.
        /// </summary>
        private List<ChallengeGoalAchievedEvent> GetChallengeGoalAchievedEvents(ChallengeViewModel cvm)
        {
            List<ChallengeGoalAchievedEvent> output = new List<ChallengeGoalAchievedEvent>();
            //use the latest date from: user's join date or challenge start date
            DateTime from = new DateTime(Math.Max(cvm.LocalParticipantUser.DateJoined.Date.Ticks, cvm.StartDate.Ticks));
            //use the earliest date from: challenge end date or today
            DateTime to = new DateTime(Math.Min(cvm.EndDate.Date.Ticks, DateTime.Now.Date.Ticks));

            for (DateTime date = from; date <= to; date = date.AddDays(1))
            {
                //fetch goals for this date
                var goalProgress = App.localDataManager.GetChallengeGoalProgress(cvm, date);

                //make sure the goal is enabled for this day and the goal was actually met
                if (goalProgress.SessionGoal > 0 && goalProgress.SessionsCompleted >= goalProgress.SessionGoal)
                {
                    //select the Nth session of the day
                    DateTime achievedGoalAt = sessions.FindAll(item => item.DateAndTime.Date == date.Date).OrderBy(x => x.DateAndTime).Skip(goalProgress.SessionGoal - 1).Take(1).FirstOrDefault().DateAndTime;
                    //offset the session datetime by one to avoid sorting issues
                    achievedGoalAt = achievedGoalAt.AddMinutes(1);

                    // For a goal of 3, Skip(2) above takes the third earliest session of that day,
                    // counted over all the user's sessions rather than only challenge ones, and
                    // the event is dated one minute after it.
                    ChallengeGoalAchievedEvent cgae = new ChallengeGoalAchievedEvent
                    {
                        ChallengeId = cvm.ChallengeId,
                        ChallengeName = cvm.ChallengeName,
                        ChallengeTypeName = cvm.ChallengeTypeName,
                        DateAndTime = achievedGoalAt
                    };

                    output.Add(cgae);
                }
            }

            return output;
        }

        /// <summary>
        /// Blank or whitespace-only codes return false without a call. The trimmed, upper-cased
        /// form serves only that test, and the raw code goes to the backend.
        /// </summary>
        public async Task<bool> FetchCompanyAndDivision(string divisionCode)
        {
            if (string.IsNullOrEmpty(divisionCode?.Trim().ToUpper())) { return false; }

            division = await App.backendManager.GetDivision(divisionCode);

            if (division != null)
            {
                company = await App.backendManager.GetCompany(division.CompanyId);
            }

            if (user == null)
            {
                user = new User();
            }

            // The user's DivisionId is set whenever the division is found, even if the company
            // lookup then fails; a true result needs both to be found.
            if (division != null)
            {
                user.DivisionId = division.DivisionId;
            }

            return division != null && company != null;
        }

        /// <summary>
        /// Counts distinct sessions on the given date and takes the goal from the activity settings
        /// in force that day. The goal is -1 on a disabled day and stays 0 when there is no
        /// settings history.
        /// </summary>
        public GoalProgressEvent GetDailyGoalProgress(DateTime day)
        {
            int sessionsCompleted = 0;
            int sessionGoal = 0;

            if (sessions?.Count > 0)
            {
                sessionsCompleted = sessions.Distinct().ToList().FindAll(item => item.DateAndTime.Date == day.Date).Count;
            }

            if (activitySettingsHistory?.Count > 0)
            {
                ActivitySettingsHistory activitySetting = GetActivitySettingsAtDay(day);

                // Shifts DayOfWeek so that index 0 is Monday: Monday 1 gives 0, and Sunday 0 gives
                // -1, which wraps to 6.
                int dayIndex = (int)day.DayOfWeek - 1;
                if (dayIndex < 0)
                {
                    dayIndex = dayIndex + 7;
                }

                //goals for this day are disabled
                if (activitySetting.ActiveDays[dayIndex] == '0')
                {
                    sessionGoal = -1;
                }
                else
                {
                    //if this goal is for this day is enabled, the goal is always be a single digit "0"-"9"
                    sessionGoal = int.Parse(activitySetting.DailyGoal[dayIndex].ToString());
                }
            }

            return new GoalProgressEvent
            {
                SessionsCompleted = sessionsCompleted,
                SessionGoal = sessionGoal,
                DateAndTime = day,
            };
        }

        /// <summary>
        /// Uses the same day count as GetDailyGoalProgress but without Distinct, and takes the goal
        /// from the challenge's own ActiveDays and DailyGoal instead of the user's settings.
        /// </summary>
        public GoalProgressEvent GetChallengeGoalProgress(ChallengeViewModel challenge, DateTime day)
        {
            int sessionsCompleted = 0;
            int sessionGoal = 0;

            if (sessions?.Count > 0)
            {
                sessionsCompleted = sessions.FindAll(item => item.DateAndTime.Date == day.Date).Count;
            }

            int dayIndex = (int)day.DayOfWeek - 1;
            if (dayIndex < 0)
            {
                dayIndex = dayIndex + 7;
            }

            //goals for this day are disabled
            if (challenge.ActiveDays[dayIndex] == '0')
            {
                sessionGoal = -1;
            }
            else
            {
                sessionGoal = challenge.DailyGoal;
            }

            return new GoalProgressEvent
            {
                SessionsCompleted = sessionsCompleted,
                SessionGoal = sessionGoal,
                DateAndTime = day,
            };
        }

        /// <summary>
        /// A session belongs when its date falls between StartDate and EndDate inclusive and its
        /// weekday is marked '1' in the challenge's ActiveDays, indexed Monday first.
        /// </summary>
        private bool SessionPartOfChallenge(ChallengeViewModel challenge, Session session)
        {
            if (challenge == null || session == null)
            {
                return false;
            }

            //must be in the correct date range
            if (session.DateAndTime.Date >= challenge.StartDate && session.DateAndTime.Date <= challenge.EndDate)
            {
                //must be on an active day
                int dayIndex = (int)session.DateAndTime.DayOfWeek - 1;
                if (dayIndex < 0)
                {
                    dayIndex = dayIndex + 7;
                }
                return challenge.ActiveDays[dayIndex] == '1';
            }

            return false;
        }

        public int GetChallengeSessionCount(ChallengeViewModel challenge)
        {
            if (sessions?.Count > 0)
            {
                return sessions.FindAll(s => SessionPartOfChallenge(challenge, s)).Count;
            }

            return 0;
        }

        /// <summary>
        /// Sorts the shared history oldest first in place, then keeps the last entry dated on or
        /// before the day; if every entry is later, the oldest is returned. Example: entries on the
        /// 1st, 5th and 9th give the 5th for the 7th and the 1st for any day before it. The list
        /// must not be empty, and GetDailyGoalProgress checks that before calling.
        /// </summary>
        public ActivitySettingsHistory GetActivitySettingsAtDay(DateTime day)
        {
            //the database always returns the latest activity settings changes at the background but let's not make any unneeded asumptions
            activitySettingsHistory.Sort(delegate (ActivitySettingsHistory x, ActivitySettingsHistory y)
            {
                return x.DateAndTime.CompareTo(y.DateAndTime);
            });

            ActivitySettingsHistory output = activitySettingsHistory[0];

            for (int i = 0; i < activitySettingsHistory.Count; i++)
            {
                if (activitySettingsHistory[i].DateAndTime.Date <= day.Date)
                {
                    output = activitySettingsHistory[i];
                }
                else
                {
                    break;
                }
            }

            return output;
        }

        /// <summary>
        /// Walks back from the day before the query day to the date of the first session, judging
        /// each day's goal. CurrentStreak counts met days until the first miss, and MaxStreak is
        /// the longest met run seen. Days with no enabled goal neither extend nor break a run. The
        /// query day counts only when it is already met, so an unmet query day does not end the
        /// current streak.
        /// </summary>
        public Models.Streak GetGoalStreakLengthAtDay(DateTime day, int days)
        {
            Models.Streak output = new Models.Streak();

            if (sessions.Count < 1)
            {
                return output;
            }

            DateTime date = day;
            int streakCountTotal = 0;
            int maxStreakCount = 0;
            bool lastStreakNotEnded = true;

            int currentStreakCount = 0;

            //make the query DateTime day and Streak.MaxStreak both inclusive by adding 1 if today's goal has been achived
            GoalProgressEvent todaysGoalProgress = GetDailyGoalProgress(day.Date);
            if (todaysGoalProgress.SessionGoal > 0 && todaysGoalProgress.SessionsCompleted >= todaysGoalProgress.SessionGoal)
            {
                streakCountTotal++;
                currentStreakCount++;
                maxStreakCount++;
            }

            // Sorted newest first, so the last element is the earliest session, which gives the
            // walk's stopping date.
            sessions.Sort(delegate (Session x, Session y)
            {
                return y.DateAndTime.CompareTo(x.DateAndTime);
            });

            //iterate backwards from query date until first session of local user to check for streaks (goals)
            DateTime firstSessionDate = sessions[sessions.Count - 1].DateAndTime.Date;

            // Example: the query day is unmet, the two days before it are met and the third is
            // missed. That gives CurrentStreak 2 and MaxStreak 2, and the walk then goes on
            // looking for a longer earlier run.
            for (date = day.Date.AddDays(-1); date.Date >= firstSessionDate.Date; date = date.AddDays(-1))
            {
                GoalProgressEvent progress = GetDailyGoalProgress(date.Date);

                //make sure goal is enabled for this day
                if (progress.SessionGoal > 0)
                {
                    if (progress.SessionsCompleted >= progress.SessionGoal)
                    {
                        streakCountTotal++;
                        maxStreakCount = Math.Max(streakCountTotal, maxStreakCount);

                        //streak has not ended, keep counting latest streak
                        if (lastStreakNotEnded)
                        {
                            currentStreakCount++;
                        }
                    }
                    else
                    {
                        //reset streak
                        maxStreakCount = Math.Max(streakCountTotal, maxStreakCount);
                        streakCountTotal = 0;
                        lastStreakNotEnded = false;

                        // The walk stops at the first miss lying at least the given number of days
                        // before the query day; met days reached before that miss still count.
                        if ((day - date).TotalDays >= days)
                        {
                            break;
                        }
                    }
                }
            }

            output.CurrentStreak = currentStreakCount;
            output.MaxStreak = maxStreakCount;
            return output;
        }

        /// <summary>
        /// Sorts the shared list newest first in place and returns the date part of its last,
        /// earliest, session, or null when there are no sessions.
        /// </summary>
        public DateTime? DateOfFirstSession()
        {
            if (sessions.Count < 1)
            {
                return null;
            }

            sessions.Sort(delegate (Session x, Session y)
            {
                return y.DateAndTime.CompareTo(x.DateAndTime);
            });

            return sessions[sessions.Count - 1].DateAndTime.Date;
        }

        /// <summary>
        /// Rebuilds challenge data after a successful join and returns true whatever that rebuild
        /// returns; a refused join or any exception gives false.
        /// </summary>
        public async Task<bool> JoinIndividualChallenge(ChallengeViewModel challengeView)
        {
            try
            {
                bool result = await App.backendManager.JoinIndividualChallenge(challengeView.ChallengeId);

                if (result)
                {
                    await RefreshChallengeData();
                    return true;
                }

                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Same pattern as JoinIndividualChallenge, keyed by challenge and team id.
        /// </summary>
        public async Task<bool> JoinTeamChallenge(int challengeId, int teamId)
        {
            try
            {
                bool result = await App.backendManager.JoinTeamChallenge(challengeId, teamId);

                if (result)
                {
                    await RefreshChallengeData();
                    return true;
                }

                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Same refresh-after-success pattern as the join methods.
        /// </summary>
        public async Task<bool> LeaveChallenge(ChallengeViewModel challengeView)
        {
            try
            {
                bool result = await App.backendManager.LeaveChallenge(challengeView.ChallengeId);

                if (result)
                {
                    await RefreshChallengeData();
                    return true;
                }

                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Gives the minutes left of the cooldown after the newest session, never negative.
        /// Example: with a session 10.7 minutes ago, TotalMinutes truncates to 10 and
        /// SESSION_COOLDOWN_TIME_MINUTES minus 10 is returned, or 0 once that difference reaches
        /// zero or below.
        /// </summary>
        public int NextSessionAvailableInMins()
        {
            if (sessions == null || sessions.Count == 0)
            {
                return 0;
            }

            var timeDiff = DateTime.Now - sessions[0].DateAndTime;
            int minsDiff = Config.SESSION_COOLDOWN_TIME_MINUTES - (int)timeDiff.TotalMinutes;

            if (minsDiff <= 0)
            {
                return 0;
            }

            return minsDiff;
        }

        private void InitChallengeDataRefreshing()
        {
            timerChallengeDataRefresh = new System.Timers.Timer();
            // The interval is in milliseconds, so 120000 fires every two minutes, and the timer
            // repeats by default.
            timerChallengeDataRefresh.Interval = 120000;
            timerChallengeDataRefresh.Elapsed += TimerChallengeDataRefresh_Elapsed;
            timerChallengeDataRefresh.Start();
        }

        private void TimerChallengeDataRefresh_Elapsed(object sender, ElapsedEventArgs e)
        {
            // The tick does not wait for this task. Ticks that overlap a running rebuild queue on
            // the semaphore, and ticks while offline do nothing.
            Task.Run(async () =>
            {
                if (App.backendManager.ActiveInternetConnection())
                {
                    await RefreshChallengeData();
                }
            });
        }

        /// <summary>
        /// Stops further timer ticks; a rebuild that has already started still runs to the end.
        /// </summary>
        public void CleanUp()
        {
            timerChallengeDataRefresh.Stop();
        }
    }
}
