/*
 * Record pairing a country id with its name.
 */
namespace obroza.Classes
{
    public class Country
    {
        public int CountryId { get; set; }
        public string CountryName { get; set; }
    }
}
