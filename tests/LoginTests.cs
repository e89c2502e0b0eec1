/*
 * Exercises the login wizard in three tests. One runs a full provincial sign-in that survives a
 * restart with its data kept, one types a wrong PIN, and one presses Next with no constituency
 * chosen. Each test restarts the phone in a fresh data folder first.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Xamarin.Forms;
using Xunit;
using Welritec.SCMS.Apps.Helpers;
using Welritec.SCMS.Apps.View;
using static Welritec.SCMS.Tests.PhoneFixture;

namespace Welritec.SCMS.Tests
{
    [Collection("phone")]
    public class LoginTests
    {
        [Fact]
        public void WizardSignsInAndTheSignInSurvivesARestart()
        {
            var login = (LoginPage)Restart();
            var drawer = SignIn("03001110001", "Ali", provincial: true, login: login);

            Assert.Equal(new[] { "PP-140", "PP-141" }, Find<Picker>(login, "pickConstituency").Items);
            Assert.IsType<SearchVoterView>(((NavigationPage)drawer.Detail).CurrentPage);
            // Restarting with keepData reuses the data folder, so the stored settings alone must
            // bring up the drawer, with the mobile, name and GeoLocationType 1 kept.
            Assert.IsType<NavigationDrawer>(Restart(keepData: true));
            Assert.Equal(("03001110001", "Ali", (byte)1), (Settings.Mobile, Settings.UserName, Settings.GeoLocationType));
            Assert.NotEqual("", Settings.Token);
        }

        [Fact]
        public void WrongPinShowsTheServersMessageAndStaysOnThePinStage()
        {
            var login = (LoginPage)Restart();
            Find<Entry>(login, "txtMobile").Text = "03001110002";
            Find<Button>(login, "btnSendPin").SendClicked();
            var pinStage = (VisualElement)Find<Entry>(login, "txtPin").Parent;
            WaitFor(() => pinStage.IsVisible);
            // The PIN the server sent is read from the recording so that a different one can be
            // typed: 1111 if it was 0000, otherwise 0000.
            var pin = Regex.Match(Output(), @"03001110002: PIN (\d+)").Groups[1].Value;

            var mark = Mark;
            Find<Entry>(login, "txtPin").Text = pin == "0000" ? "1111" : "0000";
            Find<Button>(login, "btnVerify").SendClicked();

            // The alert carries the server's message. The PIN stage must stay visible and no token
            // may be stored.
            WaitFor(() => Output(mark).Contains("[alert] SCMS: غلط پن کوڈ"));
            Assert.True(pinStage.IsVisible);
            Assert.Equal("", Settings.Token);
        }

        [Fact]
        public void NextWithoutAConstituencyAsksForOne()
        {
            var login = (LoginPage)Restart();
            var mark = Mark;

            Find<Button>(login, "btnNext").SendClicked();

            // With no constituency picked, Next only raises an alert and the login page stays the
            // main page.
            Assert.Contains("[alert] SCMS: فہرست سے حلقے کا یا پی پی انتخاب کریں", Output(mark));
            Assert.IsType<LoginPage>(Application.Current.MainPage);
        }
    }
}
