/*
 * Shares one in-process server, a console recorder and the phone app across every class in the
 * "phone" collection. Parallel runs are turned off because all of this is static state. The
 * constructor starts the server on port 0, so the system picks the port, points
 * Constant.ServerAddress at it and restarts the phone. Tests work the app through named controls,
 * read what it writes through Mark and Output, and poll with WaitFor because sign-in, search and
 * sync finish in the background. Settle must run before a sign-in is discarded.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.AspNetCore.Builder;
using Xamarin.Forms;
using Xunit;
using Welritec.SCMS.Apps.Database;
using Welritec.SCMS.Apps.Helpers;
using Welritec.SCMS.Apps.Model;
using Welritec.SCMS.Apps.View;
using Welritec.SCMS.Server;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Welritec.SCMS.Tests
{
    [CollectionDefinition("phone")]
    public class PhoneCollection : ICollectionFixture<PhoneFixture> { }

    /// <summary>
    /// One server stand-in in-process for all tests, the console recorded, and the phone started
    /// as its host starts it.
    /// </summary>
    public class PhoneFixture
    {
        /// <summary>
        /// Wraps the Console.Out that exists when the type initialises, before the constructor
        /// replaces it. Every write is therefore both echoed and kept.
        /// </summary>
        static readonly Recorder output = new Recorder(Console.Out);
        static readonly WebApplication server = ServerApp.Create("http://127.0.0.1:0");

        public PhoneFixture()
        {
            Console.SetOut(output);
            server.StartAsync().Wait();
            // The URL is read after StartAsync, so it holds the real port rather than 0.
            Constant.ServerAddress = server.Urls.First() + "/";
            Restart();
        }

        /// <summary>
        /// What the console got since mark (a length of Output).
        /// </summary>
        public static string Output(int mark = 0) => output.ToString().Substring(mark);

        public static int Mark => output.ToString().Length;

        /// <summary>
        /// Starts the phone again, in a fresh app-data folder unless keepData.
        /// </summary>
        public static Page Restart(bool keepData = false)
        {
            if (Phone.Phone.App != null)
            {
                // Before the first start there is no app. Later, a fresh start first waits for
                // block jobs and drops the old app's Logout subscription.
                if (!keepData)
                    Settle();
                MessagingCenter.Unsubscribe<object>(Phone.Phone.App, "Logout");
            }
            if (!keepData)
                Environment.SetEnvironmentVariable("SCMS_APP_DATA", Directory.CreateTempSubdirectory("scms").FullName);
            return Phone.Phone.Start().MainPage;
        }

        /// <summary>
        /// Waits until no block job is pending or running, so that none calls the server after its
        /// sign-in has gone.
        /// </summary>
        public static void Settle()
        {
            // Any exception from opening or querying the database counts as settled instead of
            // failing the wait.
            bool Settled()
            {
                try
                {
                    using (var db = Database())
                        return !db.BlockCodes.Any(b => b.DownStatus == JobStatus.None || b.DownStatus == JobStatus.Started || b.UpStatus == JobStatus.Started);
                }
                catch (Exception)
                {
                    return true;
                }
            }
            WaitFor(Settled, 60, "sync settled");
            // The state is checked twice with a 300 ms pause, so a job that becomes pending just
            // after the first check is still waited for.
            Thread.Sleep(300);
            WaitFor(Settled, 60, "sync settled");
        }

        public static void WaitFor(Func<bool> condition, int seconds = 10, string what = "condition")
        {
            var until = DateTime.UtcNow.AddSeconds(seconds);
            // The condition runs before the deadline is checked, so it runs at least once even
            // with zero seconds. It is polled every 100 ms, and the timeout names what was
            // awaited.
            while (!condition())
            {
                if (DateTime.UtcNow > until)
                    throw new TimeoutException(what);
                Thread.Sleep(100);
            }
        }

        public static T Find<T>(Element root, string name) where T : Element => root.FindByName<T>(name);

        /// <summary>
        /// Walks the logical tree depth first. Each child comes right before its own descendants.
        /// </summary>
        public static IEnumerable<Element> Descendants(Element root) =>
            ((IElementController)root).LogicalChildren.SelectMany(c => Descendants(c).Prepend(c));

        /// <summary>
        /// Signs in through the login page (by default that of a fresh phone), as a user does, and
        /// gives the drawer.
        /// </summary>
        public static NavigationDrawer SignIn(string mobile, string userName = "Ali", bool provincial = false, LoginPage login = null)
        {
            login = login ?? (LoginPage)Restart();
            Find<Entry>(login, "txtMobile").Text = mobile;
            var mark = Mark;
            Find<Button>(login, "btnSendPin").SendClicked();
            Match pin = null;
            // Only output after the mark is searched, so an earlier PIN for the same mobile is not
            // matched.
            WaitFor(() => (pin = Regex.Match(Output(mark), $@"\[sms\] to {mobile}: PIN (\d+)")).Success, what: "PIN");
            WaitFor(() => ((VisualElement)Find<Entry>(login, "txtPin").Parent).IsVisible, what: "PIN stage");
            Find<Entry>(login, "txtPin").Text = pin.Groups[1].Value;
            Find<Button>(login, "btnVerify").SendClicked();
            WaitFor(() => Find<Entry>(login, "txtUserName").Parent is VisualElement stage && stage.IsVisible, what: "user name stage");
            Find<Entry>(login, "txtUserName").Text = userName;
            if (provincial)
            {
                // PP is tapped as the wizard steps on to the constituency stage, before its list
                // has loaded, on the main thread as Save is.
                var wizard = (INotifyPropertyChanged)login.BindingContext;
                // The handler removes itself on the first EnumCurrentLoginStage change, so the PP
                // button is tapped only once.
                PropertyChangedEventHandler tap = null;
                tap = (sender, e) =>
                {
                    if (e.PropertyName != "EnumCurrentLoginStage")
                        return;
                    wizard.PropertyChanged -= tap;
                    Find<Button>(login, "btnProvincial").SendClicked();
                };
                wizard.PropertyChanged += tap;
            }
            Device.BeginInvokeOnMainThread(Find<Button>(login, "btnSaveUserName").SendClicked);
            var picker = Find<Picker>(login, "pickConstituency");
            // The picker gets items only once the constituencies have loaded. Choosing index 0 and
            // pressing Next then finishes the wizard.
            WaitFor(() => picker.Items.Count > 0, what: "constituencies");
            picker.SelectedIndex = 0;
            Find<Button>(login, "btnNext").SendClicked();
            WaitFor(() => Application.Current.MainPage is NavigationDrawer, what: "drawer");
            return (NavigationDrawer)Application.Current.MainPage;
        }

        public static DatabaseContext Database() => new DatabaseContext();

        class Recorder : TextWriter
        {
            readonly TextWriter console;
            readonly StringBuilder all = new StringBuilder();

            public Recorder(TextWriter console) => this.console = console;

            public override Encoding Encoding => Encoding.UTF8;

            /// <summary>
            /// Both overloads append under a lock on the builder, so that writes from background
            /// work and reads from a test do not overlap.
            /// </summary>
            public override void Write(char value)
            {
                lock (all) all.Append(value);
                console.Write(value);
            }

            public override void Write(string value)
            {
                lock (all) all.Append(value);
                console.Write(value);
            }

            public override string ToString()
            {
                lock (all) return all.ToString();
            }
        }
    }
}
