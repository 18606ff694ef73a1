/*
 * Record of a division within a company, with code and name.
 */
namespace obroza.Classes
{
    public class CompanyDivision
    {
        public int DivisionId { get; set; }
        public string DivisionCode { get; set; }
        public int CompanyId { get; set; }
        public string DivisionName { get; set; }
    }
}
