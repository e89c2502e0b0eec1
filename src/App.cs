/*
 * Sets up the app's shared styles, brings the local database schema up to date, and then opens the
 * drawer for a signed-in user or the login page otherwise, before starting SyncJob. A "Logout"
 * message from anywhere clears the stored voters and the stored sign-in, migrates again and
 * returns to the login page.
 */
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Xamarin.Forms;

using Welritec.SCMS.Apps.Database;
using Welritec.SCMS.Apps.Helpers;
using Welritec.SCMS.Apps.Helpers.REST;
using Welritec.SCMS.Apps.Services;
using Welritec.SCMS.Apps.View;

namespace Welritec.SCMS.Apps
{
    public class App : Application
    {
        public App()
        {
            Resources = new ResourceDictionary
            {
                { "FontAwesome", "FontAwesome" },
                { "FontNastaleeq", "NotoNastaliqUrdu" },
                { "UrduLabelStyle", new Style(typeof(Label)) { Setters = { new Setter { Property = Label.FontFamilyProperty, Value = "NotoNastaliqUrdu" } } } },
                { "buttonStyleForInternet", new Style(typeof(Button)) { Setters = {
                    new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.FromHex("#209c5d") },
                    new Setter { Property = Button.TextColorProperty, Value = Color.White } } } },
            };
            // Runs before MainPage is chosen, so the schema is current before any page or the sync
            // job is created.
            MigrateDatabase();
            MainPage = Authentication.IsValidLogin() ? new NavigationDrawer() : (Page)new LoginPage();
            SyncJob.Init();
            MessagingCenter.Subscribe<object>(this, "Logout", async sender => await Logout());
        }

        static void MigrateDatabase()
        {
            using (var db = new DatabaseContext())
                db.Database.Migrate();
        }

        async Task Logout()
        {
            using (var unitOfWork = new UnitOfWork())
                await unitOfWork.VotersInfoRepository.ClearData();
            // Emptying Token and UserName makes IsValidLogin false, so the next start opens the
            // login page too.
            Settings.Token = Settings.UserName = Settings.Mobile = "";
            MigrateDatabase();
            // Setting MainPage is UI work, and after the await above this may run off the main
            // thread.
            Device.BeginInvokeOnMainThread(() => MainPage = new LoginPage());
        }
    }
}
