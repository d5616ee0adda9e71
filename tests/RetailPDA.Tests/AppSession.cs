using System;
using System.Collections.Generic;
using System.Linq;
using Device;
using Xamarin.Forms;
using Xunit;

namespace RetailPDA.Tests
{
    // the WinRetail stand-in in-process with its seed data, and the handheld started as Android starts it
    public sealed class AppSession : IDisposable
    {
        public AppSession(string user = "100", string password = "1234")
        {
            Server = new WinRetailServer.Server { Log = null };
            // The port that Start returns is the one the device is given as its IPPort setting.
            int port = Server.Start(0);
            Device = new Handheld(new Dictionary<string, string> { ["IPAddress"] = "127.0.0.1", ["IPPort"] = port.ToString() });
            // A null user leaves the device on the sign-in page, for tests that sign in
            // themselves.
            if (user != null)
            {
                Login(user, password);
                // This checks the application's main page rather than the visible page, because
                // signing in replaces the main page itself.
                WaitFor<MasterDetailPage>(() => Application.Current.MainPage);
            }
        }

        public WinRetailServer.Server Server { get; }

        public Handheld Device { get; }

        public string Screen => Device.Screen();

        public Page Page => Device.Page;

        public void Login(string user, string password)
        {
            Do("type entUser " + user);
            Do("type entPassword " + password);
            Do("tap btnSignIn");
        }

        // a page that nothing in the program opens, pushed onto the main page's navigation
        public T Open<T>(Func<T> page) where T : Page
        {
            Device.Run(() => ((NavigationPage)((MasterDetailPage)Application.Current.MainPage).Detail).CurrentPage.Navigation.PushAsync(page()));
            Device.Settle();
            return WaitFor<T>();
        }

        // a module's first page, reached as the user reaches it: a main menu tile, then the option menus' buttons
        public T Go<T>(params string[] taps) where T : class
        {
            foreach (var target in taps)
                Do("tap " + target);
            return WaitFor<T>();
        }

        // one line of the user's input; the device must take it
        public void Do(string line)
        {
            var said = Device.Do(line);
            Assert.True(said.Length == 0, line + ": " + said + "\n" + Screen);
        }

        public T WaitFor<T>(Func<object> find = null) where T : class
        {
            T found = null;
            // Without find, the visible page is checked. The assignment inside the lambda keeps
            // the last candidate, and the wait ends once that candidate is of type T.
            Assert.True(Device.WaitFor(() => (found = (find?.Invoke() ?? Xamarin.Forms.Internals.Platform.VisiblePage) as T) != null),
                "waited for " + typeof(T).Name + "\n" + Screen);
            return found;
        }

        public void WaitForScreen(string text)
        {
            Assert.True(Device.WaitFor(() => Device.Screen().Contains(text)), "waited for '" + text + "'\n" + Screen);
        }

        public Xamarin.Forms.Internals.Dialog WaitForAlert(string text)
        {
            Xamarin.Forms.Internals.Dialog dialog = null;
            // Title and message are joined with a space and searched together. LastOrDefault takes
            // the most recent matching dialog.
            Assert.True(Device.WaitFor(() => (dialog = Device.Dialogs.LastOrDefault(d => (d.Title + " " + d.Message).Contains(text))) != null),
                "waited for the alert '" + text + "'\n" + Screen);
            return dialog;
        }

        public System.Data.DataRow[] Rows(string table, Func<System.Data.DataRow, bool> where = null)
        {
            lock (Server)
                return Server.Table(table).Rows.Cast<System.Data.DataRow>().Where(where ?? (r => true)).ToArray();
        }

        public void Dispose()
        {
            Device.Dispose();
            Server.Stop();
        }
    }
}
