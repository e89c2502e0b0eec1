/*
 * Pairs a block's BId with a long timestamp.
 */
namespace Welritec.SCMS.Apps.Model
{
    public class BlockTimeStamp
    {
        public int BId { get; set; }
        public long TimeStamp { get; set; }
    }
}
