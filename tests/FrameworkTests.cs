using System;
using System.Windows.Forms;
using FENRATRA.Utils;
using FENRATRA.UX;
using Xunit;

namespace FENRATRA.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void InsertsNewNamesUpdatesExistingOnesAndReadsThemBack()
        {
            using (var db = Helpers.Database("settings.sql"))
            {
                Settings settings = new VB6Helper().GetSettings(db);
                settings["optionsUser"] = "alice";
                settings["optionsPassword"] = "first";
                settings["optionsPassword"] = "second";

                Settings fresh = new Settings(db);
                Assert.Equal("alice", fresh["optionsUser"]);
                Assert.Equal("second", fresh["optionsPassword"]);
                Assert.Equal(2L, db.ExecuteScalar("SELECT COUNT(*) FROM settings"));
                Assert.Equal(DBNull.Value, fresh["missing"]);
            }
        }
    }

    public class PromptTests
    {
        [Fact]
        public void ReturnsTheCustomButtonClickedAndTheCheckbox()
        {
            Prompt prompt = new Prompt("Files needed", "Some files still need to be installed") { ShowCancel = true, ShowCheckbox = true, CheckboxText = "Do this for all", CheckboxChecked = false };
            prompt.ExpandoMode = PromptExpandoMode.Clickable;
            prompt.ExpandedContent = "a.dll, b.dll";
            prompt.Buttons.Add(new PromptButton("internet", "Download", "The recommended method"));
            prompt.Buttons.Add(new PromptButton("fromcd", "Copy from CD"));
            Helpers.OnDialog(f =>
            {
                Helpers.Find<CheckBox>(f, c => true).Checked = true;
                Helpers.Click(f, "Copy from CD");
            });
            PromptResult result = prompt.Show();
            Assert.Equal("fromcd", result.CustomButtonClicked);
            Assert.True(result.CheckboxChecked);
        }

        [Fact]
        public void ReturnsTheStandardButtonClicked()
        {
            Helpers.OnDialog(f => Helpers.Click(f, "Retry"));
            PromptResult result = Prompt.Show("Login failed.", "Login", PromptStandardButtons.Cancel | PromptStandardButtons.Retry, PromptStandardIcon.Error, IntPtr.Zero, PromptDefaultStandardButton.Default, "Check the password.");
            Assert.Equal(PromptStandardButton.Retry, result.StandardButton);
            Assert.Null(result.CustomButtonClicked);
        }
    }

    public class ProgressDialogTests
    {
        [Fact]
        public void TicksToCompletionAndClosesByItself()
        {
            ProgressDialog progress = new ProgressDialog("Working", "Counting") { Bytes = false };
            uint done = 0;
            progress.Tick += (s, e) => { e.Marquee = false; e.Total = 5; e.Done = ++done; };
            PromptResult result = progress.Show();
            Assert.True(progress.AutoClosed);
            Assert.Equal(5u, done);
        }
    }
}
