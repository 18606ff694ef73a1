/*
 * Shows the user's goal progress as a week of progress rings or as month and quarter line charts,
 * with streak text for the period shown. `RefreshPage` resets to today's week, then
 * `ChangeStatsView` stores the period and tab and builds either view. The rings, labels,
 * highlights and tap buttons of the week view are created in code and added to `pageLayout`;
 * `ClearRingGraphs` removes them before every rebuild. The fields `displayedDate`, `displayedTab`
 * and `goalProgressDays` are shared by the build, heading, streak and navigation methods. The date
 * buttons page by 7 days, 1 month or 3 months.
 */
using System;
using System.Collections.Generic;
using obroza.Interfaces;
using ProgressRingControl.Forms.Plugin;
using System.Threading.Tasks;
using Microcharts;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Localise = obroza.Resources.Localization.AppResources;
using obroza.Classes;
using obroza.Classes.Models;

namespace obroza.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StatisticsPage : ContentPage, ITabPageContent
    {
        /// <summary>
        /// Chooses the view `ChangeStatsView` builds: `Week` gets rings, `Month` and `Quarter` get
        /// the line charts. `Week` is also the field's default before the first `ChangeStatsView`
        /// call.
        /// </summary>
        private enum Tab { Week, Month, Quarter }

        // Week
        List<GoalProgressEvent> goalProgressDays;
        /// <summary>
        /// These four lists run in parallel: entry i of each belongs to day i of
        /// `goalProgressDays`, and `ChangeRingGraphFocus` indexes all of them with one ring index,
        /// so they must stay the same length.
        /// </summary>
        List<ProgressRing> weekdayRings;
        List<Label> weekdayRingLabels;
        List<Button> weekdayRingButtons;
        List<Frame> weekdayRingHighlights;

        // Shared
        DateTime displayedDate;
        /// <summary>
        /// Read by the navigation, streak, paging and line-graph methods; set in `ChangeStatsView`.
        /// </summary>
        Tab displayedTab; // Which tab the user is currently viewing

        /// <summary>
        /// Holds the most recently constructed page; assigned before anything else in the
        /// constructor.
        /// </summary>
        public static StatisticsPage instance;

        public StatisticsPage()
        {
            instance = this;
            InitializeComponent();

            // The lists must exist before `RefreshPage`, because `ClearRingGraphs` enumerates them
            // on the first build.
            weekdayRings = new List<ProgressRing>();
            weekdayRingLabels = new List<Label>();
            weekdayRingButtons = new List<Button>();
            weekdayRingHighlights = new List<Frame>();

            RefreshPage();
            // Each time the `App` sends "RESUME", this page's `OnAppearing` runs; the page itself
            // is the subscriber.
            MessagingCenter.Subscribe<App>(this, "RESUME", (source) =>
            {
                OnAppearing();
            });
        }

        /// <summary>
        /// Returns the page to today's week. It clears `statsPageRefreshNeeded` at the end, so
        /// `OnShow` skips rebuilding until that flag is set again.
        /// </summary>
        public void RefreshPage()
        {
            Console.WriteLine("REFRESH STATS");
            displayedDate = DateTime.Now.Date;
            // These two calls still see the previous tab and `goalProgressDays`; `ChangeStatsView`
            // repeats both for `Week`. On the first call the tab is `Week`, so `RefreshStreakText`
            // never reads the still-null list.
            UpdateDateNavigationButtonState();
            RefreshStreakText();
            ChangeStatsView(displayedDate, Tab.Week);
            App.localDataManager.statsPageRefreshNeeded = false;
        }

        /// <summary>
        /// Greys all three tab buttons and underlines, then recolours only the active tab with the
        /// `StatisticsPrimary` resource.
        /// </summary>
        private void UpdateTimeframeTabState()
        {
            weekButton.TextColor = monthButton.TextColor = quarterButton.TextColor = Color.FromHex("#727171");
            weekHighlight.Color = monthHighlight.Color = quarterHighlight.Color = Color.FromHex("#727171");

            switch (displayedTab)
            {
                case Tab.Week:
                    weekButton.TextColor = weekHighlight.Color = (Color)Application.Current.Resources["StatisticsPrimary"];
                    break;
                case Tab.Month:
                    monthButton.TextColor = monthHighlight.Color = (Color)Application.Current.Resources["StatisticsPrimary"];
                    break;
                case Tab.Quarter:
                    quarterButton.TextColor = quarterHighlight.Color = (Color)Application.Current.Resources["StatisticsPrimary"];
                    break;
            }
        }

        /// <summary>
        /// Tab and date are stored first because every method called after them reads those fields.
        /// Streak text runs last: for month and quarter it needs the end date of the
        /// `goalProgressDays` that the display method has just built.
        /// </summary>
        private void ChangeStatsView(DateTime date, Tab timeframe)
        {
            displayedTab = timeframe;
            displayedDate = date;
            UpdateTimeframeTabState();
            UpdateDateNavigationButtonState();

            // Default to week
            if (timeframe == Tab.Week)
                DisplayRingGraphView();
            else
                DisplayLineGraphView();

            RefreshStreakText();
        }

        /// <summary>
        /// Builds the week view: it loads the seven days around `displayedDate`, creates one ring
        /// per listed day, focuses today if it is listed and sets the heading.
        /// </summary>
        private void DisplayRingGraphView()
        {
            ClearRingGraphs();

            weekContent.IsVisible = true;
            monthAndQuarterContent.IsVisible = false;
            // The week view gives the dark background a height of 0.7, against 0.77 in
            // `DisplayLineGraphView`.
            AbsoluteLayout.SetLayoutBounds(darkBackground, new Rectangle(0, 1, 1, 0.7));

            // Date is displayed as the MONDAY of displayed week
            int dayOfWeekIndex = (int)displayedDate.DayOfWeek - 1;
            // Sunday (0) maps to 6, so Monday is 0. For a Wednesday the index is 2, and the loop
            // visits `displayedDate`-2 through `displayedDate`+4, Monday to Sunday.
            if (dayOfWeekIndex < 0)
                dayOfWeekIndex += 7;

            // Add entries from each day of the displayed week
            goalProgressDays = new List<GoalProgressEvent>();
            // Focus falls back to 0, the first listed day, for weeks that don't list today. It is
            // a position in `goalProgressDays`, not a weekday: skipped days shift the positions.
            int todayIndex = 0;
            for (int day = 0; day < 7; day++)
            {
                DateTime date = displayedDate.AddDays(day - dayOfWeekIndex);
                GoalProgressEvent goalProgressDay = App.localDataManager.GetDailyGoalProgress(date);
                // A `SessionGoal` of -1 leaves the day out entirely, so the week can hold fewer
                // than seven entries, or none.
                if (goalProgressDay.SessionGoal != -1)
                {
                    goalProgressDays.Add(goalProgressDay);
                    // `date` is at midnight because `displayedDate` is taken as `.Date`, so it
                    // compares equal to `DateTime.Today`.
                    if (DateTime.Today == date)
                        todayIndex = goalProgressDays.Count - 1;
                }
            }

            // Focus needs the rings and labels to exist first. The heading uses the first and last
            // listed days, not Monday and Sunday.
            GenerateRingGraphs(goalProgressDays);
            ChangeRingGraphFocus(todayIndex);
            SetDateHeading(goalProgressDays);
        }

        /// <summary>
        /// Creates four views per listed day (ring, weekday label, underline frame and transparent
        /// tap button) and records each in its list. Later children draw over earlier ones, so the
        /// button added last receives taps over the ring and label.
        /// </summary>
        private void GenerateRingGraphs(List<GoalProgressEvent> days)
        {
            weekdayRings = new List<ProgressRing>();
            string[] weekdayStrings = { Localise.StatsWeekdayMondayShortHand, Localise.StatsWeekdayTuesdayShortHand, Localise.StatsWeekdayWednesdayShortHand, Localise.StatsWeekdayThursdayShortHand, Localise.StatsWeekdayFridayShortHand, Localise.StatsWeekdaySaturdayShortHand, Localise.StatsWeekdaySundayShortHand }; 

            for (int i = 0; i < days.Count; i++)
            {
                // Same Monday-first mapping as in `DisplayRingGraphView`, used to pick the short
                // weekday name.
                int dayOfWeekIndex = (int)days[i].DateAndTime.DayOfWeek - 1;
                if (dayOfWeekIndex < 0)
                    dayOfWeekIndex += 7;

                string weekdayString = weekdayStrings[dayOfWeekIndex];
                // A goal of 0 shows a full ring. Otherwise the ratio is not capped here: 7
                // sessions against a goal of 5 gives 1.4.
                double progress = (days[i].SessionGoal == 0) ? 1.0f : (float)days[i].SessionsCompleted / days[i].SessionGoal;
                // Ring centres are spread evenly from x 0.1 to 0.9. With 7 days the step is 0.8 /
                // 6, about 0.133. A single day sits at 0.1.
                float relativeX = 0.1f + i * (0.8f / Math.Max(days.Count - 1, 1));

                ProgressRing ring = new ProgressRing
                {
                    RingThickness = 4d,
                    RingBaseColor = Color.Black,
                    RingProgressColor = (Color)Application.Current.Resources["StatisticsPrimary"],
                    Progress = progress
                };
                AbsoluteLayout.SetLayoutFlags(ring, AbsoluteLayoutFlags.All);
                // Ring, label and button share one rectangle, so the label sits centred over the
                // ring.
                AbsoluteLayout.SetLayoutBounds(ring, new Rectangle(relativeX, 0.18, 0.1, 0.08));
                weekdayRings.Add(ring);
                pageLayout.Children.Add(ring);

                // Ring labels
                Label label = new Label
                {
                    Text = weekdayString,
                    TextColor = Color.FromHex("#c3c3c3"),
                    FontSize = 14, 
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center
                };
                AbsoluteLayout.SetLayoutFlags(label, AbsoluteLayoutFlags.All);
                AbsoluteLayout.SetLayoutBounds(label, new Rectangle(relativeX, 0.18, 0.1, 0.08));
                // The label, frame and button lists are appended to without being reset here; only
                // `ClearRingGraphs` empties them before a rebuild.
                weekdayRingLabels.Add(label);
                pageLayout.Children.Add(label);

                // Vertical highlight for the active ring
                Frame frame = new Frame
                {
                    BorderColor = Color.Transparent,
                    BackgroundColor = Color.FromHex("#51b551"),
                    CornerRadius = 1.0f,
                    Margin = 0.0,
                    Padding = 0.0
                };
                AbsoluteLayout.SetLayoutFlags(frame, AbsoluteLayoutFlags.All);
                // The underline sits just below the ring row, at y 0.26, with a height of 0.01.
                AbsoluteLayout.SetLayoutBounds(frame, new Rectangle(relativeX, 0.26, 0.1, 0.01));
                weekdayRingHighlights.Add(frame);
                pageLayout.Children.Add(frame);

                // Buttons to change focus
                Button button = new Button
                {
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.Fill,
                    BackgroundColor = Color.Transparent
                };
                // Copying `i` gives each handler its own index. Capturing the loop variable
                // directly would make every button see its final value, `days.Count`.
                int index = i;
                button.Clicked += (object sender, EventArgs args) => { ChangeRingGraphFocus(index); };
                AbsoluteLayout.SetLayoutFlags(button, AbsoluteLayoutFlags.All);
                AbsoluteLayout.SetLayoutBounds(button, new Rectangle(relativeX, 0.18, 0.1, 0.08));
                weekdayRingButtons.Add(button);
                pageLayout.Children.Add(button);
            }
        }

        // Returns nullable, as array is periodically emptied
        private GoalProgressEvent GetGoalProgressDay(int index)
        {
            // With an empty week, the default focus index 0 is out of range and null is returned.
            if (index >= 0 && index < goalProgressDays.Count)
                return goalProgressDays[index];
            return null;
        }

        /// <summary>
        /// Points the large ring, the counter and the weekday label at one listed day, and moves
        /// the green label colour and underline to that ring. The ring first jumps to 0, then eases
        /// to its value over 1000 ms.
        /// </summary>
        private void ChangeRingGraphFocus(int ringIndex)
        {
            mainRing.Progress = 0.0;
            // A missing day gives 0 completed against a goal of 0, which shows "0/0" and a full
            // ring.
            int sessionsCompleted = GetGoalProgressDay(ringIndex)?.SessionsCompleted ?? 0;
            int sessionGoal = (GetGoalProgressDay(ringIndex)?.SessionGoal ?? 0);
            // Completed sessions are capped at the goal, so 7 of 5 animates to 1.0. A goal of zero,
            // or an index with no day, counts as a full ring, as in the week rings.
            mainRing.ProgressTo(sessionGoal == 0 ? 1.0 : (float)Math.Min(sessionsCompleted, sessionGoal) / sessionGoal, 1000, Easing.CubicOut);
            // The counter is not capped: 7 of 5 shows "7/5" even though the ring stops at full.
            sessionCounterText.Text = sessionsCompleted.ToString() + "/" + sessionGoal.ToString();
            // Passes the `DayOfWeek` enum name, or null when no day is listed.
            weekdayLabel.Text = Utils.DayOfTheWeekLocalised(GetGoalProgressDay(ringIndex)?.DateAndTime.DayOfWeek.ToString());

            // Pass index of ring to give highlight
            for (int i = 0; i < weekdayRings.Count; i++)
            {
                // Highlight label of currently focused ring
                weekdayRingLabels[i].TextColor = Color.FromHex(i == ringIndex ? "#51b551" : "#c3c3c3");
                // Add line under active day
                weekdayRingHighlights[i].IsVisible = (i == ringIndex);
            }
        }

        /// <summary>
        /// Removes every dynamically added week view from `pageLayout` and empties the lists, so a
        /// rebuild doesn't stack new rings on old ones. Both display methods call it, so switching
        /// to month or quarter also removes the rings.
        /// </summary>
        private void ClearRingGraphs()
        {
            foreach (ProgressRing ring in weekdayRings)
                pageLayout.Children.Remove(ring);
            weekdayRings.Clear();

            foreach (Label label in weekdayRingLabels)
                pageLayout.Children.Remove(label);
            weekdayRingLabels.Clear();

            foreach (Button button in weekdayRingButtons)
                pageLayout.Children.Remove(button);
            weekdayRingButtons.Clear();

            foreach (Frame frame in weekdayRingHighlights)
                pageLayout.Children.Remove(frame);
            weekdayRingHighlights.Clear();
        }

        // Month and quarter statistics
        private int DaysInDisplayedMonth
        {
            get { return DateTime.DaysInMonth(displayedDate.Year, displayedDate.Month); }
        }

        /// <summary>
        /// Adds up the lengths of the quarter's three months. Start months are 1, 4, 7 or 10, so
        /// month + 2 never passes 12; the fourth quarter gives 31 + 30 + 31 = 92.
        /// </summary>
        private int DaysInDisplayedQuarter
        {
            get
            {
                DateTime date = DisplayedQuarterStartDate;
                int month = date.Month;
                int year = date.Year;
                return DateTime.DaysInMonth(year, month) + DateTime.DaysInMonth(year, month + 1) + DateTime.DaysInMonth(year, month + 2);
            }
        }

        private DateTime DisplayedQuarterStartDate
        {
            get
            {
                int month = displayedDate.Month;
                int year = displayedDate.Year;
                // Month 5: ceiling(5/3) = 2, so (2 - 1) * 3 + 1 = 4. Month 12: ceiling of 4 is 4,
                // giving 10. Month 3 divides exactly to 1, giving 1.
                int startMonth = ((int)Math.Ceiling(month / 3.0f) - 1) * 3 + 1;
                return new DateTime(year, startMonth, 1);
            }
        }

        /// <summary>
        /// Builds the month or quarter view from `displayedTab`: it loads that period's listed
        /// days, draws both charts and sets the heading and session total.
        /// </summary>
        private void DisplayLineGraphView()
        {
            ClearRingGraphs();

            weekContent.IsVisible = false;
            monthAndQuarterContent.IsVisible = true;
            AbsoluteLayout.SetLayoutBounds(darkBackground, new Rectangle(0, 1, 1, 0.77));

            switch (displayedTab)
            {
                case Tab.Month:
                   goalProgressDays = GetGoalProgressEventsForMonth();
                    break;
                case Tab.Quarter:
                    goalProgressDays = GetGoalProgressEventsForQuarter();
                    break;
            }

            GenerateLineGraphs(goalProgressDays);
            SetDateHeading(goalProgressDays);
            SetTotalSessionsCompletedText(goalProgressDays);
        }

        /// <summary>
        /// Draws two overlaid `LineChart`s, goals and completed sessions, with the same `MaxValue`
        /// so the two lines share one vertical scale. The loops count `goalProgressDays` while
        /// reading `days`; the caller passes that same list.
        /// </summary>
        private void GenerateLineGraphs(List<GoalProgressEvent> days)
        {
            // Calculate y axis maximum
            int maxGoal = 5;
            // The axis maximum is at least 5 and otherwise the largest goal or session count:
            // goals up to 3 and a day with 8 sessions give 8.
            foreach (GoalProgressEvent day in goalProgressDays)
                maxGoal = Math.Max(maxGoal, Math.Max(day.SessionsCompleted, day.SessionGoal));

            // Goal graph
            var goalEntries = new List<Microcharts.Entry>();
            for (int i = 0; i < goalProgressDays.Count; i++)
            {
                int goal = days[i].SessionGoal;
                goalEntries.Add(new Microcharts.Entry(goal)
                {
                    Color = SKColor.Parse(Config.GRAPH_GOAL_COLOR_HEX)
                });
            }
            LineChart goalGraph = new LineChart()
            {
                Entries = goalEntries,
                LineMode = LineMode.Spline,
                BackgroundColor = SKColor.Empty,
                MaxValue = maxGoal,
                PointMode = PointMode.None,
                Margin = 20,
                LabelTextSize = 0
            };
            goalChartView.Chart = goalGraph;

            // Session graph
            var sessionEntries = new List<Microcharts.Entry>();
            for (int i = 0; i < goalProgressDays.Count; i++)
            {
                int sessionsCompleted = goalProgressDays[i].SessionsCompleted;
                sessionEntries.Add(new Microcharts.Entry(sessionsCompleted)
                {
                    Color = SKColor.Parse(Config.GRAPH_SESSION_COLOR_HEX)
                });
            }
            LineChart sessionGraph = new LineChart()
            {
                Entries = sessionEntries,
                LineMode = LineMode.Spline,
                LineSize = 5,
                BackgroundColor = SKColor.Empty,
                MaxValue = maxGoal,
                PointMode = PointMode.Circle,
                PointSize = 10,
                LineAreaAlpha = 0,
                Margin = 20,
                LabelTextSize = 0
            };
            sessionChartView.Chart = sessionGraph;

            // Repaints the separate axis canvas, which raises `SKCanvasView_PaintSurface` to
            // redraw the labels for the new `MaxValue`.
            chartAxis.InvalidateSurface();
        }

        /// <summary>
        /// Draws the chart's maximum and minimum values on the axis canvas, right-aligned 4 pixels
        /// from its edge, at the top and bottom of the plotted area.
        /// </summary>
        private void SKCanvasView_PaintSurface(object sender, SKPaintSurfaceEventArgs args)
        {
            SKImageInfo info = args.Info;
            SKCanvas canvas = args.Surface.Canvas;
            canvas.Clear();

            // Until a month or quarter view has been built there is no chart, and the canvas is
            // only cleared.
            if (goalChartView.Chart == null)
                return;

            float x;
            float y = 0;
            SKPaint paint = new SKPaint {
                Color = SKColors.White,
                TextSize = 30.0f
            };
            SKRect textBounds = new SKRect();

            // Need to adjust axis by the amount that the chart is inset from the top and bottom of the ChartView
            paint.MeasureText("10", ref textBounds);
            // Moves each label in by the chart margin plus half the height of the text "10", to
            // line it up with the chart's inset plot area.
            float yAxisTopAdjustment = goalChartView.Chart.Margin + textBounds.Height / 2;
            float yAxisBottomAdjustment = info.Height - goalChartView.Chart.Margin - textBounds.Height / 2;

            // Draw maximum value
            y = yAxisTopAdjustment;
            // The value is rounded to a whole number before drawing, e.g. 8.0 draws as "8".
            string maximum = ((int)Math.Round(goalChartView.Chart.MaxValue)).ToString();
            paint.MeasureText(maximum, ref textBounds);
            x = info.Width - textBounds.Width - 4;
            canvas.DrawText(maximum, x, y, paint);

            // Draw minimum value
            y = yAxisBottomAdjustment;
            string minimum = ((int)Math.Round(goalChartView.Chart.MinValue)).ToString();
            paint.MeasureText(minimum, ref textBounds);
            x = info.Width - textBounds.Width - 4;
            canvas.DrawText(minimum, x, y, paint);
            paint.Dispose();
        }

        /// <summary>
        /// The heading spans the first to the last listed day, formatted by the platform date
        /// service. With no listed days it is empty; if the service is not found, both dates become
        /// empty and only " - " shows.
        /// </summary>
        private void SetDateHeading(List<GoalProgressEvent> days)
        {
            IDeviceDateTimeService deviceDateTimeService = DependencyService.Get<IDeviceDateTimeService>();
            if (days.Count > 0)
            {
                string startDate = deviceDateTimeService?.ConvertToDeviceMediumDateFormat(days[0].DateAndTime);
                string endDate = deviceDateTimeService?.ConvertToDeviceMediumDateFormat(days[days.Count - 1].DateAndTime);
                dateHeading.Text = startDate + " - " + endDate;
            }
            else
            {
                dateHeading.Text = "";
            }
        }

        /// <summary>
        /// Gives the last listed day of the period, or today when nothing is listed; used as the
        /// end day for the month and quarter streak queries.
        /// </summary>
        private DateTime GetEndDate(List<GoalProgressEvent> days)
        {
            if (days.Count > 0)
            {
                return days[days.Count - 1].DateAndTime;
            }
            return DateTime.Today;
        }

        /// <summary>
        /// Counts only listed days, since days with a goal of -1 never enter the list.
        /// </summary>
        private void SetTotalSessionsCompletedText(List<GoalProgressEvent> days)
        {
            int total = 0;
            foreach (GoalProgressEvent day in days)
            {
                total += day.SessionsCompleted;
            }
            sessionTotalLabel.Text = string.Format(Localise.StatsSessionsCompleted, total);
        }

        /// <summary>
        /// Sets the streak labels for the active tab. The current streak is always measured at
        /// today. For month and quarter, the longest streak and `MaxStreakLast` are replaced by a
        /// query ending on the period's last listed day and spanning the period's length in days.
        /// </summary>
        private void RefreshStreakText()
        {
            Streak goalStreak = App.localDataManager.GetGoalStreakLengthAtDay(DateTime.Today, 0);
            switch (displayedTab)
            {
                case Tab.Month:
                    Streak streakForDisplayedMonth = App.localDataManager.GetGoalStreakLengthAtDay(GetEndDate(goalProgressDays), DaysInDisplayedMonth);
                    goalStreak.MaxStreak = streakForDisplayedMonth.MaxStreak;
                    goalStreak.MaxStreakLast = streakForDisplayedMonth.MaxStreakLast;
                    break;
                case Tab.Quarter:
                    Streak streakForDisplayedQuarter = App.localDataManager.GetGoalStreakLengthAtDay(GetEndDate(goalProgressDays), DaysInDisplayedQuarter);
                    goalStreak.MaxStreak = streakForDisplayedQuarter.MaxStreak;
                    goalStreak.MaxStreakLast = streakForDisplayedQuarter.MaxStreakLast;
                    break;
            }

            // Check whether the first session is today
            DateTime? firstGoalEventTime = App.localDataManager.DateOfFirstSession();
            // A user with no first session at all is treated like one whose first session is
            // today.
            bool isFirstGoalEventToday = !firstGoalEventTime.HasValue || (firstGoalEventTime.Value == DateTime.Today);

            switch (displayedTab)
            {
                case Tab.Week:
                    // Display current streak
                    streakStatusLabel.Text = string.Format(goalStreak.CurrentStreak == 1 ? Localise.StatsYouAreStreakSingular : Localise.StatsYouAreStreak, goalStreak.CurrentStreak);
                    // Clear label on the first day of use when there is no streak yet
                    if (isFirstGoalEventToday && goalStreak.CurrentStreak == 0)
                    {
                        streakStatusLabel.Text = "";
                    }
                    break;
                case Tab.Month:
                case Tab.Quarter:
                    // Display longest streak
                    monthQuarterLongestStreakLabel.Text = string.Format(goalStreak.MaxStreak == 1 ? Localise.StatsLongestStreakWasSingular : Localise.StatsLongestStreakWas, goalStreak.MaxStreak);
                    // Display whether user is currently on a streak during those days
                    monthQuarterCurrentStreakLabel.Text = string.Format(goalStreak.CurrentStreak == 1 ? Localise.StatsYouAreStreakSingular : Localise.StatsYouAreStreak, goalStreak.CurrentStreak);
                    // Hide streak labels on the first day of use
                    monthQuarterLongestStreakLabel.IsVisible = !isFirstGoalEventToday;
                    // Both month and quarter labels are hidden on the first day of use and shown
                    // on every later day.
                    monthQuarterCurrentStreakLabel.IsVisible = !isFirstGoalEventToday;
                    break;
            }
        }

        /// <summary>
        /// Visits day 1 through the month's last day, keeping only days whose goal is not -1.
        /// </summary>
        private List<GoalProgressEvent> GetGoalProgressEventsForMonth()
        {
            int monthOfDisplayedDate = displayedDate.Month;
            int yearofDisplayedDate = displayedDate.Year;

            var days = new List<GoalProgressEvent>();

            int daysInDisplayedMonth = DaysInDisplayedMonth;
            for (int day = 1; day <= daysInDisplayedMonth; day++)
            {
                DateTime date = new DateTime(yearofDisplayedDate, monthOfDisplayedDate, day);
                GoalProgressEvent goalProgressDay = App.localDataManager.GetDailyGoalProgress(date);
                if (goalProgressDay.SessionGoal != -1)
                    days.Add(goalProgressDay);
            }

            return days;
        }

        /// <summary>
        /// Steps one day at a time from the quarter's first day for the quarter's length, e.g. 92
        /// days for the fourth quarter, and keeps days whose goal is not -1.
        /// </summary>
        private List<GoalProgressEvent> GetGoalProgressEventsForQuarter()
        {
            var days = new List<GoalProgressEvent>();

            DateTime displayedQuarterStartDate = DisplayedQuarterStartDate;
            int daysInDisplayedQuarter = DaysInDisplayedQuarter;
            DateTime date = new DateTime(displayedQuarterStartDate.Year, displayedQuarterStartDate.Month, 1);
            
            for (int day = 1; day <= daysInDisplayedQuarter; day++)
            {
                GoalProgressEvent goalProgressDay = App.localDataManager.GetDailyGoalProgress(date);
                if (goalProgressDay.SessionGoal != -1)
                    days.Add(goalProgressDay);
                date = date.AddDays(1);
            }

            return days;
        }

        /// <summary>
        /// `direction` is -1 for back and 1 for forward. The weekday is kept when paging by week,
        /// and the ring view finds that week's Monday again. `AddMonths` clamps the day, so the
        /// 31st moved back one month lands on that month's last day.
        /// </summary>
        private void ShiftDateRange(int direction)
        {
            switch (displayedTab)
            {
                case Tab.Week:
                    displayedDate = displayedDate.AddDays(direction * 7);
                    break;
                case Tab.Month:
                    displayedDate = displayedDate.AddMonths(direction);
                    break;
                case Tab.Quarter:
                    displayedDate = displayedDate.AddMonths(direction * 3);
                    break;
            }

            ChangeStatsView(displayedDate, displayedTab);
            UpdateDateNavigationButtonState();
        }

        private void UpdateDateNavigationButtonState()
        {
            dateBackButton.IsVisible = true;
            // Forward paging is offered only while the displayed period is before today's. Month
            // and quarter paging may clamp the day, so those compare months. Back paging is always
            // offered.
            dateForwardButton.IsVisible = displayedTab == Tab.Week ? displayedDate < DateTime.Now.Date : displayedDate.Year * 12 + displayedDate.Month < DateTime.Now.Year * 12 + DateTime.Now.Month;
        }

        /// <summary>
        /// Each tab button returns to the period containing today.
        /// </summary>
        private void OnWeekButtonClicked(object sender, EventArgs e)
        {
            ChangeStatsView(DateTime.Now.Date, Tab.Week);
        }

        private void OnMonthButtonClicked(object sender, EventArgs e)
        {
            ChangeStatsView(DateTime.Now.Date, Tab.Month);
        }

        private void OnQuarterButtonClicked(object sender, EventArgs e)
        {
            ChangeStatsView(DateTime.Now.Date, Tab.Quarter);
        }

        private void OnDateBackButtonClicked(object sender, EventArgs e)
        {
            ShiftDateRange(-1);
        }

        private void OnDateForwardButtonClicked(object sender, EventArgs e)
        {
            ShiftDateRange(1);
        }

        // Interface methods
        public Task OnShow()
        {
            if (App.localDataManager.statsPageRefreshNeeded)
                RefreshPage();
            return Task.CompletedTask;
        }

        public void OnHide()
        {
        }

        /// <summary>
        /// The page's colour comes from the same `StatisticsPrimary` resource used for the active
        /// tab and rings.
        /// </summary>
        public Color PageColor()
        {
            return (Color)Application.Current.Resources["StatisticsPrimary"];
        }

        protected override bool OnBackButtonPressed()
        {
            // The back button switches to the first tab instead.
            MainTabbedPage.instance.SetCurrentTab(0);
            return true; // Do not exit app
        }
    }
}
