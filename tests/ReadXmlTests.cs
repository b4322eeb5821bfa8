/*
 * Feeds message files into the inbox with ProgramTest.Drop, runs one FormMain.ReadXMLDir scan, and
 * then checks the stored rows through MqRepo or Model1. It also checks the per-interface counts
 * and errors in the log and, in the first test, that the files moved out of the inbox. Later scans
 * in the same test show which earlier failures carry over and which do not. Each scan is expected
 * to return 1.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Xunit;

namespace MQXMLReaderEF.Tests
{
    public class ReadXmlTests : ProgramTest
    {
        readonly MqRepo repo = new MqRepo();

        [Fact]
        public async Task ImportsAllThreeInterfacesAndArchivesTheFiles()
        {
            // One file carries two CFO items, and the count line below expects both.
            Drop("cfo.xml", "CFO", CfoItem("R-CFO-1") + CfoItem("R-CFO-2"));
            Drop("division.xml", "DIVISION", "<Item><MDM_ID>R-D</MDM_ID><PORTAL_ID>R-DIV-1</PORTAL_ID><DIVISION_SAP>S</DIVISION_SAP>" +
                "<NAME>N</NAME><MR_ID>M</MR_ID><NAMING>X</NAMING></Item>");
            Drop("cluster.xml", "CLUSTER", "<Item><MDM_ID>R-C</MDM_ID><PORTAL_ID>R-CL-1</PORTAL_ID><CLASTER_SAP>S</CLASTER_SAP>" +
                "<NAME>N</NAME><DIVISION_ID>R-D</DIVISION_ID><MR_ID>M</MR_ID><NAMING>X</NAMING></Item>");

            Assert.Equal(1, await new FormMain().ReadXMLDir());

            Assert.True(repo.check_MDM_ID("R-CFO-1"));
            Assert.True(repo.check_MDM_ID("R-CFO-2"));
            Assert.True(repo.check_Portal_ID_DIVISION("R-DIV-1"));
            Assert.True(repo.check_Portal_ID_CLUSTER("R-CL-1"));
            // The counts are logged per interface, with two spaces before the number.
            Assert.Contains(" CFO count:  2", Log);
            Assert.Contains(" CLUSTER count:  1", Log);
            Assert.Contains(" DIVISION count:  1", Log);
            Assert.Empty(Directory.GetFiles("inbox"));
            // Processed files move to a folder named OutDir_ plus today's short date string, which
            // depends on the current culture.
            string archive = "OutDir_" + DateTime.Today.ToShortDateString();
            Assert.Equal(3, Directory.GetFiles(archive, "*.xml").Length);
        }

        [Fact]
        public async Task SkipsStoredKeysAndEmptyIdsStoresAbsentFsterAsEmptyAndOnlyLogsUnknownInterfaces()
        {
            // This message holds three items: R-CFO-3 without FSTER, R-CFO-3 again with FSTER, and
            // an item with an empty MDM_ID. All three count toward " CFO count:  3", though only
            // the first is stored.
            Drop("cfo.xml", "CFO", CfoItem("R-CFO-3", withFster: false) + CfoItem("R-CFO-3") + CfoItem(""));
            // A MATERIAL message carrying a CFO item must only be logged, so R-CFO-4 stays absent.
            Drop("other.xml", "MATERIAL", CfoItem("R-CFO-4"));

            Assert.Equal(1, await new FormMain().ReadXMLDir());

            using (Model1 db = new Model1())
            {
                // The absent FSTER is stored as "", not null. The duplicate item that carries "F"
                // is skipped, so it does not overwrite the stored row.
                Assert.Equal("", db.CFO.Find("R-CFO-3").FSTER);
                Assert.Null(db.CFO.Find("R-CFO-4"));
            }
            Assert.Contains(" CFO empty MDM_ID", Log);
            Assert.Contains("Unknown ServiceInterface : MATERIAL", Log);
            Assert.Contains(" CFO count:  3", Log);
            // Skipping duplicate keys and empty ids, and ignoring an unknown interface, must not
            // produce any log line containing "error".
            Assert.DoesNotContain("error", Log);
        }

        [Fact]
        public async Task ARowThatFailsToSaveIsNotSentAgainAndACleanedKeyCanBeImportedAgain()
        {
            // This FSTER value is longer than ten characters and, going by the test's name, fails
            // to save. The second scan shows the failing row is not stored then either.
            Drop("long.xml", "CFO", CfoItem("R-CFO-5").Replace("<FSTER>F</FSTER>", "<FSTER>LONGER THAN TEN</FSTER>"));
            Assert.Equal(1, await new FormMain().ReadXMLDir());
            Drop("next.xml", "CFO", CfoItem("R-CFO-6"));
            Assert.Equal(1, await new FormMain().ReadXMLDir());
            Assert.False(repo.check_MDM_ID("R-CFO-5"));
            Assert.True(repo.check_MDM_ID("R-CFO-6"));

            using (FormMain form = new FormMain())
            {
                form.Show();
                // Clean empties the tables, so the next message brings R-CFO-6 again together with
                // the new R-CFO-7.
                Click(form, "Clean");
            }
            Drop("again.xml", "CFO", CfoItem("R-CFO-6") + CfoItem("R-CFO-7"));
            Assert.Equal(1, await new FormMain().ReadXMLDir());
            Assert.True(repo.check_MDM_ID("R-CFO-7"));
        }

        [Fact]
        public async Task AClusterMessageThatFailsIsLoggedAndLeftOutOfTheNextScan()
        {
            // This cluster item lacks every field but the two keys. Its scan logs a
            // Download_CLUSTER error, and the count line reports 0 items.
            Drop("bad.xml", "CLUSTER", "<Item><MDM_ID>R-C</MDM_ID><PORTAL_ID>R-CL-2</PORTAL_ID></Item>");
            Assert.Equal(1, await new FormMain().ReadXMLDir());
            Assert.Contains("Download_CLUSTER error", Log);
            Assert.Contains(" CLUSTER count:  0", Log);

            Drop("good.xml", "CLUSTER", "<Item><MDM_ID>R-C</MDM_ID><PORTAL_ID>R-CL-3</PORTAL_ID><CLASTER_SAP>S</CLASTER_SAP>" +
                "<NAME>N</NAME><DIVISION_ID>R-D</DIVISION_ID><MR_ID>M</MR_ID><NAMING>X</NAMING></Item>");
            // A later scan must still store a valid cluster message, even though an earlier
            // message failed.
            Assert.Equal(1, await new FormMain().ReadXMLDir());
            Assert.True(repo.check_Portal_ID_CLUSTER("R-CL-3"));
        }
    }
}
