/*
 * Wraps a BlockCode for binding. From copies its BId once; Update copies the code, the download
 * percentage and both job statuses. Each setter raises a change event, so a list row redraws in
 * place without being replaced.
 */
using Xamarin.Forms;

namespace Welritec.SCMS.Apps.Model
{
    /// <summary>
    /// A block as the offline list shows it; Update refreshes the shown values in place.
    /// </summary>
    public class BlockCodeBindable : BindableObject
    {
        private string _code;
        private double _downloadPercentage;
        private JobStatus _downStatus;
        private JobStatus _upStatus;

        /// <summary>
        /// Set only in From, so it keeps identifying the same block across Updates.
        /// </summary>
        public int Id { get; private set; }

        /// <summary>
        /// These setters notify even when the value is unchanged.
        /// </summary>
        public string Code { get => _code; set { _code = value; OnPropertyChanged(); } }

        public double DownloadPercentage { get => _downloadPercentage; set { _downloadPercentage = value; OnPropertyChanged(); } }

        public JobStatus DownStatus { get => _downStatus; set { _downStatus = value; OnPropertyChanged(); } }

        public JobStatus UpStatus { get => _upStatus; set { _upStatus = value; OnPropertyChanged(); } }

        public static BlockCodeBindable From(BlockCode block)
        {
            var bindable = new BlockCodeBindable { Id = block.BId };
            bindable.Update(block);
            return bindable;
        }

        public void Update(BlockCode block)
        {
            Code = block.Code;
            DownloadPercentage = block.DownloadPercentage_;
            DownStatus = block.DownStatus;
            UpStatus = block.UpStatus;
        }
    }
}
