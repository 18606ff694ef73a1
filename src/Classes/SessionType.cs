/*
 * Record of a session type: name, length in seconds and a theme number.
 */
namespace obroza.Classes
{
    public class SessionType
    {
        public int SessionTypeId { get; set; }
        public string SessionTypeName { get; set; }
        public int TimeSeconds { get; set; }
        public int Theme { get; set; }
    }
}
