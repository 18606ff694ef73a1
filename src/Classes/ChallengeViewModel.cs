/*
 * View model for one challenge: dates, type, participant kind and the user and team participant
 * lists. InitData must run after the lists are assigned. It ranks whichever list the challenge
 * type uses, flags team rows, and builds user picture URLs. Text properties compare EndDate and
 * StartDate with today's local date and use localized resources. Date text comes from the platform
 * IDeviceDateTimeService. Equality, both here and in ChallengeComparer, depends on ChallengeId
 * alone, so lists and sets treat copies of one challenge as the same item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rg.Plugins.Popup.Services;
using obroza.Resources.Localization;
using obroza.Interfaces;
using Xamarin.Forms;
using SkiaSharp;

namespace obroza.Classes
{
    public class ChallengeViewModel : IEquatable<ChallengeViewModel>
    {
        public int ChallengeId { get; set; }
        public string ChallengeName { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        /// <summary>
        /// This needs a local user participant in UserParticipants; otherwise LocalParticipantUser
        /// is null and reading DateJoined throws.
        /// </summary>
        public DateTime DateJoined { get { return LocalParticipantUser.DateJoined; } }
        public int ChallengeTypeId { get; set; }
        public int DailyGoal { get; set; }
        public string ChallengeTypeName { get; set; }
        public string Description { get; set; }
        public int ParticipantTypeId { get; set; }
        public string ParticipantTypeName { get; set; }
        public string ActiveDays { get; set; } = "1111100";
        public int? DivisionId { get; set; }
        public int? CountryId { get; set; }
        public int SessionCount { get; set; }

        public List<ChallengeParticipantViewModel> UserParticipants { get; set; }
        public List<ChallengeParticipantViewModel> TeamParticipants { get; set; }

        /// <summary>
        /// Only ChallengeId is compared, so two objects with different names or participants are
        /// still equal. GetHashCode below uses the same field, which keeps hashing consistent.
        /// </summary>
        public bool Equals(ChallengeViewModel other)
        {
            if (other == null) { return false; }
            return (this.ChallengeId == other.ChallengeId);
        }

        public override int GetHashCode()
        {
            return this.ChallengeId.GetHashCode();
        }

        /// <summary>
        /// Counts include both the start and end days. Take a 10-day challenge (totalDays 10).
        /// Three days before the start, daysLeft is 13, which exceeds 10, so the text reads 3 days
        /// before start. On the end date daysLeft is 1, giving the final-day text. Four days before
        /// the end it is 5, giving "5 of 10". After the end it is 0 or less.
        /// </summary>
        public string FinishingInDays
        {
            get
            {
                int daysLeft = (EndDate.Date - DateTime.Now.Date).Days + 1;
                int totalDays = (EndDate.Date - StartDate.Date).Days + 1; 

                if (daysLeft <= 0)
                {
                    // If no date service is registered, the ?. yields null and the formatted end
                    // date is left empty.
                    return String.Format(AppResources.ModelsChallengeViewModelFinishingInDaysFinished, 
                        DependencyService.Get<IDeviceDateTimeService>()?.ConvertToDeviceShortDateFormat(EndDate.Date));
                }
                else if (daysLeft <= 1)
                {
                    return AppResources.ModelsChallengeViewModelFinishingInDaysFinal;
                }
                else if (daysLeft > totalDays)
                {
                    // The singular resource is used only when the start is exactly one day away.
                    return String.Format(daysLeft - totalDays == 1 ? AppResources.ModelsChallengeViewModelDaysBeforeStartSingular : AppResources.ModelsChallengeViewModelDaysBeforeStart, (daysLeft - totalDays));
                }
                else
                {
                    return String.Format(AppResources.ModelsChallengeViewModelFinishingInDaysLeft, daysLeft, totalDays);
                }
            }
        }

        public string DaysSinceStartString
        {
            get
            {
                // The start date is day 1. Dates before the start give zero or negative day
                // numbers.
                int daySinceStart = (DateTime.Now.Date - StartDate.Date).Days + 1;
                return String.Format(AppResources.ModelsChallengeViewModelDayOfChallenge, daySinceStart);
            }
        }

        public string SessionsCompletedString
        {
            get
            {
                return String.Format(AppResources.ModelsChallengeViewModelSessionsCompleted, this.SessionCount);
            }
        }

        public bool IsFinished
        {
            get
            {
                return EndDate.Date < DateTime.Now.Date;
            }
        }

        public bool IsActive
        {
            get
            {
                return !IsFinished;
            }
        }

        public string DateRangeString
        {
            get
            {
                // Without a registered date service, both conversions give null and the result is
                // just " - ".
                return DependencyService.Get<IDeviceDateTimeService>()?.ConvertToDeviceMediumDateFormat(StartDate) + " - " +
                    DependencyService.Get<IDeviceDateTimeService>()?.ConvertToDeviceMediumDateFormat(EndDate);
            }
        }

        public ChallengeParticipantViewModel LocalParticipantUserOrTeam
        {
            get
            {
                // In a team challenge this searches the team list, so the result may be a team row
                // rather than the user.
                return Participants?.Find(x => x.IsLocalParticipant == true);
            }
        }

        public ChallengeParticipantViewModel LocalParticipantUser
        {
            get
            {
                return UserParticipants?.Find(x => x.IsLocalParticipant == true);
            }
        }

        public bool IsGoalMaxSessions
        {
            get
            {
                return DailyGoal == 0;
            }
        }

        public bool IsTeamChallenge
        {
            get
            {
                // The comparison is exact and case-sensitive. Any other value, including null,
                // makes this a user challenge.
                return ParticipantTypeName == "team";
            }
        }

        public List<ChallengeParticipantViewModel> Participants //joined user or team participants
        {
            get
            {
                if (!IsTeamChallenge) { return UserParticipants; } else { return TeamParticipants; };
            }
        }

        /// <summary>
        /// Sorts by points, highest first; on a tie, the local participant comes first. It then
        /// gives dense ranks, for example points 50, 30, 30, 10 give positions 1, 2, 2, 3. The
        /// result is a new sorted list, while Position is written onto the same participant
        /// objects. Null or empty input is returned unchanged.
        /// </summary>
        private List<ChallengeParticipantViewModel> CalculatePositions(List<ChallengeParticipantViewModel> participants)
        {
            if (participants == null || participants.Count == 0) { return participants; }

            participants = participants.OrderByDescending(x => x.Points).ThenByDescending(x => x.IsLocalParticipant).ToList();
            var pos = 0;
            participants[pos].Position = 1;
            pos++;
            for (; pos < participants.Count; pos++)
            {
                if (participants[pos - 1].Points == participants[pos].Points)
                {
                    participants[pos].Position = participants[pos - 1].Position;

                } else
                {
                    participants[pos].Position = participants[pos-1].Position + 1;
                }
            }
            return participants;
        }

        /// <summary>
        /// Only the list chosen by IsTeamChallenge is ranked, so in team challenges
        /// UserParticipants keep whatever Position they had. Picture URLs are set on user rows in
        /// both cases.
        /// </summary>
        public void InitData()
        {
            // The result must be assigned back, because CalculatePositions returns a new sorted
            // list rather than reordering the old one.
            if (IsTeamChallenge) { TeamParticipants = this.CalculatePositions(TeamParticipants); 
                if (TeamParticipants != null)
                { foreach(ChallengeParticipantViewModel i in TeamParticipants) { i.IsTeam = true; } }
            } else { UserParticipants = this.CalculatePositions(UserParticipants); }
            if (UserParticipants != null)
            {
                foreach(ChallengeParticipantViewModel i in UserParticipants)
                {
                    // The user id is appended right after Config.BACKEND_API_URL with no separator
                    // added. User 42 gives "<base>users/profile-picture?userId=42". Any PictureUrl
                    // set earlier is overwritten.
                    i.PictureUrl = String.Format("{0}users/profile-picture?userId={1}", Config.BACKEND_API_URL, i.UserId);
                }
            }
        }
    }

    /// <summary>
    /// Compares challenges by ChallengeId, as ChallengeViewModel.Equals does. Two nulls are equal,
    /// a null never equals a non-null, and a null hashes to 0.
    /// </summary>
    public class ChallengeComparer : IEqualityComparer<ChallengeViewModel>
    {
        public bool Equals(ChallengeViewModel x, ChallengeViewModel y)
        {
            if (ReferenceEquals(x, y)) { return true; }
            if (x is null || y is null)
                return false;
            return x.ChallengeId == y.ChallengeId;
        }

        public int GetHashCode(ChallengeViewModel challenge)
        {
            if (challenge is null) { return 0; }
            return challenge.ChallengeId.GetHashCode();
        }
    }
}
