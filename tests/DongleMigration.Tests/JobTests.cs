/*
 * Runs each job of the program end to end: a dongle file is written with the helpers, and then
 * either a MainForm is built on it or the migration and gateway calls are made directly. The
 * results are read back from the form's controls, the call results or the dongle file. Controls
 * are reached by their field names, so renaming a field in the form breaks these tests. The firm
 * code test changes the shared user settings and resets them in finally, so later tests see the
 * defaults again.
 */
using DongleMigration.Properties;
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using torneTec.SessionManager.Licensing;
using torneTec.SessionManager.Licensing.Gateway;
using torneTec.SessionManager.Licensing.Logging;
using torneTec.SessionManagerInterfaces;
using Xunit;
using static DongleMigration.Tests.TestHelpers;
using Migration = torneTec.SessionManager.Licensing.DongleMigration;

namespace DongleMigration.Tests
{
    /// <summary>
    /// One test a job, through the program's own code.
    /// </summary>
    public class JobTests
    {
        /// <summary>
        /// Returns the combo box entries as text, e.g. "2-1001", so a whole list can be compared in
        /// one assertion.
        /// </summary>
        private static string[] Serials(ComboBox comboBox)
        {
            return comboBox.Items.Cast<object>().Select(item => item.ToString()).ToArray();
        }

        [Fact]
        public void StartPutsTwoDonglesIntoSourceAndThreeDonglesIntoTarget()
        {
            // Three dongles of masks 2, 3 and 1: the test expects the mask 2 dongle only in the
            // source list, the mask 3 dongle only in the target list, and the mask 1 dongle in
            // neither.
            WriteDongles(Dongle(2, 1001, "Bench", Licence(11)), Dongle(3, 2002, string.Empty), Dongle(1, 3003, "Other"));

            using (var form = new MainForm())
            {
                Assert.Equal(new[] { "2-1001" }, Serials(Field<ComboBox>(form, "comboBoxDongle2x")));
                Assert.Equal(new[] { "3-2002" }, Serials(Field<ComboBox>(form, "comboBoxDongle3x")));
                // The name box shows the name of the selected source dongle, and with one dongle
                // on each side the migrate button is expected to be enabled.
                Assert.Equal("Bench", Field<TextBox>(form, "textBoxDongle2Name").Text);
                Assert.True(Field<Button>(form, "buttonMigrateDongle2ToDongle3").Enabled);
            }
        }

        [Fact]
        public void RescanRebuildsTheListsAndKeepsTheSelectionByPosition()
        {
            WriteDongles(Dongle(2, 1001, "Bench"), Dongle(3, 2002, string.Empty), Dongle(3, 2003, "Spare"));

            using (var form = new MainForm())
            {
                ComboBox target = Field<ComboBox>(form, "comboBoxDongle3x");
                // Index 1 is the second target dongle; the assertions below expect the same index
                // to be selected after the rescan, although the list is rebuilt.
                target.SelectedIndex = 1;
                // The rewritten file drops the source dongle and renames the second target, so the
                // rescan must read the file again rather than reuse the first scan.
                WriteDongles(Dongle(3, 2002, string.Empty), Dongle(3, 2003, "Spare 2"));

                // Calls the refresh button's click handler as a click would, with no sender.
                Invoke(form, "ButtonRefreshDongleClick", null, EventArgs.Empty);

                Assert.Empty(Field<ComboBox>(form, "comboBoxDongle2x").Items);
                Assert.Equal(new[] { "3-2002", "3-2003" }, Serials(target));
                Assert.Equal(1, target.SelectedIndex);
                Assert.Equal("Spare 2", Field<TextBox>(form, "textBoxDongle3Name").Text);
                // With no source dongle left, the migrate button is expected to be disabled.
                Assert.False(Field<Button>(form, "buttonMigrateDongle2ToDongle3").Enabled);
            }
        }

        [Fact]
        public void VerifyReachesTheGatewaySetInTheSettings()
        {
            // An empty dongle file, so the form starts without dongles and the test exercises only
            // the gateway call.
            WriteDongles();
            using (StartGateway())
            using (new MainForm())
            {
                JsonGetServiceStatus status;
                // The form is built first and kept open during the call; the result must be Ok and
                // the status must report all three services.
                CallResult result = new JsonCall().GetServiceStatus(out status);

                Assert.Equal(CallResultType.Ok, result.Type);
                Assert.True(status.Result.TicketService && status.Result.ActivationNoService && status.Result.WibuBoxInvalidationService);
            }
        }

        [Fact]
        public void MigrationMovesTheLicencesAndTheName()
        {
            WriteDongles(Dongle(2, 1001, "Bench", Licence(11), Licence(12)), Dongle(3, 2002, string.Empty));

            using (StartGateway())
            using (var form = new MainForm())
            {
                // Migrates the dongle selected in each list, the only one on each side, through
                // the migration code rather than through the button.
                CallResult result = Migration.Dongle2ToDongle3(
                    (CmContainer)Field<ComboBox>(form, "comboBoxDongle2x").SelectedItem,
                    (CmContainer)Field<ComboBox>(form, "comboBoxDongle3x").SelectedItem);

                Assert.Equal(CallResultType.Ok, result.Type);
            }

            // Read after the form and the gateway are disposed: the source keeps its firm item but
            // loses its name and licences, and the target gets the name and licences 11 and 12 in
            // that order.
            CodeMeter.FirmItem source = ReadDongle("2-1001").FirmItems.Single();
            CodeMeter.FirmItem target = ReadDongle("3-2002").FirmItems.Single();
            Assert.Equal(string.Empty, source.Text);
            Assert.Empty(source.ProductItems);
            Assert.Equal("Bench", target.Text);
            Assert.Equal(new uint[] { 11, 12 }, target.ProductItems.Select(item => item.ProductCode));
        }

        [Fact]
        public void FirmCodeSettingsChooseTheFirmCodesAndTheLicencesRead()
        {
            CodeMeter.Dongle dongle = Dongle(2, 1001, "Bench", Licence(11));
            // Adds a second firm item under the act test firm code, holding licence 21, next to
            // the firm item that Dongle builds with licence 11.
            dongle.FirmItems.Add(new CodeMeter.FirmItem { FirmCode = Constants.FirmCodeTestAct, ProductItems = { Licence(21) } });
            WriteDongles(dongle);
            Settings.Default.SupportFirmCodeTestDongle = true;
            Settings.Default.SupportFirmCodeTornetecDongle = false;
            Settings.Default.SupportFirmCodeTestAct = true;

            try
            {
                // With test dongle and test act enabled and torneTec dongle disabled, the test
                // expects firm codes 10 and 5010, split into the dongle list and the act list.
                Assert.Equal(new uint[] { 10, 5010 }, Constants.FirmCodes);
                Assert.Equal(new uint[] { 10 }, Constants.FirmCodesDongle);
                Assert.Equal(new uint[] { 5010 }, Constants.FirmCodesAct);

                var container = new CmContainer(CmContainer.GetLocalDongles().Single(), Constants.FirmCodes);
                // Only licence 21 is expected, so the firm item holding licence 11 is not among
                // the enabled firm codes.
                Assert.Equal(new uint[] { 21 }, container.LicenseEntries.Select(entry => entry.ProductCode));
            }
            finally
            {
                // Settings.Default is shared by all tests, so the changes are undone even when an
                // assertion fails.
                Settings.Default.Reset();
            }
        }

        [Fact]
        public void LogWritesInfoAndErrorItemsToTheLogFile()
        {
            ILogging log = LogItemServer.Instance;
            // A fresh id makes the patterns below match only this run's items, not older ones
            // already in the log file.
            string id = Guid.NewGuid().ToString();

            log.LogInfo("info " + id);
            log.LogError("error " + id);

            string text = File.ReadAllText(log.LogFilePath);
            // Each item is expected on one line with its Type attribute before its Message
            // attribute; [^\n]* keeps each match within one line.
            Assert.Matches("Type=\"Info\"[^\n]*Message=\"info " + id + "\"", text);
            Assert.Matches("Type=\"Error\"[^\n]*Message=\"error " + id + "\"", text);
            // The log file name carries the current process name.
            Assert.EndsWith("torneTec_InstallationManagerLog_" + System.Diagnostics.Process.GetCurrentProcess().ProcessName + ".txt", log.LogFilePath);
        }
    }
}
