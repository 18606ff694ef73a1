/*
 * Record of a company's id, name and country id.
 */
namespace obroza.Classes
{
    public class Company
    {
        public int CompanyId { get; set; }
        public string CompanyName { get; set; }
        public int CountryId { get; set; }
    }
}
