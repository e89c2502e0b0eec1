/*
 * Checks that the flyout menu opens each page and that both ways of signing out clear the app. One
 * way is menu item 0 and the other is the "Logout" message. Both must end on the login page with
 * an empty token and no voter or block code rows.
 */
using System.Linq;
using Xamarin.Forms;
using Xunit;
using Welritec.SCMS.Apps.Helpers;
using Welritec.SCMS.Apps.View;
using static Welritec.SCMS.Tests.PhoneFixture;

namespace Welritec.SCMS.Tests
{
    [Collection("phone")]
    public class DrawerTests
    {
        static void AssertSignedOut()
        {
            // Sign-out is not complete when the call returns, so the main page is polled for up to
            // 30 seconds.
            WaitFor(() => Application.Current.MainPage is LoginPage, 30, "login page");
            Assert.Equal("", Settings.Token);
            using (var db = Database())
                Assert.False(db.Voters.Any() || db.BlockCodes.Any());
        }

        [Fact]
        public void MenuOpensEachPageAndLogoutClearsEverything()
        {
            var drawer = SignIn("03001110010", "Bilal");

            Assert.Equal("Bilal", Find<Label>(drawer.Flyout, "lblUserName").Text);
            Assert.Equal("Version: 1.0", Find<Label>(drawer.Flyout, "lblVersion").Text);
            Assert.IsType<MarkedVotersView>(MarkedVotersTests.Open(drawer, 2));
            Assert.IsType<OfflineDataView>(MarkedVotersTests.Open(drawer, 3));
            Assert.IsType<SearchVoterView>(MarkedVotersTests.Open(drawer, 1));
            Assert.False(drawer.IsPresented);

            // The search leaves block jobs behind. Settle waits for them so that none calls the
            // server after menu item 0 signs out.
            SearchTests.Result(SearchTests.Search(drawer, "3520100000011"));
            Settle();
            MarkedVotersTests.Open(drawer, 0);

            AssertSignedOut();
            // Signing in again on the login page that sign-out left shows that the page still
            // works.
            Assert.IsType<NavigationDrawer>(SignIn("03001110010", login: (LoginPage)Application.Current.MainPage));
        }

        [Fact]
        public void TheLogoutMessageLogsOut()
        {
            SearchTests.Result(SearchTests.Search(SignIn("03001110010"), "3520100000011"));
            Settle();

            MessagingCenter.Send(new object(), "Logout");

            AssertSignedOut();
        }
    }
}
