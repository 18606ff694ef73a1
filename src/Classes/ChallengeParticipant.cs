/*
 * Record of one user's membership in a challenge, with team, points and join time.
 */
using System;
namespace obroza.Classes
{
    public class ChallengeParticipant
    {
        public int UserId { get; set; }
        public int TeamId { get; set; }
        public int ChallengeId { get; set; }
        public int Points { get; set; }
        public DateTime DateJoined { get; set; }
    }
}
