/*
 * Scans a configured folder for XML files on a timer or on demand, loads each file as an outer
 * message, and routes each message's embedded payload by its ServiceInterface to a CFO, DIVISION
 * or CLUSTER loader. Each loader inserts only rows not already in the database, through MqRepo.
 * State is shared through static fields: ReadXMLDir sets path before each GetMessageXML call,
 * GetMessageXML appends to MqData, and GetMqData drains MqData and logs and resets the per-type
 * counters. One MqRepo with one Model1 context serves every call. After loading, every listed file
 * is moved to a dated archive folder.
 */
using NCron.Service;
using NCron;
using MQXMLReaderEF.Models;
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Configuration;
using System.Threading.Tasks;


namespace MQXMLReaderEF
{

    public partial class FormMain : Form
    {
        private SchedulingService schedulingService;

        public FormMain()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Per-type counts that GetMqData logs and resets: cfo_counter for CFO items,
        /// cluster_counter for CLUSTER messages, division_counter for DIVISION messages.
        /// </summary>
        static int cfo_counter = 0;
        static int cluster_counter = 0;
        static int division_counter = 0;
        /// <summary>
        /// One repository, and with it one Model1 context, is created with the class and shared by
        /// every load, check, insert and button in this form.
        /// </summary>
        static MqRepo dbwork = new MqRepo();

        /// <summary>
        /// Holds the outer messages parsed in the current scan. GetMessageXML appends to it, and
        /// GetMqData reads it and clears it at the end of a run that does not throw.
        /// </summary>
        static List<MQXMLReaderEF.Models.Mt_queryRequest> MqData = new List<MQXMLReaderEF.Models.Mt_queryRequest>();
        /// <summary>
        /// Path of the file GetMessageXML reads next. ReadXMLDir overwrites it with each file's
        /// full path before the call, so this initial relative name is used only if GetMessageXML
        /// runs before any scan.
        /// </summary>
        static string path = "file.xml";

        /// <summary>
        /// Wired to the form's Load event, so the periodic scan is set up without any button press.
        /// </summary>
        public void Form1_Load(object sender, EventArgs e)
        {
            Logger.WriteText("Timer run...");
            RunTimer();
        }



        /// <summary>
        /// Deserializes the whole file into the outer Mt_queryRequest. A missing file or malformed
        /// XML throws out of this method to GetMessageXML, and the using block closes the file
        /// whether deserialization ends or throws.
        /// </summary>
        private MQXMLReaderEF.Models.Mt_queryRequest ReadXmlFileByPath(string filePath)
        {
            using (XmlReader reader = XmlReader.Create(filePath))
            {

                XmlSerializer serializer = new XmlSerializer(typeof(MQXMLReaderEF.Models.Mt_queryRequest));
                MQXMLReaderEF.Models.Mt_queryRequest query = serializer.Deserialize(reader) as MQXMLReaderEF.Models.Mt_queryRequest;
                return query;
            }

        }

        /// <summary>
        /// A file that fails to open or parse is logged and skipped, and nothing is added to MqData
        /// for it. ReadXMLDir still moves that file to the archive with the others.
        /// </summary>
        private void GetMessageXML()
        {
            try
            {

                MQXMLReaderEF.Models.Mt_queryRequest query = ReadXmlFileByPath(path);                



                MqData.Add(query);
            }
            catch (Exception e1)
            {
                Logger.WriteText("GetMessageXML error : " + e1.Message);
            }
        }


        /// <summary>
        /// Dispatches each collected outer message by MessageHeader.ServiceInterface. Messages with
        /// a null header are skipped without a log, and an unknown interface name is only logged.
        /// </summary>
        private void GetMqData()
        {
            string container = "";
            string payload = "";

            try
            {
                if (MqData.Any())
                {
                    foreach (MQXMLReaderEF.Models.Mt_queryRequest item in MqData)
                    {
                        if (item.MessageHeader != null)
                        {
                            container = item.MessageContainer.Container;
                            // Tabs, line feeds and carriage returns are stripped before the inner
                            // parse, including inside element text, while spaces are kept. For
                            // example "<a>\r\n\t<b/></a>" becomes "<a><b/></a>".
                            payload = Regex.Replace(container, @"\t|\n|\r", "");   //******* remove extra symbols *****

                            // The comparison is exact and case-sensitive, so "cfo" falls through
                            // to the unknown branch.
                            if (item.MessageHeader.ServiceInterface == "CFO")
                            {

                                Download_CFO(payload);

                            }
                            else if (item.MessageHeader.ServiceInterface == "DIVISION")
                            {                                

                                Download_DIVISION(payload);
                            }
                            else if (item.MessageHeader.ServiceInterface == "CLUSTER")
                            {
                                Download_CLUSTER(payload);
                            }
                            else
                            {
                                Logger.WriteText("Unknown ServiceInterface : " + item.MessageHeader.ServiceInterface);
                            }
                        }
                    }
                }

                // Each count covers this run only and is set back to zero after logging. If the
                // loop above throws, the logging, the resets and the Clear of MqData are all
                // skipped, so those messages stay for the next run.
                Logger.WriteText(" CFO count:  " + cfo_counter);
                cfo_counter = 0;

                Logger.WriteText(" CLUSTER count:  " + cluster_counter);
                cluster_counter = 0;

                Logger.WriteText(" DIVISION count:  " + division_counter);
                division_counter = 0;

                MqData.Clear();

            }
            catch (Exception e1)
            {
                Logger.WriteText(" GetMqData error : " + e1.Message);
            }
        }


        /// <summary>
        /// Parses a CFO payload holding a list of items and inserts each item whose MDM_ID is
        /// non-empty and not yet in the CFO table. cfo_counter rises once for each item reached,
        /// including empty and already-stored ones. An exception, such as a missing child element,
        /// ends the remaining items of this payload.
        /// </summary>
        private void Download_CFO(string payload)    //CFO
        {
            try
            {

                using (TextReader reader = new StringReader(payload))
                {
                XmlSerializer serializer = new XmlSerializer(typeof(SubXML_CFO.Mt_queryRequest));
                SubXML_CFO.Mt_queryRequest message = (SubXML_CFO.Mt_queryRequest)serializer.Deserialize(reader);

                foreach (SubXML_CFO.Item item in message.Item)
                {
                        if (!string.IsNullOrEmpty(item.MDM_ID.Text))
                        {
                            if (dbwork.check_MDM_ID(item.MDM_ID.Text) == false)
                            {
                                // A missing FSTER element is stored as an empty string. The other
                                // fields are read without such a check.
                                if (item.FSTER != null)
                                {
                                    dbwork.InsertCFO(item.MDM_ID.Text, item.TYPE.Text, item.NAME.Text, item.DESCRIPTION.Text,
                                        item.STATUS.Text, item.STATUS_ACT.Text, item.CURR_CLUSTER.Text, item.CURR_DIVISION.Text,
                                        item.CURR_MR.Text, item.FSTER_D.Text, item.FSTER.Text);
                                }
                                else
                                {
                                    dbwork.InsertCFO(item.MDM_ID.Text, item.TYPE.Text, item.NAME.Text, item.DESCRIPTION.Text,
                                        item.STATUS.Text, item.STATUS_ACT.Text, item.CURR_CLUSTER.Text, item.CURR_DIVISION.Text,
                                        item.CURR_MR.Text, item.FSTER_D.Text, "");
                                }
                            }
                        }
                        else
                        {
                            Logger.WriteText(" CFO empty MDM_ID : " + item);
                        }
                    cfo_counter++;
                }
                }
            }
            catch (Exception e)
            {
                Logger.WriteText("Download_CFO error : " + e.Message);
            }
        }

        /// <summary>
        /// Parses a DIVISION payload holding a single Item and inserts it unless its PORTAL_ID is
        /// empty or already present. division_counter counts each message that parses, whether or
        /// not a row was inserted. Errors are shown in a modal message box, which waits for the
        /// user, and then logged.
        /// </summary>
        private void Download_DIVISION(string payload)  //DIVISION
        {
            try
            {

                using (TextReader reader = new StringReader(payload))
                {
                XmlSerializer serializer = new XmlSerializer(typeof(SubXML_DIVISION.Mt_queryRequest));
                SubXML_DIVISION.Mt_queryRequest message = (SubXML_DIVISION.Mt_queryRequest)serializer.Deserialize(reader);

                    if (!string.IsNullOrEmpty(message.Item.PORTAL_ID.Text))
                    {
                        // Only PORTAL_ID is checked, so a row whose MDM_ID already exists under
                        // another PORTAL_ID is still inserted.
                        if (dbwork.check_Portal_ID_DIVISION(message.Item.PORTAL_ID.Text) == false)
                        {

                            dbwork.InsertDIVISION(message.Item.MDM_ID.Text, message.Item.PORTAL_ID.Text, message.Item.DIVISION_SAP.Text, message.Item.NAME.Text, message.Item.MR_ID.Text,
                                message.Item.NAMING.Text);
                        }

                    }
                    else
                    {
                        Logger.WriteText(" DIVISION empty PORTAL_ID : " + message.Item);
                    }


                division_counter++;
                }
            }
            catch (Exception e)
            {
                MessageBox.Show("Download_DIVISION error : " + e.Message);
                Logger.WriteText("Download_DIVISION error : " + e.Message);
            }
        }


        /// <summary>
        /// A parse or insert error is logged and ends only this message.
        /// </summary>
        private void Download_CLUSTER(string payload)   //CLUSTER
        {
            try
            {
                using (TextReader reader = new StringReader(payload))
                {
                XmlSerializer serializer = new XmlSerializer(typeof(SubXML_CLUSTER.Mt_queryRequest));
                SubXML_CLUSTER.Mt_queryRequest message = (SubXML_CLUSTER.Mt_queryRequest)serializer.Deserialize(reader);

                    // Follows the same single-Item flow as Download_DIVISION, checked against the
                    // CLUSTER table by PORTAL_ID. cluster_counter counts each parsed message,
                    // whether inserted or not.
                    if (!string.IsNullOrEmpty(message.Item.PORTAL_ID.Text))
                    {
                        if (dbwork.check_Portal_ID_CLUSTER(message.Item.PORTAL_ID.Text) == false)
                        {

                            dbwork.InsertCLUSTER(message.Item.MDM_ID.Text, message.Item.PORTAL_ID.Text, message.Item.CLASTER_SAP.Text, message.Item.NAME.Text, message.Item.DIVISION_ID.Text, message.Item.MR_ID.Text,
                                message.Item.NAMING.Text);
                        }

                    }
                    else
                    {
                        Logger.WriteText(" CLUSTER empty PORTAL_ID : " + message.Item);
                    }

                cluster_counter++;
                }
            }
            catch (Exception e)
            {
                Logger.WriteText("Download_CLUSTER error : " + e.Message);
            }
        }


        /// <summary>
        /// Processes every *.xml file at the top level of the ScanFilesDirPath folder in three
        /// phases: all files are parsed, then their messages are loaded, then all files are moved.
        /// Returns 1 when it ends normally, including for an empty setting or an empty folder, and
        /// 0 after a logged exception. It contains no await, so it runs synchronously on the
        /// calling thread.
        /// </summary>
        public async Task<int> ReadXMLDir()                 //Read all XML files to DB  
        {
            string FilesDirName = "";

            string ScanDirPath = ConfigurationManager.AppSettings["ScanFilesDirPath"];

       
            

            try
            {
        
                if (!string.IsNullOrEmpty(ScanDirPath))
                {
                    DirectoryInfo di = new DirectoryInfo(ScanDirPath);
                    // GetFiles searches only the top directory. It throws if the folder does not
                    // exist, which ends in the return of 0.
                    FileInfo[] Files = di.GetFiles("*.xml");

                    if (Files.Any())
                    {
                        foreach (FileInfo file in Files)
                        {                            

                            path = file.FullName;
                            GetMessageXML();
                        }

                        // Runs once, after all files are parsed, so messages from every file in
                        // this scan are loaded in one pass.
                        GetMqData();

                        // The archive folder name uses the current culture's short date format,
                        // giving one folder per day.
                        string StrDateToday = System.DateTime.Today.ToShortDateString();
                        // FilesDirName is empty and Path.Combine ignores an empty first part. The
                        // archive folder is therefore resolved against the process's current
                        // working directory, not the scan folder.
                        string ArcDirPath = Path.Combine(FilesDirName, "OutDir_" + StrDateToday);
                        if (!Directory.Exists(ArcDirPath))
                        {
                            Directory.CreateDirectory(ArcDirPath);
                        }

                        foreach (FileInfo file in Files)
                        {
                            // File.Move throws if a file of that name is already in today's
                            // folder. The exception ends the loop, leaves the remaining files in
                            // the scan folder, and makes the method return 0.
                            File.Move(file.FullName, Path.Combine(ArcDirPath, file.Name));
                        }

                        Logger.WriteText("File move done : " + ArcDirPath);
                    }
                    else
                    {
                        Logger.WriteText("File list empty");
                    }
                }
                else
                {
                    Logger.WriteText("Scan dir path empty !");
                }                
            }
            catch (Exception err)
            {
                Logger.WriteText("ReadXMLDir error : " + err.Message);
                return 0;
            }            

            return 1;
        }




        /// <summary>
        /// The button stays disabled while the scan runs. Because ReadXMLDir completes before
        /// returning its task, the form does not respond to input until the scan ends.
        /// </summary>
        private async void button1_Click(object sender, EventArgs e)     //ReadXML
        {
            button1.Enabled = false;
            Logger.WriteText("ReadXMLDir start ... ");

            await ReadXMLDir();

            button1.Enabled = true;
        }

        private async void button2_Click(object sender, EventArgs e)     //dbTest
        {                      
            // Appends the sample-read summary string, or the error word, as a new list line.
            listBox1.Items.Add(await dbwork.Get_CFO_Data());                      
        }

        private async void button3_Click(object sender, EventArgs e)   //clean
        {           
            // Truncates the CFO, DIVISION and CLUSTER tables and shows the result string as a new
            // list line.
            listBox1.Items.Add(await dbwork.CFO_Delete());           
        }


        /// <summary>
        /// The task from ReadXMLDir is not awaited, and its 1 or 0 result is discarded. With no
        /// SynchronizingObject set, System.Timers.Timer raises Elapsed on a thread-pool thread.
        /// </summary>
        void Ticktock(object s, System.Timers.ElapsedEventArgs e)
        {

            Logger.WriteText("Timer tic");

            ReadXMLDir();

        }

        /// <summary>
        /// Reads the interval in minutes from TimeoutMin, and a missing, non-numeric, zero or
        /// negative value falls back to 60. For example, TimeoutMin=15 gives 15 * 60 * 1000 =
        /// 900000 ms, and the fallback gives 3600000 ms. The first scan happens one interval after
        /// load, not at load.
        /// </summary>
        void RunTimer()
        {
            int timeout = 60;

     

            try
            {
                // TryParse writes 0 on failure and overwrites the initial 60, so the next line
                // must set the fallback again.
                bool res = Int32.TryParse(ConfigurationManager.AppSettings["TimeoutMin"], out timeout);
                if (!res || timeout <= 0) timeout = 60;
                Logger.WriteText("Timeout value : " + timeout);
            }
            catch (Exception e)
            {
                Logger.Write(e);
                timeout = 60;
            }

            var aTimer = new System.Timers.Timer();
            aTimer.Elapsed += new System.Timers.ElapsedEventHandler(Ticktock);
            aTimer.Interval = 1000 * 60 * timeout; //60 - min
            aTimer.AutoReset = true;             // repeated tick
            aTimer.Enabled = true;
        }

        private void button4_Click(object sender, EventArgs e)       //XML TEST
        {
            ReadXMLDir();
        }

        /// <summary>
        /// Builds an output feed for two fixed MDM ids through XMlOutputFeed.CreateXMLfeed and only
        /// writes the resulting XML to the log.
        /// </summary>
        void XML_request_doc_test()
        {
            List<string> mdm_ids = new List<string>();
            mdm_ids.Add("123456");
            mdm_ids.Add("456123");

            string result_xml = XMlOutputFeed.CreateXMLfeed(mdm_ids, "ERP", "MATERIAL", "000000000000000000000000000001964003");
            Logger.WriteText(result_xml);
        }

        /// <summary>
        /// Wired to the "XML feed" button in the designer.
        /// </summary>
        private void button4_Click_1(object sender, EventArgs e)   //XMLFeed
        {
            XML_request_doc_test();
        }
    }

    /// <summary>
    /// Database access for the loader and the form, built around one Model1 context that lives as
    /// long as the repository. Every method runs its query or save on that context.
    /// </summary>
    public class MqRepo
    {
        private Model1 _context;

        public MqRepo()
        {
            _context = new Model1();                          
        }

        /// <summary>
        /// Reads up to ten rows each from CFO and CLUSTER with raw SQL and reports only the first
        /// row of each: the CFO MDM_ID and the CLUSTER PORTAL_ID, joined with no separator, as in
        /// "CFO : 1CLUSTER : 7". It returns "No records found" when both are empty, and a fixed
        /// word instead of throwing on error.
        /// </summary>
        public async Task<string> Get_CFO_Data()
        {
            try
            {

                StringBuilder str = new StringBuilder();

                List<CFO> cfodata = _context.Database.SqlQuery<CFO>("SELECT TOP (10) * FROM CFO").ToList();
                List<CLUSTER> clusterdata = _context.Database.SqlQuery<CLUSTER>("SELECT TOP (10) * FROM CLUSTER").ToList();


                if (cfodata.Any())
                {
                    str.Append("CFO : " + cfodata.First().MDM_ID);
                }

                if (clusterdata.Any())
                {
                    str.Append("CLUSTER : " + clusterdata.First().PORTAL_ID);
                }

                if (str.Length == 0)
                { return "No records found"; }
                else
                { return str.ToString(); }

            }
            catch (System.Data.Entity.Core.EntityException err)
            {
                Logger.Write(err);
                return "EntityException";
            }
            catch (Exception err)
            {
                Logger.Write(err);
                return "Exception";
            }
        }

        /// <summary>
        /// Empties all three tables with TRUNCATE, then reads CFO back as a check. The normal
        /// result is "no record found in CFO", and any row left returns its MDM_ID. A failure in
        /// one TRUNCATE stops the ones after it.
        /// </summary>
        public async Task<string> CFO_Delete()
        {
            try
            {

                _context.Database.ExecuteSqlCommand("TRUNCATE TABLE [CFO]");
                _context.Database.ExecuteSqlCommand("TRUNCATE TABLE [DIVISION]");
                _context.Database.ExecuteSqlCommand("TRUNCATE TABLE [CLUSTER]");

                List<CFO> cfodata = _context.Database.SqlQuery<CFO>("SELECT * FROM CFO").ToList();


                if (cfodata.Any())
                {
                    return cfodata.First().MDM_ID;
                    
                }
                else
                {
                     return "no record found in CFO";
                }



            }
            catch (System.Data.Entity.Core.EntityException err)
            {
                Logger.Write(err);
                return "EntityException";
            }
            catch(Exception err)
            {
                Logger.Write(err);
                return "Exception";
            }
        }


        /// <summary>
        /// Returns true when at least one DIVISION row has this PORTAL_ID. The value goes in as a
        /// SQL parameter, and Any stops reading at the first row.
        /// </summary>
        public bool check_Portal_ID_DIVISION(string PORTAL_ID_)
        {
            var portal_id = new System.Data.SqlClient.SqlParameter("@portal_id_", PORTAL_ID_);

            var existing_DIVISION = _context.Database.SqlQuery<DIVISION>("SELECT * FROM DIVISION WHERE PORTAL_ID = @portal_id_", portal_id);                

            if (existing_DIVISION.Any())
            {
                   return true;                
            }
            else return false;
        }

        /// <summary>
        /// Runs the same existence check against CFO.MDM_ID; Download_CFO uses it to skip items
        /// already stored.
        /// </summary>
        public bool check_MDM_ID(string MDM_ID_)
        {

            var mdm_id = new System.Data.SqlClient.SqlParameter("@mdm_id_", MDM_ID_);

            var query = _context.Database.SqlQuery<CFO>("SELECT * FROM CFO WHERE MDM_ID = @mdm_id_", mdm_id);

            if (query.Any())
            {
                return true;

            }
            else return false;

        }

        /// <summary>
        /// Runs the same existence check against CLUSTER.PORTAL_ID.
        /// </summary>
        public bool check_Portal_ID_CLUSTER(string PORTAL_ID_)
        {

            var portal_id = new System.Data.SqlClient.SqlParameter("@portal_id_", PORTAL_ID_);

            var query = _context.Database.SqlQuery<CLUSTER>("SELECT * FROM CLUSTER WHERE PORTAL_ID = @portal_id_", portal_id);

            if (query.Any())
            {
                return true;

            }
            else return false;
        }


        // ************* DIVISION ********************

        public void InsertDIVISION(string Mdm_id, string Portal_Id, string Division_sap, string Name, string Mr_id, string Naming)
        {

            // Adds one DIVISION and saves it at once, one round trip per row. Only EntityException
            // is logged here. A DbUpdateException or DbEntityValidationException, such as a
            // duplicate key or a value over a StringLength limit, is not an EntityException. It
            // goes on to the Download method that called this one, after the finally has run.
            try
            {
                var Insert = _context.Set<DIVISION>();
                Insert.Add(new DIVISION()
                {
                    MDM_ID = Mdm_id,
                    PORTAL_ID = Portal_Id,
                    DIVISION_SAP = Division_sap,
                    NAME = Name,
                    MR_ID = Mr_id,
                    NAMING = Naming
                });


                _context.SaveChanges();
            }
            catch(System.Data.Entity.Core.EntityException err)
            {
                Logger.WriteText("InsertDIVISION error : " + err.Message);
            }
            finally
            {
                // The shared context tracks no row after its save, so a row that failed is not sent
                // again with the next one, and a key that Clean emptied can be inserted again.
                foreach (var entry in _context.ChangeTracker.Entries().ToList()) entry.State = System.Data.Entity.EntityState.Detached;
            }
        }

        public void InsertCLUSTER(string Mdm_id, string Portal_Id, string Claster_sap, string Name, string Division_id, string Mr_id, string Naming)
        {
            // Same catch and finally as InsertDIVISION.
            try
            {
                var Insert = _context.Set<CLUSTER>();
                Insert.Add(new CLUSTER()
                {
                    MDM_ID = Mdm_id,
                    PORTAL_ID = Portal_Id,
                    CLASTER_SAP = Claster_sap,
                    NAME = Name,
                    DIVISION_ID = Division_id,
                    MR_ID = Mr_id,
                    NAMING = Naming
                });


                _context.SaveChanges();
            }
            catch (System.Data.Entity.Core.EntityException err)
            {
                Logger.WriteText("InsertCLUSTER error : " + err.Message);
            }
            finally
            {
                foreach (var entry in _context.ChangeTracker.Entries().ToList()) entry.State = System.Data.Entity.EntityState.Detached;
            }
        }       
        // ************* CFO ************************   

        public void InsertCFO(string Mdm_id, string Type, string Name, string Description, string Status_, string Status_act,
            string Cur_cluster, string Cur_division, string Cur_mr, string Fster_d, string Fster)           
        {
            // Same catch and finally as InsertDIVISION.
            try
            {
                var Insert = _context.Set<CFO>();
                Insert.Add(new CFO()
                {
                    MDM_ID = Mdm_id,
                    TYPE = Type,
                    NAME = Name,
                    DESCRIPTION = Description,
                    STATUS = Status_,
                    STATUS_ACT = Status_act,
                    CURR_CLUSTER = Cur_cluster,
                    CURR_DIVISION = Cur_division,
                    CURR_MR = Cur_mr,
                    FSTER_D = Fster_d,
                    FSTER = Fster
                });


                _context.SaveChanges();
            }
            catch(System.Data.Entity.Core.EntityException err)
            {
                Logger.WriteText("InsertCFO error : " + err.Message);
            }
            finally
            {
                foreach (var entry in _context.ChangeTracker.Entries().ToList()) entry.State = System.Data.Entity.EntityState.Detached;
            }
        }
        
    }
}
