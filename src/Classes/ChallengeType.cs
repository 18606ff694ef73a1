/*
 * Record of a challenge type, its participant type id and points per objective.
 */
namespace obroza.Classes
{
    public class ChallengeType
    {
        public int ChallengeTypeId { get; set; }
        public string ChallengeTypeName { get; set; }
        public int ParticipantTypeId { get; set; }
        public int PointsPerObjective { get; set; }
    }
}
