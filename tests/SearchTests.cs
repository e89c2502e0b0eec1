/*
 * Tests the search page at the root of the drawer's detail navigation. The tests cover a CNIC
 * found first through the server and then locally, an unknown CNIC, an empty one, a search after
 * the token is cleared, and the entry's input filter. Search returns whatever page is current
 * after the button press. Result waits for that page's view model to finish.
 */
using System.Linq;
using Xamarin.Forms;
using Xunit;
using Welritec.SCMS.Apps.Helpers;
using Welritec.SCMS.Apps.View;
using Welritec.SCMS.Apps.ViewModel;
using static Welritec.SCMS.Tests.PhoneFixture;

namespace Welritec.SCMS.Tests
{
    [Collection("phone")]
    public class SearchTests
    {
        /// <summary>
        /// Types the CNIC into the drawer's search page and presses search; gives the page shown then.
        /// </summary>
        internal static Page Search(NavigationDrawer drawer, string cnic)
        {
            var navigation = (NavigationPage)drawer.Detail;
            var search = (SearchVoterView)navigation.RootPage;
            Find<Entry>(search, "txtCnic").Text = cnic;
            Find<Button>(search, "btnSearch").SendClicked();
            return navigation.CurrentPage;
        }

        internal static SearchResultViewModel Result(Page page)
        {
            var result = (SearchResultViewModel)page.BindingContext;
            // A search is finished when the view model is not busy and Status is set. If Status
            // stays null, the wait times out after ten seconds.
            WaitFor(() => !result.IsBusy && result.Status != null, what: "search");
            return result;
        }

        [Fact]
        public void SearchShowsTheVoterThenTheHouseholdFromTheServerAndThenLocally()
        {
            var drawer = SignIn("03001110003");

            var remote = Result(Search(drawer, "35201-0000002-1"));

            Assert.Equal(new[] { 3520100000021L }, remote.VoterList.Select(v => v.Id));
            Assert.True(remote.IsDetailCommandVisible);
            remote.SeeDetailCommand.Execute(null);
            // After see-detail, the searched voter stays first and the other household member
            // follows.
            Assert.Equal(new[] { 3520100000021L, 3520100000022L }, remote.VoterList.Select(v => v.Id));
            using (var db = Database())
            {
                // Both voters must now be stored with BId 101 and GNo "9", and block 101 with Code
                // "101".
                Assert.Equal(2, db.Voters.Count(v => v.BId == 101 && v.GNo == "9"));
                Assert.Equal("101", db.BlockCodes.Single(b => b.BId == 101).Code);
            }

            ((NavigationPage)drawer.Detail).PopAsync();
            // Popping back makes the search page current again, so the next Search shows a new
            // result page.
            var mark = Mark;
            var local = Result(Search(drawer, "3520100000022"));

            Assert.Equal(3520100000022L, local.VoterList.Single().Id);
            local.SeeDetailCommand.Execute(null);
            Assert.Equal(new[] { 3520100000022L, 3520100000021L }, local.VoterList.Select(v => v.Id));
            // The access may be recorded either as a log row at latitude and longitude 0 or as the
            // console line, and the test accepts either.
            using (var db = Database())
                Assert.True(db.VoterAccessLogs.Any(l => l.Voter_Id == 3520100000022L && l.Lat == 0 && l.Long_ == 0)
                    || Output(mark).Contains("[access] voter 3520100000022 at 0, 0"));
        }

        [Fact]
        public void UnknownCnicShowsNotFound()
        {
            var result = Result(Search(SignIn("03001110003"), "9999999999999"));

            Assert.Equal("اس شناختی کارڈ نمبر کا ووٹر نہیں ملا", result.Status);
            Assert.False(result.IsVisible);
        }

        [Fact]
        public void EmptyCnicGivesAMessageAndSignedOutGivesTheLoginPage()
        {
            var drawer = SignIn("03001110003");
            var mark = Mark;

            Assert.IsType<SearchVoterView>(Search(drawer, ""));
            Assert.Contains("[alert] SCMS: شناختی کارڈ نمبر درج کریں", Output(mark));

            // With the token emptied, pressing search leads to the login page instead.
            Settings.Token = "";
            Assert.IsType<LoginPage>(Search(drawer, "3520100000021"));
        }

        [Fact]
        public void CnicEntryKeepsDigitsAndDashesUpToFifteen()
        {
            var entry = Find<Entry>(new SearchVoterView(), "txtCnic");

            // Text is filtered as it is set. A letter is refused and the previous value kept, and
            // the sixteenth character of "35201-0000002-12" is dropped.
            entry.Text = "35201-";
            entry.Text = "35201-x";
            Assert.Equal("35201-", entry.Text);
            entry.Text = "35201-0000002-12";
            Assert.Equal("35201-0000002-1", entry.Text);
        }
    }
}
