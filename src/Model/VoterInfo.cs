/*
 * Holds one voter as stored locally and as returned by the server. SearchResultViewModel's Save
 * stamps UB with the user's mobile and TS with Unix milliseconds whenever a voter is marked.
 */
namespace Welritec.SCMS.Apps.Model
{
    /// <summary>
    /// One voter of the electoral roll. Name, FName and Adrress are images; Id is the CNIC.
    /// </summary>
    public class VoterInfo
    {
        public long Id { get; set; }
        public byte[] Adrress { get; set; }
        public string Age { get; set; }
        public string Area { get; set; }
        public string BCode { get; set; }
        public int BId { get; set; }
        public byte DownloadTries { get; set; }
        public byte[] FName { get; set; }
        public Gender G { get; set; }
        public string GNo { get; set; }
        public string NA { get; set; }
        public byte[] Name { get; set; }
        /// <summary>
        /// The phone number, used as it stands in the tel:, sms: and WhatsApp URIs.
        /// </summary>
        public string P { get; set; }
        /// <summary>
        /// The party affiliation commands set this to Pro or Against.
        /// </summary>
        public PartyAffiliations PA { get; set; }
        public PartyAffiliationLevels PAL { get; set; }
        public string PP { get; set; }
        public string PS { get; set; }
        public long RTS { get; set; }
        public byte RV { get; set; }
        public string SNo { get; set; }
        public long TS { get; set; }
        public string UB { get; set; }
        public string UC { get; set; }
    }
}
