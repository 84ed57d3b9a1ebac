using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace ZenbeDex.HotkeyControl.Tests
{
    public class ShortKeysTests
    {
        const string DialogTitle = "ShortKeys plugin  1.0";
        const string MessageTitle = "ShortKeys";

        // The plug-in as the start loads it, with the host's hotkeys "Open" and "Close".
        static IHCtrl LoadPlugin()
        {
            string hotkeys = Path.Combine(Path.GetTempPath(), "shortkeys-test-hotkeys.txt");
            File.WriteAllLines(hotkeys, new[] { "Open", "Close" });
            return Program.LoadPlugin(hotkeys);
        }

        // Acts on the form titled title once it is open, from a timer of the calling thread, which
        // ticks inside the dialog's or the message box's own loop.
        static System.Windows.Forms.Timer WhenOpen(string title, Action<Form> action)
        {
            // A Windows Forms timer ticks on the thread that created it, so while that thread is
            // blocked in a modal dialog its ticks arrive through the dialog's loop.
            var timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += (sender, e) =>
            {
                Form form = Application.OpenForms.Cast<Form>().FirstOrDefault(open => open.Text == title);
                if (form != null)
                {
                    // Stop first: the action may open a modal box, whose loop would keep ticking
                    // and run the action again.
                    timer.Stop();
                    action(form);
                }
            };
            timer.Start();
            return timer;
        }

        static void Press(Form dialog, string button)
        {
            dialog.Controls.OfType<Button>().Single(b => b.Name == button).PerformClick();
        }

        [Fact]
        public void DisplayGivesTheHeader()
        {
            Assert.Equal("Shortkeys", LoadPlugin().Display(null));
        }

        [Theory]
        [InlineData("BtnOk", new[] { "go,Open", "hi,Close" })]
        [InlineData("BtnCancel", new[] { "go,Open" })]
        public void ConfigSavesTheGridOnOkAndKeepsTheEntriesOnCancel(string button, string[] expected)
        {
            IHCtrl plugin = LoadPlugin();
            string[] entries = { "go,Open" }, pluginParams = new string[0];
            object[] choices = null;
            string description = null;
            Form shown = null;
            WhenOpen(DialogTitle, dialog =>
            {
                shown = dialog;
                DataGridView grid = dialog.Controls.OfType<DataGridView>().Single();
                choices = ((DataGridViewComboBoxColumn)grid.Columns[1]).Items.Cast<object>().ToArray();
                description = dialog.Controls["DescriptionTxt"].Text;
                grid.Rows.Add("hi", "Close");
                Press(dialog, button);
            });

            // ConfigPlugin shows the dialog modally and returns only after it closes, so the timer
            // has to be started before this call.
            plugin.ConfigPlugin(ref entries, ref pluginParams);

            Assert.Equal(expected, entries);
            Assert.Equal(new object[] { "Open", "Close" }, choices);
            Assert.Contains("three seconds", description);
            Assert.True(shown.IsDisposed);
        }

        [Theory]
        [InlineData("a-b", "go", true)]
        [InlineData("ab1", "ab1", false)]
        public void ShortKeyCheckRestoresTheOldValueOfAllButLettersAndDigits(string typed, string kept, bool warned)
        {
            IHCtrl plugin = LoadPlugin();
            string[] entries = { "go,Open" }, pluginParams = new string[0];
            bool warning = false;
            WhenOpen(DialogTitle, dialog =>
            {
                DataGridView grid = dialog.Controls.OfType<DataGridView>().Single();
                // The warning box is modal and holds EndEdit until it is closed, so this watcher
                // must run before the edit ends. Disposing it stops the timer when no warning
                // appears.
                using (WhenOpen(MessageTitle, box => { warning = true; box.Close(); }))
                {
                    grid.CurrentCell = grid.Rows[0].Cells[0];
                    grid.BeginEdit(true);
                    grid.EditingControl.Text = typed;
                    grid.EndEdit();
                }
                Press(dialog, "BtnOk");
            });

            plugin.ConfigPlugin(ref entries, ref pluginParams);

            Assert.Equal(warned, warning);
            Assert.Equal(new[] { kept + ",Open" }, entries);
        }

        // Runs xdotool on the X display once Run has begun watching.
        static void TypeLater(string xdotool)
        {
            new Thread(() =>
            {
                // Gives Run time to start watching, so the first keystrokes are not missed.
                Thread.Sleep(700);
                Process.Start("xdotool", xdotool).WaitForExit();
            }).Start();
        }

        [Theory]
        [InlineData("abc,Open", "type --delay 300 abc", "Hotkey run: Open", false)]
        [InlineData("abc,", "type --delay 300 abc", "", true)]
        // A key pressed while Ctrl is held is not part of the typed word.
        [InlineData("abc,Open", "keydown ctrl sleep 0.3 key x sleep 0.3 keyup ctrl type --delay 200 abc", "Hotkey run: Open", false)]
        public void RunRunsTheHotkeyOfATypedShortKey(string entry, string xdotool, string printed, bool message)
        {
            IHCtrl plugin = LoadPlugin();
            bool shown = false;
            TextWriter console = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            try
            {
                using (WhenOpen(MessageTitle, box => { shown = true; box.Close(); }))
                {
                    TypeLater(xdotool);
                    // The "xy,Close" entry is never typed, so its hotkey must not be printed.
                    plugin.Run(new[] { "xy,Close", entry });
                }
            }
            finally
            {
                // Restored in finally so that later tests write to the real console even if Run
                // throws.
                Console.SetOut(console);
            }

            // Trim drops the newline after the printed line; if nothing runs, the result is empty.
            Assert.Equal(printed, output.ToString().Trim());
            Assert.Equal(message, shown);
        }

        [Fact]
        public void UnLoadEndsRunAtOnce()
        {
            IHCtrl plugin = LoadPlugin();
            new Thread(() => { Thread.Sleep(300); plugin.UnLoad(); }).Start();
            Stopwatch watch = Stopwatch.StartNew();

            plugin.Run(new[] { "abc,Open" });

            // UnLoad comes after 300 ms, so Run has to return soon after it rather than keep
            // waiting for keys.
            Assert.True(watch.Elapsed < TimeSpan.FromSeconds(1.5), watch.Elapsed.ToString());
        }
    }
}
