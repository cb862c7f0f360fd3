/*
 * Exercises the licence, registry and logging helpers against the current user's registry. The
 * constructor makes sure the product's key exists and snapshots the stored licence keys, each test
 * may add or overwrite keys, and Dispose writes the snapshot back so one test's keys do not reach
 * the next test or the machine. The dialog test drives a modal form from the Windows Forms idle
 * loop, because ShowRegistrationForm does not return until the form closes.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using Utilities;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The licence and registry helpers on a machine that has never been registered. The installer
    /// creates the product's key under HKCU; the tests do the same, and put the stored keys back.
    /// </summary>
    public class UtilitiesTests : IDisposable
    {
        /// <summary>
        /// Licence keys as they stood before the test; Dispose writes them back.
        /// </summary>
        private readonly string[] storedKeys;

        public UtilitiesTests()
        {
            // Creating and closing the key first lets the read below, and the write in Dispose,
            // find it even where the installer never ran.
            Registry.CurrentUser.CreateSubKey(RegistryExtractor.gRegPath).Close();
            storedKeys = RegistryExtractor.GetKeysValue();
        }

        public void Dispose()
        {
            RegistryExtractor.SetKeyValue(storedKeys);
        }

        [Fact]
        public void LicenceCheckRefusesWithoutAKeyAndRefusesAMadeUpKey()
        {
            Registration registration = new Registration();
            Assert.False(registration.VerifyRegistration());
            Assert.False(registration.ValidateUserCode(""));
            Assert.False(registration.ValidateUserCode("QUJDREVGR0hJSktMTU5PUFFSU1RVVldYWVo="));
        }

        [Fact]
        public void KeyDialogValidatesThroughRegistrationAndStoresNothingRefused()
        {
            string message = null;
            EventHandler enterKey = null;
            // While the dialog is open its message loop raises Idle, so the handler waits there
            // until the Key form is open and visible before it acts.
            enterKey = delegate
            {
                Form form = Application.OpenForms.OfType<Utilities.Forms.Key>().FirstOrDefault();
                if (form == null || !form.Visible)
                {
                    return;
                }
                // Unsubscribing first stops later idle events from clicking again on a form that
                // is closing.
                Application.Idle -= enterKey;
                Assert.Equal(Registration.Instance.GetMAC(), form.Controls["machineCode"].Text);
                form.Controls["keyText"].Text = "ABC-123";
                ((Button)form.Controls["ok"]).PerformClick();
                // The refusal message is read before the cancel click closes the form.
                message = form.Controls["message"].Text;
                ((Button)form.Controls["cancel"]).PerformClick();
            };
            Application.Idle += enterKey;
            // Cancel is the result because the refused key left the dialog open and the handler
            // then clicked cancel.
            Assert.Equal(DialogResult.Cancel, Registration.Instance.ShowRegistrationForm());
            Assert.Equal("This key is not valid for this machine.", message);
            Assert.DoesNotContain("ABC-123", RegistryExtractor.GetKeysValueAsListOfString());
        }

        [Fact]
        public void StoredKeysAndRegistryValuesRoundTrip()
        {
            // A single empty key gives a known starting point, which is why the key-object list
            // below drops blank entries.
            RegistryExtractor.SetKeyValue(new[] { "" });
            Assert.True(RegistryExtractor.AddKeyValue("first"));
            Assert.True(RegistryExtractor.AddKeyValue("second"));
            Assert.Equal(new[] { "first", "second" }, RegistryExtractor.GetKeysValueAsListOfString());
            Assert.Equal(new[] { "first", "second" }, RegistryExtractor.GetKeysValueAsListOfAKey().Select(k => k.RegistrationKey).Where(k => k != ""));
            Assert.Contains("first", RegistryExtractor.GetKeysValue());

            Assert.True(RegistryExtractor.SetRegistryValue(0, "TestValue1", "on"));
            Assert.Equal("on", RegistryExtractor.GetRegistryValue(0, "TestValue1"));
            // The test expects removal by the name TestValue and the value on to leave TestValue1
            // reading as an empty string.
            RegistryExtractor.RmvSpecRegValue(RegistryExtractor.gRegPath, "TestValue", "on");
            Assert.Equal("", RegistryExtractor.GetRegistryValue(0, "TestValue1"));
        }

        [Fact]
        public void LoggingWritesALine()
        {
            // Deleting the file first lets Single check that exactly one line was written.
            string path = Constants.DataPath + "log_tests.txt";
            File.Delete(path);
            new Logging("tests").WriteLog("opened");
            // Only the end is compared, so whatever prefix WriteLog puts before the message is not
            // checked.
            Assert.EndsWith(" opened", File.ReadAllLines(path).Single());
        }

        /// <summary>
        /// The registry names of the tamper marks are hidden under a cipher key that this copy does
        /// not hold, so the guard can reach no mark: it fails rather than report an untouched clock,
        /// and no licence date is granted.
        /// </summary>
        [Fact]
        public void TamperAndDateGuardsStayClosed()
        {
            Registration registration = new Registration();
            Assert.ThrowsAny<ArgumentException>(() => registration.ValidateTampering());
            Assert.ThrowsAny<ArgumentException>(() => registration.LogDate(DateTime.Now));
            Assert.Equal(DateTime.MinValue, registration.ValidUntil());
        }
    }
}
