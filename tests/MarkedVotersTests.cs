/*
 * Tests the marked-voters page that drawer menu item 2 opens. Each test signs in and uploads one
 * voter marked Pro by that mobile. The page must then fill its list from the server, later list it
 * from the local database, and keep the list when a refresh fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xunit;
using Welritec.SCMS.Apps.Helpers;
using Welritec.SCMS.Apps.Helpers.REST;
using Welritec.SCMS.Apps.Model;
using Welritec.SCMS.Apps.View;
using Welritec.SCMS.Apps.ViewModel;
using static Welritec.SCMS.Tests.PhoneFixture;

namespace Welritec.SCMS.Tests
{
    [Collection("phone")]
    public class MarkedVotersTests
    {
        /// <summary>
        /// Setting SelectedPage on the flyout's view model performs the navigation. The page shown
        /// afterwards is the current page of the detail navigation page.
        /// </summary>
        internal static Page Open(NavigationDrawer drawer, int id)
        {
            var menu = ((NavigationDrawerMaster)drawer.Flyout).ViewModel;
            menu.SelectedPage = menu.MenuItems.Single(i => i.Id == id);
            return ((NavigationPage)drawer.Detail).CurrentPage;
        }

        static NavigationDrawer SignInWithAMark(string mobile)
        {
            var drawer = SignIn(mobile);
            // TS takes the current Unix time in milliseconds. SyncUpAsync must report success, or
            // the test stops here.
            var marked = new VoterInfo { Id = 3520100000061, PA = PartyAffiliations.Pro, UB = mobile, TS = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() };
            Assert.True(VoterApiHelper.SyncUpAsync(new List<VoterInfo> { marked }).Result.Result);
            return drawer;
        }

        [Fact]
        public void MarkedVotersDownloadThenListLocallyAndOpenAResult()
        {
            var drawer = SignInWithAMark("03001110005");

            var page = (MarkedVotersView)Open(drawer, 2);
            var marked = (MarkedVotersViewModel)page.BindingContext;
            // The title carries the count, so the test waits for "(1)" before checking the list
            // and the stored UB.
            WaitFor(() => marked.Title == "Marked Voters (1)", what: "download");
            Assert.Equal(3520100000061, marked.MarkedVoters.Single().Id);
            using (var db = Database())
                Assert.Equal("03001110005", db.Voters.Single(v => v.Id == 3520100000061).UB);

            Open(drawer, 1);
            var mark = Mark;
            marked = (MarkedVotersViewModel)Open(drawer, 2).BindingContext;
            WaitFor(() => marked.Title == "Marked Voters (1)", what: "local list");
            // On this second visit no [loading] line may appear, while the title still reaches
            // "(1)".
            Assert.DoesNotContain("[loading]", Output(mark));

            marked.RefreshCommand.Execute(null);
            WaitFor(() => Output(mark).Contains("[loading done]"), what: "refresh");

            // SelectedVoter is cleared before it is set, so the assignment is a change from null.
            // The page shown afterwards must be the search result for that voter.
            marked.SelectedVoter = null;
            marked.SelectedVoter = marked.MarkedVoters[0];
            var result = SearchTests.Result(((NavigationPage)drawer.Detail).CurrentPage);
            Assert.Equal(3520100000061, result.VoterList.Single().Id);
        }

        [Fact]
        public void AFailedDownloadShowsTheMessageAndKeepsTheList()
        {
            var drawer = SignInWithAMark("03001110006");
            var marked = (MarkedVotersViewModel)Open(drawer, 2).BindingContext;
            WaitFor(() => marked.Title == "Marked Voters (1)", what: "download");
            var server = Constant.ServerAddress;
            var mark = Mark;
            try
            {
                // The address points away from the running server, so the refresh ends in an
                // alert. The finally block restores the address so later tests in the collection
                // reach the server again.
                Constant.ServerAddress = "http://127.0.0.1:9/";
                marked.RefreshCommand.Execute(null);
                WaitFor(() => Output(mark).Contains("[alert] SCMS:"), what: "message");
            }
            finally
            {
                Constant.ServerAddress = server;
            }
            // After the failed refresh the list must still hold the voter that was downloaded
            // earlier.
            Assert.Equal(3520100000061, marked.MarkedVoters.Single().Id);
        }
    }
}
