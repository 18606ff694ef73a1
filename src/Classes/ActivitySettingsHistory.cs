/*
 * Plain record tying a user and timestamp to that user's active-days and daily-goal setting
 * strings.
 */
using System;
namespace obroza.Classes
{
    public class ActivitySettingsHistory
    {
        public int UserId { get; set; }
        public DateTime DateAndTime { get; set; }
        public string ActiveDays { get; set; }
        public string DailyGoal { get; set; } // concatenated string of comma delim sessiontype:dailygoal
    }
}
