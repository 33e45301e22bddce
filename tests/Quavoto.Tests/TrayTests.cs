/*
 * Drives the whole program from the test thread. Each test builds a fresh ApplicationContainer
 * with an empty store and no session, then waits for the sign-in window. It acts through the real
 * forms and the tray's context menu. WaitFor pumps Windows messages, so work posted to the Windows
 * Forms synchronization context can run. Results are read from the registry, the event store, the
 * tray icon and the JSON lines in the API's log file. Tests run one at a time because they all
 * share the registry, the store and that log.
 */
using Newtonsoft.Json.Linq;
using Quavoto;
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Quavoto.Tests
{
    /// <summary>
    /// The program as the start joins it, against the web API stand-in whose address and output file
    /// tests/run hands over in QUAVOTO_API and QUAVOTO_API_LOG.
    /// </summary>
    public class TrayTests : IDisposable
    {
        static readonly string Api = Environment.GetEnvironmentVariable("QUAVOTO_API");
        /// <summary>
        /// Same host with port 1, where nothing is expected to listen, so requests fail without an
        /// answer; the slash that Uri.ToString adds is trimmed.
        /// </summary>
        static readonly string Unreachable = new UriBuilder(Api) { Port = 1 }.Uri.ToString().TrimEnd('/');
        readonly ApplicationContainer app;
        readonly TrayMenuController tray;
        readonly NotifyIcon notifyIcon;

        public TrayTests()
        {
            // The test thread gets a UI synchronization context, so callbacks posted to it run
            // while WaitFor pumps messages.
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            // Setting the stored domain equal to the one in use means the start-up check sees no
            // change; with the token cleared and the store emptied, each test starts logged out.
            RequestUrls.WEB_DOMAIN = Api;
            RegistryManager.SetValue("webDomain", Api);
            RegistryManager.SetValue("sessionToken", "");
            DataBase.DeleteData();
            app = new ApplicationContainer();
            tray = app.trayMenuController;
            // notifyIcon is private, so reflection reads it to inspect the menu and icon.
            notifyIcon = (NotifyIcon)typeof(TrayMenuController).GetField("notifyIcon", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(tray);
            // The sign-in window opens only after the asynchronous domain check, so tests wait for
            // it to be visible.
            WaitFor(() => Open<LoginForm>() != null);
        }

        public void Dispose()
        {
            // OpenForms is copied first, because disposing forms changes it during the loop.
            foreach (Form form in Application.OpenForms.Cast<Form>().ToArray())
                form.Dispose();
            tray.Dispose();
        }

        internal static void WaitFor(Func<bool> condition)
        {
            // Pumps messages every 20 ms for up to 15 seconds; the final assert fails the test if
            // the condition never held.
            for (DateTime end = DateTime.Now.AddSeconds(15); !condition() && DateTime.Now < end; Thread.Sleep(20))
                Application.DoEvents();
            Assert.True(condition());
        }

        /// <summary>
        /// Only visible forms count, because the sign-in and dashboard windows hide rather than
        /// close.
        /// </summary>
        static T Open<T>() where T : Form => Application.OpenForms.OfType<T>().FirstOrDefault(form => form.Visible);

        /// <summary>
        /// Searches nested controls too; indexing throws if no control has that Name.
        /// </summary>
        static Control Find(Form form, string name) => form.Controls.Find(name, true)[0];

        static string[] SavedEventNames() => DataBase.GetSavedEvents().Select(e => (string)e["event_name"]).ToArray();

        /// <summary>
        /// The API writes one JSON object per line and one line per uploaded event, so filtering on
        /// a field picks out one kind of request.
        /// </summary>
        static JObject[] Received(string field) => File.ReadAllLines(Environment.GetEnvironmentVariable("QUAVOTO_API_LOG")).Select(JObject.Parse).Where(line => line[field] != null).ToArray();

        string LogIn(string password)
        {
            LoginForm form = Open<LoginForm>();
            Label message = (Label)Find(form, "messageLabel");
            message.Text = "";
            Find(form, "emailTextBox").Text = "user@example.com";
            Find(form, "passwordTextBox").Text = password;
            ((Button)Find(form, "loginButton")).PerformClick();
            // Returns once a prompt or error replaced the pending text, or once the form was
            // disposed after a successful sign-in.
            WaitFor(() => message.Text != "Logging in..." || form.IsDisposed);
            return message.Text;
        }

        void AssertMenu(bool loggedIn, string iconName)
        {
            ToolStripItemCollection items = notifyIcon.ContextMenuStrip.Items;
            // Logged out, only the user line, Support and Quit stay enabled.
            Assert.Equal(loggedIn ? "User: Test User" : "User: Logged Out", items[0].Text);
            Assert.All(items.Cast<ToolStripItem>(), item => Assert.Equal(loggedIn || item == items[0] || item.Text == "Support" || item.Text == "Quit", item.Enabled));
            // The icon is checked by the colour of the pixel at (8, 8) against the named resource.
            Assert.Equal(((Icon)Properties.Resources.ResourceManager.GetObject(iconName)).ToBitmap().GetPixel(8, 8), notifyIcon.Icon.ToBitmap().GetPixel(8, 8));
        }

        [Fact]
        public void LoginFormSignsInAndEnablesTheMenu()
        {
            AssertMenu(false, "quavoto_icon_red_small");
            Assert.Equal("Please enter your email and password.", LogIn(""));
            // The wrong-password message comes from the server and leaves the token empty.
            Assert.Equal("Wrong email or password.", LogIn("wrong"));
            Assert.Equal("", RegistryManager.GetValue("sessionToken"));

            RequestUrls.WEB_DOMAIN = Unreachable;
            // No answer at all gives a null response, hence the unreachable message.
            Assert.Equal("The server could not be reached.", LogIn("secret"));
            RequestUrls.WEB_DOMAIN = Api;

            LogIn("secret");
            Assert.NotNull(Open<UserDashboardForm>());
            Assert.NotEmpty(RegistryManager.GetValue("sessionToken"));
            Assert.Equal("Test User", RegistryManager.GetValue("userName"));
            // Sign-in does not wait for the domain and version requests, so the test waits for
            // them separately.
            WaitFor(() => RegistryManager.GetValue("userDomain") == "acme");
            WaitFor(() => Received("app_version").Any(line => (string)line["app_version"] == Consts.APP_VERSION));
            Assert.Equal(new[] { "Login" }, SavedEventNames());
            AssertMenu(true, "quavoto_icon_small");
        }

        [Fact]
        public void LogOutUploadsTheEventsAndDisablesTheMenu()
        {
            LogIn("secret");
            // Counting earlier log lines lets the checks look only at what this logout sent.
            int received = Received("event_name").Length;

            tray.LogOutOption();

            // Two new lines: the Login recorded at sign-in and the Logout, uploaded together in
            // that order.
            WaitFor(() => Received("event_name").Length == received + 2);
            Assert.Equal(new[] { "Login", "Logout" }, Received("event_name").Skip(received).Select(e => (string)e["event_name"]));
            WaitFor(() => DataBase.GetSavedEvents().Count == 0);
            Assert.NotNull(Open<LoginForm>());
            AssertMenu(false, "quavoto_icon_red_small");
        }

        [Fact]
        public void UploadKeepsEventsWhenRefusedAndEmptiesTheStoreWhenTaken()
        {
            ApplicationContainer.RecordEvent(Consts.EVENT_NAMES.RUNNING);
            bool answered = false;
            // The server refuses a token it did not issue; onDone still runs, and Running stays
            // stored.
            RegistryManager.SetValue("sessionToken", "not-issued");
            ApplicationContainer.SendSavedEvents(() => answered = true);
            WaitFor(() => answered);
            Assert.Equal(new[] { "Running" }, SavedEventNames());

            LogIn("secret");
            int received = Received("event_name").Length;
            // After sign-in, the same Running row goes out with Login in insertion order, and the
            // store empties.
            ApplicationContainer.SendSavedEvents(null);
            WaitFor(() => DataBase.GetSavedEvents().Count == 0);
            Assert.Equal(new[] { "Running", "Login" }, Received("event_name").Skip(received).Select(e => (string)e["event_name"]));
        }

        [Fact]
        public void QuitUploadsTheQuitEventThenEndsTheProgram()
        {
            LogIn("secret");
            int received = Received("event_name").Length;
            ToolStripItemCollection items = notifyIcon.ContextMenuStrip.Items;
            // The last menu item opens the quit confirmation.
            items[items.Count - 1].PerformClick();
            Open<ConfirmationBox>().Controls.OfType<Button>().First(button => button.Text == "Yes").PerformClick();

            // The program has ended once no form is open; Quit must then be on the server and gone
            // from the store.
            WaitFor(() => Application.OpenForms.Count == 0);
            Assert.Equal(new[] { "Login", "Quit" }, Received("event_name").Skip(received).Select(e => (string)e["event_name"]));
            Assert.Empty(SavedEventNames());
        }

        [Fact]
        public void AboutAndShowDebugOpenTheirWindows()
        {
            // The dashboard reads userName, so it is set here without signing in.
            RegistryManager.SetValue("userName", "Test User");
            tray.SwitchFormUserDashboard();
            Debugger.Log("-- marker --");
            foreach (string option in new[] { "About", "Show debug" })
                notifyIcon.ContextMenuStrip.Items.Cast<ToolStripItem>().First(item => item.Text == option).PerformClick();
            Assert.Contains(Consts.APP_VERSION, Open<AboutPopup>().Controls[0].Text);
            // The debug window's box holds the marker, which needs Consts.DEBUG_ENABLED on in this
            // build.
            Assert.Contains(Application.OpenForms.Cast<Form>(), form => form.Controls[0].Text.Contains("-- marker --"));
        }

        [Fact]
        public void PrivateTimeFromTrayAndDashboardStaysInStep()
        {
            RegistryManager.SetValue("userName", "Test User");
            tray.SwitchFormUserDashboard();
            UserDashboardForm dashboard = Open<UserDashboardForm>();
            CheckBox privateTimeSwitch = dashboard.GetPrivateTimeSwitch();
            // Item 2 is the private-time option.
            var trayOption = (ToolStripMenuItem)notifyIcon.ContextMenuStrip.Items[2];

            trayOption.PerformClick();
            Assert.True(tray.privateTimeEnabled && trayOption.Checked && privateTimeSwitch.Checked);
            AssertMenu(true, "quavoto_icon_grey_small");

            // CheckBox has no PerformClick; its protected OnClick toggles Checked and raises Click
            // like a user click.
            typeof(CheckBox).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(privateTimeSwitch, new object[] { EventArgs.Empty });
            Assert.False(tray.privateTimeEnabled || trayOption.Checked || privateTimeSwitch.Checked);
            AssertMenu(true, "quavoto_icon_small");
            // Each switch recorded exactly one event, whichever side it came from.
            Assert.Equal(new[] { "Private time started", "Private time stopped" }, SavedEventNames());
        }

        [Fact]
        public void GetWebDomainAppliesAndStoresANewDomain()
        {
            Func<string> getWebDomain = () =>
            {
                string calls = "";
                // Records which of the two callbacks GetWebDomain ran.
                RequestUrls.GetWebDomain(() => calls += "complete", () => calls += "changed");
                WaitFor(() => calls != "");
                return calls;
            };
            RegistryManager.SetValue("webDomain", "http://old.example");
            // A stored domain that differs from the one in use runs only the changed callback and
            // stores the domain in use.
            Assert.Equal("changed", getWebDomain());
            Assert.Equal(Api, RegistryManager.GetValue("webDomain"));
            Assert.Equal("complete", getWebDomain());

            RequestUrls.WEB_DOMAIN = Unreachable;
            // When the domain in use cannot be reached, the check still completes, and the domain
            // in use is back at the stored address.
            Assert.Equal("complete", getWebDomain());
            Assert.Equal(Api, RequestUrls.WEB_DOMAIN);
        }

        [Fact]
        public void ActivityTimerRecordsIdleOnceAndRunningWhenThePointerMoves()
        {
            Cursor.Position = new Point(10, 10);
            // The tick is called directly instead of through the timer. The first call sees a
            // position changed since construction and records nothing. Idle follows at the second
            // call, Running at the move, and Idle again at the last.
            app.CheckUserActivity();
            app.CheckUserActivity();
            app.CheckUserActivity();
            Cursor.Position = new Point(20, 20);
            app.CheckUserActivity();
            app.CheckUserActivity();
            Assert.Equal(new[] { "Idle", "Running", "Idle" }, SavedEventNames());
        }
    }
}
