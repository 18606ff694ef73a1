/*
 * Account and profile record for a user: identity, body measurements, division, activity and goal
 * strings, access level, picture, core hours, language and measurement system. The constructor
 * supplies defaults for hours, goals, active days, language and units. Any value from elsewhere
 * overwrites them when assigned.
 */
using System;

namespace obroza.Classes
{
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

        public string ActiveDays { get; set; }
        public string DailyGoals { get; set; } //concatenated string of comma delim sessiontype:dailygoal

        public int AccessLevel { get; set; }
        public string FirebaseUid { get; set; }
        public string PictureUrl { get; set; }
        public TimeSpan CoreStartTime { get; set; }
        public TimeSpan CoreEndTime { get; set; }

        public int LanguageId { get; set; }
        public int MeasurementSystemId { get; set; }

        /// <summary>
        /// The core hours default to 08:00 to 17:00. Goals and active days get seven-character
        /// strings. Language id defaults to 1, and the measurement system is stored as the int
        /// value of the Metric enum member.
        /// </summary>
        public User()
        {
            this.CoreStartTime = new TimeSpan(8, 0, 0);
            this.CoreEndTime = new TimeSpan(17, 0, 0);
            this.DailyGoals = "3333333";
            this.ActiveDays = "1111100";
            this.LanguageId = 1;
            this.MeasurementSystemId = (int)MeasurementSystem.Metric;
        }

    }
}
