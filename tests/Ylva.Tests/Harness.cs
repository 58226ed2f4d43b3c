using System;
using System.Collections.Generic;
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
        private static readonly List<Timer> Pending = new List<Timer>();

        internal const BindingFlags Any = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;

        /// <summary>
        /// Settings and the store live under XDG_CONFIG_HOME under Mono; each call gives a new,
        /// empty one, so the next window starts as a first run.
        /// </summary>
        internal static string NewHome()
        {
            // A dialog a failed or finished test waited for must not be answered in this one.
            foreach (Timer timer in Pending)
            {
                timer.Dispose();
            }
            Pending.Clear();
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
        /// its loop.
        /// </summary>
        internal static void OnDialog<T>(Action<T> act) where T : Form
        {
            OnForm(form => form is T && !(form is MainWindow), form => act((T)form));
        }

        /// <summary>
        /// Closes the next message box that opens.
        /// </summary>
        internal static void CloseMessageBox()
        {
            OnForm(form => form.GetType().Assembly == typeof(Form).Assembly, form => form.Close());
        }

        private static void OnForm(Func<Form, bool> match, Action<Form> act)
        {
            var timer = new Timer { Interval = 50 };
            Pending.Add(timer);
            timer.Tick += (s, e) =>
            {
                foreach (Form form in Application.OpenForms)
                {
                    if (form.Visible && match(form))
                    {
                        timer.Stop();
                        act(form);
                        return;
                    }
                }
            };
            timer.Start();
        }

        /// <summary>
        /// Starts a first run and adds one entry, setting the master password on the way as the
        /// first Add New asks.
        /// </summary>
        internal static MainWindow StartWithEntry(string master, string title, string user = "user", string password = "secret", string url = "https://example.org")
        {
            MainWindow window = Start();
            AddFirstEntry(window, master, title, user, password, url);
            return window;
        }

        internal static void AddFirstEntry(MainWindow window, string master, string title, string user, string password, string url)
        {
            OnDialog<SetPasswordDialog>(dialog =>
            {
                Type(dialog, "textBoxPassword", master);
                Type(dialog, "textBoxRepeatPassword", master);
                FillEntry(title, user, password, url);
                Press(dialog, "buttonOK");
            });
            Click(window, "menuItemAddNewEntry");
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

        /// <summary>
        /// Types password into the next master-password prompt and presses OK; a message box
        /// that a wrong password brings is closed.
        /// </summary>
        internal static void AnswerPassword(string password)
        {
            OnDialog<PasswordDialog>(dialog =>
            {
                Type(dialog, "textBoxPassword", password);
                CloseMessageBox();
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
