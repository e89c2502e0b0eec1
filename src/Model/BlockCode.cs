using System.ComponentModel.DataAnnotations;

namespace Welritec.SCMS.Apps.Model
{
    /// <summary>
    /// One block of the electoral roll kept offline, with the state of its sync jobs.
    /// </summary>
    public class BlockCode
    {
        [Key]
        public int BId { get; set; }
        public string Code { get; set; }
        public JobStatus DownStatus { get; set; }
        public long DownSyncTime { get; set; }
        public byte DownloadPercentage { get; set; }
        public double DownloadPercentage_ { get; set; }
        public byte IsVisible { get; set; }
        public long JobStartedAt { get; set; }
        public byte SiblingsDownloaded { get; set; }
        public string UC { get; set; }
        public JobStatus UpStatus { get; set; }
        public long UpSyncTime { get; set; }
    }
}
