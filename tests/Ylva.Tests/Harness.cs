using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

// Forms are not thread-safe under Mono: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Ylva.Tests
{
    /// <summary>
    /// Starts MainWindow as Program.Main does, in a fresh settings folder, and reaches its
    /// controls and the dialogs it opens.
    /// </summary>
    internal static class Harness
    {
        internal const BindingFlags Any = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;

        /// <summary>
        /// Settings and the store live under XDG_CONFIG_HOME under Mono; each call gives a new,
        /// empty one, so the next window starts as a first run.
        /// </summary>
        internal static string NewHome()
        {
            string home = Path.Combine(Path.GetTempPath(), "ylva-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(home);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", home);
            return Path.Combine(home, "Ylva");
        }

        internal static MainWindow Start()
        {
            var window = new MainWindow();
            window.Show();
            Application.DoEvents();
            return window;
        }

        internal static T Get<T>(object owner, string field)
        {
            return (T)owner.GetType().GetField(field, Any).GetValue(owner);
        }

        internal static void Click(object owner, string menuItem)
        {
            Get<MenuItem>(owner, menuItem).PerformClick();
            Application.DoEvents();
        }

        internal static object Call(object owner, string method, params object[] args)
        {
            return owner.GetType().GetMethod(method, Any).Invoke(owner, args);
        }

        /// <summary>
        /// Runs act on the next modal form of type T that opens, from a timer that ticks inside
        /// its loop. A message box is answered by closing it.
        /// </summary>
        internal static void OnDialog<T>(Action<T> act) where T : Form
        {
            var timer = new Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                foreach (Form form in Application.OpenForms)
                {
                    if (form is T dialog && !(form is MainWindow) && form.Visible)
                    {
                        timer.Stop();
                        act(dialog);
                        return;
                    }
                }
            };
            timer.Start();
        }

        /// <summary>
        /// Closes the next message box (or any other dialog) that opens.
        /// </summary>
        internal static void CloseMessageBox()
        {
            OnDialog<Form>(box => box.Close());
        }

        /// <summary>
        /// Starts a first run and adds one entry, setting the master password on the way as the
        /// first Add New asks.
        /// </summary>
        internal static MainWindow StartWithEntry(string master, string title, string user = "user", string password = "secret", string url = "https://example.org")
        {
            MainWindow window = Start();
            OnDialog<SetPasswordDialog>(dialog =>
            {
                Type(dialog, "textBoxPassword", master);
                Type(dialog, "textBoxRepeatPassword", master);
                FillEntry(title, user, password, url);
                Press(dialog, "buttonOK");
            });
            Click(window, "menuItemAddNewEntry");
            return window;
        }

        internal static void AddEntry(MainWindow window, string title, string user = "user", string password = "secret", string url = "https://example.org")
        {
            FillEntry(title, user, password, url);
            Click(window, "menuItemAddNewEntry");
        }

        internal static void FillEntry(string title, string user, string password, string url)
        {
            OnDialog<AddEditDialog>(dialog =>
            {
                Type(dialog, "textBoxTitle", title);
                Type(dialog, "textBoxUser", user);
                Type(dialog, "textBoxPassword", password);
                Type(dialog, "textBoxUrl", url);
                Press(dialog, "buttonOK");
            });
        }

        internal static ListView List(MainWindow window)
        {
            return Get<ListView>(window, "listViewEntries");
        }

        internal static void Select(MainWindow window, int index)
        {
            List(window).Items[index].Selected = true;
            Application.DoEvents();
        }

        internal static string Status(MainWindow window)
        {
            return Get<ToolStripStatusLabel>(window, "statusMessage").Text;
        }

        internal static void Type(Form dialog, string textBox, string text)
        {
            Get<TextBox>(dialog, textBox).Text = text;
        }

        internal static void Press(Form dialog, string button)
        {
            Get<Button>(dialog, button).PerformClick();
        }
    }
}
