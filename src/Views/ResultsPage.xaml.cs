/*
 * Shows a finished session on a modal page by binding the icon and two text views to it, and shows
 * sessions done against the daily goal when a goal is set.
 */
using obroza.Classes;
using obroza.Resources.Localization;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace obroza.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ResultsPage : ContentPage
    {
        private Session completedSession;

        public ResultsPage(Session _completedSession, GoalProgressEvent dailyGoalProgress)
        {
            InitializeComponent();

            completedSession = _completedSession;
            
            // A null session skips binding, but the goal line below is still set.
            if (_completedSession != null)
            {
                DisplayResult();
            }

            // dailyGoalProgress must not be null. A goal of zero leaves the text empty, while 2
            // done of 3 fills the format with 2 and 3.
            goalText.Text = dailyGoalProgress.SessionGoal > 0 ? string.Format(AppResources.BarcodeResultsPageSessionDone, dailyGoalProgress.SessionsCompleted, dailyGoalProgress.SessionGoal) : "";
        }

        private void DisplayResult()
        {
            sessionIcon.BindingContext = completedSession;
            topText.BindingContext = completedSession;
            bottomText.BindingContext = completedSession;
        }

        async void OnDoneButtonClickedAsync(object sender, EventArgs e)
        {
            // The modal closes without animation before the tab message goes out.
            await Navigation.PopModalAsync(false);
            MessagingCenter.Send(this, "SetTab0");
        }
    }
}
