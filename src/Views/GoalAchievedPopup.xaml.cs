/*
 * Shows a popup that pages through text messages one at a time, with next and previous buttons
 * visible when a message exists in that direction. Callers append messages with AddNotification,
 * and the first one goes straight into the label. The position field tracks which message is
 * shown. A logo spins while the popup is on screen.
 */
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace obroza.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GoalAchievedPopup : Rg.Plugins.Popup.Pages.PopupPage
    {
        public List<string> notifications;
        /// <summary>
        /// Index into notifications of the message in labelText.
        /// </summary>
        private int position = 0;

        public GoalAchievedPopup()
        {
            InitializeComponent();
            this.notifications = new List<string>();
            // The list is empty here, so both buttons start hidden.
            UpdateNavigationButtons();
        }

        public void UpdateNavigationButtons()
        {
            // For example, with three messages at position 1, 2 < 3 shows next and 1 > 0 shows
            // previous.
            if (position + 1 < notifications.Count)
            {
                this.nextButton.IsVisible = true;
            }
            else
            {
                this.nextButton.IsVisible = false;
            }
            if (position > 0)
            {
                this.previousButton.IsVisible = true;
            }
            else
            {
                this.previousButton.IsVisible = false;
            }
        }

        public void AddNotification(string text)
        {
            notifications.Add(text);
            UpdateNavigationButtons();
            // Only the first message is written to the label, and later ones are reached by
            // paging.
            if(notifications.Count == 1)
            {
                this.labelText.Text = text;
            }
        }

        private void NextButton_Clicked(object sender, EventArgs e)
        {
            this.position += 1;
            // Visibility is refreshed from the new position before the index is used below.
            UpdateNavigationButtons();
           
            try
            {
                this.labelText.Text = notifications[position];
            }
            catch
            {
                Console.WriteLine("Position out of bounds");
                // If the index is out of range, the position goes back to 0 and the label keeps
                // its old text.
                position = 0;
            }
        }

        private void PreviousButton_Clicked(object sender, EventArgs e)
        {
            this.position -= 1;
            UpdateNavigationButtons();
    
            try
            {
                this.labelText.Text = notifications[position];
            }
            catch
            {
                Console.WriteLine("Position out of bounds");
                position = 0;
            }
        }

        async void backButton_Clicked(object sender, EventArgs e)
        {
            await PopupNavigation.Instance.PopAsync();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Paired with Stop in OnDisappearing.
            this.logoSpin.Start();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            this.logoSpin.Stop();
        }

    }
}
