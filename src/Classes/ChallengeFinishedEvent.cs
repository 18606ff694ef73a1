/*
 * Feed entry for an ended challenge; the subtitle joins the challenge name to a placement text set
 * from outside. Entries dated today take the darker background resource, and older ones stay
 * transparent.
 */
using System;
using Xamarin.Forms;

namespace obroza.Classes
{
    public class ChallengeFinishedEvent : IActivityFeedEvent
    {
        public int ChallengeId { get; set; }
        public string ChallengeName { get; set; }
        public string ChallengeTypeName { get; set; }
        public DateTime DateAndTime { get; set; }

        public string Title { get => Resources.Localization.AppResources.ActivityFeedChallengeFinished; }
        /// <summary>
        /// A null Placement leaves the subtitle ending in " - ", since concatenation treats null as
        /// empty.
        /// </summary>
        public string Subtitle { get => ChallengeName + " - " + Placement; }
        public string Color { get => "#eb6129"; }
        public Color BackgroundColor { get { if (DateAndTime.Date == DateTime.Today) { return (Color)Application.Current.Resources["DarkerBackgroundColor"]; } else { return Xamarin.Forms.Color.Transparent; } } }
        public string IconSource => "resource://obroza.Resources.challenges.svg";
        public string Placement { get; set; }
    }
}
