/*
 * Holds one voter access row: Voter_Id and TimeStamp, which form its key, plus Lat and Long_.
 */
namespace Welritec.SCMS.Apps.Database
{
    public class VoterAccessLog
    {
        public long Voter_Id { get; set; }
        public long TimeStamp { get; set; }
        public double Lat { get; set; }
        public double Long_ { get; set; }
    }
}
