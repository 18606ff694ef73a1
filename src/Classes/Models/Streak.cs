/*
 * Holds current and maximum streak counts, both starting at zero. MaxStreakLast starts at the
 * moment of construction.
 */
using System;
namespace obroza.Classes.Models
{
    public class Streak
    {
        public Streak()
        {
            this.CurrentStreak = 0;
            this.MaxStreak = 0;
            this.MaxStreakLast = DateTime.Now;
        }
        public int CurrentStreak { get; set; }
        public int MaxStreak { get; set; }
        public DateTime MaxStreakLast { get; set; }
    }
}
