/*
 * A Xamarin.Forms tab page that shows the user's accepted and finished challenges in one list and
 * lets them browse available challenges, filtered by company or by country, and join one through a
 * modal. The Display methods switch which views are visible and record displayedTab.
 * RefreshListView rebuilds both list sources from App.localDataManager, and RefreshPlaceholderText
 * then syncs placeholders and the heading with that result. Tapping a challenge stores
 * selectedChallenge and fills the modal, the team picker stores selectedTeam, and AcceptChallenge
 * reads both and clears them after a successful join.
 */
using obroza.Classes;
using obroza.Interfaces;
using obroza.Resources.Localization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace obroza.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChallengesPage : ContentPage, ITabPageContent
    {
        /// <summary>
        /// Rebuilt on every RefreshListView; RefreshPlaceholderText reads its Count, so the list
        /// must be rebuilt before placeholders are updated.
        /// </summary>
        List<ChallengeViewModel> acceptedListContent = new List<ChallengeViewModel>();

        /// <summary>
        /// Set only by the three Display methods and read by RefreshPlaceholderText to pick which
        /// placeholder may show.
        /// </summary>
        ChallengesPage.Tab displayedTab;

        ChallengeViewModel selectedChallenge = null;
        /// <summary>
        /// Set by the team picker handler, and cleared by DeselectChallenge and after a successful
        /// join.
        /// </summary>
        ChallengeParticipantViewModel selectedTeam = null;

        /// <summary>
        /// Starts as Company, so the first listing of new challenges uses the company rule until a
        /// country tap changes it.
        /// </summary>
        ChallengesPage.ChallengesFilter filter = ChallengesPage.ChallengesFilter.Company;

        public ICommand RefreshCommand { get; }
        public string DayStreak { get { return $"{selectedTeam.ChallengeStreak} {AppResources.ChallengesTitleView}"; } }

        public ChallengesPage()
        {
            InitializeComponent();

            // One command serves both list views, which is why ExecuteRefreshCommand stops the
            // refresh indicator on both.
            this.RefreshCommand = new Command(this.ExecuteRefreshCommand);
            this.newListView.RefreshCommand = this.RefreshCommand;
            this.acceptedListView.RefreshCommand = this.RefreshCommand;
            // Runs before DisplayAcceptedChallenges so acceptedListContent is filled when that
            // method computes the empty placeholder.
            this.RefreshListView();

            DisplayAcceptedChallenges();

            App.localDataManager.OnChallengesDataChange += ChallengesDataChange;
        }

        private void ChallengesDataChange(object sender, EventArgs e)
        {
            // The event may be raised off the UI thread, and view properties must be set on the
            // main thread.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                RefreshListView();
                RefreshPlaceholderText();
            });
        }

        /// <summary>
        /// Declared async void because Command takes a plain Action; it awaits the reload, then
        /// stops the spinner on both lists, since either may have started it.
        /// </summary>
        async void ExecuteRefreshCommand()
        {
            await RefreshChallengeData();

            newListView.IsRefreshing = false;
            acceptedListView.IsRefreshing = false;
        }

        /// <summary>
        /// Awaits the manager's reload, then rebuilds lists and placeholders; the result is always
        /// true.
        /// </summary>
        private async Task<bool> RefreshChallengeData()
        {
            await App.localDataManager.RefreshChallengeData();
            RefreshListView();
            RefreshPlaceholderText();
            return true;
        }

        private void DisplayAcceptedChallenges()
        {
            this.displayedTab = ChallengesPage.Tab.AcceptedChallenges;
            // Chained assignment gives the button text and its highlight bar the same color; the
            // two hex values swap between tabs, marking active and inactive.
            this.acceptedButton.TextColor = this.acceptedHighlight.Color = Color.FromHex("#eb6129");
            this.findNewButton.TextColor = this.findNewHighlight.Color = Color.FromHex("#727171");
            this.acceptedListView.IsVisible = true;
            this.findNew.IsVisible = false;
            this.newListView.IsVisible = false;
            this.filterFindNew.IsVisible = false;
            this.backImage.IsVisible = false;
            this.backButton.IsVisible = false;
            this.newHeading.IsVisible = false;

            RefreshPlaceholderText();
        }

        /// <summary>
        /// First step of the Find New tab: only the filter choice is shown, and the list, heading
        /// and back controls stay hidden.
        /// </summary>
        private void DisplayNewChallengesFilter()
        {
            this.displayedTab = ChallengesPage.Tab.FindNewChallenges;
            this.acceptedButton.TextColor = this.acceptedHighlight.Color = Color.FromHex("#727171");
            this.findNewButton.TextColor = this.findNewHighlight.Color = Color.FromHex("#eb6129");
            this.acceptedListView.IsVisible = false;
            this.findNew.IsVisible = true;
            this.newListView.IsVisible = false;
            this.filterFindNew.IsVisible = true;
            this.backImage.IsVisible = false;
            this.backButton.IsVisible = false;
            this.newHeading.IsVisible = false;

            RefreshPlaceholderText();
        }

        /// <summary>
        /// Second step, after a filter is chosen: the list, heading and back controls are shown and
        /// the filter choice is hidden.
        /// </summary>
        private void DisplayNewChallenges()
        {
            this.displayedTab = ChallengesPage.Tab.FindNewChallenges;
            this.acceptedButton.TextColor = this.acceptedHighlight.Color = Color.FromHex("#727171");
            this.findNewButton.TextColor = this.findNewHighlight.Color = Color.FromHex("#eb6129");
            this.acceptedListView.IsVisible = false;
            this.findNew.IsVisible = true;
            this.newListView.IsVisible = true;
            this.filterFindNew.IsVisible = false;
            this.backImage.IsVisible = true;
            this.backButton.IsVisible = true;
            this.newHeading.IsVisible = true;

            RefreshPlaceholderText();
        }

        private void RefreshListView()
        {
            Console.WriteLine("REFRESH CHALLENGES");

            acceptedListContent = new List<ChallengeViewModel>();
            if(App.localDataManager.acceptedChallengeViews != null)
            {
                // Accepted challenges come first, newest DateJoined at the top; finished ones
                // follow in their source order, and a null source is skipped.
                acceptedListContent.AddRange(App.localDataManager.acceptedChallengeViews.OrderByDescending(x => x.DateJoined));
            }

            if (App.localDataManager.finishedChallengeViews != null)
            {
                acceptedListContent.AddRange(App.localDataManager.finishedChallengeViews);
            }

            this.acceptedListView.ItemsSource = acceptedListContent;

            // Reset first so the list never keeps items from the other filter.
            this.newListView.ItemsSource = new List<ChallengeViewModel>();
            if (filter == ChallengesFilter.Company)
            {
                // Company rule: a challenge needs a DivisionId, and one with ParticipantTypeId 2
                // is kept only if it has at least one team participant, e.g. type 2 with an empty
                // TeamParticipants list is dropped.
                this.newListView.ItemsSource = App.localDataManager.availableChallengeViews.Where(x => x.DivisionId != null && (x.ParticipantTypeId != 2 || (x.TeamParticipants != null && x.TeamParticipants.Count != 0)));
            }
            else
            {
                // List.Reverse works in place on the shared list that other readers also see, so
                // the reversed copy is taken before the second Reverse below restores its original
                // order.
                App.localDataManager.availableChallengeViews.Reverse();
                // Distinct on the reversed list keeps the last of any equal items in the original
                // order: [A, B, A'] with A equal to A' reverses to [A', B, A] and yields [A', B].
                var c = App.localDataManager.availableChallengeViews.Distinct().ToList();
                // Country rule: CountryId set and no DivisionId, with the same team-participant
                // condition as the company rule.
                this.newListView.ItemsSource = c.Where(x => x.CountryId != null && x.DivisionId == null && (x.ParticipantTypeId != 2 || (x.TeamParticipants != null && x.TeamParticipants.Count != 0)));
                App.localDataManager.availableChallengeViews.Reverse();
            }
        }

        /// <summary>
        /// On the accepted tab the placeholder shows only when the combined list is empty; on the
        /// Find New tab both placeholders stay hidden. The heading follows the current filter.
        /// </summary>
        private void RefreshPlaceholderText()
        {
            switch (this.displayedTab)
            {
                case ChallengesPage.Tab.AcceptedChallenges:
                    this.currentChallengesPlaceholder.IsVisible = this.acceptedListContent.Count == 0;
                    this.newChallengesPlaceholder.IsVisible = false;
                    break;

                case ChallengesPage.Tab.FindNewChallenges:
                    this.newChallengesPlaceholder.IsVisible = false;
                    this.currentChallengesPlaceholder.IsVisible = false;
                    break;
            }

            switch (this.filter)
            {
                case ChallengesPage.ChallengesFilter.Company:
                    this.newHeading.Text = AppResources.ChallengesCompany;
                    break;
                case ChallengesPage.ChallengesFilter.Country:
                    this.newHeading.Text = AppResources.ChallengesCountry;
                    break;
                default:
                    return;
            }
        }

        /// <summary>
        /// Fills the modal from the chosen challenge, hides the type text when its description is
        /// blank, and shows the team picker only for team challenges.
        /// </summary>
        private void SelectChallenge(ChallengeViewModel challenge)
        {
            this.selectedChallenge = challenge;
            this.modalChallengeName.Text = this.selectedChallenge.ChallengeName;
            this.modalChallengeType.Text = this.selectedChallenge.Description;
            this.modalChallengeType.IsVisible = !String.IsNullOrWhiteSpace(this.selectedChallenge.Description);
            this.modalChallengeDateRange.Text = this.selectedChallenge.DateRangeString;
            this.teamPickerStack.IsVisible = challenge.IsTeamChallenge;

            if (challenge.IsTeamChallenge)
            {
                this.modalTeamPicker.ItemsSource = this.selectedChallenge.TeamParticipants;
                this.modalChallengeDescription.Text = AppResources.ChallengesDescriptionTeam;

            }
            else
            {
                this.modalChallengeDescription.Text = AppResources.ChallengesDescriptionIndividual;
            }

            this.challengeAcceptModal.IsVisible = true;

            this.RefreshListView();
            this.RefreshPlaceholderText();
        }

        private void DeselectChallenge()
        {
            // Clearing the picker index first also fires its change handler, which sets
            // selectedTeam to null.
            this.modalTeamPicker.SelectedIndex = -1;
            this.selectedChallenge = null;
            this.selectedTeam = null;

            this.challengeAcceptModal.IsVisible = false;
        }

        /// <summary>
        /// Called from a button as async void; the loading overlay is shown inside try and hidden
        /// in finally, so early returns and exceptions also remove it.
        /// </summary>
        private async void AcceptChallenge()
        {
            try
            {
                ToggleLoadingState(true);
                bool joined;

                if (this.selectedChallenge.ParticipantTypeName == "team")
                {
                    // With no team picked, it returns without joining and the modal stays open.
                    if (this.selectedTeam == null)
                    {
                        return;
                    }
                    // Relies on the picked team having a TeamId value.
                    joined = await App.localDataManager.JoinTeamChallenge(this.selectedChallenge.ChallengeId, this.selectedTeam.TeamId.Value);
                }
                else
                {
                    joined = await App.localDataManager.JoinIndividualChallenge(this.selectedChallenge);
                }

                // A refused join keeps the modal open, so the user can try again.
                if (!joined)
                {
                    return;
                }

                this.selectedChallenge = null;
                this.selectedTeam = null;

                this.RefreshListView();
                // Switches to the accepted tab, where the just-joined challenge appears after the
                // rebuild above.
                DisplayAcceptedChallenges();

                this.challengeAcceptModal.IsVisible = false;
            }
            finally
            {
                ToggleLoadingState(false);
            }
        }

        private void OnAcceptedButtonClicked(object sender, EventArgs e)
        {
            this.DeselectChallenge();
            this.DisplayAcceptedChallenges();
        }

        private void OnFindNewButtonClicked(object sender, EventArgs e)
        {
            this.DeselectChallenge();
            this.DisplayNewChallengesFilter();
        }

        private void OnModalBackButtonClicked(object sender, EventArgs e)
        {
            this.DeselectChallenge();
        }

        private void OnModalAcceptButtonClicked(object sender, EventArgs e)
        {
            AcceptChallenge();
        }

        private void OnNewChallengeTapped(object sender, ItemTappedEventArgs e)
        {
            ((ListView)sender).SelectedItem = null;
            SelectChallenge((ChallengeViewModel)e.Item);
        }

        /// <summary>
        /// Accepted rows only clear their selection; no detail view opens.
        /// </summary>
        private async void OnAcceptedChallengeTapped(object sender, ItemTappedEventArgs e)
        {
            ((ListView)sender).SelectedItem = null;
        }

        private void OnTeamPickerSelectedIndexChanged(object sender, EventArgs e)
        {
            var picker = (Picker)sender;
            var index = picker.SelectedIndex;
            // The picker's ItemsSource is the selected challenge's TeamParticipants, set in
            // SelectChallenge; index -1 means nothing is picked.
            this.selectedTeam = index == -1 ? null : (ChallengeParticipantViewModel)picker.ItemsSource[index];
        }

        private void OnCompanyChallengesTapped(object sender, EventArgs e)
        {
            // The filter must be set before RefreshListView, which reads it; DisplayNewChallenges
            // then updates the heading through RefreshPlaceholderText.
            this.filter = ChallengesPage.ChallengesFilter.Company;
            this.RefreshListView();
            this.DisplayNewChallenges();
        }

        private void OnCountryChallengesTapped(object sender, EventArgs e)
        {
            this.filter = ChallengesPage.ChallengesFilter.Country;
            this.RefreshListView();
            this.DisplayNewChallenges();
        }

        private void OnBackClicked(object sender, EventArgs e)
        {
            // Back closes an open modal first; otherwise it returns from the list to the filter
            // choice.
            if (this.challengeAcceptModal.IsVisible)
            {
                DeselectChallenge();
                return;
            }

            DisplayNewChallengesFilter();
        }

        private void ToggleLoadingState(bool isLoading)
        {
            this.loadingOverlay.IsVisible = isLoading;
            this.loadingSpinner.IsRunning = isLoading;
            // Raising the overlay, then the spinner, puts both above the grid's other children
            // with the spinner on top.
            mainGrid.RaiseChild(this.loadingOverlay);
            mainGrid.RaiseChild(this.loadingSpinner);
        }

        /// <summary>
        /// Nothing to load here; the constructor and the data-change event keep the lists current.
        /// </summary>
        public Task OnShow()
        {
            return Task.CompletedTask;
        }

        public void OnHide()
        {
        }

        public Color PageColor()
        {
            // Needs the key to exist in the application resources, since the indexer result is
            // cast directly to Color.
            return (Color)Application.Current.Resources["ChallengesPrimary"];
        }

        protected override bool OnBackButtonPressed()
        {
            // The hardware back button moves to the first tab, and returning true marks the press
            // as handled.
            MainTabbedPage.instance.SetCurrentTab(0);
            return true;
        }

        private enum Tab
        {
            AcceptedChallenges,
            FindNewChallenges
        }

        private enum ChallengesFilter
        {
            Company,
            Country
        }
    }
}
