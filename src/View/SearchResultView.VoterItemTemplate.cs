namespace Welritec.SCMS.Apps.View
{
    public partial class SearchResultView
    {
        private sealed partial class VoterItemTemplate
        {
            /// <summary>
            /// The card of one voter, built by the page.
            /// </summary>
            internal object LoadDataTemplate() => root.CreateResultCell();
        }
    }
}
