using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using obroza.Resources.Localization;

using obroza.Classes;
using obroza.Interfaces;

namespace obroza.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GoalsPage : ContentPage
    {

        #region Private Fields

        /// <summary>
        /// Preset session counts for picker indexes 0 to 2. Index 3 is Custom and has no entry
        /// here, so this order must match the first three picker entries.
        /// </summary>
        private int[] goalSessions;

        // UI Components
        Button[] weekdayButtons;
        /// <summary>
        /// Monday comes first, so index i here matches character i of ActiveDays and DailyGoals.
        /// </summary>
        private string[] weekdayNames = new string[]
        {
            AppResources.SettingsGoalsWeekdayMonday,
            AppResources.SettingsGoalsWeekdayTuesday,
            AppResources.SettingsGoalsWeekdayWednesday,
            AppResources.SettingsGoalsWeekdayThursday,
            AppResources.SettingsGoalsWeekdayFriday,
            AppResources.SettingsGoalsWeekdaySaturday,
            AppResources.SettingsGoalsWeekdaySunday
        };
        /// <summary>
        /// Edits go into this copy and reach App.localDataManager.user only when the user saves.
        /// </summary>
        User unsavedUserSettings;
        List<AbsoluteLayout> customGoalOptions;
        /// <summary>
        /// Maps each custom-goal plus or minus button to its day index. It is cleared whenever the
        /// custom rows are removed, so only buttons currently on screen are keys.
        /// </summary>
        Dictionary<Button, int> buttonsAndGoalIndices;

        #endregion Private Fields

        #region Constructors

        public GoalsPage()
        {

            // This must run before anything below, because those steps use goalPicker, pageLayout
            // and the other named XAML elements.
            InitializeComponent();

            // Initialise fields
            goalSessions = new int[] { Config.DAILY_GOAL_PRESET_BEGINNER, Config.DAILY_GOAL_PRESET_INTERMEDIATE, Config.DAILY_GOAL_PRESET_SERIOUS };
            // The order must match goalSessions, and Custom must be index 3, because the picker
            // handler, RefreshPage and PopulatePickerSelection test for index 3 directly.
            var workoutGoals = new List<string>
            {
                AppResources.SettingsGoalsBeginner + " - " + string.Format(AppResources.SettingsGoalsSessionsPerDay, Config.DAILY_GOAL_PRESET_BEGINNER),
                AppResources.SettingsGoalsIntermediate + " - " + string.Format(AppResources.SettingsGoalsSessionsPerDay, Config.DAILY_GOAL_PRESET_INTERMEDIATE),
                AppResources.SettingsGoalsSerious + " - " + string.Format(AppResources.SettingsGoalsSessionsPerDay, Config.DAILY_GOAL_PRESET_SERIOUS),
                AppResources.SettingsGoalsCustom
            };
            customGoalOptions = new List<AbsoluteLayout>();
            buttonsAndGoalIndices = new Dictionary<Button, int>();

            goalPicker.ItemsSource = workoutGoals;

            // This runs before RefreshPage because UpdateButtonStates reads
            // unsavedUserSettings.ActiveDays.
            ResetUnsavedSettings();

            // Make sure the page refreshes to display the correct layout.
            RefreshPage();
            // This runs after RefreshPage. Setting SelectedIndex fires OnGoalPickerIndexChanged,
            // which reaches UpdateButtonStates, and that needs the weekdayButtons array that
            // RefreshPage creates.
            PopulatePickerSelection();
        }

        #endregion Constructors

        #region Page Lifecycle Methods

        /// <summary>
        /// This ensures that if the user cancels a decision on this page and then returns to it later, 
        /// the layout is always correct.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Throws away edits left over from an earlier visit that was never saved.
            ResetUnsavedSettings();

            // Re-do the layout..
            RefreshPage();
            PopulatePickerSelection();
        }

        private void ResetUnsavedSettings()
        {
            // Work on a copy of the user's current goal settings until they are saved.
            unsavedUserSettings = new User()
            {
                DailyGoals = App.localDataManager.user.DailyGoals,
                ActiveDays = App.localDataManager.user.ActiveDays
            };
            // Each string holds one character per weekday, Monday first. A string shorter than
            // seven is replaced with seven zeros so indexes 0 to 6 stay in range. For example, ""
            // becomes "0000000". Longer strings are kept as they are.
            if (unsavedUserSettings.ActiveDays.Length < 7)
            {
                unsavedUserSettings.ActiveDays = "0000000";
            }
            if (unsavedUserSettings.DailyGoals.Length < 7)
            {
                unsavedUserSettings.DailyGoals = "0000000";
            }
        }

        #endregion Page Lifecycle Methods

        #region Layout and UI Methods

        /// <summary>
        /// Called after every day toggle and every goal change. The weekday buttons are rebuilt on
        /// each call, but the custom rows are rebuilt only while Custom is selected.
        /// </summary>
        private void RefreshPage()
        {
            // Set up our buttons initially - it'll be easy to change them later.
            SetUpWeekdayButtons();
            UpdateButtonStates();

            if(goalPicker.SelectedIndex == 3)
            {
                RefreshCustomGoalOptions();
            }

            // Set Core Hours label..
            // Format the label for the current device

            IDeviceDateTimeService dateTimeService = DependencyService.Get<IDeviceDateTimeService>();
            // If no IDeviceDateTimeService is registered, both parts are null and the label shows
            // only " - ". This reads the saved user, so it is refreshed when the page reappears
            // after the core-hours screen.
            labelCoreHours.Text =
                dateTimeService?.ConvertToDeviceTimeFormat(DateTime.Today.Add(App.localDataManager.user.CoreStartTime)) +
                " - " +
                dateTimeService?.ConvertToDeviceTimeFormat(DateTime.Today.Add(App.localDataManager.user.CoreEndTime));

        }

        /// <summary>
        /// Old rows are removed first so the new rows don't stack on top of them.
        /// </summary>
        private void RefreshCustomGoalOptions()
        {
            HideCustomGoalOptions();
            DisplayCustomGoalOptions();
        }

        /// <summary>
        /// Reads the saved user, not the unsaved copy. If every day shares 3, 4 or 5, the matching
        /// preset is selected. If the days differ, Custom is selected.
        /// </summary>
        private void PopulatePickerSelection()
        {
            var firstTotal = App.localDataManager.user.DailyGoals[0];
            var allMatch = false;

            // Check the first goals against the user's first goal.
            for (int i = 0; i < goalSessions.Length; i++)
            {
                if (App.localDataManager.user.DailyGoals[i] == firstTotal)
                {
                    allMatch = true;
                }
            }

            // Check that the rest match the first goal.
            for (int i = 1; i < App.localDataManager.user.DailyGoals.Length; i++)
            {
                if (App.localDataManager.user.DailyGoals[i] != firstTotal)
                {
                    allMatch = false;               
                }
            }

            if (allMatch)
            {
                // All of the goals are the same, so if they are 3, 4, or 5 x per day
                // the picker should reflect that.
                switch (int.Parse(firstTotal.ToString()))
                {
                    case Config.DAILY_GOAL_PRESET_BEGINNER:
                        goalPicker.SelectedIndex = 0;
                        break;
                    case Config.DAILY_GOAL_PRESET_INTERMEDIATE:
                        goalPicker.SelectedIndex = 1;
                        break;
                    case Config.DAILY_GOAL_PRESET_SERIOUS:
                        goalPicker.SelectedIndex = 2;
                        break;
                    // Any other shared value, such as "0000000" or "2222222", is no preset, so
                    // it is the Custom option.
                    default:
                        goalPicker.SelectedIndex = 3;
                        break;
                }   
            }
            else
            {
                // Otherwise, it'll be Custom option...
                goalPicker.SelectedIndex = 3;
            }  
        }

        private void OnGoalPickerIndexChanged(object sender, EventArgs e)
        {
            // An index of -1 means nothing is selected, and it matches neither branch.
            int selectedIndex = ((Picker)sender).SelectedIndex;

            // One of the preset goals was chosen
            if (selectedIndex > -1 && selectedIndex < 3)
            {
                // Writes the preset to all seven days, inactive days included.
                SetGoalOption(selectedIndex);
                HideCustomGoalOptions();
            }
            else if (selectedIndex == 3)
            {
                DisplayCustomGoalOptions();
            }
        }

        /// <summary>
        /// Create and set up our custom goal setter UI
        /// </summary>
        private void DisplayCustomGoalOptions()
        {

            // Cycle through active days and add goal setter UI for each

            var activeDayChars = unsavedUserSettings.ActiveDays.ToCharArray();
            // Proportional vertical position of the first row. Each active day moves the next row
            // down by 0.05, so the third active day sits at 0.67. Inactive days take no space.
            var goalRunnerHeight = 0.57f;
            for (int i = 0; i < activeDayChars.Length; i++)
            {
                if(activeDayChars[i] == '1') // This day IS active
                {
                    // First we need to create a layout to hold our individual controls...

                    string day = weekdayNames[i];

                    // Create a layout to hold the controls for this day
                    AbsoluteLayout abs = new AbsoluteLayout();
                    AbsoluteLayout.SetLayoutFlags(abs, AbsoluteLayoutFlags.All);
                    AbsoluteLayout.SetLayoutBounds(abs, new Rectangle(0.5, goalRunnerHeight, 0.7, 0.06));

                    var dayLabel = new Label { Text = day };

                    // style the label
                    dayLabel.Style = (Style)Resources["DayLabel"];

                    abs.Children.Add(dayLabel);

                    // Add a subtraction button if we're above 1

                    Label goalLabel;

                    // The minus button is shown only above 1 and the plus button only below 9.
                    // Through these buttons, a goal stays a single digit from 1 to 9.
                    if (int.Parse(unsavedUserSettings.DailyGoals[i].ToString()) > 1)
                    {
                        var subtractButton = new Button();
                        subtractButton.Style = (Style)Resources["MinusButton"];
                        abs.Children.Add(subtractButton);
                        // This is a copy made on each pass, so every button keeps its own day.
                        int index = i; // We can't pass i into the event, so pass index
                        buttonsAndGoalIndices.Add(subtractButton, index);
                        subtractButton.Clicked += DecrementGoal;
                    }


                    goalLabel = new Label { Text = unsavedUserSettings.DailyGoals[i].ToString() };

                    // style the label
                    goalLabel.Style = (Style)Resources["SessionNumber"];

                    abs.Children.Add(goalLabel);

                    if (int.Parse(unsavedUserSettings.DailyGoals[i].ToString()) < 9)
                    {
                        var addButton = new Button();
                        addButton.Style = (Style)Resources["PlusButton"];
                        abs.Children.Add(addButton);
                        int index = i; // We can't pass i into the event, so pass index
                        buttonsAndGoalIndices.Add(addButton, index);
                        addButton.Clicked += IncrementGoal;
                    }

                    customGoalOptions.Add(abs);
                    pageLayout.Children.Add(abs);

                    // Don't forget to increment for the next goal setter
                    goalRunnerHeight += 0.05f;

                }
            }
        }

        private void IncrementGoal(object sender, EventArgs e)
        {
            // Get the goal index for this button:
            int goalIndex = buttonsAndGoalIndices[(Button)sender];

            // Update this day's goal in the user setting object;
            var goals = unsavedUserSettings.DailyGoals.ToCharArray();

            // Quick check
            if (int.Parse(goals[goalIndex].ToString()) <= 9)
            {
                // Adds one to the digit and stores the first character of the result. This works
                // as long as the result is a single digit.
                var increment = (int.Parse(goals[goalIndex].ToString()) + 1).ToString();
                goals[goalIndex] = increment.ToCharArray()[0];

                // Convert back to user object
                unsavedUserSettings.DailyGoals = new string(goals);

                // Rebuilds the rows so the plus and minus buttons match the new value.
                RefreshPage();
            }
        }

        private void DecrementGoal(object sender, EventArgs e)
        {
            // Get the goal index for this button:
            int goalIndex = buttonsAndGoalIndices[(Button)sender];

            // Update this day's goal in the user setting object;
            var goals = unsavedUserSettings.DailyGoals.ToCharArray();

            // Quick check
            if (int.Parse(goals[goalIndex].ToString()) > 1)
            {
                // Subtracts one from the digit. The check above keeps the result at 1 or more.
                var decrement = (int.Parse(goals[goalIndex].ToString()) - 1).ToString();
                goals[goalIndex] = decrement.ToCharArray()[0];

                // Convert back to user object
                unsavedUserSettings.DailyGoals = new string(goals);

                RefreshPage();
            }

        }

        private void HideCustomGoalOptions()
        {

            // Remove the custom goal options added in earlier.
            buttonsAndGoalIndices.Clear();

            // Removes every row added by DisplayCustomGoalOptions from the page. The list is then
            // emptied, so a second call does nothing.
            foreach (AbsoluteLayout item in customGoalOptions)
            {
                item.Children.Clear();
                pageLayout.Children.Remove(item);
            }
            customGoalOptions.Clear();
        }

        private void SetUpWeekdayButtons()
        {

            //Clear our button stack
            weekdayButtonStack.Children.Clear();

            // Array containing the weekday abbreviations...
            string[] weekdayAbbreviations = new string[]
            {
                AppResources.SettingsGoalsWeekdayMondayShortHand,
                AppResources.SettingsGoalsWeekdayTuesdayShortHand,
                AppResources.SettingsGoalsWeekdayWednesdayShortHand,
                AppResources.SettingsGoalsWeekdayThursdayShortHand,
                AppResources.SettingsGoalsWeekdayFridayShortHand,
                AppResources.SettingsGoalsWeekdaySaturdayShortHand,
                AppResources.SettingsGoalsWeekdaySundayShortHand
            };

            // Array we'll be adding our buttons to...
            weekdayButtons = new Button[7];

            // Splits 80% of the screen width across seven round buttons and converts pixels to
            // device-independent units. For a width of 1080 px at density 3, that is 1080 × 0.8 /
            // 7 / 3 ≈ 41.
            var btnSize = (int)((DeviceDisplay.MainDisplayInfo.Width * 0.8) / 7 / DeviceDisplay.MainDisplayInfo.Density);
            for (int i = 0; i < weekdayAbbreviations.Length; i++)
            {

                // Create a button
                var weekdayButton = new Button
                {
                    Text = weekdayAbbreviations[i],
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    FontSize = 20,
                    BackgroundColor = (Color)Application.Current.Resources["AppBackgroundColor"],
                    TextColor = (Color)Application.Current.Resources["MainTextColor"],
                    Margin = 0,
                    Padding = 0,
                    WidthRequest = btnSize,
                    HeightRequest = btnSize,
                    CornerRadius = btnSize / 2
                };


                // Register for click events on the button
                weekdayButton.Clicked += OnWeekdayButtonClicked;

                weekdayButtonStack.Children.Add(weekdayButton);

                weekdayButtons[i] = weekdayButton;

            }
        }

        private void SetGoalOption(int selectedIndex)
        {
            // So we know we have either a 3,4,or 5 workouts per day goal ...
            if (selectedIndex >= 0 && selectedIndex < goalSessions.Length)
            {
                // Update the user's goals:
                unsavedUserSettings.DailyGoals = "";

                // Builds seven identical digits. For example, index 1 gives "4444444".
                for (int i = 0; i < 7; i++)
                {
                    // Set the chosen goal for every day of the week.
                    unsavedUserSettings.DailyGoals += goalSessions[selectedIndex].ToString();
                }

            }
            // Runs even for an index out of range, which only repaints the day buttons.
            UpdateButtonStates();
        }

        private void OnWeekdayButtonClicked(object sender, EventArgs e)
        {
            // When a button is clicked, toggle its day.
            int index = Array.IndexOf(weekdayButtons, (Button)sender);
            ToggleWeekdayActive(index);
        }

        private void ToggleWeekdayActive(int dayIndex)
        {

            StringBuilder newActiveDays = new StringBuilder(unsavedUserSettings.ActiveDays);
            // Flips only this day's character. Goals for the day are kept, so turning a day back
            // on brings back its earlier goal.
            newActiveDays[dayIndex] = newActiveDays[dayIndex] == '1' ? '0' : '1';

            // update the unsaved copy
            unsavedUserSettings.ActiveDays = newActiveDays.ToString();

            // Update and refresh the UI
            RefreshPage();

        }

        private void UpdateButtonStates()
        {
            // Update each day reflecting active / inactive state
            for (int i = 0; i < weekdayButtons.Length; i++)
            {
                if (unsavedUserSettings.ActiveDays[i] == '1')
                {
                    weekdayButtons[i].BackgroundColor = (Color)Application.Current.Resources["SettingsPrimary"];
                }
                else
                {
                    weekdayButtons[i].BackgroundColor = (Color)Application.Current.Resources["AppBackgroundColor"];
                }
            }
        }

        #endregion Layout and UI Methods

        #region Event Handling Methods

        /// <summary>
        /// The copy is written into the shared user before saving. If saving fails, the in-memory
        /// user still holds the new values.
        /// </summary>
        private async void OnSaveButtonClickedAsync(object sender, EventArgs e)
        {
            // The finally block hides the overlay and spinner even if a save call throws.
            try
            {
                // Show the loading state
                ToggleLoadingState(isLoading: true);

                // Update the data manager and local json
                App.localDataManager.user.DailyGoals = unsavedUserSettings.DailyGoals;
                App.localDataManager.user.ActiveDays = unsavedUserSettings.ActiveDays;

                // Save the user changes
                var result = await App.localDataManager.SaveUserChanges();

                // Save a history snapshot of activity settings for calculations later based on the period in which an existing activity record was recorded.
                if (result)
                {
                    // The settings history is recorded only after the user save succeeds, and its
                    // result decides whether the error alert appears.
                    result = await App.localDataManager.RecordActivitySettingsHistory();
                }

                // Show any errors encountered while saving
                if (!result)
                {
                    Utils.DisplayAlert(AppResources.SettingsGoalsAlertError, AppResources.SettingsGoalsAlertUnable2Save, AppResources.SettingsGoalsAlertOk);
                }
                else
                {
                    // Navigate back to Settings
                    await Navigation.PopAsync();
                }

                // Refresh Activity page and stats page after the change
                App.localDataManager.activityFeedRefreshNeeded = true;
                App.localDataManager.statsPageRefreshNeeded = true;
            }
            finally
            {
                // Dismiss the loading state
                ToggleLoadingState(isLoading: false);
            }
        }

        private async void OnCoreHoursButtonClicked(object sender, EventArgs e)
        {
            // When this page returns, OnAppearing reloads the label with the saved core hours.
            // Unsaved edits made here are reset at that point.
            await Navigation.PushAsync(new CoreHoursPage()); 
        }

        /// <summary>
        /// Toggles the loading state of the page by showing or hiding the loading overlay and spinner.
        /// </summary>
        /// <param name="isLoading">If <c>true</c>, shows the loading overlay and spinner; otherwise, hides them.</param>
        private void ToggleLoadingState(bool isLoading)
        {
            loadingOverlay.IsVisible = isLoading;
            loadingSpinner.IsRunning = isLoading;
        }

        #endregion Event Handling Functions
    }
}
