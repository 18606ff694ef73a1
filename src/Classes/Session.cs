/*
 * A completed session of a given type at a given time, shown as an activity-feed entry. Every
 * display property except Subtitle and BackgroundColor looks up its SessionType in
 * App.localDataManager.sessionTypes. Those properties require that a matching type has been
 * loaded. Equality and hashing treat sessions of the same type in the same minute as one, so
 * duplicate records collapse in sets and Distinct.
 */
using System;
using System.Linq;
using obroza.Interfaces;
using Xamarin.Forms;

namespace obroza.Classes
{
    public class Session : IActivityFeedEvent, IEquatable<Session>
    {
        public int SessionId { get; set; }
        public int UserId { get; set; }
        public DateTime DateAndTime { get; set; }
        public int SessionTypeId { get; set; }

        /// <summary>
        /// SessionId and UserId are ignored. For example, sessions of one type logged at 10:15:05
        /// and 10:15:59 are equal, while one at 10:16:00 is not.
        /// </summary>
        public bool Equals(Session other)
        {
            if (other == null) { return false; }
            return (this.SessionTypeId == other.SessionTypeId && this.DateTrimmedToMinute(this.DateAndTime) == this.DateTrimmedToMinute(other.DateAndTime));
        }

        /// <summary>
        /// Seconds and sub-second ticks are dropped; year through minute are kept.
        /// </summary>
        private DateTime DateTrimmedToMinute(DateTime date) {
            return new DateTime(date.Year, date.Month, date.Day, date.Hour, date.Minute, 0);
        }

        public override int GetHashCode()
        {
            // Hashes the same two values Equals compares, so equal sessions always hash alike.
            return this.SessionTypeId.GetHashCode() ^ this.DateTrimmedToMinute(this.DateAndTime).GetHashCode();
        }

        private SessionType GetSessionType()
        {
            // First throws when no loaded session type has this SessionTypeId.
            return App.localDataManager.sessionTypes.First(item => item.SessionTypeId == this.SessionTypeId);
        }

        public string Title
        {
            get
            {
                var sessiontype = this.GetSessionType();
                // Capitalizes the first letter and lowercases the rest, so "YOGA" becomes "Yoga".
                // An empty name makes Substring throw.
                string type = sessiontype.SessionTypeName.Substring(0, 1).ToUpper() + sessiontype.SessionTypeName.Substring(1).ToLower();
                // The duration shows up to two decimals with trailing zeros dropped: 600 s gives
                // "10", 90 s gives "1.5" and 100 s gives "1.67". The decimal separator follows the
                // current culture.
                string timeInMinutes = String.Format("{0:0.##}", (sessiontype.TimeSeconds / 60f));
                return type + " - " + timeInMinutes + " min";
            }
        }

        public string Subtitle
        {
            get
            {
                return DependencyService.Get<IDeviceDateTimeService>()?.ConvertToDeviceTimeFormat(DateAndTime);
            }
        }

        public string Color
        {
            get
            {
                var sessiontype = this.GetSessionType();
                // Themes 0, 1 and 2 each have their own hex colour. Any other theme value falls
                // back to grey.
                switch(sessiontype.Theme)
                {
                    case 0:    // Relax
                        return "#00AAE7";
                    case 1:    // Energise
                        return "#fabf2a";
                    case 2:    // Stretch
                        return "#A064F4";
                    default:
                        return "#888888";
                }
            }
        }

        public Xamarin.Forms.Color BackgroundColor
        {
            get
            {
                // Only sessions dated today get the highlight. It requires a Color resource under
                // this key in the application resources.
                if (this.DateAndTime.Date == DateTime.Today) {
                    return (Xamarin.Forms.Color)Application.Current.Resources["DarkerBackgroundColor"];
                }
                return Xamarin.Forms.Color.Transparent;
            }
        }

        public string IconSource {
            get {
                var sessiontype = this.GetSessionType();
                // Unknown themes give an empty icon source.
                switch(sessiontype.Theme)
                {
                    case 0:    // Relax
                        return "resource://obroza.Resources.relax.svg";
                    case 1:    // Energise
                        return "resource://obroza.Resources.energize.svg";
                    case 2:    // Stretch
                        return "resource://obroza.Resources.stretch.svg";
                    default:
                        return "";
                }
            }
        }
    }
}
