/*
 * Checks the Help menu: the About dialog shows the assembly version, and the homepage command
 * hands its address to the system opener. Here that opener is replaced by a script that records
 * the address.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace Ylva.Tests
{
    public class HelpTests
    {
        [Fact]
        public void AboutShowsTheVersion()
        {
            Harness.NewHome();
            using (MainWindow window = Harness.Start())
            {
                string version = null;
                Harness.OnDialog<AboutDialog>(dialog =>
                {
                    version = Harness.Get<Label>(dialog, "labelVersion").Text;
                    Harness.Press(dialog, "buttonOK");
                });
                Harness.Click(window, "menuItemAboutYlva");
                // The label reads "Version " followed by the program assembly's version.
                Assert.Equal("Version " + typeof(MainWindow).Assembly.GetName().Version, version);
            }
        }

        [Fact]
        public void HomepageAsksTheSystemToOpenTheWebPage()
        {
            // NewHome returns the Ylva folder inside the new home. Its parent is the created
            // folder that holds the fake opener.
            string folder = Path.GetDirectoryName(Harness.NewHome());
            // The system's opener, as Mono calls it; this one writes down what it was asked.
            string opener = Path.Combine(folder, "xdg-open"), asked = Path.Combine(folder, "asked");
            // The script writes its first argument to the asked file.
            File.WriteAllText(opener, "#!/bin/sh\necho \"$1\" > '" + asked + "'\n");
            System.Diagnostics.Process.Start("chmod", "+x " + opener).WaitForExit();
            string path = Environment.GetEnvironmentVariable("PATH");
            // Put first on PATH so this opener is found before the system's; the old PATH is
            // restored in finally.
            Environment.SetEnvironmentVariable("PATH", folder + ":" + path);
            try
            {
                using (MainWindow window = Harness.Start())
                {
                    Harness.Click(window, "menuItemHomepage");
                    // The opener runs as its own process, so the file is polled for up to 100 × 20
                    // ms = 2 s.
                    for (int i = 0; i < 100 && !File.Exists(asked); i++)
                    {
                        System.Threading.Thread.Sleep(20);
                    }
                    Assert.Equal("https://www.vault.example", File.ReadAllText(asked).Trim());
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable("PATH", path);
            }
        }
    }
}
