using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MQXMLReaderEF.Tests
{
    /// <summary>
    /// Each test runs in a working directory of its own with an empty "inbox" (App.config's
    /// ScanFilesDirPath), so the log and the archive folders it reads are its own. The database is
    /// the SQL Server stand-in that tests/run.sh starts; each test uses keys of its own.
    /// </summary>
    public abstract class ProgramTest
    {
        protected const string Ns = "http://mdm.example/mdm/common";

        protected ProgramTest()
        {
            string dir = Path.Combine(Path.GetTempPath(), "mqxml-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(dir, "inbox"));
            Directory.SetCurrentDirectory(dir);
        }

        protected static string Log => File.ReadAllText(Logger.LogFile);

        /// <summary>
        /// Clicks a button of the shown form and returns the last line of its list box.
        /// </summary>
        protected static object Click(FormMain form, string button)
        {
            form.Controls.OfType<Button>().Single(b => b.Text == button).PerformClick();
            return form.Controls.OfType<ListBox>().Single().Items.Cast<object>().LastOrDefault();
        }

        /// <summary>
        /// Writes a message file into the inbox: the envelope with the payload's items in CDATA,
        /// indented with tabs and line breaks as the messages come.
        /// </summary>
        protected static void Drop(string file, string service, string items)
        {
            File.WriteAllText(Path.Combine("inbox", file),
                "<ns0:Mt_queryRequest xmlns:ns0=\"" + Ns + "\">\r\n<MessageHeader><ServiceInterface>" + service +
                "</ServiceInterface></MessageHeader>\r\n<MessageContainer><Container><![CDATA[<ns0:Mt_queryRequest xmlns:ns0=\"" + Ns +
                "\">\r\n\t" + items + "\r\n</ns0:Mt_queryRequest>]]></Container></MessageContainer>\r\n</ns0:Mt_queryRequest>");
        }

        protected static string CfoItem(string id, bool withFster = true)
        {
            return "<Item>\r\n\t\t<MDM_ID>" + id + "</MDM_ID><TYPE>T</TYPE><NAME>Name " + id + "</NAME><DESCRIPTION>D</DESCRIPTION>" +
                "<STATUS>1</STATUS><STATUS_ACT>A</STATUS_ACT><CURR_CLUSTER>C</CURR_CLUSTER><CURR_DIVISION>V</CURR_DIVISION>" +
                "<CURR_MR>M</CURR_MR><FSTER_D>2026-01-01</FSTER_D>" + (withFster ? "<FSTER>F</FSTER>" : "") + "\r\n\t</Item>";
        }
    }
}
