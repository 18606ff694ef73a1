/*
 * Display row for one participant in a challenge, either a user or a team. ChallengeViewModel
 * fills in its position, team flag and picture URL. Exists reports whether a name has been set.
 */
using System;
namespace obroza.Classes
{
    public class ChallengeParticipantViewModel
    {
        /// <summary>
        /// Starting the name as empty keeps Exists false until a real name is assigned.
        /// </summary>
        public ChallengeParticipantViewModel()
        {
            this.ParticipantName = "";
            this.PictureUrl = "";
            this.Points = 0;
        }
        public string ParticipantName { get; set; }
        public string PictureUrl { get; set; }
        public int Points { get; set; }
        public int UserId { get; set; }
        public int? TeamId { get; set; }
        public bool IsLocalParticipant { get; set; }
        public DateTime DateJoined { get; set; }
        public int ChallengeStreak { get; set; }
        public double ChallengeStreakMultiplier { get; set; }

        /// <summary>
        /// Both null and empty names count as not existing.
        /// </summary>
        public bool Exists { get { return !String.IsNullOrEmpty(this.ParticipantName); } }

        public override string ToString()
        {
            return ParticipantName;
        }

        /// <summary>
        /// Dense rank set by ChallengeViewModel's ranking, starting at 1. Tied points share a rank.
        /// </summary>
        public int Position { get; set; }
        public bool IsTeam { get; set; }
    }
}
