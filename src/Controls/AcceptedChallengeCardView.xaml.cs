/*
 * Shows a challenge's participants in a list and keeps the local participant's entry centered.
 * Binding-context changes, added children, layout changes and size changes all rerun one centering
 * step: it resizes every item from the list width, then scrolls to the local entry. Tapping an
 * entry that has a team broadcasts that team's id.
 */
using System;
using System.Linq;
using obroza.Classes;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace obroza.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AcceptedChallengeCardView : ContentView
    {
        private ChallengeViewModel viewModel;
        private double itemWidth;

        public AcceptedChallengeCardView()
        {
            // Entries without a team id are ignored. The cached view model is the message sender,
            // so it is null if the binding context is not a ChallengeViewModel.
            ItemSelectedCommand = new Command((parameter) =>
            {
                var competitor = (ChallengeParticipantViewModel)parameter;

                if (competitor != null
                    && competitor.TeamId != null)
                {
                    MessagingCenter.Send(viewModel, "TeamSelected", (int)competitor.TeamId);
                }
            });

            InitializeComponent();
        }

        private void ContentView_BindingContextChanged(object sender, EventArgs e)
        {
            viewModel = BindingContext as ChallengeViewModel;

            CenterLocalParticipant();
        }

        private void participants_ChildAdded(object sender, ElementEventArgs e)
        {
            CenterLocalParticipant();
        }

        private void StackLayout_LayoutChanged(object sender, EventArgs e)
        {
            CenterLocalParticipant();
        }

        private void Participants_SizeChanged(object sender, EventArgs e)
        {
            CenterLocalParticipant();
        }

        private void CenterLocalParticipant()
        {
            if (viewModel != null)
            {
                // Fits between one and 3.75 items in view. For a 300-wide list, 2 participants get
                // 150 each and 10 participants get 80 each.
                ItemWidth = participants.Width / Math.Max(Math.Min(viewModel.Participants.Count, 3.75), 1);

                participants.ScrollTo(viewModel.Participants.IndexOf(viewModel.LocalParticipantUserOrTeam), -1, ScrollToPosition.Center, true);
            }
        }

        public double ItemWidth
        {
            get
            {
                return itemWidth;
            }
            set
            {
                itemWidth = value;
                // Notifying lets anything bound to ItemWidth pick up the new size.
                OnPropertyChanged("ItemWidth");
            }
        }

        public Command ItemSelectedCommand { get; set; }
    }
}
