/*
 * Drives the MiniFeed options window and checks what it reads from and writes to
 * HKCU\Software\MiniFeedBHO. The constructor deletes that key, so each test starts with no stored
 * options. ShowOptions arms a timer and then calls MiniFeed.ShowOptions. The timer's first tick
 * hands the open form to the test's actions, which end by clicking OK or Cancel.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using MiniFeedBHO;
using Xunit;

namespace MiniFeedTests
{
    public class OptionsTests
    {
        private const string Options = @"Software\MiniFeedBHO";

        public OptionsTests()
        {
            // The false argument makes a missing key no error.
            Registry.CurrentUser.DeleteSubKeyTree(Options, false);
        }

        [Fact]
        public void OkStoresWhatIsTickedAndKeepsTheRest()
        {
            // A stored DWORD 0 must make the window open with Show Photos unticked.
            Registry.CurrentUser.CreateSubKey(Options).SetValue("ShowPhotos", 0, RegistryValueKind.DWord);
            bool photosTicked = true;

            ShowOptions(form =>
            {
                photosTicked = Box(form, "Show Photos").Checked;
                Box(form, "Hide the whole News Feed").Checked = true;
                form.AcceptButton.PerformClick();
            });

            Assert.False(photosTicked);
            RegistryKey options = Registry.CurrentUser.OpenSubKey(Options);
            Assert.Equal(1, options.GetValue("HideNewsFeed"));
            Assert.Equal(0, options.GetValue("ShowPhotos"));
            // ShowEvents and HideMiniFeeds were neither stored nor touched, yet come out 1 and 0,
            // so OK writes every option and uses the defaults for those not stored.
            Assert.Equal(1, options.GetValue("ShowEvents"));
            Assert.Equal(0, options.GetValue("HideMiniFeeds"));
        }

        [Fact]
        public void WithNoOptionsStoredTheDefaultsShowAndCancelChangesNothing()
        {
            string[] ticked = null;

            ShowOptions(form =>
            {
                // The check boxes sit inside the form's first control, not on the form itself.
                ticked = form.Controls[0].Controls.OfType<CheckBox>().Where(box => box.Checked).Select(box => box.Text).ToArray();
                Box(form, "Hide the whole News Feed").Checked = true;
                Box(form, "Show Photos").Checked = false;
                form.CancelButton.PerformClick();
            });

            // By default 13 boxes are ticked, and the two hide options are the ones left off.
            Assert.Equal(13, ticked.Length);
            Assert.DoesNotContain("Hide the whole News Feed", ticked);
            Assert.DoesNotContain("Hide other people's Mini-Feeds", ticked);
            // The key exists with default values even though it was deleted and Cancel was
            // clicked. So the defaults get stored without OK, while the ticks changed before
            // Cancel are dropped.
            RegistryKey options = Registry.CurrentUser.OpenSubKey(Options);
            Assert.Equal(0, options.GetValue("HideNewsFeed"));
            Assert.Equal(1, options.GetValue("ShowPhotos"));
        }

        private static CheckBox Box(Form form, string text)
        {
            // Single throws when no box, or more than one, carries the text. The tick handler then
            // catches that exception.
            return form.Controls[0].Controls.OfType<CheckBox>().Single(box => box.Text == text);
        }

        // Answers the options window from inside its own message loop, as a person would.
        private static void ShowOptions(Action<Form> answer)
        {
            Exception error = null;

            using (Timer timer = new Timer())
            {
                // A Windows Forms timer ticks only through a message loop. The test relies on
                // MiniFeed.ShowOptions returning only after its window closes, so the tick runs
                // inside that window's loop.
                timer.Tick += (sender, e) =>
                {
                    // Stopping first keeps the answer from running a second time.
                    timer.Stop();
                    // This takes the options window to be the only open form.
                    Form form = Application.OpenForms[0];

                    try
                    {
                        answer(form);
                    }
                    catch (Exception ex)
                    {
                        // Closing the form ends its loop, so ShowOptions returns and the stored
                        // exception can fail the test afterwards rather than escaping into the
                        // message loop.
                        error = ex;
                        form.Close();
                    }
                };
                timer.Start();
                MiniFeed.ShowOptions();
            }

            if (error != null)
            {
                throw error;
            }
        }
    }
}
