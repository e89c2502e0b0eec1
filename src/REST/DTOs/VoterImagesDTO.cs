/*
 * Carries a voter's Id with the Name, FName and Adrress images as byte arrays.
 */
namespace Welritec.SCMS.Apps.REST.DTOs
{
    public class VoterImagesDTO
    {
        public long Id { get; set; }
        public byte[] Name { get; set; }
        public byte[] FName { get; set; }
        public byte[] Adrress { get; set; }
    }
}
