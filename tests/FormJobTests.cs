/*
 * Drives FormMain through its load handler and button clicks, then checks what it writes to the
 * log, its list box and the database through MqRepo. Each test gets a fresh working directory from
 * ProgramTest's constructor, but the database is shared. For that reason, every test uses keys of
 * its own or clears the tables first.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Xunit;

namespace MQXMLReaderEF.Tests
{
    public class FormJobTests : ProgramTest
    {
        readonly MqRepo repo = new MqRepo();

        [Fact]
        public void LoadingTheFormStartsTheTimerWithTheConfiguredTimeout()
        {
            // The load handler is called directly, without showing the form, and with a null
            // sender. Only the log it writes is checked.
            new FormMain().Form1_Load(null, EventArgs.Empty);

            Assert.Contains("Timer run...", Log);
            Assert.Contains("Timeout value : 15", Log);
        }

        [Fact]
        public void XmlFeedWritesTheRequestForBothIdsToTheLog()
        {
            using (FormMain form = new FormMain())
            {
                form.Show();
                Click(form, "XML feed");
            }

            // The payload's own XML declaration sits escaped inside Container. So the first
            // "<?xml" in the log is the envelope's, and everything before it is the log line's
            // time prefix.
            string xml = Log.Substring(Log.IndexOf("<?xml"));
            var request = (Models.Mt_queryRequest)new XmlSerializer(typeof(Models.Mt_queryRequest)).Deserialize(new StringReader(xml));
            Assert.Equal("MATERIAL", request.MessageHeader.ServiceInterface);
            // Deserialization takes two steps, as in CreateXMLfeed: first the envelope, then the
            // payload text from its Container.
            var payload = (SubXML_CFO.Mt_queryRequest)new XmlSerializer(typeof(SubXML_CFO.Mt_queryRequest))
                .Deserialize(new StringReader(request.MessageContainer.Container));
            // The two ids come from the form, and the test expects them in this order.
            Assert.Equal(new[] { "123456", "456123" }, payload.Item.Select(i => i.MDM_ID.Text));
        }

        [Fact]
        public void DbTestShowsTheFirstCfoAndClusterKeysOrNoRecords()
        {
            using (FormMain form = new FormMain())
            {
                form.Show();
                // Clean runs first because other tests leave rows in the shared database. Only
                // then can the empty-table message appear.
                Click(form, "Clean");
                Assert.Equal("No records found", Click(form, "Db test"));

                repo.InsertCFO("T-CFO-1", "T", "N", "D", "1", "A", "C", "V", "M", "F", "");
                repo.InsertCLUSTER("T-C", "T-CL-1", "S", "N", "T-D", "M", "X");
                // The expected line joins the CFO's MDM_ID and the cluster's portal id
                // (InsertCLUSTER's second argument) with no separator between them.
                Assert.Equal("CFO : T-CFO-1CLUSTER : T-CL-1", Click(form, "Db test"));
            }
        }

        [Fact]
        public void CleanEmptiesAllThreeTables()
        {
            repo.InsertCFO("T-CFO-2", "T", "N", "D", "1", "A", "C", "V", "M", "F", "");
            repo.InsertDIVISION("T-D", "T-DIV-2", "S", "N", "M", "X");
            repo.InsertCLUSTER("T-C", "T-CL-2", "S", "N", "T-D", "M", "X");

            using (FormMain form = new FormMain())
            {
                form.Show();
                // After the three tables are emptied, the list box's last line reports that CFO
                // has no records.
                Assert.Equal("no record found in CFO", Click(form, "Clean"));
            }

            Assert.False(repo.check_MDM_ID("T-CFO-2"));
            Assert.False(repo.check_Portal_ID_DIVISION("T-DIV-2"));
            Assert.False(repo.check_Portal_ID_CLUSTER("T-CL-2"));
        }

        [Fact]
        public void KeyChecksAreFalseBeforeTheInsertAndTrueAfter()
        {
            // The key is unique to this test, so the check starts false even though the database
            // persists across tests.
            Assert.False(repo.check_MDM_ID("T-CFO-3"));
            repo.InsertCFO("T-CFO-3", "T", "N", "D", "1", "A", "C", "V", "M", "F", "");
            Assert.True(repo.check_MDM_ID("T-CFO-3"));

            Assert.False(repo.check_Portal_ID_DIVISION("T-DIV-3"));
            repo.InsertDIVISION("T-D", "T-DIV-3", "S", "N", "M", "X");
            Assert.True(repo.check_Portal_ID_DIVISION("T-DIV-3"));

            Assert.False(repo.check_Portal_ID_CLUSTER("T-CL-3"));
            repo.InsertCLUSTER("T-C", "T-CL-3", "S", "N", "T-D", "M", "X");
            Assert.True(repo.check_Portal_ID_CLUSTER("T-CL-3"));
        }
    }
}
