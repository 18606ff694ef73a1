/*
 * Feed entry for joining a challenge, dated at the join time. The subtitle inserts the challenge
 * name into a localized format string, while colour, icon and the today-only darker background
 * match the other challenge events.
 */
using System;
using Xamarin.Forms;

namespace obroza.Classes
{
    public class ChallengeJoinedEvent : IActivityFeedEvent
    {
        public int ChallengeId { get; set; }
        public string ChallengeName { get; set; }
        public string ChallengeTypeName { get; set; }
        public DateTime DateAndTime { get; set; }
        public string Title { get => Resources.Localization.AppResources.ActivityFeedChallengeJoinedChallengeAccepted; }
        /// <summary>
        /// string.Format renders a null ChallengeName as empty text rather than throwing.
        /// </summary>
        public string Subtitle { get => string.Format(Resources.Localization.AppResources.ActivityFeedChallengeJoinedSubTitle, ChallengeName); }
        public string Color { get => "#eb6129"; }
        public Color BackgroundColor { get { if (DateAndTime.Date == DateTime.Today) { return (Color)Application.Current.Resources["DarkerBackgroundColor"]; } else { return Xamarin.Forms.Color.Transparent; } } }
        public string IconSource => "resource://obroza.Resources.challenges.svg";
    }
}
