/*
 * Builds a feed of past sessions and challenge events grouped by calendar day, newest first, and
 * shows a countdown until the next session is available. The constructor, pull-to-refresh, a
 * pending-refresh flag and the countdown reaching zero all rebuild the feed through PopulateFeed.
 * PopulateFeed reads App.localDataManager, sorts the events by time, groups them into at most ten
 * days and puts each day's goal progress at the top of that day. OnShow starts a background loop
 * that runs UpdateSessionTimer on the main thread every ten seconds, and OnHide clears the flag
 * that stops it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Services;
using obroza.Classes;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using obroza.Interfaces;
using Xamarin.Essentials;
using System.Windows.Input;
using obroza.Resources.Localization;

namespace obroza.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ActivityFeedPage : ContentPage, ITabPageContent
    {
        public ICommand RefreshCommand { get; }
        /// <summary>
        /// Day groups currently bound to the list view; null until the first PopulateFeed.
        /// </summary>
        private List<ActivityFeedDay> activityDayList = null;
        private bool keepUpdatingSessionTimer = false;
        /// <summary>
        /// Generation counter for timer loops; each start increments it, so any older loop sees a
        /// mismatch and exits after its next sleep.
        /// </summary>
        private int sessionTimerLoop = 0;

        //CONSTRUCT
        public ActivityFeedPage()
        {
            InitializeComponent();
            RefreshCommand = new Command(ExecuteRefreshCommand);
            listView.RefreshCommand = RefreshCommand;
            PopulateFeed();
        
        }

        // Refresh update.
        async void ExecuteRefreshCommand()
        {
            try
            {
                // Both refreshes finish before the rebuild, so PopulateFeed reads the updated
                // data.
                await App.localDataManager.RefreshSessions();
                await App.localDataManager.RefreshChallengeData();
                ClearFeed();
                PopulateFeed();
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
            }
            finally
            {
                // Runs in finally, so the spinner stops and the flag clears even when a refresh
                // throws; the feed then keeps its old contents.
                listView.IsRefreshing = false;
                App.localDataManager.activityFeedRefreshNeeded = false;
            }
        }

        void ClearFeed()
        {
            // Assigns new empty lists, so the list view drops its reference to the old groups.
            listView.ItemsSource = new List<ActivityFeedDay>();
            activityDayList = new List<ActivityFeedDay>();
        }

        void PopulateFeed()
        {
            Console.WriteLine("REFRESH ACIVITIES");
            //Make sure statistics are up to date
            if (StatisticsPage.instance != null)
            {
                StatisticsPage.instance.RefreshPage();
            }

            //Build a list of events from remote sessions and challenges
            List<IActivityFeedEvent> activityFeedEvents = GetActivityFeedEvents();
            
            //Group the events into days
            activityDayList = GroupActivityEventsIntoDays(activityFeedEvents);
            // Days are sorted newest first, so the range keeps the most recent days with events;
            // for example, 14 days become days 0 to 9 and the four oldest are dropped.
            const int MAX_NUM_DAYS_SHOWN = 10;
            if (activityDayList.Count > MAX_NUM_DAYS_SHOWN)
            {
                activityDayList = activityDayList.GetRange(0, MAX_NUM_DAYS_SHOWN);
            }

            //Add daily goal progress events to the local groups.
            AddDailyGoalSummaries(activityDayList);

            listView.ItemsSource = activityDayList;

            // GroupActivityEventsIntoDays always returns a list, so in practice the placeholder
            // shows only when there are no events.
            placeholderSection.IsVisible = activityDayList == null || activityDayList.Count == 0;
        }

        List<IActivityFeedEvent> GetActivityFeedEvents()
        {
            var activityFeedEvents = new List<IActivityFeedEvent>();
            if (App.localDataManager.sessions != null)
            {
                // Only sessions pass through Distinct; challenge histories are added as they are.
                activityFeedEvents.AddRange(App.localDataManager.sessions.Distinct());
            }
            if (App.localDataManager.challengeJoinedHistory != null)
            {
                activityFeedEvents.AddRange(App.localDataManager.challengeJoinedHistory);
            }
            if (App.localDataManager.challengeFinishedHistory != null)
            {
                activityFeedEvents.AddRange(App.localDataManager.challengeFinishedHistory);
            }
            if (App.localDataManager.challengeGoalAchievedHistory != null)
            {
                activityFeedEvents.AddRange(App.localDataManager.challengeGoalAchievedHistory);
            }
            // Sorts newest first, so events inside each day group keep this descending order.
            activityFeedEvents.Sort(
                (x, y) => y.DateAndTime.CompareTo(x.DateAndTime));
            return activityFeedEvents;
        }

        List<ActivityFeedDay> GroupActivityEventsIntoDays(List<IActivityFeedEvent> activityFeedEvents)
        {
            List<ActivityFeedDay> activityFeedDays = new List<ActivityFeedDay>();
            foreach (IActivityFeedEvent feedEvent in activityFeedEvents)
            {
                // Groups by the date alone, so events at 09:00 and 21:30 on the same day share one
                // group.
                ActivityFeedDay dayGroup = activityFeedDays.Find(item => item.Date == feedEvent.DateAndTime.Date);
                if (dayGroup == null)
                {
                    dayGroup = new ActivityFeedDay() { Date = feedEvent.DateAndTime.Date };
                    activityFeedDays.Add(dayGroup);
                }
                dayGroup.Add(feedEvent);
            }
            // Sorts the groups by date, newest day first.
            activityFeedDays.Sort((x, y) => y.Date.CompareTo(x.Date));
            return activityFeedDays;
        }

        void AddDailyGoalSummaries(List<ActivityFeedDay> activityFeedDays)
        {
            foreach (ActivityFeedDay day in activityFeedDays)
            {
                GoalProgressEvent dayGoalProgress = App.localDataManager.GetDailyGoalProgress(day.Date);
                // Days with a session goal of zero or less get no summary; index 0 places the
                // summary above that day's events.
                if (dayGoalProgress.SessionGoal > 0)
                {
                    day.Insert(0, dayGoalProgress);
                }
            }
        }

        //SESSION TIMER
        void MaintainSessionTimerUpdates()
        {
            keepUpdatingSessionTimer = true;
            // The generation number this loop owns, compared on each pass.
            int loop = ++sessionTimerLoop;

            // The loop posts one timer update to the main thread every ten seconds. It checks the
            // flag only after sleeping, so it can stop up to ten seconds after the flag is
            // cleared, and one more update may still run. A newer loop also ends it.
            Task.Run(() =>
            {
                do
                {
                    MainThread.BeginInvokeOnMainThread(new Action(() =>
                    {
                        UpdateSessionTimer();
                    }));
                    System.Threading.Thread.Sleep(10000);
                } while (keepUpdatingSessionTimer == true && loop == sessionTimerLoop);
            });
        }

        void UpdateSessionTimer()
        {
            // A positive value such as 5 fills the localized countdown text; zero or less means a
            // session is available now.
            int minLeft = App.localDataManager.NextSessionAvailableInMins();
            if (minLeft > 0)
            {
                nextSessionTimer.IsVisible = true;
                nextSessionTimer.Text = String.Format(AppResources.ActivityFeedMinUntilSession, minLeft);
            }
            else
            {
                nextSessionTimer.IsVisible = false;
                // Stops the loop at its next check, then rebuilds the feed so it reflects the
                // current data.
                keepUpdatingSessionTimer = false;
                //update the activities
                ClearFeed();
                PopulateFeed();
            }
        }

        //INTERFACE ITabPageContent

        public Task OnShow()
        {
            //Start looking for updates to the activity feed if they are needed
            MaintainSessionTimerUpdates();

            // Rebuilds only when the flag is set, then clears it so a later show skips the
            // rebuild.
            if(App.localDataManager.activityFeedRefreshNeeded == true)
            {
                ClearFeed();
                PopulateFeed();
                App.localDataManager.activityFeedRefreshNeeded = false;
            }

            return Task.CompletedTask;
        }

        public void OnHide()
        {
            // The loop notices this only after its current ten-second sleep.
            keepUpdatingSessionTimer = false;
        }

        public Color PageColor()
        {
            return (Color)Application.Current.Resources["ActivityFeedPrimary"];
        }

        //Disable android back button for this page
        protected override bool OnBackButtonPressed()
        {
            // Returning true consumes the back press, so the page stays open and a logout
            // confirmation popup appears instead.
            LogoutConfirmationPopup();
            return true;
        }

        public async void LogoutConfirmationPopup()
        {
            // open action page as popup
            await PopupNavigation.Instance.PushAsync(new LogoutConfirmationPopup());
        }

    }
}
