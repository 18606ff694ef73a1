/*
 * Challenge record whose two computed properties compare EndDate's calendar date with today's
 * local date. Both ignore time of day. FinishingInDaysString gives a countdown message. IsFinished
 * reports whether the end date has passed.
 */
using System;
namespace obroza.Classes
{
    public class Challenge
    {
        public int ChallengeId { get; set; }
        public string ChallengeName { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public int ChallengeTypeId { get; set; }
        public int DailyGoal { get; set; }

        public string FinishingInDaysString
        {
            get
            {
                int daysLeft = (EndDate.Date - DateTime.Now.Date).Days;
                // Any count of one or less takes this branch, including zero or negative counts
                // after the end date. An end date of tomorrow gives 1 and so also reads "Finishing
                // today!".
                if (daysLeft <= 1)
                {
                    return "Finishing today!";
                } else
                {
                    return String.Format("Finishing in {0} days!", daysLeft);
                }
            }
        }

        public bool IsFinished
        {
            get
            {
                // The end day itself still counts as unfinished; this turns true only from the
                // next day.
                return EndDate.Date < DateTime.Now.Date;
            }
        }
    }
}
