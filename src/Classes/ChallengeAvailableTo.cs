/*
 * Links a challenge id to a division id and a country id.
 */
namespace obroza.Classes
{
    public class ChallengeAvailableTo
    {
        public int ChallengeId { get; set; }
        public int DivisionId { get; set; }
        public int CountryId { get; set; }
    }
}
