/*
 * Feed entry for a day on which a challenge's daily goal was met, with a fixed localized title and
 * the challenge name as subtitle. Icon and colour match the other challenge events, and only
 * entries dated today get the darker background.
 */
using System;
using Xamarin.Forms;

namespace obroza.Classes
{
    public class ChallengeGoalAchievedEvent : IActivityFeedEvent
    {
        public int ChallengeId { get; set; }
        public string ChallengeName { get; set; }
        public string ChallengeTypeName { get; set; }
        public DateTime DateAndTime { get; set; }
        public string Title { get => Resources.Localization.AppResources.ActivityFeedChallengeGoalAchieved; }
        public string Subtitle { get => ChallengeName; }
        public string Color { get => "#eb6129"; }
        public Color BackgroundColor { get { if (DateAndTime.Date == DateTime.Today) { return (Color)Application.Current.Resources["DarkerBackgroundColor"]; } else { return Xamarin.Forms.Color.Transparent; } } }
        public string IconSource => "resource://obroza.Resources.challenges.svg";
    }
}
