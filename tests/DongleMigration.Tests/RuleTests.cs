/*
 * Pins down the rules the jobs rest on: how gateway replies map to call result types, when a
 * migration stops and what it leaves on the dongles, how licence entries decode their entry data,
 * and how the log is trimmed. Most tests write a dongle file, answer JsonCall with fixed replies
 * from StartFixedServer, and then read the dongle file back. Migrate ties these steps together for
 * the migration tests. It hands the replies to StartFixedServer with status 200 and collects each
 * request in the list passed in.
 */
using CodeMeter;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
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
    /// The rules, branches and error paths that the jobs rest on.
    /// </summary>
    public class RuleTests
    {
        /// <summary>
        /// A successful reply with an empty update list; Updates() with no arguments gives the same
        /// text.
        /// </summary>
        private const string NoUpdates = "{\"ReturnMessage\":{\"ReturnCode\":0},\"Result\":{\"ContainerUpdates\":[]}}";

        private static CmContainer Scan(string serial)
        {
            // Single throws unless exactly one local dongle has this serial; the container reads
            // the firm codes that the current settings enable.
            return new CmContainer(CmContainer.GetLocalDongles().Single(info => info.SerialNumber() == serial), Constants.FirmCodes);
        }

        private static string Updates(params string[] updates)
        {
            return "{\"ReturnMessage\":{\"ReturnCode\":0},\"Result\":{\"ContainerUpdates\":[" + string.Join(",", updates) + "]}}";
        }

        /// <summary>
        /// An update for the "3-2002" dongle that gives its torneTec firm item these licences.
        /// </summary>
        private static string UpdateOf3(int orderIndex, uint productCode)
        {
            // The update is the whole RemoteUpdate XML of 3-2002 with one licence, sent as base64
            // of UTF-8 and without Length or MD5; for example, UpdateOf3(1, 52) gives OrderIndex 1
            // and licence 52.
            string update = Dongle(3, 2002, string.Empty, Licence(productCode)).ToXml("RemoteUpdate").ToString();
            return "{\"OrderIndex\":" + orderIndex + ",\"SerialNo\":\"3-2002\",\"UpdateContext\":\"" + Convert.ToBase64String(Encoding.UTF8.GetBytes(update)) + "\"}";
        }

        /// <summary>
        /// Migrates "2-1001" (named "Bench", licence 11) to "3-2002" against fixed gateway replies.
        /// </summary>
        private static CallResult Migrate(List<string> requests, bool swapped, params string[] replies)
        {
            // Every migration test starts from the same two dongles, so ReadDongle afterwards
            // shows only what the migration changed.
            WriteDongles(Dongle(2, 1001, "Bench", Licence(11)), Dongle(3, 2002, string.Empty));
            using (StartFixedServer(requests, replies.Select(reply => Tuple.Create(200, reply)).ToArray()))
            {
                // The dongles are scanned while the fixed server runs, and the migration returns
                // before the server is disposed.
                CmContainer dongle2 = Scan("2-1001"), dongle3 = Scan("3-2002");
                // With swapped set, the mask 3 dongle is passed as the source and the mask 2
                // dongle as the target.
                return swapped ? Migration.Dongle2ToDongle3(dongle3, dongle2) : Migration.Dongle2ToDongle3(dongle2, dongle3);
            }
        }

        /// <summary>
        /// Status 500 maps to ResponseError even with a well-formed body. A 200 reply without
        /// ReturnMessage counts as a format error, just like one that is not JSON. Status 0 means
        /// no server at all, which gives ClientError.
        /// </summary>
        [Theory]
        [InlineData(503, "", CallResultType.ServerTemporarilyUnavailable)]
        [InlineData(500, "{\"ReturnMessage\":{\"ReturnCode\":0}}", CallResultType.ResponseError)]
        [InlineData(200, "<html>not JSON</html>", CallResultType.ResponseFormatError)]
        [InlineData(200, "{}", CallResultType.ResponseFormatError)]
        [InlineData(0, null, CallResultType.ClientError)]
        public void GatewayRepliesMapToCallResultTypes(int status, string body, CallResultType expected)
        {
            var requests = new List<string>();
            JsonGetServiceStatus serviceStatus;
            CallResult result;
            using (HttpListenerOrNothing(status, body, requests))
            {
                result = new JsonCall().GetServiceStatus(out serviceStatus);
            }

            Assert.Equal(expected, result.Type);
            // On every failure the out parameter is left null.
            Assert.Null(serviceStatus);
        }

        private static IDisposable HttpListenerOrNothing(int status, string body, List<string> requests)
        {
            // Status 0 stands for an unreachable gateway: instead of a server, the static
            // JsonCall.UrlBase is pointed at a free port, which stays set for later calls, and
            // null is returned, which using accepts and then disposes nothing.
            if (status != 0)
            {
                return StartFixedServer(requests, Tuple.Create(status, body));
            }

            // Nothing listens on a free port.
            JsonCall.UrlBase = FreePrefix();
            return null;
        }

        [Fact]
        public void AGatewayErrorCarriesTheReceivedMessage()
        {
            var requests = new List<string>();
            JsonGetServiceStatus serviceStatus;
            CallResult result;
            // ReturnCode 17 is nonzero. The test expects it to give ServerReportedError, with the
            // gateway's text kept in ReceivedMessage and written out by ToXmlString.
            using (StartFixedServer(requests, Tuple.Create(200, "{\"ReturnMessage\":{\"ReturnCode\":17,\"ErrorText\":\"Gateway in maintenance\"}}")))
            {
                result = new JsonCall().GetServiceStatus(out serviceStatus);
            }

            Assert.Equal(CallResultType.ServerReportedError, result.Type);
            Assert.Equal("Gateway in maintenance", result.ReceivedMessage.ReturnMessage.ErrorText);
            Assert.Contains("Gateway in maintenance", CallResult.ToXmlString(result));
            // Exactly one request is expected, and it goes to the service status page.
            Assert.EndsWith("/getServiceStatus.php", requests.Single());
        }

        [Fact]
        public void MigrationRefusesSwappedDonglesBeforeCallingTheGateway()
        {
            var requests = new List<string>();

            // A reply is offered, but the test expects no request at all: swapped dongles are
            // refused before the gateway is called, and the source keeps its name.
            CallResult result = Migrate(requests, true, NoUpdates);

            Assert.Equal(CallResultType.ClientError, result.Type);
            Assert.Empty(requests);
            Assert.Equal("Bench", ReadDongle("2-1001").FirmItems.Single().Text);
        }

        [Fact]
        public void MigrationStopsAtAnUpdateWithoutUpdateContext()
        {
            var requests = new List<string>();

            // An update with OrderIndex and SerialNo but no UpdateContext is expected to fail as a
            // format error before the source name moves.
            CallResult result = Migrate(requests, false, Updates("{\"OrderIndex\":0,\"SerialNo\":\"3-2002\"}"));

            Assert.Equal(CallResultType.ResponseFormatError, result.Type);
            Assert.Equal("Bench", ReadDongle("2-1001").FirmItems.Single().Text);
        }

        [Fact]
        public void MigrationThatNeverFinishesStopsAfterFourRoundsAndKeepsTheNames()
        {
            var requests = new List<string>();

            // The update names 3-9999, which is neither dongle, and carries an empty context. The
            // test expects four requests, then ClientError, with both names left as they were.
            CallResult result = Migrate(requests, false, Updates("{\"OrderIndex\":0,\"SerialNo\":\"3-9999\",\"UpdateContext\":\"\"}"));

            Assert.Equal(CallResultType.ClientError, result.Type);
            Assert.Equal(4, requests.Count);
            Assert.Equal("Bench", ReadDongle("2-1001").FirmItems.Single().Text);
            Assert.Equal(string.Empty, ReadDongle("3-2002").FirmItems.Single().Text);
        }

        [Fact]
        public void MigrationWritesUpdatesInOrderIndexOrder()
        {
            var requests = new List<string>();

            // The first reply lists index 1 (licence 52) before index 0 (licence 51), and the
            // second reply ends the updates.
            CallResult result = Migrate(requests, false, Updates(UpdateOf3(1, 52), UpdateOf3(0, 51)), NoUpdates);

            Assert.Equal(CallResultType.Ok, result.Type);
            FirmItem target = ReadDongle("3-2002").FirmItems.Single();
            // Only 52 is expected, the licence of index 1, which is written last when the updates
            // go in OrderIndex order; the name moves to the target as well.
            Assert.Equal(new uint[] { 52 }, target.ProductItems.Select(item => item.ProductCode));
            Assert.Equal("Bench", target.Text);
        }

        [Fact]
        public void LicenceEntriesReadTextReversedProtectedDataAndColi()
        {
            // Ctrl 1024 marks text: 12 bytes of UTF-16 with DataLen 5 are expected to read as
            // "Hello", so DataLen counts characters here.
            var text = new CmEntryData { Ctrl = 1024, Data = Encoding.Unicode.GetBytes("Hello!"), DataLen = 5 };
            // Ctrl 32 marks protected data: the first DataLen bytes {1, 2, 3} are expected back
            // reversed as {3, 2, 1}, and the 9 past DataLen is dropped.
            var protectedData = new CmEntryData { Ctrl = 32, Data = new byte[] { 1, 2, 3, 9 }, DataLen = 3 };
            // Ctrl 250 << 16 marks a coli: DataLen 8 cuts "COMP|LIC--" to "COMP|LIC", which splits
            // at '|' into component "COMP" and licence "LIC".
            var coli = new CmEntryData { Ctrl = 250u << 16, Data = Encoding.ASCII.GetBytes("COMP|LIC--"), DataLen = 8 };
            // A coli of three parts still counts as defined, but both of its identifiers are
            // expected as "n/a".
            var threePartColi = new CmEntryData { Ctrl = 250u << 16, Data = Encoding.ASCII.GetBytes("A|B|C"), DataLen = 5 };
            WriteDongles(Dongle(2, 1001, "Bench", Licence(11, text, protectedData, coli), Licence(12, threePartColi)));

            CmLicenseEntry[] entries = Scan("2-1001").LicenseEntries.ToArray();

            // Entries are expected in file order, with licence 11 first and licence 12 second.
            Assert.Equal("Hello", entries[0].Text);
            Assert.Equal(new byte[] { 3, 2, 1 }, entries[0].ProtectedData);
            Assert.Equal("COMP", entries[0].ComponentIdentifier);
            Assert.Equal("LIC", entries[0].LicenseIdentifier);
            Assert.True(entries[1].ColiDefined);
            Assert.False(entries[1].TextDefined || entries[1].ProtectedDataDefined);
            Assert.Equal("n/a", entries[1].ComponentIdentifier);
            Assert.Equal("n/a", entries[1].LicenseIdentifier);
        }

        [Fact]
        public void ContainerSkipsAFirmItemWithoutProductItemsButReadsItsName()
        {
            WriteDongles(Dongle(3, 2002, "Spare"));

            CmContainer container = Scan("3-2002");

            // The name is still read from a firm item without licences, but that firm item adds no
            // licence entries.
            Assert.Equal("Spare", container.Name);
            Assert.Empty(container.LicenseEntries);
        }

        [Fact]
        public void LogKeepsTheNewest500ItemsPastOneMillionBytes()
        {
            ILogging log = LogItemServer.Instance;
            // With 900 characters of padding, each of the 1200 old items is over 900 bytes, so the
            // file passes one million bytes before the new item is logged.
            string padding = new string('x', 900);
            // The header line holds the marker "\told\t", so the test can tell whether the old
            // header survives.
            File.WriteAllText(log.LogFilePath, "<LogFileInfo>\told\t</LogFileInfo>" + Environment.NewLine
                + string.Concat(Enumerable.Range(0, 1200).Select(i => "<LogItem> Message=\"old " + i + " " + padding + "\" </LogItem>" + Environment.NewLine)));

            log.LogInfo("newest");

            string text = File.ReadAllText(log.LogFilePath);
            // 501 items are expected to remain: old items 700 to 1199, which are the newest 500 of
            // the old ones, plus the new item.
            Assert.Equal(501, Regex.Matches(text, "</LogItem>").Count);
            Assert.DoesNotContain("old 699 ", text);
            Assert.Contains("old 700 ", text);
            // The header is written anew, so the old marker is gone, yet the file still starts
            // with <LogFileInfo> once any UTF-8 byte order mark is trimmed.
            Assert.DoesNotContain("\told\t", text);
            Assert.StartsWith("<LogFileInfo>", text.TrimStart('\uFEFF'));
            Assert.Contains("Message=\"newest\"", text);
        }
    }
}
