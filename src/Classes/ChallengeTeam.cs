/*
 * Record naming a team within a challenge, with its picture URL.
 */
namespace obroza.Classes
{
    public class ChallengeTeam
    {
        public int TeamId { get; set; }
        public int ChallengeId { get; set; }
        public string TeamName { get; set; }
        public string PictureUrl { get; set; }
    }
}
