/*
 * Holds a team's name and participant list for data binding, notifying views through the base
 * helper when a setter gets a new value.
 */
using obroza.Classes;
using System.Collections.Generic;

namespace obroza.ViewModels.Challenges
{
    internal class TeamMembersViewModel : BaseViewModel
    {
        private string teamName = "";
        private List<ChallengeParticipantViewModel> teamParticipants;

        #region Variables

        public string TeamName
        {
            get => teamName;
            set
            {
                // Comparing first keeps re-assigning the same name from notifying bound views.
                if (teamName != value)
                {
                    teamName = value;
                    RaisePropertyChange("TeamName");
                }
            }
        }

        public List<ChallengeParticipantViewModel> TeamParticipants
        {
            get => teamParticipants;
            set
            {
                // This compares list references, so changing items inside the current list raises
                // nothing; only assigning another list notifies.
                if (teamParticipants != value)
                {
                    teamParticipants = value;
                    RaisePropertyChange("TeamParticipants");
                }
            }
        }

        #endregion
    }
}
