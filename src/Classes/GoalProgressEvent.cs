/*
 * Feed entry for daily session goal progress: the title formats the completed and goal counts, and
 * the subtitle picks an encouraging text from those counts and the entry's date. Only entries
 * dated today get the darker background.
 */
using System;
using Xamarin.Forms;

namespace obroza.Classes
{
    public class GoalProgressEvent : IActivityFeedEvent
    {
        public int SessionsCompleted { get; set; }
        public int SessionGoal { get; set; }
        public DateTime DateAndTime { get; set; }

        public string Title { get => string.Format(Resources.Localization.AppResources.ActivityFeedGoalProgressGoalsAchieved, SessionsCompleted, SessionGoal); }
        public string Subtitle
        {
            get
            {
                // Any non-positive goal counts as met here, so a disabled day (-1) with no
                // sessions gives 0 >= -1 and reads as great work. Below the goal, only today's
                // entries say get started (0 sessions) or keep it up; an unmet past day asks the
                // user to adjust goals.
                if (SessionsCompleted >= SessionGoal)
                {
                    return Resources.Localization.AppResources.ActivityFeedGoalProgressGreatWork;
                }
                else
                {
                    if (DateAndTime.Date == DateTime.Now.Date && SessionsCompleted == 0)
                    {
                        return Resources.Localization.AppResources.ActivityFeedGoalProgressGetStarted;
                    }
                    else if (DateAndTime.Date == DateTime.Now.Date && SessionsCompleted > 0)
                    {
                        return Resources.Localization.AppResources.ActivityFeedGoalProgressKeepItUp;
                    }

                    return Resources.Localization.AppResources.ActivityFeedGoalProgressAdjustGoals;
                }
            }
        }
        public string Color { get => "#51b551"; }
        public Color BackgroundColor { get { if (DateAndTime.Date == DateTime.Today) { return (Color)Application.Current.Resources["DarkerBackgroundColor"]; } else { return Xamarin.Forms.Color.Transparent; } } }
        public string IconSource => "resource://obroza.Resources.goals.svg";
    }
}
