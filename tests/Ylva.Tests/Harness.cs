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
                    if (form is T dialog && form.Visible)
                    {
                        timer.Stop();
                        act(dialog);
                        return;
                    }
                }
            };
            timer.Start();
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
