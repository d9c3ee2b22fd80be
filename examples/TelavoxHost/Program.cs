/*
 * Runs the Telavox add-in as the CRM host would: connects it, then dials, shows the options or
 * waits, as the command line asks, and shuts it down.
 *
 * Usage: TelavoxHost <settings file> dial <number> | options | wait <seconds>
 */
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace TelavoxHost
{
    public static class Program
    {
        [STAThread]
        public static int Main(string[] args)
        {
            if (args.Length < 2 || (args[1] != "options" && args.Length < 3))
            {
                Console.Error.WriteLine("Usage: TelavoxHost <settings file> dial <number> | options | wait <seconds>");
                return 2;
            }

            var host = new HostApplication(args[0]);
            var addin = host.Connect();
            if (!host.WaitForStartup())
                Console.Error.WriteLine("The add-in did not finish its start.");

            if (args[1] == "dial")
                addin.Dial(args[2]);
            else if (args[1] == "options")
                ShowOptions(host);
            else
                Thread.Sleep(TimeSpan.FromSeconds(int.Parse(args[2])));

            HostApplication.Shutdown(addin);
            return 0;
        }

        /// <summary>The options window: one tab per page the add-ins added; OK applies them, Cancel cancels them.</summary>
        private static void ShowOptions(HostApplication host)
        {
            var pages = host.Configure();
            var tabs = new TabControl { Dock = DockStyle.Fill };
            foreach (dynamic page in pages)
            {
                var tab = new TabPage((string)page.Caption);
                ((Control)page).Dock = DockStyle.Fill;
                tab.Controls.Add((Control)page);
                tabs.TabPages.Add(tab);
            }

            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Right };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Dock = DockStyle.Right };
            var buttons = new Panel { Dock = DockStyle.Bottom, Height = 30 };
            buttons.Controls.AddRange(new Control[] { ok, cancel });
            var window = new Form { Text = "Options", ClientSize = new Size(420, 200), AcceptButton = ok, CancelButton = cancel };
            window.Controls.AddRange(new Control[] { tabs, buttons });

            var result = window.ShowDialog();
            foreach (dynamic page in pages)
            {
                if (result == DialogResult.OK)
                    page.Apply();
                else
                    page.Cancel();
            }
        }
    }
}
