/*
 * Record pairing a participant type id with its name.
 */
namespace obroza.Classes
{
    public class ParticipantType
    {
        public int ParticipantTypeId { get; set; }
        public string ParticipantTypeName { get; set; }
    }
}
