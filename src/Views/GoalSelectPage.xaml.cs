using System;
using System.Collections.Generic;
using obroza.Classes;
using obroza.Interfaces;
using obroza.Resources.Localization;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace obroza.Views;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class GoalSelectPage
{
    // The possible number of sessions per day to choose between
    private int[] goalSessions;

    // Full weekday names shown beside the individual day goals
    private string[] weekdayNames = new string[] {
        AppResources.RegistrationStage3GoalSelectWeekdayMonday,
        AppResources.RegistrationStage3GoalSelectWeekdayTuesday,
        AppResources.RegistrationStage3GoalSelectWeekdayWednesday,
        AppResources.RegistrationStage3GoalSelectWeekdayThursday,
        AppResources.RegistrationStage3GoalSelectWeekdayFriday,
        AppResources.RegistrationStage3GoalSelectWeekdaySaturday,
        AppResources.RegistrationStage3GoalSelectWeekdaySunday
    };

    // Weekday/calendar buttons
    private Button[] weekdayButtons;

    // User settings waiting to be saved
    private User unsavedUserSettings;

    // Layouts/labels belonging to custom option for individual day workout goals, to allow ease of removal
    private List<AbsoluteLayout> customGoalOptions;

    // Custom goal page button to associated goal number, to allow dynamic event handling and removal
    private Dictionary<Button, int> buttonsAndGoalIndices;

    public GoalSelectPage()
    {
        try
        {
            InitializeComponent();

            // Set the possible numbers of sessions per day
            goalSessions = new int[] { Config.DAILY_GOAL_PRESET_BEGINNER, Config.DAILY_GOAL_PRESET_INTERMEDIATE, Config.DAILY_GOAL_PRESET_SERIOUS };

            // Set individual day goal/number of sessions back to default
            ResetUnsavedSettings();

            // Order of how goals are presented in picker
            var pickerOptions = new List<string>
            {
                AppResources.RegistrationStage3GoalSelectBeginner + " - " + string.Format(AppResources.RegistrationStage3GoalSelectSessionsPerDay, Config.DAILY_GOAL_PRESET_BEGINNER),
                AppResources.RegistrationStage3GoalSelectIntermediate + " - " + string.Format(AppResources.RegistrationStage3GoalSelectSessionsPerDay, Config.DAILY_GOAL_PRESET_INTERMEDIATE),
                AppResources.RegistrationStage3GoalSelectSerious + " - " + string.Format(AppResources.RegistrationStage3GoalSelectSessionsPerDay, Config.DAILY_GOAL_PRESET_SERIOUS),
                AppResources.RegistrationStage3GoalSelectCustom
            };
            goalPicker.ItemsSource = pickerOptions;

            // Both collections must exist before RefreshPage and PopulatePickerSelection. The
            // picker handler they trigger reads and clears them.
            customGoalOptions = new();
            buttonsAndGoalIndices = new();

            // Set up page with default values
            RefreshPage();
            // Setting SelectedIndex here raises OnGoalPickerIndexChanged. That handler either
            // rewrites DailyGoals or adds the custom rows, so the page state follows from the
            // selection.
            PopulatePickerSelection();
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Runs every time the page shows, including on return from the core hours page. Unsaved day
    /// and goal choices go back to defaults, and the core hours label is re-read from the stored
    /// user.
    /// </summary>
    protected override void OnAppearing()
    {
        base.OnAppearing();

        // Set individual day goal/number of sessions back to default
        ResetUnsavedSettings();

        // Set up page with default values
        RefreshPage();
        PopulatePickerSelection();
    }

    // Set the individual day goals & active workout days back to defaults
    private void ResetUnsavedSettings()
    {
        // DailyGoals holds one digit per weekday, Monday first, and ActiveDays holds '1' or '0'
        // per weekday in the same order. These indices match weekdayNames and weekdayButtons. The
        // defaults are 3 sessions every day, with Monday to Friday active.
        unsavedUserSettings = new User()
        {
            DailyGoals = "3333333",
            ActiveDays = "1111100"
        };
    }

    // Update label, calendar buttons, and picker to represent user settings currently saved
    private void RefreshPage()
    {
        // The buttons must be rebuilt before UpdateButtonStates, which indexes weekdayButtons.
        SetUpWeekdayButtons();
        UpdateButtonStates();
        
        // Set up individual goal section if it applies
        if (goalPicker.SelectedIndex == 3)
            RefreshCustomGoalOptions();

        IDeviceDateTimeService dateTimeService = DependencyService.Get<IDeviceDateTimeService>();
        // If no date-time service is registered, both times are null and the label shows only " -
        // ".
        labelCoreHours.Text = dateTimeService?.ConvertToDeviceTimeFormat(DateTime.Today.Add(App.localDataManager.user.CoreStartTime)) + " - " + dateTimeService?.ConvertToDeviceTimeFormat(DateTime.Today.Add(App.localDataManager.user.CoreEndTime));
    }

    // Remove all custom goal options and repopulate with an option for each day active
    private void RefreshCustomGoalOptions()
    {
        // The old rows must be removed first. Otherwise a second set of rows is added over the
        // first at the same positions.
        HideCustomGoalOptions();
        DisplayCustomGoalOptions();
    }

    // Set the goal picker's selection to represent the goal the user had previously saved
    private void PopulatePickerSelection()
    {
        // Determine if user goal was set as individual day goals
        var firstSession = unsavedUserSettings.DailyGoals[0];
        bool isCommonGoal = false;

        // Check if all day goals are the same
        for (int g = 0; g < goalSessions.Length; g++)
        {
            if (unsavedUserSettings.DailyGoals[g] == firstSession)
                isCommonGoal = true;
        }

        // Any day that differs from Monday makes the goal count as custom, which is picker entry
        // 3.
        for (int g = 1; g < unsavedUserSettings.DailyGoals.Length; g++)
        {
            if (unsavedUserSettings.DailyGoals[g] != firstSession)
                isCommonGoal = false;
        }

        // Select the picker option accordingly
        if (isCommonGoal)
        {
            // Each day goal is a single character, so a shared digit maps 3, 4 and 5 to picker
            // entries 0, 1 and 2. Any other shared digit leaves the selection unchanged.
            switch (int.Parse(firstSession.ToString()))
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
                default:
                    break;
            }
        }
        else
            goalPicker.SelectedIndex = 3;
    }

    // Update saved goal when user selects a different goal from the picker
    private void OnGoalPickerIndexChanged(object sender, EventArgs e)
    {
        Picker myPicker = (Picker)sender;
        var selectedIndex = myPicker.SelectedIndex;

        // Set common goal for each day depending on option selected in picker control
        if (selectedIndex > -1 && selectedIndex < 3)
        {
            // A preset overwrites all seven days, inactive ones included, before the custom rows
            // are removed.
            SetGoalOption(selectedIndex);
            HideCustomGoalOptions();
        }

        // Display individual day workout goal options since "custom" was selected in picker
        else if (selectedIndex == 3)
            DisplayCustomGoalOptions();
    }

    // Display individual day workout goal options on screen
    private void DisplayCustomGoalOptions()
    {
        var activeDays = unsavedUserSettings.ActiveDays.ToCharArray();
        // Rows are placed proportionally, starting at 57% of the page height and moving 5% lower
        // per active day. With seven active days the last row sits at 0.87.
        float positionOffset = 0.57f;

        for (int i = 0; i < activeDays.Length; ++i)
        {
            if (activeDays[i] == '1')
            {
                // Option: DayOfWeek  -  MinusBtn  -  NumberGoal  -  PlusBtn

                var day = weekdayNames[i];

                // Set up layout to hold option UI elements
                var customGoalOption = new AbsoluteLayout();
                AbsoluteLayout.SetLayoutFlags(customGoalOption, AbsoluteLayoutFlags.All);
                AbsoluteLayout.SetLayoutBounds(customGoalOption, new Rectangle(0.5, positionOffset, 0.7, 0.06));

                // Label display for weekday
                var dayLabel = new Label
                {
                    Text = day,
                    Style = (Style)Resources["DayLabel"]
                };
                customGoalOption.Children.Add(dayLabel);

                // Show "-" button to decrement goal number if goal number greater than 1
                if (int.Parse(unsavedUserSettings.DailyGoals[i].ToString()) > 1)
                {
                    var minusButton = new Button
                    {
                        Style = (Style)Resources["MinusButton"],
                    };
                    customGoalOption.Children.Add(minusButton);

                    // Save index value associated with minus button to reference when clicked
                    var index = i;
                    // Each row's buttons are keyed here so one shared handler can find its
                    // weekday. HideCustomGoalOptions clears the map, so it only holds buttons of
                    // the rows on screen.
                    buttonsAndGoalIndices.Add(minusButton, index);

                    // Add event handler
                    minusButton.Clicked += DecrementGoal;
                }

                // Show goal number user has chosen for this active day
                var goalLabel = new Label()
                {
                    Text = unsavedUserSettings.DailyGoals[i].ToString(),
                    Style = (Style)Resources["SessionNumber"],
                };
                customGoalOption.Children.Add(goalLabel);

                // Show "+" button to increment goal number if goal number less than 9
                if (int.Parse(unsavedUserSettings.DailyGoals[i].ToString()) < 9) 
                {
                    var plusButton = new Button
                    {
                        Style = (Style)Resources["PlusButton"],
                    };
                    customGoalOption.Children.Add(plusButton);

                    // Save index value associated with plus button to reference when clicked
                    var index = i;
                    buttonsAndGoalIndices.Add(plusButton, index);

                    // Add event handler
                    plusButton.Clicked += IncrementGoal;
                }

                // Save option to a Collection to be removed
                customGoalOptions.Add(customGoalOption);

                // Add option to pageLayout to display goal
                pageLayout.Children.Add(customGoalOption);

                positionOffset += 0.05f;
            }
        }
    }

    // Increase the goal number for the list day that was tapped by 1
    private void IncrementGoal(object sender, EventArgs e)
    {
        // Get index associated with button
        var weekdayIndex = buttonsAndGoalIndices[(Button)sender];
        var goals = unsavedUserSettings.DailyGoals.ToCharArray();

        // Only update DailyGoals string if 9 is max goal
        if (int.Parse(goals[weekdayIndex].ToString()) <= 9)
        {
            var newGoalStr = (int.Parse(goals[weekdayIndex].ToString()) + 1).ToString();
            // The new value is written back as a single character, the first character of the
            // number's text, keeping one character per day.
            goals[weekdayIndex] = newGoalStr[0];
            unsavedUserSettings.DailyGoals = new string(goals);
            RefreshPage();
        }
    }

    // Decrease the goal number for the list day that was tapped by 1
    private void DecrementGoal(object sender, EventArgs e)
    {
        // Get index associated with button
        var weekdayIndex = buttonsAndGoalIndices[(Button)sender];
        var goals = unsavedUserSettings.DailyGoals.ToCharArray();

        // Only update DailyGoals if goal is greater than 1
        if (int.Parse(goals[weekdayIndex].ToString()) > 1)
        {
            var newGoalStr = (int.Parse(goals[weekdayIndex].ToString()) - 1).ToString();
            goals[weekdayIndex] = newGoalStr[0];
            unsavedUserSettings.DailyGoals = new string(goals);
            RefreshPage();
        }
    }

    // Clear all custom goal options from the screen and remove the reference
    private void HideCustomGoalOptions()
    {
        // Forget the buttons belonging to the custom options
        buttonsAndGoalIndices.Clear();

        foreach (var customOption in customGoalOptions)
        {
            // Emptying the row before removing it from pageLayout drops its labels and buttons.
            customOption.Children.Clear();
            pageLayout.Children.Remove(customOption);
        }
        customGoalOptions.Clear();
    }

    // Replace custom goal options with common goals in unsaved user goals
    private void SetGoalOption(int selectedIndex)
    {
        if (selectedIndex >= 0 && selectedIndex < goalSessions.Length)
        {
            // Set goal of 3, 4, or 5 sessions per day
            unsavedUserSettings.DailyGoals = "";
            // Always builds seven characters, e.g. preset index 1 gives "4444444".
            for (int i = 0; i < 7; ++i)
            {
                unsavedUserSettings.DailyGoals += goalSessions[selectedIndex].ToString();
            }
        }
        UpdateButtonStates();
    }

    // Dynamically add 7 custom buttons to the StackLayout in the XAML file
    private void SetUpWeekdayButtons()
    {
        // Clear existing buttons
        weekdayButtonStack.Children.Clear();

        // Create buttons
        string[] letters = new string[] {
            AppResources.RegistrationStage3GoalSelectWeekdayMondayShortHand,
            AppResources.RegistrationStage3GoalSelectWeekdayTuesdayShortHand,
            AppResources.RegistrationStage3GoalSelectWeekdayWednesdayShortHand,
            AppResources.RegistrationStage3GoalSelectWeekdayThursdayShortHand,
            AppResources.RegistrationStage3GoalSelectWeekdayFridayShortHand,
            AppResources.RegistrationStage3GoalSelectWeekdaySaturdayShortHand,
            AppResources.RegistrationStage3GoalSelectWeekdaySundayShortHand
        };

        weekdayButtons = new Button[7];

        // Dynamically size calendar buttons to appropriately display on different screen sizes
        int buttonSizeUnits = (int)((DeviceDisplay.MainDisplayInfo.Width * 0.8)
            / 7
            / (DeviceDisplay.MainDisplayInfo.Density));

        for (int i = 0; i < letters.Length; ++i)
        {
            var button = new Button
            {
                Text = letters[i],
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                FontSize = 20,
                BackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources["AppBackgroundColor"],
                TextColor = (Color)Xamarin.Forms.Application.Current.Resources["MainTextColor"],
                Margin = 0,
                Padding = 0,
                WidthRequest = buttonSizeUnits,
                HeightRequest = buttonSizeUnits,
                CornerRadius = buttonSizeUnits / 2
            };
            button.Clicked += OnWeekdayButtonClicked;
            weekdayButtonStack.Children.Add(button);
            weekdayButtons[i] = button;
        }
    }

    // Toggle if a calendar button is "on" or "off" (in session or not)
    private void OnWeekdayButtonClicked(object sender, EventArgs e)
    {
        var button = (Button)sender;
        // A button's position in weekdayButtons is its day's index in ActiveDays.
        var dayIndex = Array.IndexOf(weekdayButtons, button);
        ToggleWeekdayActive(dayIndex);
    }

    // Toggle if individual weekday is in session or not
    private void ToggleWeekdayActive(int dayIndex)
    {
        var activeStrBuilder = new System.Text.StringBuilder(unsavedUserSettings.ActiveDays);
        // Flips only this day's flag. The string length stays seven.
        activeStrBuilder[dayIndex] = activeStrBuilder[dayIndex] == '1' ? '0' : '1';
        unsavedUserSettings.ActiveDays = activeStrBuilder.ToString();
        RefreshPage();
    }

    // Update page to be visually consistent with the users saved goals
    private void UpdateButtonStates()
    {
        // Refresh workout day weekdays selector
        for (int i = 0; i < weekdayButtons.Length; ++i)
        {
            if (unsavedUserSettings.ActiveDays[i] == '1')
                weekdayButtons[i].BackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources["SettingsPrimary"];
            else
                weekdayButtons[i].BackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources["AppBackgroundColor"];
        }
    }

    private async void OnNextButtonClickedAsync(object sender, EventArgs e)
    {
        // The overlay stays up until PushAsync returns and is then hidden, so it is already gone
        // if the user navigates back.
        ToggleLoadingState(true);

        // Only goals and active days are copied into the shared user here. Core hours are edited
        // through CoreHoursPage.
        App.localDataManager.user.DailyGoals = unsavedUserSettings.DailyGoals;
        App.localDataManager.user.ActiveDays = unsavedUserSettings.ActiveDays;

        await Navigation.PushAsync(new OnboardingPageThree());
        
        ToggleLoadingState(false);
    }

    private async void OnCoreHoursButtonClicked(object sender, EventArgs e)
    {
        await Navigation.PushAsync(new CoreHoursPage
        {
            NewUser = true
        });
    }

    private void ToggleLoadingState(bool isLoading)
    {
        loadingOverlay.IsVisible = isLoading;
        loadingSpinner.IsRunning = isLoading;
    }
}
