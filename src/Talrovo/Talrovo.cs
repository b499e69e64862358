/*
 * Runs as a hidden Windows Forms process that a browser page on the same machine drives through a
 * local WebSocket server. appServer_NewMessageReceived matches each text command by its prefix,
 * splits the arguments on backslashes and calls one handler. It keeps the sending session so that
 * later asynchronous results (caller ID, barcode scans, terminal sales, upload completion) go back
 * to that session. register and registerReduction append offline sales to an xlsx workbook named
 * after OPTIOSID, and the report methods read those sales back by scanning for the same cell
 * labels. Print commands store their values in fields before calling Print, and the PrintPage
 * handlers draw from those fields.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO.Ports;
using System.Linq;
using System.Management;
using System.Text;
using System.Net;
using System.IO;
using Printing;
using System.Security.Principal;
using System.Xml;
using Swelio.Engine;
using System.Reflection;
using SuperWebSocket;
using SuperSocket.SocketBase;
using System.Diagnostics;
using System.Globalization;
using System.Windows.Forms;
using CGeers.Cardfon;

using CTEPDotNetLib;
using CTEPDotNetLib.Transactions.Administrative;
using CTEPDotNetLib.Transactions.Retail;
using CTEPDotNetLib.Transactions.Reprint;
using CTEPDotNetLib.Transactions.Terminal;
using System.Drawing.Printing;
using OfficeOpenXml;
using OfficeOpenXml.Style;
using ConsoleClientApplication;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;


namespace Talrovo
{
    /// <summary>
    /// Implements the two listener interfaces passed to the payment Service in initYomaniTerminal,
    /// so the service calls OnTerminalConnect and OnSaleResult on this form. The form is kept
    /// minimized and off the taskbar for its whole life.
    /// </summary>
    public class Talrovo : Form, IServiceListener, IServiceNotificationsListener
    {
        /// <summary>
        /// Line separator for WordWrap and BreakLine. Input is split only at '\n', so a '\r' before
        /// it stays part of the preceding line. Every wrapped output line ends with '\n'.
        /// </summary>
        protected const string _newline = "\n";
        /// <summary>
        /// Startup order matters. configManager must exist before initYomaniTerminal, which reads
        /// the yomani key. The OPTIOSID field is read only after the default config has been
        /// written, so a first run uses the default id for the logo download and the browser page.
        /// </summary>
        public Talrovo()
        {
            try {
                // Each log write is followed by an empty using around AppendText. That opens the
                // file for appending and closes it again without adding text; the same pair recurs
                // throughout the class.
                System.IO.File.AppendAllText("C:\\Talrovo\\System Folder\\crashLog.txt", "init " + DateTime.Now.ToString() + Environment.NewLine);
                using (System.IO.File.AppendText("C:\\Talrovo\\System Folder\\crashLog.txt")) { }
                configManager = new ConfigManager();
                InitializeComponent();
                initYomaniTerminal();
                initBarcodescanner();

                // Defaults are written only when config.txt is absent. An existing file is left as
                // it is, so values changed later (OPTIOSID, newInstallation, OnlineMode) survive
                // restarts. newInstallation "true" sends the browser to the first-open page below
                // until a finishInstall: message sets it to "false".
                if (!File.Exists("C:/Talrovo/System Folder/config.txt"))
                {
                    configManager.createConfigFile();
                    configManager.setConfig("serverUrl", "http://salon.example/");
                    configManager.setConfig("OPTIOSID", "128");
                    configManager.setConfig("nrOfTimesPrintTicket", "1");
                    configManager.setConfig("customerDetailsOnTicket", "true");
                    configManager.setConfig("newInstallation", "true");
                }

                // OPTIOSID names the workbook C:/Talrovo/<id>.xlsx used by the sync and upload
                // code. It is also passed as talrovo_id in server requests. finishInstall: updates
                // both the config key and this field.
                OPTIOSID = configManager.getConfig("OPTIOSID");

                // Logo request for this establishment; the id is appended as the only query value.
                string URLStart = @"https://api.salon.example/api/anonymous/establishment/logo?establishment_id=" + OPTIOSID;
                WebClient DownloadLinks = new WebClient();

                try
                {
                    // In a verbatim string the doubled backslashes stay doubled. Windows path
                    // handling reads repeated separators as one, so this is the tickets folder
                    // from which printHeader loads logo.jpg.
                    const string userRoot = @"C:\\Talrovo\\tickets\\";

                    if (!System.IO.Directory.Exists(userRoot))
                    {
                        System.IO.Directory.CreateDirectory(userRoot);
                    }

                    // Overwrites logo.jpg on every start. A failed download is only logged and
                    // startup continues. printHeader then uses whatever logo file is already
                    // there, or falls back to its text-only header when there is none.
                    DownloadLinks.DownloadFile(URLStart, @"C:\\Talrovo\\tickets\\logo.jpg");
                }
                catch (Exception EP)
                {
                    System.IO.File.AppendAllText("C:\\Talrovo\\System Folder\\crashLog.txt", "dowload ticket logo at statup " + DateTime.Now.ToString() + EP.Message + Environment.NewLine);
                    using (System.IO.File.AppendText("C:\\Talrovo\\System Folder\\crashLog.txt")) { }
                }

                // Opens the browser on the setup page for a new installation, otherwise on the
                // mobile login page with the stored id. The exact string compare means any value
                // other than "true" counts as an existing installation.
                if (configManager.getConfig("newInstallation") == "true")
                {
                    System.Diagnostics.Process.Start("chrome.exe", configManager.getConfig("serverUrl") + "admin/first_open.php");
                } else
                {
                    System.Diagnostics.Process.Start("chrome.exe", configManager.getConfig("serverUrl") + "admin/login_mobile.php?talrovo_id=" + configManager.getConfig("OPTIOSID"));
                }


                // Counts running processes that share this executable's file name; a count above
                // one means another copy is already running, so this one exits. The check comes
                // after the browser launch, so starting a second copy still opens the browser page
                // before it quits.
                bool isAppAlreadyRunning = System.Diagnostics.Process.GetProcessesByName(System.IO.Path.GetFileNameWithoutExtension(System.Reflection.Assembly.GetEntryAssembly().Location)).Count() > 1;
                if (isAppAlreadyRunning)
                {
                    Environment.Exit(0);
                }

                // Only the exact strings "true" and "True" enable the customer block on tickets;
                // "TRUE" or any other value leaves it off.
                if (configManager.getConfig("customerDetailsOnTicket").Equals("true") || configManager.getConfig("customerDetailsOnTicket").Equals("True"))
                {
                    customerDetailsOnTicket = true;
                }
                else
                {
                    customerDetailsOnTicket = false;
                }

                // The window is not meant for direct use. It starts minimized and hidden from the
                // taskbar, and all interaction goes through the WebSocket commands.
                this.WindowState = FormWindowState.Minimized;
                this.ShowInTaskbar = false;

                appServer = new WebSocketServer(); //SuperWebSocket.WebSocketServer

                //Setup the appServer
                if (!appServer.Setup("127.0.0.1", 2012)) //Setup with listening port: only the browser on this machine
                {
                    // When Setup fails the constructor returns here. The caller-ID modem is then
                    // never opened and no browser command can reach the form.
                    return;
                }

                // The handler is attached before Start so the first message from the browser is
                // not missed.
                appServer.NewMessageReceived += new SessionHandler<WebSocketSession, string>(appServer_NewMessageReceived);

                //Try to start the appServer
                if (!appServer.Start())
                {
                    // A failed Start also returns before the modem setup, so no caller ID is read
                    // in that case.
                    return;
                }

                // getModemCom returns a port name such as "COM3", reduced here to "3". An empty
                // result (no matching modem, or a WMI error) replaces the field's initial value
                // and disables the caller-ID port below.
                modemCOMPORT = getModemCom().Replace("COM", "");

                //seriol port caller id

                try
                {
                    // The caller-ID port is opened only when a modem was found: 9600 baud, 8 data
                    // bits, no parity, one stop bit, no handshake. Its DataReceived event runs
                    // sp_DataReceived_callerId.
                    if (modemCOMPORT != "")
                    {
                        _serialPortCallerId = new System.IO.Ports.SerialPort("COM" + modemCOMPORT);
                        _serialPortCallerId.BaudRate = 9600;
                        _serialPortCallerId.Parity = System.IO.Ports.Parity.None;
                        _serialPortCallerId.StopBits = System.IO.Ports.StopBits.One;
                        _serialPortCallerId.DataBits = 8;
                        _serialPortCallerId.Handshake = System.IO.Ports.Handshake.None;
                        _serialPortCallerId.DataReceived += new System.IO.Ports.SerialDataReceivedEventHandler(sp_DataReceived_callerId);
                        _serialPortCallerId.Open();
                        // Sends the fixed AT command to the modem once, right after opening. The
                        // caller data that follows is expected to carry an "NMBR=" field, which
                        // sp_DataReceived_callerId parses.
                        _serialPortCallerId.WriteLine("AT#cid=1" + Environment.NewLine);
                    }
                }
                catch (Exception CALLERID)
                {
                    System.IO.File.AppendAllText("C:\\Talrovo\\System Folder\\crashLog.txt", "CallerId Serial port connect:" + DateTime.Now.ToString() + CALLERID.Message + Environment.NewLine);
                    using (System.IO.File.AppendText("C:\\Talrovo\\System Folder\\crashLog.txt")) { }
                }


            }
            catch (Exception EE)
            {
                // Any exception not caught by an inner block ends the constructor here after
                // logging. Steps after the failing one, such as the WebSocket server start, are
                // then skipped while the form still loads.
                System.IO.File.AppendAllText("C:\\Talrovo\\System Folder\\crashLog.txt", "BigMistake1: " + DateTime.Now.ToString() + EE.Message + Environment.NewLine);
                using (System.IO.File.AppendText("C:\\Talrovo\\System Folder\\crashLog.txt")) { }
            }
        }

        /// <summary>
        /// Set once by the constructor from config. printDocument1_printTicket adds each customer's
        /// name, address and mobile block only while it is true.
        /// </summary>
        bool customerDetailsOnTicket = false;
        /// <summary>
        /// Digits of the caller-ID modem port. The constructor replaces this initial value with the
        /// result of getModemCom, which may be empty.
        /// </summary>
        string modemCOMPORT = "13";
        /// <summary>
        /// Last caller number. sp_DataReceived_callerId writes it on the serial thread;
        /// si_DataReceived_callerId, resetCallerId and the getCallerId: command read or clear it.
        /// Empty means no caller is pending.
        /// </summary>
        string customerPhone = "";
        /// <summary>
        /// Receipt text assembled by printReceipt and drawn by printReceipt_print during Print; it
        /// holds only the most recent receipt.
        /// </summary>
        String ticket = "";
        string customerNameWalkNote, colorFormulaWalkNote;
        /// <summary>
        /// Header values drawn by printHeader. printTicket and printAppointmentDate overwrite them
        /// before each print, and printRemark reuses whatever the previous print left.
        /// </summary>
        string streetWalkNote, cityWalkNote, postcodeWalkNote, phoneNumberWalkNote, websiteWalkNote;
        /// <summary>
        /// Appointment date-time text from the printAppointmentDate: command.
        /// printDocument1_PrintAppointment reads fixed character positions from it, so it must
        /// start with a yyyy-MM-dd HH:mm layout.
        /// </summary>
        string appointmentDate;

        string discountCode;
        string discountInfo;
        /// <summary>
        /// These ticket fields, together with VATNr, receipt_translations and vat_rate_services,
        /// are filled by printTicket right before Print. printDocument1_printTicket reads them
        /// inside Print, so they describe only the ticket currently being printed.
        /// </summary>
        string datumTicket;
        string transferAmountTicket;
        string toPayOnTicket;
        string toPayAmountTicket;
        string productenTicket;
        string kortingenTicket;
        string presentAmountTicket;
        string detailsThreatmentsOnTicket;
        string customerSurnameTicket, customerPostcodeTicket, customerNameTicket, customerLocationTicket, customerAddressTicket;
        string customerPhoneTicket;
        string creditcardAmountTicket;
        string cashAmountTicket;
        string behandelingenTicket;
        string bancontactAmountTicket;
        /// <summary>
        /// printHeader also draws this value, so appointment and remark slips show the VAT number
        /// stored by the most recent ticket.
        /// </summary>
        string VATNr;
        /// <summary>
        /// Comma-separated receipt labels. printDocument1_printTicket indexes entries 0 to 12, so
        /// at least 13 entries are needed.
        /// </summary>
        string receipt_translations;
        /// <summary>
        /// Parsed as a double by printDocument1_printTicket; the printTicket: command always passes
        /// "0".
        /// </summary>
        string vat_rate_services;

        /// <summary>
        /// Remark text, its date and the customer name, set by printRemark and read by
        /// printDocument1_printRemark during Print.
        /// </summary>
        string remark, DateRemark, customerNameRemark;

        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Local WebSocket server. Messages from any of its sessions arrive in
        /// appServer_NewMessageReceived.
        /// </summary>
        private WebSocketServer appServer;

        /// <summary>
        /// Checks only that the trimmed text starts and ends with matching braces or brackets; it
        /// does not parse anything. A bracketed array also passes here, but the caller hands the
        /// text to JObject.Parse, which accepts only an object, so such a message ends in the
        /// handler's general catch.
        /// </summary>
        private bool IsJson(string input)
        {
            input = input.Trim();
            return (input.StartsWith("{") && input.EndsWith("}")) || (input.StartsWith("[") && input.EndsWith("]"));
        }

        /// <summary>
        /// Queries WMI for telephony modems and returns the AttachedTo value (the COM port name) of
        /// the first modem whose caption contains the fixed modem text. Returns an empty string
        /// when none matches or the query throws. The console lines are diagnostics only.
        /// </summary>
        string getModemCom()
        {
            try
            {
                var searcher = new ManagementObjectSearcher(@"root\CIMV2", "SELECT * FROM Win32_POTSModem");


                foreach (ManagementObject port in searcher.Get())
                {
                    Console.WriteLine("-----------------------------------");
                    Console.WriteLine("Win32_POTSModem instance");
                    Console.WriteLine("-----------------------------------");
                    Console.WriteLine("AttachedTo: {0}", port["AttachedTo"] + " " + port["Caption"]);

                    if (port["Caption"].ToString().Contains("USB 2.0 Soft Modem"))
                    {
                        searcher.Dispose();
                        return port["AttachedTo"].ToString();
                    }

                }
                searcher.Dispose();
            }
            catch (Exception ES)
            {
                System.IO.File.AppendAllText("C:\\Talrovo\\System Folder\\crashLog.txt", "getModemCom " + DateTime.Now.ToString() + ES.Message + Environment.NewLine);
                using (System.IO.File.AppendText("C:\\Talrovo\\System Folder\\crashLog.txt")) { }
            }
            return "";
        }

        /// <summary>
        /// Searches all Plug and Play devices for a caption containing "Barcode Scanner" and
        /// returns what is left after removing that phrase and the parentheses. A caption such as
        /// "Barcode Scanner (COM5)" yields "COM5". Returns an empty string when nothing matches or
        /// the query fails.
        /// </summary>
        string getBarcodeCom()
        {
            try
            {
                var searcher = new ManagementObjectSearcher(@"root\CIMV2", "SELECT * FROM Win32_PnPEntity");


                foreach (ManagementObject port in searcher.Get())
                {
                    Console.WriteLine("-----------------------------------");
                    Console.WriteLine("Win32_POTSModem instance");
                    Console.WriteLine("-----------------------------------");


                    if (port["Caption"].ToString().Contains("Barcode Scanner"))
                    {
                        searcher.Dispose();
                        return port["Caption"].ToString().Replace("Barcode Scanner", "").Replace("(", "").Replace(")", "").Trim();
                    }

                }
                searcher.Dispose();
            }
            catch (Exception EF)
            {
                System.IO.File.AppendAllText("C:\\Talrovo\\System Folder\\crashLog.txt", "getModemCom " + DateTime.Now.ToString() + EF.Message + Environment.NewLine);
                using (System.IO.File.AppendText("C:\\Talrovo\\System Folder\\crashLog.txt")) { }
            }
            return "";
        }

        /// <summary>
        /// Caller-ID modem port, opened by the constructor. Its data is handled on a serial-port
        /// event thread.
        /// </summary>
        private SerialPort _serialPortCallerId;

        /// <summary>
        /// Barcode scanner port. initBarcodescanner creates it closed, and it is opened on the
        /// first WebSocket message so that scans always have a session to go to.
        /// </summary>
        private SerialPort _serialPort;

        /// <summary>
        /// Replaces the payment service. It clears terminal and stops any running service. It then
        /// starts either a serial service on the detected adapter port at 9600 baud, when an
        /// adapter is found and config yomani is "true", or the other Service constructor with
        /// 9000. terminal becomes non-null again only when the service calls OnTerminalConnect.
        /// </summary>
        public void initYomaniTerminal()
        {
            try
            {
                terminal = null;

                if(service != null)
                {
                    service.stopService();
                }
                

                // COMPORTTerminal keeps the full "COMx" name here. startTerminal compares it with
                // a fresh getPaymentTerminalPort() result to decide whether to restart the
                // service.
                COMPORTTerminal = getPaymentTerminalPort();
                if (COMPORTTerminal != "" && configManager.getConfig("yomani") == "true")
                {
                    service = new Service(COMPORTTerminal, 9600, this, this);

                }
                else
                {
                    service = new Service(9000, this);
                }
                service.startService();
            }
            catch (Exception ES)
            {
                System.IO.File.AppendAllText("C:\\Talrovo\\System Folder\\crashLog.txt", "initYomaniTerminal:" + DateTime.Now.ToString() + ES.Message + Environment.NewLine);
                using (System.IO.File.AppendText("C:\\Talrovo\\System Folder\\crashLog.txt")) { }
            }
        }

        string OPTIOSID;
        string COMPORTTerminal;

        /// <summary>
        /// Only constructs the scanner port (19200 baud, 8N1) when a scanner is detected. The port
        /// is opened and its DataReceived handler attached later, in appServer_NewMessageReceived.
        /// With no scanner _serialPort stays null and barcode input stays off.
        /// </summary>
        public void initBarcodescanner()
        {
            try
            {
                string comBarcodeScanner = getBarcodeCom();

                if (comBarcodeScanner != "") _serialPort = new System.IO.Ports.SerialPort(comBarcodeScanner, 19200, System.IO.Ports.Parity.None, 8, System.IO.Ports.StopBits.One);

            }
            catch (Exception E)
            {
                System.IO.File.AppendAllText("C:\\Talrovo\\System Folder\\crashLog.txt", "initBarcodescanner:" + DateTime.Now.ToString() + E.Message + Environment.NewLine);
                using (System.IO.File.AppendText("C:\\Talrovo\\System Folder\\crashLog.txt")) { }
            }
        }

        /// <summary>
        /// Payment service created by initYomaniTerminal. It reports connections and sale results
        /// back through this form's listener methods.
        /// </summary>
        private Service service;

        /// <summary>
        /// Connected terminal object, set only in OnTerminalConnect and cleared by
        /// initYomaniTerminal. startTerminal uses the asynchronous sale path only while it is
        /// non-null.
        /// </summary>
        private Terminal terminal;

        /// <summary>
        /// Runs on the serial port's event thread. Whatever is buffered is read, trimmed and sent
        /// to the last session as a JSON message of type "barcode". The port is opened only from
        /// the message handler, so a session exists by then. Errors are swallowed without logging.
        /// </summary>
        private void sp_DataReceived_barcode(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
                string barcodeJson = "{\"type\":\"barcode\",\"data\":{\"barcode\":\"" + _serialPort.ReadExisting().Trim() + "\"}}";
                session.Send(barcodeJson);
            }
            catch (Exception EF)
            {  
            }
        }

        /// <summary>
        /// Every chunk received from the modem is appended to callerIdLog.txt with a timestamp, and
        /// chunks without "NMBR=" are then ignored. A number is taken only when the character after
        /// "NMBR=" is a digit and a carriage return follows later in the same chunk.
        /// </summary>
        private void sp_DataReceived_callerId(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
                SerialPort spL = (SerialPort)sender;
                string indataL = spL.ReadExisting();

                System.IO.File.AppendAllText("C:\\Talrovo\\System Folder\\callerIdLog.txt", DateTime.Now.ToString() + indataL + Environment.NewLine);
                using (System.IO.File.AppendText("C:\\Talrovo\\System Folder\\callerIdLog.txt")) { }

                int offset = indataL.IndexOf("NMBR=");

                if (offset == -1)
                {
                    return;
                }

                int tempIndex;

                // Only the single character after "NMBR=" is tested; any non-digit there leaves
                // customerPhone unchanged.
                bool isInt = int.TryParse(indataL.Substring(offset + 5, 1), out tempIndex);
                if (isInt == true)
                {
                    int valueEnd = indataL.IndexOf('\r', offset);
                    if (valueEnd != -1)
                    {
                        // Takes the text from the second digit up to and including the carriage
                        // return, then makes sure it starts with "0". For "NMBR=0123456789\r" the
                        // substring is "123456789\r", the prefix gives "0123456789\r", and Trim
                        // leaves "0123456789".
                        string notWashed = indataL.Substring(offset + 6, (valueEnd - (offset + 6)) + 1);
                        if (notWashed.Substring(0, 1) != "0")
                        {
                            notWashed = "0" + notWashed;
                        }
                        customerPhone = notWashed.Trim();
                        // BeginInvoke queues si_DataReceived_callerId on the form's UI thread and
                        // returns at once. The serial thread is therefore not held while the
                        // number is sent to the browser.
                        BeginInvoke(new SetTextDeleg(si_DataReceived_callerId), new object[] { customerPhone });
                    }
                    else
                    {
                        // A number without a carriage return in this chunk clears the pending
                        // caller instead of waiting for more data.
                        customerPhone = "";
                    }
                }
            }
            catch (Exception EA)
            {
                System.IO.File.AppendAllText("C:\\Talrovo\\System Folder\\crashLog.txt", "sp_DataReceived_callerId" + DateTime.Now.ToString() + EA.Message + Environment.NewLine);
                using (System.IO.File.AppendText("C:\\Talrovo\\System Folder\\crashLog.txt")) { }
            }
        }


        private delegate void SetCallerIdDeleg(string text);

        /// <summary>
        /// Signature used to pass the caller number to si_DataReceived_callerId through
        /// BeginInvoke.
        /// </summary>
        private delegate void SetTextDeleg(string text);


        /// <summary>
        /// Receives the trimmed number, which is the same value as customerPhone, and removes any
        /// trailing "NAME" part. It then sends the number twice: as plain "setCallerId:" text and
        /// as a JSON "caller-id-recognised" message. A blank value sends "setCallerId:''" and
        /// clears the pending number.
        /// </summary>
        private void si_DataReceived_callerId(string data)
        {
            try
            {

                if (data.Trim() == "")
                {
                    session.Send("setCallerId:''");
                    customerPhone = "";

                    return;
                }
                // customerPhone was trimmed before it got here, so IndexOf finds no "\r" and
                // returns -1. The length becomes Length + 1 - 1 and the whole number is kept:
                // "0123456789" stays "0123456789".
                int offset = customerPhone.IndexOf("\r");
                customerPhone = customerPhone.Substring(0, customerPhone.Length - offset - 1);

                // If the text still carries a "NAME" field, the number is cut four characters
                // before it.
                int valueEnd = customerPhone.IndexOf("NAME");

                if (valueEnd != -1)
                {
                    customerPhone = customerPhone.Substring(0, valueEnd - 4);
                }

                // Sends only once a browser session exists. Until then the number waits in
                // customerPhone for a later getCallerId: request.
                if (session != null)
                { 
                    session.Send("setCallerId:" + customerPhone);
                    string callerIdJson = "{\"status\": \"success\", \"type\": \"caller-id-recognised\", \"data\": { \"number\": \"" + customerPhone + "\", \"type\": \"phone-number\" }}";
                    session.Send(callerIdJson);
                }
            }
            catch (Exception EA)
            {
                System.IO.File.AppendAllText("C:\\Talrovo\\System Folder\\crashLog.txt", "si_DataReceived_callerId:" + DateTime.Now.ToString() + EA.Message + Environment.NewLine);
                using (System.IO.File.AppendText("C:\\Talrovo\\System Folder\\crashLog.txt")) { }
            }
        }


        /// <summary>
        /// Appends one sale to the workbook. It writes a block per appointment id with its date
        /// rows and Behandelingen and Producten rows, then optional Kortingen rows, a Totaal header
        /// and six payment rows, all inside one border. customerName and appointmentDate are
        /// '@'-separated "appId,value" pairs, and customerIds is matched to appIds by position. The
        /// report methods find these blocks by the exact label texts and offsets written here.
        /// </summary>
        public void register(string appIdRaw, string appointmentDate, string RegisterDate, string customerName, string behandelingen, string producten, string discounts, string cashAmount, string bankcontactAmount, string creditcardAmount, string transferAmount, string presentAmount, string toPayAmount, string total, string personId, string customerIds, string onlineOrOfline)
        {

            // Reads the id into a local that hides the OPTIOSID field, through a new
            // ConfigManager, so the file name follows the stored config.
            string OPTIOSID = new ConfigManager().getConfig("OPTIOSID");

            try
            {
                //Register information in excel
                FileInfo file = new FileInfo(@"C:/Talrovo/" + OPTIOSID + ".xlsx");

                if (!file.Exists)
                {
                    file = new FileInfo(@"C:/Talrovo/" + OPTIOSID + ".xlsx");
                }
                else
                {


                }

                try
                {
                    // For a workbook file that does not exist yet, EPPlus starts an empty package
                    // and Save creates the file. Any exception before Save leaves the file
                    // unchanged and is logged as register2.
                    using (ExcelPackage package = new ExcelPackage(file))
                    {
                        ExcelWorksheet worksheet = null;

                        // Both sheets are created if absent, so the later lookups by name find
                        // them. Which sheet receives this sale is decided further down.
                        if (package.Workbook.Worksheets["cash"] == null)
                        {
                            worksheet = package.Workbook.Worksheets.Add("cash");
                        }
                        else
                        {
                            worksheet = package.Workbook.Worksheets["cash"];
                        }

                        if (package.Workbook.Worksheets["andere"] == null)
                        {
                            worksheet = package.Workbook.Worksheets.Add("andere");
                        }
                        else
                        {
                            worksheet = package.Workbook.Worksheets["andere"];
                        }



                        // RemoveEmptyEntries drops empty items, so a trailing '@' in these lists
                        // adds no empty id or name.
                        string[] appIds = appIdRaw.Split(new[] { '@' }, StringSplitOptions.RemoveEmptyEntries);

                        string[] customerIdsArray = customerIds.Split(new[] { '@' }, StringSplitOptions.RemoveEmptyEntries);

                        string[] customerNames = customerName.Split(new[] { '@' }, StringSplitOptions.RemoveEmptyEntries);

                        Dictionary<string, string> dict = new Dictionary<string, string>();

                        // Each entry must be "appId,name". An entry with no comma throws on
                        // temp2[1], and a repeated appId throws in Add; either way the whole write
                        // is abandoned. A name containing a comma keeps only its first part:
                        // "a1,Doe, Jan" stores "Doe".
                        foreach (string temp in customerNames)
                        {
                            string[] temp2 = temp.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                            dict.Add(temp2[0], temp2[1]);
                        }

                        // Same "appId,date" pairs. Only temp2[1] is kept, so the date text must
                        // contain no comma.
                        string[] appointmentDateArr = appointmentDate.Split(new[] { '@' }, StringSplitOptions.RemoveEmptyEntries);

                        Dictionary<string, string> dictAppointmentDate = new Dictionary<string, string>();

                        foreach (string temp in appointmentDateArr)
                        {
                            string[] temp2 = temp.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                            dictAppointmentDate.Add(temp2[0], temp2[1]);
                        }



                        int range = 1;

                        int rowNumber = range;

                        int atLine = 0;
                        int aantalBehandelingen = 0;
                        int aantalProducten = 0;

                        // A sale goes to the "cash" sheet only when cash is not "0" and every
                        // other amount is the exact string "0". Amounts are compared as text, so
                        // "0.00" counts as non-zero and such a sale lands in "andere".
                        if (cashAmount != "0" && bankcontactAmount == "0" && creditcardAmount == "0" && presentAmount == "0" && transferAmount == "0" && toPayAmount == "0")
                        {
                            worksheet = package.Workbook.Worksheets["cash"];
                        }
                        else
                        {
                            worksheet = package.Workbook.Worksheets["andere"];
                        }

                        try
                        {
                            // New blocks start two rows below the last used row, leaving one blank
                            // row between sales: a sheet ending at row 30 gets its next block at
                            // row 32. On an empty sheet Dimension is null, so this line throws;
                            // the catch logs it and the block starts at row 1.
                            range = worksheet.Dimension.End.Row + 2; //eerste plaats waar nog niks in staat!
                        }
                        catch (Exception ee)
                        {
                            System.IO.File.AppendAllText("C:\\Talrovo\\System Folder\\crashLog.txt", "register1: " + DateTime.Now.ToString() + ee.Message + Environment.NewLine);
                            using (System.IO.File.AppendText("C:\\Talrovo\\System Folder\\crashLog.txt")) { }
                        }



                        // rowNumber keeps the block's first row for the border drawn at the end.
                        rowNumber = range;

                        worksheet.Column(1).Width = 19;
                        worksheet.Column(2).Width = 19;
                        worksheet.Column(3).Width = 19;

                        // Index into customerIdsArray. If there are fewer customer ids than
                        // appointment ids, the lookup throws and nothing is saved.
                        int count = 0;

                        //loop over all customers
                        foreach (String appId in appIds)
                        {

                            // Row layout per appointment, counted from range: 0 Klant, with
                            // appointment id, personId, customer id and onlineOrOfline in columns
                            // 6 to 9 outside the bordered area; 1 Datum Afspraak; 2 Datum
                            // Afgerekend; 3 the Behandelingen header; then one row per item.
                            worksheet.Cells[range, 1].Value = "Klant";
                            worksheet.Cells[range, 1].Style.Font.Bold = true;
                            string customerNameFromDict;
                            dict.TryGetValue(appId, out customerNameFromDict);
                            worksheet.Cells[range, 2].Value = customerNameFromDict;
                            worksheet.Cells[range, 2].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;

                            worksheet.Cells[range, 6].Value = appId;
                            worksheet.Cells[range, 7].Value = personId;
                            worksheet.Cells[range, 8].Value = customerIdsArray[count];
                            worksheet.Cells[range, 9].Value = onlineOrOfline;
                            

                            worksheet.Cells[range + 1, 1].Value = "Datum Afspraak"; //datum afspraak - 
                            worksheet.Cells[range + 1, 1].Style.Font.Bold = true;

                            // Dates are cut at fixed positions of a "yyyy-MM-dd HH:mm:ss" text:
                            // characters 0 to 9 go to column 2 and 11 to 18 to column 3. When the
                            // pair list is not empty, every appointment id must appear in it,
                            // because a null date makes Substring throw.
                            if (dictAppointmentDate.Count != 0)
                            {
                                string appointmentDateFromDict;
                                dictAppointmentDate.TryGetValue(appId, out appointmentDateFromDict);
                                worksheet.Cells[range + 1, 2].Value = appointmentDateFromDict.Substring(0, 10);
                                worksheet.Cells[range + 1, 2].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                                worksheet.Cells[range + 1, 3].Value = appointmentDateFromDict.Substring(11, 8);
                                worksheet.Cells[range + 1, 3].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                            }


                            worksheet.Cells[range + 2, 1].Value = "Datum Afgerekend"; //datum afgerekend - 
                            worksheet.Cells[range + 2, 1].Style.Font.Bold = true;
                            // Column 2 of this row holds the yyyy-MM-dd text that the report
                            // methods compare with the requested day, so RegisterDate must use
                            // that layout.
                            worksheet.Cells[range + 2, 2].Value = RegisterDate.Substring(0, 10);
                            worksheet.Cells[range + 2, 2].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                            worksheet.Cells[range + 2, 3].Value = RegisterDate.Substring(11, 8);
                            worksheet.Cells[range + 2, 3].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                            System.Drawing.Color colFromHex = System.Drawing.ColorTranslator.FromHtml("#CCCCCC");

                            worksheet.Cells[range + 3, 1].Value = "Behandelingen"; // kolomnamen
                            worksheet.Cells[range + 3, 1].Style.Font.Bold = true;
                            worksheet.Cells[range + 3, 1].Style.Fill.PatternType = ExcelFillStyle.Solid;
                            worksheet.Cells[range + 3, 1].Style.Fill.BackgroundColor.SetColor(colFromHex);
                            worksheet.Cells[range + 3, 2].Value = "Prijs";
                            worksheet.Cells[range + 3, 2].Style.Font.Bold = true;
                            worksheet.Cells[range + 3, 2].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                            worksheet.Cells[range + 3, 2].Style.Fill.PatternType = ExcelFillStyle.Solid;
                            worksheet.Cells[range + 3, 2].Style.Fill.BackgroundColor.SetColor(colFromHex);
                            worksheet.Cells[range + 3, 3].Value = "Aantal";
                            worksheet.Cells[range + 3, 3].Style.Font.Bold = true;
                            worksheet.Cells[range + 3, 3].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                            worksheet.Cells[range + 3, 3].Style.Fill.PatternType = ExcelFillStyle.Solid;
                            worksheet.Cells[range + 3, 3].Style.Fill.BackgroundColor.SetColor(colFromHex);
                            worksheet.Cells[range + 3, 4].Value = "Kapper";
                            worksheet.Cells[range + 3, 4].Style.Font.Bold = true;
                            worksheet.Cells[range + 3, 4].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                            worksheet.Cells[range + 3, 4].Style.Fill.PatternType = ExcelFillStyle.Solid;
                            worksheet.Cells[range + 3, 4].Style.Fill.BackgroundColor.SetColor(colFromHex);
                            worksheet.Cells[range + 3, 5].Value = "Korting";
                            worksheet.Cells[range + 3, 5].Style.Font.Bold = true;
                            worksheet.Cells[range + 3, 5].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                            worksheet.Cells[range + 3, 5].Style.Fill.PatternType = ExcelFillStyle.Solid;
                            worksheet.Cells[range + 3, 5].Style.Fill.BackgroundColor.SetColor(colFromHex);

                            // Records are ';'-separated, with '@'-separated fields: 0 name, 1
                            // price, 2 id, 3 discount, 4 a flag whose value "1" skips the record,
                            // 5 ta_id, 6 the Kapper column value, 7 appointment id, 9 count, 10
                            // customer id. Records with fewer than nine fields are skipped.
                            // Matching rows are written from range + 4 onward, in input order.
                            string[] allOffers = behandelingen.Split(';');

                            aantalBehandelingen = 0;

                            foreach (string behandeling in allOffers)
                            {
                                string[] allVars = behandeling.Split('@');
                                if (allVars.Length < 9) continue;
                                if (allVars[4] != "1")
                                {
                                    //loop over all behandelingen voor die customer!

                                    if (allVars[7] == appId)
                                    {
                                        // Column 7 gets ta_id; calcStarEmployee later totals
                                        // prices per value of this column.
                                        worksheet.Cells[range + 4 + aantalBehandelingen, 1].Value = allVars[0]; //behandeling
                                        worksheet.Cells[range + 4 + aantalBehandelingen, 2].Value = allVars[1];//prijs
                                        worksheet.Cells[range + 4 + aantalBehandelingen, 2].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                                        worksheet.Cells[range + 4 + aantalBehandelingen, 3].Value = allVars[9]; //aantal
                                        worksheet.Cells[range + 4 + aantalBehandelingen, 3].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                                        worksheet.Cells[range + 4 + aantalBehandelingen, 4].Value = allVars[6];//ta
                                        worksheet.Cells[range + 4 + aantalBehandelingen, 4].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                                        worksheet.Cells[range + 4 + aantalBehandelingen, 5].Value = allVars[3];//korting
                                        worksheet.Cells[range + 4 + aantalBehandelingen, 5].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                                        worksheet.Cells[range + 4 + aantalBehandelingen, 6].Value = allVars[2];//behandeling_id
                                        worksheet.Cells[range + 4 + aantalBehandelingen, 7].Value = allVars[5];//ta_id

                                        worksheet.Cells[range + 4 + aantalBehandelingen, 8].Value = allVars[10];//customer_id

                                        aantalBehandelingen++;
                                    }
                                }

                            }

                            // atLine starts at 1 to keep a row free for the Producten header. That
                            // header is written only after the loop, once it is known that
                            // products exist.
                            atLine = 1;
                            aantalProducten = 0;

                            string[] allOffers2 = producten.Split(';');

                            foreach (string product in allOffers2)
                            {
                                // Product fields: 0 name, 1 price, 2 count, 3 id, 4 discount, 5
                                // skip flag ("1" skips), 6 ta_id, 7 Kapper column value, 8
                                // appointment id, 9 customer id.
                                var allVars2 = product.Split('@');
                                if (allVars2.Length < 9) continue;
                                if (allVars2[5] != "1")
                                {
                                    //loop over all producten voor die customer!

                                    if (allVars2[8] == appId)
                                    {
                                        worksheet.Cells[range + 4 + aantalBehandelingen + atLine, 1].Value = allVars2[0];
                                        worksheet.Cells[range + 4 + aantalBehandelingen + atLine, 2].Value = allVars2[1];
                                        worksheet.Cells[range + 4 + aantalBehandelingen + atLine, 2].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                                        worksheet.Cells[range + 4 + aantalBehandelingen + atLine, 3].Value = allVars2[2];
                                        worksheet.Cells[range + 4 + aantalBehandelingen + atLine, 3].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                                        worksheet.Cells[range + 4 + aantalBehandelingen + atLine, 4].Value = allVars2[7];
                                        worksheet.Cells[range + 4 + aantalBehandelingen + atLine, 4].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                                        worksheet.Cells[range + 4 + aantalBehandelingen + atLine, 5].Value = allVars2[4];
                                        worksheet.Cells[range + 4 + aantalBehandelingen + atLine, 5].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                                        worksheet.Cells[range + 4 + aantalBehandelingen + atLine, 6].Value = allVars2[3];
                                        worksheet.Cells[range + 4 + aantalBehandelingen + atLine, 7].Value = allVars2[6]; //ta_id
                                        worksheet.Cells[range + 4 + aantalBehandelingen + atLine, 8].Value = allVars2[9]; //customer_id

                                        aantalProducten++;
                                        atLine++;
                                    }
                                }
                            }

                            // With products, the header goes in the reserved row. Without them,
                            // atLine drops back to 0 so no empty row is left.
                            if (aantalProducten > 0)
                            {


                                System.Drawing.Color colFromHex3 = System.Drawing.ColorTranslator.FromHtml("#CCCCCC");

                                worksheet.Cells[range + 4 + aantalBehandelingen, 1].Value = "Producten"; // kolomnamen
                                worksheet.Cells[range + 4 + aantalBehandelingen, 1].Style.Font.Bold = true;
                                worksheet.Cells[range + 4 + aantalBehandelingen, 1].Style.Fill.PatternType = ExcelFillStyle.Solid;
                                worksheet.Cells[range + 4 + aantalBehandelingen, 1].Style.Fill.BackgroundColor.SetColor(colFromHex3);
                                worksheet.Cells[range + 4 + aantalBehandelingen, 2].Value = "Prijs";
                                worksheet.Cells[range + 4 + aantalBehandelingen, 2].Style.Font.Bold = true;
                                worksheet.Cells[range + 4 + aantalBehandelingen, 2].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                                worksheet.Cells[range + 4 + aantalBehandelingen, 2].Style.Fill.PatternType = ExcelFillStyle.Solid;
                                worksheet.Cells[range + 4 + aantalBehandelingen, 2].Style.Fill.BackgroundColor.SetColor(colFromHex3);
                                worksheet.Cells[range + 4 + aantalBehandelingen, 3].Value = "Aantal";
                                worksheet.Cells[range + 4 + aantalBehandelingen, 3].Style.Font.Bold = true;
                                worksheet.Cells[range + 4 + aantalBehandelingen, 3].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                                worksheet.Cells[range + 4 + aantalBehandelingen, 3].Style.Fill.PatternType = ExcelFillStyle.Solid;
                                worksheet.Cells[range + 4 + aantalBehandelingen, 3].Style.Fill.BackgroundColor.SetColor(colFromHex3);
                                worksheet.Cells[range + 4 + aantalBehandelingen, 4].Value = "Kapper";
                                worksheet.Cells[range + 4 + aantalBehandelingen, 4].Style.Font.Bold = true;
                                worksheet.Cells[range + 4 + aantalBehandelingen, 4].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                                worksheet.Cells[range + 4 + aantalBehandelingen, 4].Style.Fill.PatternType = ExcelFillStyle.Solid;
                                worksheet.Cells[range + 4 + aantalBehandelingen, 4].Style.Fill.BackgroundColor.SetColor(colFromHex3);
                                worksheet.Cells[range + 4 + aantalBehandelingen, 5].Value = "Korting";
                                worksheet.Cells[range + 4 + aantalBehandelingen, 5].Style.Font.Bold = true;
                                worksheet.Cells[range + 4 + aantalBehandelingen, 5].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                                worksheet.Cells[range + 4 + aantalBehandelingen, 5].Style.Fill.PatternType = ExcelFillStyle.Solid;
                                worksheet.Cells[range + 4 + aantalBehandelingen, 5].Style.Fill.BackgroundColor.SetColor(colFromHex3);
                            }
                            else
                            {
                                atLine--;
                            }

                            //point to next person
                            range = range + 4 + aantalBehandelingen + atLine;

                            count++;
                        }

                        //discounts
                        if (discounts.Length > 0)
                        {
                            System.Drawing.Color colFromHex2 = System.Drawing.ColorTranslator.FromHtml("#CCCCCC");

                            worksheet.Cells[range, 1].Value = "Kortingen"; // kolomnamen
                            worksheet.Cells[range, 1].Style.Font.Bold = true;
                            worksheet.Cells[range, 1].Style.Fill.PatternType = ExcelFillStyle.Solid;
                            worksheet.Cells[range, 1].Style.Fill.BackgroundColor.SetColor(colFromHex2);
                            worksheet.Cells[range, 2].Value = "Prijs";
                            worksheet.Cells[range, 2].Style.Font.Bold = true;
                            worksheet.Cells[range, 2].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                            worksheet.Cells[range, 2].Style.Fill.PatternType = ExcelFillStyle.Solid;
                            worksheet.Cells[range, 2].Style.Fill.BackgroundColor.SetColor(colFromHex2);
                            worksheet.Cells[range, 3].Style.Fill.PatternType = ExcelFillStyle.Solid;
                            worksheet.Cells[range, 3].Style.Fill.BackgroundColor.SetColor(colFromHex2);
                            worksheet.Cells[range, 4].Style.Fill.PatternType = ExcelFillStyle.Solid;
                            worksheet.Cells[range, 4].Style.Fill.BackgroundColor.SetColor(colFromHex2);
                            worksheet.Cells[range, 5].Style.Fill.PatternType = ExcelFillStyle.Solid;
                            worksheet.Cells[range, 5].Style.Fill.BackgroundColor.SetColor(colFromHex2);

                            string[] allDiscounts = discounts.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);

                            // a row for each discount under the header
                            foreach (string discount in allDiscounts)
                            {
                                string[] variables = discount.Split('@');

                                worksheet.Cells[range + 1, 1].Value = variables[0];
                                worksheet.Cells[range + 1, 2].Value = "-" + variables[1];
                                worksheet.Cells[range + 1, 2].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                                worksheet.Cells[range + 1, 6].Value = variables[3];
                                // range follows the last discount row, and the + 1 after the loop
                                // puts Totaal directly below it. A header at 18 with two discounts
                                // gives rows 19 and 20 and Totaal at 21.
                                range++;
                            }

                            range = range + 1;
                        }


                        // Totaal header followed by six payment rows. The readers match these
                        // first-column labels exactly, and the "te goed" row, always the last one
                        // written, closes a sale for them.
                        System.Drawing.Color colFromHex4 = System.Drawing.ColorTranslator.FromHtml("#CCCCCC");

                        worksheet.Cells[range, 1].Value = "Totaal"; // kolomnamen
                        worksheet.Cells[range, 1].Style.Font.Bold = true;
                        worksheet.Cells[range, 1].Style.Fill.PatternType = ExcelFillStyle.Solid;
                        worksheet.Cells[range, 1].Style.Fill.BackgroundColor.SetColor(colFromHex4);
                        worksheet.Cells[range, 2].Style.Font.Bold = true;
                        worksheet.Cells[range, 2].Style.Fill.PatternType = ExcelFillStyle.Solid;
                        worksheet.Cells[range, 2].Style.Fill.BackgroundColor.SetColor(colFromHex4);
                        worksheet.Cells[range, 3].Style.Font.Bold = true;
                        worksheet.Cells[range, 3].Style.Fill.PatternType = ExcelFillStyle.Solid;
                        worksheet.Cells[range, 3].Style.Fill.BackgroundColor.SetColor(colFromHex4);
                        worksheet.Cells[range, 4].Style.Font.Bold = true;
                        worksheet.Cells[range, 4].Style.Fill.PatternType = ExcelFillStyle.Solid;
                        worksheet.Cells[range, 4].Style.Fill.BackgroundColor.SetColor(colFromHex4);
                        worksheet.Cells[range, 5].Style.Font.Bold = true;
                        worksheet.Cells[range, 5].Style.Fill.PatternType = ExcelFillStyle.Solid;
                        worksheet.Cells[range, 5].Style.Fill.BackgroundColor.SetColor(colFromHex4);

                        worksheet.Cells[range + 1, 1].Value = "cash";
                        worksheet.Cells[range + 1, 2].Value = cashAmount;
                        worksheet.Cells[range + 1, 2].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;

                        worksheet.Cells[range + 2, 1].Value = "bancontact";
                        worksheet.Cells[range + 2, 2].Value = bankcontactAmount;
                        worksheet.Cells[range + 2, 2].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;

                        worksheet.Cells[range + 3, 1].Value = "creditcard";
                        worksheet.Cells[range + 3, 2].Value = creditcardAmount;
                        worksheet.Cells[range + 3, 2].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;

                        worksheet.Cells[range + 4, 1].Value = "overschrijving";
                        worksheet.Cells[range + 4, 2].Value = transferAmount;
                        worksheet.Cells[range + 4, 2].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;

                        worksheet.Cells[range + 5, 1].Value = "cadeaubon";
                        worksheet.Cells[range + 5, 2].Value = presentAmount;
                        worksheet.Cells[range + 5, 2].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;

                        worksheet.Cells[range + 6, 1].Value = "te goed";
                        worksheet.Cells[range + 6, 2].Value = toPayAmount;
                        worksheet.Cells[range + 6, 2].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;


                        // Border from the block's first row to the last payment row, across
                        // columns 1 to 5.
                        using (ExcelRange rng = worksheet.Cells[rowNumber, 1, range + 6, 5])
                        {
                            rng.Style.Border.BorderAround(ExcelBorderStyle.Medium, Color.Black);
                        }


                        package.Save();
                    }

                }
                catch (Exception EX)
                {
                    System.IO.File.AppendAllText("C:\\Talrovo\\System Folder\\crashLog.txt", "register2:" + DateTime.Now.ToString() + EX.Message + Environment.NewLine);
                    using (System.IO.File.AppendText("C:\\Talrovo\\System Folder\\crashLog.txt")) { }
                }
            }
            catch (Exception EX)
            {
                System.IO.File.AppendAllText("C:\\Talrovo\\System Folder\\crashLog.txt", "register3:" + DateTime.Now.ToString() + EX.Message + Environment.NewLine);
                using (System.IO.File.AppendText("C:\\Talrovo\\System Folder\\crashLog.txt")) { }
            }
        }


        /// <summary>
        /// Totals one day's sales from both sheets by walking each column top to bottom and
        /// tracking which labelled block it is in. A matching Datum Afgerekend turns collection on,
        /// the Behandelingen and Producten headers start item rows, and payment rows add to
        /// per-method totals until "te goed" ends the sale. dateToCheck must start with dd/MM/yyyy.
        /// Returns eight strings, or eight nulls on any exception.
        /// </summary>
        public string[] calculateReceivedTodayOffline(string dateToCheck)
        {
            // Parsed with the current culture. It is the cut-off used to stop a sheet at the first
            // later sale.
            DateTime todayDateTime = Convert.ToDateTime(dateToCheck);

            string[] results = null;

            double totaalOmzet = 0;
            double omzetBehandelingen = 0;
            double omzetProducten = 0;
            //afhandeling
            double totaalOmzetCash = 0;
            double totaalOmzetBancontact = 0;
            double totaalOmzetCreditCard = 0;
            double totaalOmzetTransfer = 0;
            double totaalOmzetPresent = 0;
            double totaalOmzetToPay = 0;

            double kassaUitname = 0;


            try
            {
                // Sheets added here for a missing workbook exist only in memory; nothing is saved,
                // so this method never changes the file.
                using (ExcelPackage package = new OfficeOpenXml.ExcelPackage(new FileInfo(@"C:/Talrovo/" + configManager.getConfig("OPTIOSID") + ".xlsx")))
                {

                    ExcelWorksheet worksheet = null;
                    for (int i = 0; i < 2; i++)
                    {
                        if (i == 0)
                        {
                            if (package.Workbook.Worksheets["cash"] == null)
                            {
                                worksheet = package.Workbook.Worksheets.Add("cash");
                            }
                            else
                            {
                                worksheet = package.Workbook.Worksheets["cash"];
                            }

                        }
                        else
                        {
                            if (package.Workbook.Worksheets["andere"] == null)
                            {
                                worksheet = package.Workbook.Worksheets.Add("andere");
                            }
                            else
                            {
                                worksheet = package.Workbook.Worksheets["andere"];
                            }

                        }

                        // An empty sheet has no Dimension and is skipped.
                        if (worksheet.Dimension == null) continue;
                        var start = worksheet.Dimension.Start;
                        var end = worksheet.Dimension.End;


                        bool CheckForCustomers = false;
                        bool CheckForTotalBehandelingen = false;
                        bool CheckForTotalProducten = false;
                        // breakthis is per sheet: stopping at a later date ends only the current
                        // sheet, and the other sheet is still read.
                        bool breakthis = false;


                        //outer loop: columns
                        for (int col = start.Row; col <= end.Column; col++)
                        {
                            //inner loop: rows
                            for (int row = start.Column; row <= end.Row; row++)
                            {

                                string cellText = worksheet.Cells[row, col].Text;

                                if (cellText.Equals("Datum Afgerekend"))
                                {
                                    string correctDate = worksheet.Cells[row, col + 1].Text;

                                    DateTime correctDateDTime = Convert.ToDateTime(correctDate);

                                    // Blocks are appended in time order, so the first Datum
                                    // Afgerekend later than the requested day ends the scan of
                                    // this sheet. A sale on the requested day itself parses to
                                    // that day at midnight and never counts as later.
                                    if (correctDateDTime.CompareTo(todayDateTime) > 0)
                                    { // today reached, stop
                                        breakthis = true;
                                        break;
                                    }


                                    // dd/MM/yyyy is rearranged by position into the stored
                                    // yyyy-MM-dd: characters 6 to 9 give the year, 3 to 4 the
                                    // month, 0 to 1 the day.
                                    if (correctDate.Equals(dateToCheck.Substring(6, 4) + "-" + dateToCheck.Substring(3, 2) + "-" + dateToCheck.Substring(0, 2)))
                                    { // correcte datum
                                        CheckForCustomers = true;
                                    }
                                    else
                                    {
                                        CheckForCustomers = false;
                                    }

                                }
                                // Withdrawal rows written by registerReduction count for the day
                                // whatever sale block surrounds them. Column 2 holds their
                                // timestamp and column 3 the "-"-prefixed amount.
                                if (cellText.Equals("Kassa uitname") && worksheet.Cells[row, col + 1].Text.Substring(0, 10).Equals(dateToCheck.Substring(6, 4) + "-" + dateToCheck.Substring(3, 2) + "-" + dateToCheck.Substring(0, 2)))
                                { // correcte datum
                                    // The amount keeps its minus sign, so kassaUitname becomes a
                                    // negative sum: "-25,00" turns into "-25.00", then "-25",
                                    // parsed as -25. A withdrawal stored with an empty value reads
                                    // just "-" and is skipped.
                                    string amountUitname = worksheet.Cells[row, col + 2].Text.Replace(',', '.').Replace(".00", "");


                                    if (amountUitname != "-")
                                        kassaUitname += Double.Parse(amountUitname, System.Globalization.CultureInfo.InvariantCulture);

                                }

                                // the discounts (Kortingen) after a sale's last customer end its services and products too
                                if (cellText.Equals("Totaal") || cellText.Equals("Klant") || cellText.Equals("Kortingen"))
                                {
                                    // Products end at the next Klant, Kortingen or Totaal row.
                                    // Behandelingen end at Producten, Kortingen or Totaal; a
                                    // following Klant row is handled by the skip further down.
                                    CheckForTotalProducten = false;
                                }

                                if (cellText.Equals("Totaal") || cellText.Equals("Producten") || cellText.Equals("Kortingen"))
                                {
                                    CheckForTotalBehandelingen = false;
                                }

                                // A Behandelingen header starts collection only if the row below
                                // holds an item rather than the next label. row += 1 moves onto
                                // that first item. The same iteration then reads its price in the
                                // else branch below, because cellText still holds the header text.
                                if (CheckForCustomers && cellText.Equals("Behandelingen") && (!worksheet.Cells[row + 1, col].Text.Equals("Klant") && !worksheet.Cells[row + 1, col].Text.Equals("Producten") && !worksheet.Cells[row + 1, col].Text.Equals("Totaal")))
                                {
                                    CheckForTotalBehandelingen = true;

                                    row += 1;
                                }

                                // Producten works the same way: the header moves row onto the
                                // first product, which is read in this same iteration.
                                if (CheckForCustomers && cellText.Equals("Producten"))
                                {
                                    CheckForTotalProducten = true;
                                    row += 1;
                                }

                                // A Klant row met while Behandelingen rows are still being read is
                                // the next appointment of the same sale. row += 3 lands on its
                                // Behandelingen header, and the loop's row++ moves on to its first
                                // item while collection stays on. Example: Klant at 16 jumps to
                                // 19, and the next iteration reads 20.
                                if (CheckForTotalBehandelingen && cellText.Equals("Klant"))
                                {
                                    row += 3;
                                }
                                else
                                {
                                    if (CheckForTotalBehandelingen)
                                    {
                                        // Prices are read from the column next to the labels.
                                        // Commas become dots, spaces are dropped and ".00" is
                                        // removed, so "12,50" gives 12.5 and "15,00" gives 15.
                                        string BehandelingenAmount = worksheet.Cells[row, col + 1].Text.Replace(',', '.').Replace(" ", "").Replace(".00", "");

                                        omzetBehandelingen += Double.Parse(BehandelingenAmount, System.Globalization.CultureInfo.InvariantCulture);
                                    }

                                    if (CheckForTotalProducten)
                                    {
                                        string ProductenAmount = worksheet.Cells[row, col + 1].Text.Replace(',', '.').Replace(" ", "").Replace(".00", "");

                                        omzetProducten += Double.Parse(ProductenAmount, System.Globalization.CultureInfo.InvariantCulture);
                                    }

                                    // Payment rows count only inside a sale of the requested day.
                                    // Each adds to its own method total and to totaalOmzet, which
                                    // therefore also includes the "te goed" amount.
                                    if (CheckForCustomers && cellText.Equals("cash"))
                                    {
                                        string cash = worksheet.Cells[row, col + 1].Text.Replace(',', '.').Replace(" ", "").Replace(".00", "");
                                        double cashOmzetSingle = Double.Parse(cash, System.Globalization.CultureInfo.InvariantCulture);
                                        totaalOmzetCash += cashOmzetSingle;
                                        totaalOmzet += cashOmzetSingle;
                                    }

                                    if (CheckForCustomers && cellText.Equals("bancontact"))
                                    {
                                        string bc = worksheet.Cells[row, col + 1].Text.Replace(',', '.').Replace(" ", "").Replace(".00", "");
                                        double bcOmzetSingle = Double.Parse(bc, System.Globalization.CultureInfo.InvariantCulture);
                                        totaalOmzetBancontact += bcOmzetSingle;
                                        totaalOmzet += bcOmzetSingle;
                                    }

                                    if (CheckForCustomers && cellText.Equals("creditcard"))
                                    {
                                        string cc = worksheet.Cells[row, col + 1].Text.Replace(',', '.').Replace(" ", "").Replace(".00", "");
                                        double ccOmzetSingle = Double.Parse(cc, System.Globalization.CultureInfo.InvariantCulture);
                                        totaalOmzetCreditCard += ccOmzetSingle;
                                        totaalOmzet += ccOmzetSingle;
                                    }
                                    if (CheckForCustomers && cellText.Equals("overschrijving"))
                                    {
                                        string overschrijving = worksheet.Cells[row, col + 1].Text.Replace(',', '.').Replace(" ", "").Replace(".00", "");
                                        double overschrijvingSingle = Double.Parse(overschrijving, System.Globalization.CultureInfo.InvariantCulture);
                                        totaalOmzetTransfer += overschrijvingSingle;
                                        totaalOmzet += overschrijvingSingle;
                                    }
                                    if (CheckForCustomers && cellText.Equals("cadeaubon"))
                                    {
                                        string cadeaubon = worksheet.Cells[row, col + 1].Text.Replace(',', '.').Replace(" ", "").Replace(".00", "");
                                        double cadeaubonSingle = Double.Parse(cadeaubon, System.Globalization.CultureInfo.InvariantCulture);
                                        totaalOmzetPresent += cadeaubonSingle;
                                        totaalOmzet += cadeaubonSingle;
                                    }
                                    if (CheckForCustomers && cellText.Equals("te goed"))
                                    {
                                        string tg = worksheet.Cells[row, col + 1].Text.Replace(',', '.').Replace(" ", "").Replace(".00", "");
                                        double tgOmzetSingle = Double.Parse(tg, System.Globalization.CultureInfo.InvariantCulture);
                                        totaalOmzetToPay += tgOmzetSingle;
                                        totaalOmzet += tgOmzetSingle;
                                        // "te goed" is the last row of every sale block, so
                                        // collection stops until the next matching Datum
                                        // Afgerekend.
                                        CheckForCustomers = false;
                                    }


                                }

                            }
                            if (breakthis) break;
                        }
                    }


                    // Order used by the calcRegisterOffline: reply: 0 cash, 1 the sum of the
                    // second and third payment rows, 2 withdrawals (negative), 3 all six payment
                    // rows, 4 Behandelingen, 5 Producten; 6 and 7 hold the second and third
                    // payment rows separately. Values use the current culture's default double
                    // format.
                    results = new string[8];
                    results[0] = totaalOmzetCash + "";
                    results[1] = totaalOmzetBancontact + totaalOmzetCreditCard + "";
                    results[2] = kassaUitname + "";
                    results[3] = totaalOmzet + "";
                    results[4] = omzetBehandelingen + "";
                    results[5] = omzetProducten + "";
                    results[6] = totaalOmzetBancontact + "";
                    results[7] = totaalOmzetCreditCard + "";

                }

            }
            catch (Exception E)
            {
                System.IO.File.AppendAllText("C:\\Talrovo\\System Folder\\crashLog.txt", "calcoffline2:" + DateTime.Now.ToString() + E.Message + Environment.NewLine);
                using (System.IO.File.AppendText("C:\\Talrovo\\System Folder\\crashLog.txt")) { }
                // On failure the caller still gets eight entries, all null, so its string
                // concatenation sends empty fields instead of throwing.
                results = new string[8];

            }

            return results;

        }

        /// <summary>
        /// Finds the first Plug and Play device whose caption has a "(COM" part and one of three
        /// adapter names. It copies the caption from "COM" up to the closing parenthesis, so
        /// "USB-SERIAL adapter (COM4)" gives "COM4". Devices without a caption are skipped. An
        /// empty string is returned when nothing matches or the query fails.
        /// </summary>
        public string getPaymentTerminalPort()
        {
            try {
                var searcher = new ManagementObjectSearcher(@"root\CIMV2", "SELECT * FROM Win32_PnPEntity");

                foreach (ManagementObject port in searcher.Get())
                {
                    if (port["Caption"] == null) continue;
                    if (port["Caption"].ToString().Contains("(COM"))
                    {
                        if (port["Caption"].ToString().Contains("USB-SERIAL") || port["Caption"].ToString().Contains("Prolific") || port["Caption"].ToString().Contains("ATEN"))
                        {
                            string comport = "";

                            for (int i2 = port["Caption"].ToString().IndexOf("COM"); i2 < port["Caption"].ToString().Length; i2++)
                            {
                                if (port["Caption"].ToString()[i2] == ')')
                                {
                                    searcher.Dispose();
                                    return comport;
                                }
                                else
                                {
                                    comport += port["Caption"].ToString()[i2];
                                }
                            }

                        }
                    }
                }
               
            }
            catch (Exception E)
            {
                System.IO.File.AppendAllText("C:\\Talrovo\\System Folder\\crashLog.txt", "calcoffline2:" + DateTime.Now.ToString() + E.Message + Environment.NewLine);
                using (System.IO.File.AppendText("C:\\Talrovo\\System Folder\\crashLog.txt")) { }
            }
            return "";
        }

        /// <summary>
        /// Runs one synchronous sale on a directly connected serial terminal: it opens COMPort at
        /// 9600 baud, 7 data bits, even parity and one stop bit, sends the amount in EUR and blocks
        /// until the terminal answers. Reply field 1 "A" returns "A"; "0" returns one of two card
        /// codes chosen by the brand code in field 0; any other value returns "FAIL". An "ok/nok"
        /// field 2 or an exception gives an empty string.
        /// </summary>
        public static string CreditCardReader(double amount, int COMPort)
        {
            try { 
            bool done = false;

            // The using block disposes the terminal object on every return path.
            using (var ccv = new VerifoneOmni3750 { TerminalId = 00 })
            {
                
                ccv.SerialPort.BaudRate = 9600;
                ccv.SerialPort.Parity = System.IO.Ports.Parity.Even;
                ccv.SerialPort.WriteTimeout = 1000;
                ccv.SerialPort.DataBits = 7;
                ccv.SerialPort.StopBits = System.IO.Ports.StopBits.One;
                ccv.SerialPort.Open(COMPort);
                bool otId = true;
                ccv.SendTransactionRequest(amount, 0, "EUR");
                if (otId)
                {
                    string[] response = ccv.WaitForResponseTerminal();
                    if (response[2] == "ok/nok")
                    {
                    }
                    else
                    {
                        if (response[1] == "A")
                        {
                            System.IO.File.AppendAllText("C:\\Talrovo\\System Folder\\crashLog.txt", "ccv: " + DateTime.Now.ToString() + "A" + Environment.NewLine);
                            using (System.IO.File.AppendText("C:\\Talrovo\\System Folder\\crashLog.txt")) { }

                            return "A";
                        }
                        else if (response[1] == "0")
                        {
                            // A brand code of two spaces, "MA" or "BN" maps to the first card
                            // code; every other code maps to "CREDITCARD".
                            if (response[0] == "  " || response[0] == "MA" || response[0] == "BN")
                            {
                                System.IO.File.AppendAllText("C:\\Talrovo\\System Folder\\crashLog.txt", "ccv: " + DateTime.Now.ToString() + "BANCONTACT" + Environment.NewLine);
                                using (System.IO.File.AppendText("C:\\Talrovo\\System Folder\\crashLog.txt")) { }

                                return "BANCONTACT";
                            }
                            else
                            {
                                System.IO.File.AppendAllText("C:\\Talrovo\\System Folder\\crashLog.txt", "ccv: " + DateTime.Now.ToString() + "CREDITCARD" + Environment.NewLine);
                                using (System.IO.File.AppendText("C:\\Talrovo\\System Folder\\crashLog.txt")) { }

                                return "CREDITCARD";
                            }

                        }
                        else
                        {
                            done = false;
                            System.IO.File.AppendAllText("C:\\Talrovo\\System Folder\\crashLog.txt", "ccv: " + DateTime.Now.ToString() + "FAIL" + Environment.NewLine);
                            using (System.IO.File.AppendText("C:\\Talrovo\\System Folder\\crashLog.txt")) { }

                            return "FAIL";
                        }
                    }
                }
            }
            }catch(Exception E)
            {
                System.IO.File.AppendAllText("C:\\Talrovo\\System Folder\\crashLog.txt", "CreditCardReader:" + DateTime.Now.ToString() + E.Message + Environment.NewLine);
                using (System.IO.File.AppendText("C:\\Talrovo\\System Folder\\crashLog.txt")) { }
            }
            return "";
        }


        /// <summary>
        /// Starts a card payment for the amount text. With a connected terminal object the sale is
        /// sent asynchronously and "" is returned, because OnSaleResult later sends terminalResult:
        /// itself. Otherwise CreditCardReader runs on the adapter port or on the COMPORT config
        /// value, and its code is returned for the caller to send. "DISABLED" means neither port is
        /// available.
        /// </summary>
        public string startTerminal(string amount)
        {
            // Each requested amount is logged to terminal.txt before any check.
            System.IO.File.AppendAllText("C:\\Talrovo\\System Folder\\terminal.txt", DateTime.Now.ToString() + ": " + amount + Environment.NewLine);
            using (System.IO.File.AppendText("C:\\Talrovo\\System Folder\\terminal.txt")) { }

            if ((terminal) != null)
            {
                // A changed adapter port or a dropped connection restarts the service.
                // initYomaniTerminal sets terminal to null, so unless OnTerminalConnect runs again
                // during that restart, this request falls through to the direct serial path below.
                if((COMPORTTerminal != getPaymentTerminalPort()) || !terminal.connected())
                {
                    initYomaniTerminal();
                }
            }
            // Checked again because the restart above clears terminal.
            if ((terminal) != null)
            {
                // The amount arrives with a '.' decimal point and is parsed with the current
                // culture after '.' is turned into ','. Under a culture whose decimal separator is
                // ',', "12.50" becomes 12.5.
                SaleTransaction.send(terminal, SaleAction.BILLING, Double.Parse(amount.Replace(".", ",")), OnSaleResult);
                return "";
            }

            try
            {
                // Here the port is stored as digits only, e.g. "COM4" becomes "4", for the
                // int.Parse below.
                COMPORTTerminal = getPaymentTerminalPort().Replace("COM", "");

                int comid = 0;

                bool comPortProvided = false;

                // comPortProvided ends up true only when no adapter was found and the COMPORT
                // config value is missing or not a number; that case returns "DISABLED".
                if (COMPORTTerminal != "") { comid = int.Parse(COMPORTTerminal); comPortProvided = false; }
                else
                {
                    try
                    {
                        comid = int.Parse(configManager.getConfig("COMPORT"));
                    }
                    catch (Exception Eaddcard)
                    {
                        comPortProvided = true;
                    }
                }

                // XmlConvert parses with the invariant '.' decimal point whatever the culture.
                // "12.50" gives 12.5, while "12,50" throws and the method returns an empty string.
                var amountDouble = XmlConvert.ToDouble(amount);

                if (!comPortProvided)
                {
                    return CreditCardReader(amountDouble, comid);
                }
                else
                {
                    Console.WriteLine("DISABLED");
                    return "DISABLED";
                }

            }
            catch (Exception EE)
            {
                System.IO.File.AppendAllText("C:\\Talrovo\\System Folder\\crashLog.txt", "startTerminal:" + DateTime.Now.ToString() + EE.Message + Environment.NewLine);
                using (System.IO.File.AppendText("C:\\Talrovo\\System Folder\\crashLog.txt")) { }
            }

            return "";
        }



        /// <summary>
        /// Counts the server as reachable when the index page with this id can be opened. The
        /// stream is closed without being read, and any exception (no network, an error status, a
        /// bad URL) yields false.
        /// </summary>
        public bool CheckForInternetConnection()
        {
            string Url = configManager.getConfig("serverUrl");
            try
            {
                using (var client = new System.Net.WebClient())
                {
                    using (client.OpenRead(Url + "index.php?talrovo_id=" + OPTIOSID))
                    {
                        return true;
                    }
                }
            }
            catch
            {
                return false;
            }
        }

        private static void cl_UploadProgressChanged(object sender, UploadProgressChangedEventArgs e)
        {

        }

        /// <summary>
        /// Runs when the workbook upload started by setOnline ends. After a successful transfer it
        /// clears every used cell of both sheets, keeping the sheets, saves the file and sends
        /// "done" to the last session. Only a transport error counts as failure; the server's
        /// response body is not inspected. The timestamped copy made by setOnline holds the cleared
        /// rows.
        /// </summary>
        public void cl_UploadFileCompleted(object sender, UploadFileCompletedEventArgs e)
        {

            try
            {
                // a failed upload keeps the sheets: the sale rows are not on the server
                if (e.Error != null) throw e.Error;
                FileInfo file = new FileInfo(@"C:/Talrovo/" + OPTIOSID + ".xlsx");

                using (ExcelPackage package = new OfficeOpenXml.ExcelPackage(file))
                {
                    ExcelWorksheet worksheet = null;
                    worksheet = package.Workbook.Worksheets["cash"];

                    if (worksheet != null)
                    {
                        if (worksheet.Dimension != null)
                        {
                            // Clear removes the used range's contents and formatting; the sheets
                            // themselves stay in the workbook.
                            worksheet.Cells[worksheet.Dimension.Start.Row, worksheet.Dimension.Start.Column, worksheet.Dimension.End.Row, worksheet.Dimension.End.Column].Clear();
                        }
                    }

                    worksheet = package.Workbook.Worksheets["andere"];
                    if (worksheet != null)
                    {
                        if (worksheet.Dimension != null)
                        {
                            worksheet.Cells[worksheet.Dimension.Start.Row, worksheet.Dimension.Start.Column, worksheet.Dimension.End.Row, worksheet.Dimension.End.Column].Clear();
                        }
                    }


                    package.Save();

                    // The browser is told "done" only after the cleared workbook has been saved.
                    session.Send("done");

                }
            }
            catch (Exception ES)
            {
                System.IO.File.AppendAllText("C:\\Talrovo\\System Folder\\crashLog.txt", "cl_UploadFileCompleted" + DateTime.Now.ToString() + ES.Message + Environment.NewLine);
                using (System.IO.File.AppendText("C:\\Talrovo\\System Folder\\crashLog.txt")) { }
            }
        }

        /// <summary>
        /// Pushes the offline workbook to the server. With no connection a message box says so and
        /// nothing changes. Otherwise the workbook, if present, is copied to Backups under a
        /// dd-MM-yyyy.HH-mm-ss name and uploaded asynchronously. OnlineMode is set to "1" without
        /// waiting for the upload to finish.
        /// </summary>
        public string setOnline()
        {
            string OPTIOSID = new ConfigManager().getConfig("OPTIOSID");

            try
            {
                string Url = configManager.getConfig("serverUrl");

                if (!CheckForInternetConnection())
                {
                    MessageBox.Show("Kan niet synchroniseren want er is geen internetverbinding beschikbaar.", "Online synchronisatie", MessageBoxButtons.OK, MessageBoxIcon.None, MessageBoxDefaultButton.Button1, (MessageBoxOptions)262144);
                    return "";
                }

                // The Backups folder is created on the first sync.
                string pathBackup = @"C:/Talrovo/Backups/";
                // Create folder if not exist
                if (!System.IO.Directory.Exists(pathBackup))
                {
                    Directory.CreateDirectory(pathBackup);
                }


                // File.Copy does not overwrite, so a second sync within the same second throws
                // here. The outer catch logs it and OnlineMode is not changed.
                if (File.Exists(@"C:/Talrovo/" + OPTIOSID + ".xlsx"))
                {
                    System.IO.File.Copy(@"C:/Talrovo/" + this.OPTIOSID + ".xlsx", @"C:/Talrovo/Backups/" + DateTime.Now.ToString("dd-MM-yyyy.HH-mm-ss") + ".xlsx");
                    try
                    {
                        WebClient cl = new WebClient();
                        Uri uri = new Uri(Url + "admin/backupTransactionsExcel.php?talrovo_id=" + OPTIOSID);
                        cl.UploadProgressChanged += new UploadProgressChangedEventHandler(cl_UploadProgressChanged);
                        cl.UploadFileCompleted += new UploadFileCompletedEventHandler(cl_UploadFileCompleted);
                        // UploadFileAsync returns at once; cl_UploadFileCompleted clears the
                        // sheets and sends "done" later. This catch only sees errors raised while
                        // starting the upload.
                        cl.UploadFileAsync(uri, @"C:/Talrovo/" + OPTIOSID + ".xlsx");

                    }
                    catch (Exception E)
                    {
                        MessageBox.Show("Sluit Excel af!", "Online synchronisatie", MessageBoxButtons.OK, MessageBoxIcon.None, MessageBoxDefaultButton.Button1, (MessageBoxOptions)262144);
                    }


                }

                // Set once the upload has been started, or when there is no workbook at all, so
                // isoffline: reports online even if the upload later fails.
                configManager.setConfig("OnlineMode", "1");
            }
            catch (Exception E)
            {
                System.IO.File.AppendAllText("C:\\Talrovo\\System Folder\\crashLog.txt", "setOnline" + DateTime.Now.ToString() + E.Message + Environment.NewLine);
                using (System.IO.File.AppendText("C:\\Talrovo\\System Folder\\crashLog.txt")) { }
            }

            return "";
        }

        /// <summary>
        /// Wraps each '\n'-separated line of the input to at most width characters, breaking at
        /// whitespace through BreakLine and dropping the whitespace at each break. Every output
        /// line, empty ones included, ends with '\n'. Example: "aaa bbb ccc" with width 8 gives
        /// "aaa bbb\nccc\n". A width below 1 returns the input unchanged, and an empty input
        /// returns an empty string.
        /// </summary>
        public static string WordWrap(string the_string, int width)
        {
            int pos, next;
            StringBuilder sb = new StringBuilder();

            // Lucidity check
            if (width < 1)
                return the_string;

            // Parse each line of text
            for (pos = 0; pos < the_string.Length; pos = next)
            {
                // Find end of line
                int eol = the_string.IndexOf(_newline, pos);

                // The last line has no newline after it, so its end and the next start are both
                // the string's length, which ends the loop.
                if (eol == -1)
                    next = eol = the_string.Length;
                else
                    next = eol + _newline.Length;

                // Copy this line of text, breaking into smaller lines as needed
                if (eol > pos)
                {
                    do
                    {
                        int len = eol - pos;

                        // Only lines longer than width are broken; a line of exactly width
                        // characters is copied whole.
                        if (len > width)
                            len = BreakLine(the_string, pos, width);

                        sb.Append(the_string, pos, len);
                        sb.Append(_newline);
                        // Trim whitespace following break
                        pos += len;

                        // Whitespace after a break is skipped so the next piece does not start
                        // with a space.
                        while (pos < eol && Char.IsWhiteSpace(the_string[pos]))
                            pos++;
                    } while (eol > pos);
                }
                else sb.Append(_newline); // Empty line

            }
            return sb.ToString();
        }

        /// <summary>
        /// Locates position to break the given line so as to avoid
        /// breaking words.
        /// </summary>
        /// <param name="text">String that contains line of text</param>
        /// <param name="pos">Index where line of text starts</param>
        /// <param name="max">Maximum line length</param>
        /// <returns>The modified line length</returns>
        public static int BreakLine(string text, int pos, int max)
        {
            // Find last whitespace in line
            int i = max - 1;
            // Only the first max characters, positions pos to pos + max - 1, are examined. For
            // "aaa bbb ccc" with max 7, the space after "bbb" is not seen and the break falls
            // after "aaa".
            while (i >= 0 && !Char.IsWhiteSpace(text[pos + i]))
                i--;
            // A word longer than max has no whitespace to break at and is cut at max: "abcdefghij"
            // with max 4 gives 4. If the only whitespace found is at the very start, 0 is
            // returned; WordWrap then writes an empty line and its whitespace skip moves past the
            // leading spaces.
            if (i < 0)
                return max; // No whitespace found; break at maximum length
                            // Find start of whitespace
            while (i >= 0 && Char.IsWhiteSpace(text[pos + i]))
                i--;
            // Return length of text before whitespace
            return i + 1;
        }


        /// <summary>
        /// PrintPage handler for printTicket. It builds the whole ticket as one text and draws it
        /// below the header: at y 210 after the logo header, at y 90 after the text fallback.
        /// behandelingenTicket holds one record per customer, separated by
        /// "&lt;&lt;&lt;&lt;&lt;&lt;&gt;&gt;&gt;&gt;&gt;&gt;". Each record is '@'-separated: name,
        /// first name, street, house number, city, mobile, services, then optional products and
        /// coupons. With no try block here, errors leave Print and are logged by printTicket.
        /// </summary>
        private void printDocument1_printTicket(object sender, System.Drawing.Printing.PrintPageEventArgs e)
        {
            // Entries by use: 0 to 2 section titles, 3 and 4 the toPayOnTicket title and line, 5
            // to 10 payment labels, 11 the total label, 12 the closing text.
            String[] words = receipt_translations.Split(',');
            // Parsed with the current culture; a value that does not parse stops the page before
            // anything is drawn.
            double vat_rate = Double.Parse(vat_rate_services);
            Graphics g = e.Graphics;
            // true asks for the current time under the address lines. The return value selects the
            // y position of the body text.
            bool showedHeader = printHeader(g, true);

            string text = "";

            Font drawFont = new Font("Monaco", 11, FontStyle.Regular);
            StringFormat format = new StringFormat();
            format.Alignment = StringAlignment.Center;

            text = "";

            if (showedHeader)
            {
                g.DrawString(text, drawFont, Brushes.Black, new Point(140, 183), format);
            }
            else
            {
                g.DrawString(text, drawFont, Brushes.Black, new Point(140, 90), format);
            }

            text = "";

            double total = 0;

            string[] mySplit = { "<<<<<<>>>>>>" };
            // Split with StringSplitOptions.None keeps empty pieces, such as the one after a
            // trailing separator; those pieces are skipped below.
            string[] divide = this.behandelingenTicket.Split(mySplit, StringSplitOptions.None);

            for (int i = 0; i < divide.Length; i++)
            {
                if (divide[i] == "")
                    continue;

                // A record needs at least seven '@' fields. Products and coupons default to empty
                // when fields 7 or 8 are absent, and then print no section.
                string[] divSplit = divide[i].Split('@');

                var nName = divSplit[0];
                var nFName = divSplit[1];
                var nStreet = divSplit[2];
                var nHouseNr = divSplit[3];
                var nCity = divSplit[4];
                var nMobile = divSplit[5];
                var nService_list = divSplit[6];

                string nProducts = "";
                string nCoupons = "";

                if (divSplit.Length > 7)
                {
                    nProducts = divSplit[7];
                }
                if (divSplit.Length > 8)
                {
                    nCoupons = divSplit[8];
                }

                char[] seperator = { ';' };

                string[] services = nService_list.Split(seperator);

                string[] products = nProducts.Split(seperator);

                string[] coupons = nCoupons.Split(seperator);

                // The customer block prints only when customerDetailsOnTicket is on. An empty
                // street or mobile leaves its line out, as does a house number and city that are
                // both empty.
                if(customerDetailsOnTicket)
                {
                    text += "________________________________\r\n";

                    text = text + nFName + " " + nName + "\r\n";

                    if (nStreet != "")
                    {
                        text = text + nStreet + "\r\n";
                    }

                    if (nHouseNr != "" || nCity != "")
                    {
                        text = text +  nHouseNr + " " + nCity + "\r\n";
                    }

                    if (nMobile != "")
                    {
                        text = text + "gsm: " + nMobile + "\r\n";
                    }
                }

                char[] seperator2 = { ',' };
                double campaginTotal = 0;
                // Services are "name,price,count,discount" entries separated by ';'. The first
                // entry with fewer than three comma parts ends the loop, so an empty piece after a
                // trailing ';' stops it. The section total sums the price fields with invariant
                // parsing: "25.00" and "12.50" give 37.50.
                foreach (var part in services)
                {
                    seperator2[0] = ',';
                    var campaignDetails = part.Split(seperator2);
                    if (campaignDetails.Length < 3) break;
                    campaginTotal += Double.Parse(campaignDetails[1], System.Globalization.CultureInfo.InvariantCulture);
                }

                // An empty service list splits into one empty string, which this test treats as
                // having no services.
                if(services.Length > 0 && services[0] != "")
                {
                    text += "________________________________\r\n";

                    text = text + words[0] + " (" + campaginTotal.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture) + " EUR)\r\n";

                    text += "________________________________\r\n";

                    seperator2[0] = ',';
                    foreach (var part in services)
                    {
                        var campaignDetails = part.Split(seperator2);
                        if (campaignDetails.Length < 3) break;
                        // With detailsThreatmentsOnTicket "1" each line shows its price; otherwise
                        // it shows only count and name. A non-zero fourth field adds a percentage
                        // line. In both cases the grand total adds the price field as given.
                        if (this.detailsThreatmentsOnTicket == "1")
                        {
                            text = text + campaignDetails[2] + " x ";
                            text = text + campaignDetails[0] + " (" + campaignDetails[1] + " EUR)\n";

                            if (Convert.ToInt32(campaignDetails[3]) != 0)
                            {
                                text = text + "     - " + campaignDetails[3] + "%\n";
                            }
                        }
                        else
                        {
                            text = text + campaignDetails[2] + " x ";
                            text = text + campaignDetails[0] + "\n";

                            if (Convert.ToInt32(campaignDetails[3]) != 0)
                            {
                                text = text + "     - " + campaignDetails[3] + "%\n";
                            }
                        }

                        total += Double.Parse(campaignDetails[1], System.Globalization.CultureInfo.InvariantCulture);
                    }
                }

                // Products use the same format but need four comma parts, and the name passes
                // through WordWrap at width 100.
                double productTotal = 0;
                foreach (var part in products)
                {
                    var productDetails = part.Split(seperator2);
                    if (productDetails.Length < 4) break;
                    productTotal += Double.Parse(productDetails[1], System.Globalization.CultureInfo.InvariantCulture);
                }

                if (products.Length > 0 && products[0] != "")
                {
                    text += "________________________________\r\n";

                    text = text + words[1] + " (" + productTotal.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture) + " EUR)\r\n";

                    text += "________________________________\r\n";

                    foreach (var part in products)
                    {
                        var productDetails = part.Split(seperator2);
                        if (productDetails.Length < 4) break;
                        text = text + productDetails[2] + " x ";
                        text = text + WordWrap(productDetails[0], 100) + " (" + productDetails[1] + " EUR)\n";
                        if (Convert.ToInt32(productDetails[3]) != 0)
                        {
                            text = text + "     - " + productDetails[3] + "%\n";
                        }

                        total += Double.Parse(productDetails[1], System.Globalization.CultureInfo.InvariantCulture);
                    }
                }

                // Coupons are "name,amount" pairs. Their sum is shown negative, and each amount is
                // subtracted from the grand total.
                double couponsTotal = 0;
                foreach (var part in coupons)
                {
                    var couponDetails = part.Split(seperator2);
                    if (couponDetails.Length < 2) break;
                    couponsTotal += Double.Parse(couponDetails[1], System.Globalization.CultureInfo.InvariantCulture);
                }

                if (coupons.Length > 0 && coupons[0] != "")
                {
                    text += "________________________________\r\n";

                    text = text + words[2] + " (-" + couponsTotal.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture) + " EUR)\r\n";

                    text += "________________________________\r\n";

                    foreach (var part in coupons)
                    {
                        var couponDetails = part.Split(seperator2);
                        if (couponDetails.Length < 2) break;
                        text += "1 x ";
                        text = text + couponDetails[0] + " (-" + couponDetails[1] + " EUR)\n";

                        total -= Double.Parse(couponDetails[1], System.Globalization.CultureInfo.InvariantCulture);
                    }
                }


            }

            // The toPayOnTicket section prints unless the value is exactly "0,00"; any other
            // spelling of zero, such as "0.00", still prints it.
            if (!this.toPayOnTicket.Equals("0,00"))
            {
                text += "________________________________\r\n";

                text = text + words[3] + "\r\n";

                text += "________________________________\r\n";

                text = text + words[4] + " (" + this.toPayOnTicket + " EUR)\n";

            }



            string total2 = total.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture);

            // Empty payment amounts default to "0.00" so the parsing below has a number. These
            // defaults are written back into the fields.
            if (this.cashAmountTicket == "")
            {
                this.cashAmountTicket = "0.00";
            }
            if (this.bancontactAmountTicket == "")
            {
                this.bancontactAmountTicket = "0.00";
            }
            if (this.creditcardAmountTicket == "")
            {
                this.creditcardAmountTicket = "0.00";
            }
            if (this.transferAmountTicket == "")
            {
                this.transferAmountTicket = "0.00";
            }
            if (this.presentAmountTicket == "")
            {
                this.presentAmountTicket = "0.00";
            }
            if (this.toPayAmountTicket == "")
            {
                this.toPayAmountTicket = "0.00";
            }

            string cashStr = "";
            // Each payment line prints only when its amount is non-zero. The text is parsed with
            // the current culture after '.' becomes ','. Under a ',' decimal culture "12.50" reads
            // as 12.5, formats to "12.50" and prints as "12,50 EUR"; "0" or "0.00" formats to
            // "0.00" and is left out.
            if (double.Parse(this.cashAmountTicket.Replace('.', ',')).ToString("0.00", System.Globalization.CultureInfo.InvariantCulture) != "0.00")
                cashStr = "\n" + words[5] + " \t\t" + this.cashAmountTicket.Replace('.', ',') + "\tEUR";

            string bancontactStr = "";
            if (double.Parse(this.bancontactAmountTicket.Replace('.', ',')).ToString("0.00", System.Globalization.CultureInfo.InvariantCulture) != "0.00")
                bancontactStr = "\n" + words[6] + "  \t" + this.bancontactAmountTicket.Replace('.', ',') + "\tEUR";

            string creditcardStr = "";
            if (double.Parse(this.creditcardAmountTicket.Replace('.', ',')).ToString("0.00", System.Globalization.CultureInfo.InvariantCulture) != "0.00")
                creditcardStr = "\n" + words[7] + " \t\t" + this.creditcardAmountTicket.Replace('.', ',') + "\tEUR";

            string transferStr = "";
            if (double.Parse(this.transferAmountTicket.Replace('.', ',')).ToString("0.00", System.Globalization.CultureInfo.InvariantCulture) != "0.00")
                transferStr = "\n" + words[8] + " \t" + this.transferAmountTicket.Replace('.', ',') + "\tEUR";

            string presentStr = "";
            if (double.Parse(this.presentAmountTicket.Replace('.', ',')).ToString("0.00", System.Globalization.CultureInfo.InvariantCulture) != "0.00")
                presentStr = "\n" + words[9] + " \t\t" + this.presentAmountTicket.Replace('.', ',') + "\tEUR";

            string toPayStr = "";
            if (double.Parse(this.toPayAmountTicket.Replace('.', ',')).ToString("0.00", System.Globalization.CultureInfo.InvariantCulture) != "0.00")
                toPayStr = "\n" + words[10] + " \t\t" + this.toPayAmountTicket.Replace('.', ',') + "\tEUR";


            // The total line shows the computed grand total (services plus products minus coupons)
            // in invariant format. The non-zero payment lines and words[12] follow it.
            text = text + "________________________________\n" + words[11] + " \t" + total2 + "\tEUR" + cashStr + bancontactStr + creditcardStr + transferStr + presentStr + toPayStr + "\n________________________________\n";
            text = text + words[12];

            if (showedHeader)
            {
                g.DrawString(text, drawFont, Brushes.Black, new Point(0, 210));
            }
            else
            {
                g.DrawString(text, drawFont, Brushes.Black, new Point(0, 90));
            }

        }

   

        /// <summary>
        /// Stores the ticket values in fields and prints one page through
        /// printDocument1_printTicket on the printer chosen by getPrinter. The datum argument is
        /// replaced by the current time. The fields must be set before Print, because the PrintPage
        /// handler runs inside Print and reads them rather than these parameters.
        /// </summary>
        private void printTicket(String datum, String behandelingen, String cashAmount, String bankcontactAmount, String creditcardAmount, String transferAmount, String presentAmount, String toPayAmount, String naam, String adres, String plaats, String postcode, String telefoon, String website, String customerName, String customerSurname, String customerAddress, String customerPostcode, String customerLocation, String customerPhone, String toPayOnTicket, String detailsThreatmentsOnTicket, string VATNr, string translations, string vat_rate_services)
        {

            try
            {
                datum = DateTime.Now.ToString();
                streetWalkNote = adres;
                cityWalkNote = plaats;
                postcodeWalkNote = postcode;
                phoneNumberWalkNote = telefoon;
                websiteWalkNote = website;
                datumTicket = datum;
                transferAmountTicket = transferAmount;

                this.toPayOnTicket = toPayOnTicket;

                toPayAmountTicket = toPayAmount;
                presentAmountTicket = presentAmount;
                this.detailsThreatmentsOnTicket = detailsThreatmentsOnTicket;
                customerSurnameTicket = customerSurname;
                customerPostcodeTicket = customerPostcode;
                customerNameTicket = customerName;
                customerLocationTicket = customerLocation;
                customerAddressTicket = customerAddress;
                customerPhoneTicket = customerPhone;
                creditcardAmountTicket = creditcardAmount;
                cashAmountTicket = cashAmount;
                behandelingenTicket = behandelingen;
                bancontactAmountTicket = bankcontactAmount;

                this.VATNr = VATNr;

                this.receipt_translations = translations;
                this.vat_rate_services = vat_rate_services;
                // WindowsIdentity.Impersonate with a zero token runs the print under the process
                // identity, setting aside any thread impersonation until the using block restores
                // it.
                using (WindowsIdentity.Impersonate(IntPtr.Zero))
                {
                    System.Drawing.Printing.PrintDocument pd = new System.Drawing.Printing.PrintDocument();
                    pd.PrinterSettings.PrinterName = getPrinter();
                    pd.PrintPage += new System.Drawing.Printing.PrintPageEventHandler(this.printDocument1_printTicket);
                    pd.Print();
                }
            }
            catch (Exception EE)
            {
                System.IO.File.AppendAllText("C:\\Talrovo\\System Folder\\crashLog.txt", "printTicket:" + DateTime.Now.ToString() + EE.Message + Environment.NewLine);
                using (System.IO.File.AppendText("C:\\Talrovo\\System Folder\\crashLog.txt")) { }
            }
        }


        /// <summary>
        /// Picks a receipt printer from WMI. The first printer whose lower-cased name contains the
        /// first listed substring is returned even when offline. A name with one of the other three
        /// substrings is returned only when WorkOffline is not "true". Enumeration order decides
        /// between several matches; no match or a WMI error gives an empty string. Each call runs a
        /// new query.
        /// </summary>
        public string getPrinter()
        {
            try { 
            ManagementScope oMs = new ManagementScope("\\root\\cimv2");
            oMs.Connect();

            ManagementObjectSearcher oSearcher = new ManagementObjectSearcher("SELECT * FROM Win32_Printer");
            ManagementObjectCollection oReturnCollection = oSearcher.Get();
            string printerName = "";
            // loop through found printers and return name of first one not marked as 'Offline'
            foreach (ManagementObject oRet in oReturnCollection)
            {
                // Names are compared in lower case but returned exactly as WMI reports them, which
                // is the form PrinterSettings needs.
                printerName = oRet["Name"].ToString().ToLower();
              
                if (printerName.ToLower().Contains("easyset"))
                {
                        return oRet["Name"].ToString();
                }
                else if (printerName.ToLower().Contains("tsp") || printerName.ToLower().Contains("posbank") || printerName.ToLower().Contains("epson"))
                {
                    Console.WriteLine("Printer = " + oRet["Name"]);
                        if (oRet["WorkOffline"].ToString().ToLower().Equals("true"))
                        {

                            Console.WriteLine("Your Plug-N-Play printer is not connected.");
                        }
                        else
                        {
                            return oRet["Name"].ToString();
                        }
                    }
                }
            } catch(Exception E)
            {
                System.IO.File.AppendAllText("C:\\Talrovo\\System Folder\\crashLog.txt", "getPrinter:" + DateTime.Now.ToString() + E.Message + Environment.NewLine);
                using (System.IO.File.AppendText("C:\\Talrovo\\System Folder\\crashLog.txt")) { }
            }
            return "";
        }

        /// <summary>
        /// Stores the header values and the appointment date, then prints one page through
        /// printDocument1_PrintAppointment. The literal text "null" for website becomes an empty
        /// string so it is not printed.
        /// </summary>
        private void printAppointmentDate(String date, String street, String postcode, String city, String phoneNumber, String website)
        {
            try
            {
                System.Drawing.Printing.PrintDocument pd = new System.Drawing.Printing.PrintDocument();
                streetWalkNote = street;
                cityWalkNote = city;
                postcodeWalkNote = postcode;
                phoneNumberWalkNote = phoneNumber;

                if (website == "null")
                {
                    website = "";
                }

                websiteWalkNote = website;
                appointmentDate = date;

                using (WindowsIdentity.Impersonate(IntPtr.Zero))
                {
                    pd.PrinterSettings.PrinterName = getPrinter();
                    pd.PrintPage += new System.Drawing.Printing.PrintPageEventHandler(this.printDocument1_PrintAppointment);
                    pd.Print();
                }
            }
            catch (Exception EE)
            {
                System.IO.File.AppendAllText("C:\\Talrovo\\System Folder\\crashLog.txt", "printAppointmentDate:" + DateTime.Now.ToString() + EE.Message + Environment.NewLine);
                using (System.IO.File.AppendText("C:\\Talrovo\\System Folder\\crashLog.txt")) { }
            }
        }

        /// <summary>
        /// Draws the logo scaled to fit within Width by Height while keeping its aspect ratio. It
        /// is right-aligned so its right edge sits at x 200 and its top at y 0. Smaller logos are
        /// scaled up as well.
        /// </summary>
        private void FixedSize(System.Drawing.Image imgPhoto, int Width, int Height, System.Drawing.Graphics g)

        {
            try
            {
                int sourceWidth = imgPhoto.Width;
                int sourceHeight = imgPhoto.Height;

                int sourceX = 0;
                int sourceY = 0;
                int destX = 0;
                int destY = 0;

                float nPercent = 0;
                float nPercentW = 0;
                float nPercentH = 0;


                nPercentW = ((float)Width / sourceWidth);
                nPercentH = ((float)Height / sourceHeight);
                if (nPercentH < nPercentW)
                {
                    nPercent = nPercentH;
                    destX = System.Convert.ToInt16((Width - (sourceWidth * nPercent)) / 2);
                }
                else
                {
                    nPercent = nPercentW;
                    destY = System.Convert.ToInt16((Height - (sourceHeight * nPercent)) / 2);
                }

                int destWidth = (int)(sourceWidth * nPercent);
                int destHeight = (int)(sourceHeight * nPercent);


                // ratio is the smaller of the two scale factors. A 500 x 250 logo in a 125 x 125
                // box gives 0.25 and 0.5, so 0.25, a 125 x 62 image and x 75. A 50 x 50 logo is
                // enlarged 2.5 times to 125 x 125.
                double ratioX = (double)Width / imgPhoto.Width;
                double ratioY = (double)Height / imgPhoto.Height;
                // use whichever multiplier is smaller
                double ratio = Math.Min(ratioX, ratioY);

                // now we can get the new height and width
                int newWidth = (int)(imgPhoto.Width * ratio);
                int newHeight = (int)(imgPhoto.Height * ratio);

                // The scaled copy is drawn into its own bitmap, placed on the page, then disposed.
                Bitmap newImage = new Bitmap(newWidth, newHeight);
                using (Graphics scaled = Graphics.FromImage(newImage)) { scaled.DrawImage(imgPhoto, 0, 0, newWidth, newHeight); }


                g.DrawImage(newImage, new Point((200 - newImage.Width), 0));
                newImage.Dispose();
            }
            catch (Exception R)
            {
                System.IO.File.AppendAllText("C:\\Talrovo\\System Folder\\crashLog.txt", "FixedSize:" + DateTime.Now.ToString() + R.Message + Environment.NewLine);
                using (System.IO.File.AppendText("C:\\Talrovo\\System Folder\\crashLog.txt")) { }
            }
        }

        /// <summary>
        /// Draws the header and reports which layout it used. With a readable logo it draws the
        /// scaled logo, then street, city with postcode, phone, website and VATNr centred at x 142
        /// from y 120 in steps of 18. It adds the current time at y 210 when showDate is set, and
        /// returns true. If anything throws, for example when logo.jpg is missing, it draws a
        /// two-line text header at the top and returns false so callers start their text higher.
        /// </summary>
        private bool printHeader(System.Drawing.Graphics g, bool showDate)
        {

            String st;
            try
            {
                System.Drawing.Image image = System.Drawing.Image.FromFile(@"C:\\Talrovo\\tickets\\logo.jpg");


                // The logo is fitted into a 125 by 125 box.
                FixedSize(image, 125, 125, g);
                image.Dispose();


                st = streetWalkNote;
                Font drawFont = new Font("Monaco", 11, FontStyle.Regular);
                StringFormat format = new StringFormat();
                format.Alignment = StringAlignment.Center;
                g.DrawString(st, drawFont, Brushes.Black, new Point(142, 120), format);

                st = cityWalkNote + " " + postcodeWalkNote;
                drawFont = new Font("Monaco", 11, FontStyle.Regular);
                format = new StringFormat();
                format.Alignment = StringAlignment.Center;
                g.DrawString(st, drawFont, Brushes.Black, new Point(142, 138), format);

                st = phoneNumberWalkNote;
                drawFont = new Font("Monaco", 11, FontStyle.Regular);
                g.DrawString(st, drawFont, Brushes.Black, new Point(142, 156), format);

                st = websiteWalkNote;
                drawFont = new Font("Monaco", 11, FontStyle.Regular);
                g.DrawString(st, drawFont, Brushes.Black, new Point(142, 174), format);

                st = VATNr;
                drawFont = new Font("Monaco", 11, FontStyle.Regular);
                g.DrawString(st, drawFont, Brushes.Black, new Point(142, 192), format);


                if (showDate)
                {
                    st = DateTime.Now.ToString();
                    drawFont = new Font("Monaco", 11, FontStyle.Regular);
                    g.DrawString(st, drawFont, Brushes.Black, new Point(142, 210), format);
                }

                return true;
            }
            catch (Exception E)
            {
                // The fallback header has no logo, time or VAT number: "street - city" on one line
                // and "phone - website" on the next.
                String streetCityString = streetWalkNote + " - " + cityWalkNote;
                Font drawFontStreetCity = new Font("Times New Roman", 12, FontStyle.Regular);
                StringFormat format = new StringFormat();
                format.Alignment = StringAlignment.Center;
                g.DrawString(streetCityString, drawFontStreetCity, Brushes.Black, new Point(152, 3), format);

                streetCityString = phoneNumberWalkNote + " - " + websiteWalkNote;
                drawFontStreetCity = new Font("Times New Roman", 12, FontStyle.Regular);
                g.DrawString(streetCityString, drawFontStreetCity, Brushes.Black, new Point(152, 21), format);

                return false;
            }
        }


        /// <summary>
        /// Prints the header without the time, then an appointment reminder using Dutch month and
        /// weekday names, at y 200. appointmentDate is read by position: year at 0 to 3, month at 5
        /// to 6, day at 8 to 9, and "HH:mm" from 11. A shorter or differently ordered text throws
        /// and is logged.
        /// </summary>
        private void printDocument1_PrintAppointment(object sender, System.Drawing.Printing.PrintPageEventArgs e)
        {
            try
            {
                Graphics g = e.Graphics;

                printHeader(g, false);

                string year = appointmentDate.Substring(0, 4);
                string month = appointmentDate.Substring(5, 2);
                string day = appointmentDate.Substring(8, 2);
                string hour = appointmentDate.Substring(11, 5);

                System.Collections.ArrayList maand = new System.Collections.ArrayList();

                maand.Add("Januari");
                maand.Add("Februari");
                maand.Add("Maart");
                maand.Add("April");
                maand.Add("Mei");
                maand.Add("Juni");
                maand.Add("Juli");
                maand.Add("Augustus");
                maand.Add("September");
                maand.Add("Oktober");
                maand.Add("November");
                maand.Add("December");

                DateTime when = new DateTime(Int32.Parse(year), Int32.Parse(month), Int32.Parse(day));

                System.Collections.ArrayList dag = new System.Collections.ArrayList();
                dag.Add("Maandag");
                dag.Add("Dinsdag");
                dag.Add("Woensdag");
                dag.Add("Donderdag");
                dag.Add("Vrijdag");
                dag.Add("Zaterdag");
                dag.Add("Zondag");

                // DayOfWeek counts from Sunday as 0, while the dag list starts with Maandag, so (d
                // + 6) % 7 shifts the index: Monday 1 gives 0 (Maandag) and Sunday 0 gives 6
                // (Zondag). The month number minus one indexes maand.
                string st = "\n________________________________\nAfspraak: " + dag[((int)when.DayOfWeek + 6) % 7] + " " + day + " " + maand[Int32.Parse(month) - 1] + " " + year + "\nOm " + hour + ", graag tot dan!\n________________________________\n\n________________________________\n\n________________________________\n";

                Font drawFont = new Font("Monaco", 11, System.Drawing.FontStyle.Regular);

                // draw string on paper in given position using the declared font setting.
                g.DrawString(st, drawFont, System.Drawing.Brushes.Black, new System.Drawing.Point(0, 200));
            }
            catch (Exception E)
            {
                System.IO.File.AppendAllText("C:\\Talrovo\\System Folder\\crashLog.txt", "printDocument1_PrintAppointment: " + DateTime.Now.ToString() + E.Message + Environment.NewLine);
                using (System.IO.File.AppendText("C:\\Talrovo\\System Folder\\crashLog.txt")) { }
            }
        }


        /// <summary>
        /// Prints the header without the time, then the customer name, the remark's date and the
        /// remark wrapped to about 42 characters. The date is shown as dd/MM/yyyy, taken from the
        /// first ten characters of a yyyy-MM-dd text. All text is centred at x 135, placed lower
        /// when the logo header was drawn.
        /// </summary>
        private void printDocument1_printRemark(object sender, System.Drawing.Printing.PrintPageEventArgs e)
        {
            try
            {

                Graphics g = e.Graphics;

                bool showedHeader = printHeader(g, false);

                string text = "";

                Font drawFont = new Font("Monaco", 11, FontStyle.Regular);
                StringFormat format = new StringFormat();
                format.Alignment = StringAlignment.Center;

                text = "";

                if (showedHeader)
                {
                    g.DrawString(text, drawFont, Brushes.Black, new Point(142, 131), format);
                }
                else
                {
                    g.DrawString(text, drawFont, Brushes.Black, new Point(142, 51), format);
                }

                string year = DateRemark.Substring(0, 4);
                string month = DateRemark.Substring(5, 2);
                string day = DateRemark.Substring(8, 2);

                int x = 42;


                // Words are split on spaces only, so line breaks that printRemark turned into '\n'
                // stay inside a word and still break the printed text. A line is flushed when the
                // next word would take it past 42 characters, and each word carries a trailing
                // space. A first word longer than 42 characters is preceded by an empty line,
                // because the flush happens before anything was collected.
                string[] tokens = remark.Split(' ');
                StringBuilder builder = new StringBuilder();

                string temporaryString = "";

                foreach (string token in tokens)
                {
                    if ((temporaryString + token).Length > x)
                    {
                        builder.AppendLine(temporaryString);
                        temporaryString = "";
                    }

                    temporaryString += string.Format("{0} ", token);
                }

                if (temporaryString.Length > 0)
                    builder.AppendLine(temporaryString);


                text = text + "________________________________\n" + "Klant: " + customerNameRemark + "\n" + "Datum: " + day + "/" + month + "/" + year + "\n________________________________\nKleurformule:\n" + builder + "\n________________________________\n\n________________________________\n\n________________________________\n\n________________________________\n\n________________________________\n";


                if (showedHeader)
                {
                    g.DrawString(text, drawFont, Brushes.Black, new Point(135, 215), format);
                }
                else
                {
                    g.DrawString(text, drawFont, Brushes.Black, new Point(135, 110), format);
                }
            }
            catch (Exception E)
            {
                System.IO.File.AppendAllText("C:\\Talrovo\\System Folder\\crashLog.txt", "printDocument1_printRemark:" + DateTime.Now.ToString() + E.Message + Environment.NewLine);
                using (System.IO.File.AppendText("C:\\Talrovo\\System Folder\\crashLog.txt")) { }
            }

        }


        /// <summary>
        /// Turns the browser's "&lt;br /&gt;" tags into '\n', stores the remark, date and name in
        /// fields, and prints one page through printDocument1_printRemark.
        /// </summary>
        private void printRemark(String remark, String Date, String customerName)
        {

            try
            {
                this.remark = remark.Replace("<br />", "\n");
                this.DateRemark = Date;
                this.customerNameRemark = customerName;

                using (WindowsIdentity.Impersonate(IntPtr.Zero))
                {
                    System.Drawing.Printing.PrintDocument pd = new System.Drawing.Printing.PrintDocument();
                    pd.PrinterSettings.PrinterName = getPrinter();
                    pd.PrintPage += new System.Drawing.Printing.PrintPageEventHandler(this.printDocument1_printRemark);
                    pd.Print();
                }
            }
            catch (Exception EE)
            {
                System.IO.File.AppendAllText("C:\\Talrovo\\System Folder\\crashLog.txt", "printRemark:" + DateTime.Now.ToString() + EE.Message + Environment.NewLine);
                using (System.IO.File.AppendText("C:\\Talrovo\\System Folder\\crashLog.txt")) { }
            }


        }


        /// <summary>
        /// Sends a control string to the receipt printer through RawPrinterHelper. If the printer
        /// name contains the listed substring it sends a fixed byte sequence; otherwise it sends
        /// the single alert character '\a'. A separate send of a single quote follows. Each step
        /// has its own try, so the second runs even if the first fails. getPrinter is queried again
        /// for each send.
        /// </summary>
        private void openCashDrawer()
        {
            try
            {
                string printer = getPrinter();

                if (printer.ToLower().Contains("epson"))
                {

                    RawPrinterHelper.SendStringToPrinter(getPrinter(), Encoding.ASCII.GetString(new byte[] { 27, 0x70, 0x30, 0x37, 0x79 }));
                }
                else
                {
                    RawPrinterHelper.SendStringToPrinter(printer, "\a");
                }
            }
            catch (Exception E)
            {
                System.IO.File.AppendAllText("C:\\Talrovo\\System Folder\\crashLog.txt", "openCashDrawer: " + DateTime.Now.ToString() + E.Message + Environment.NewLine);
                using (System.IO.File.AppendText("C:\\Talrovo\\System Folder\\crashLog.txt")) { }
            }
            try
            {
                string close = "\'";
                RawPrinterHelper.SendStringToPrinter(getPrinter(), close);

            }
            catch (Exception E)
            {
                System.IO.File.AppendAllText("C:\\Talrovo\\System Folder\\crashLog.txt", "openCashDrawer: " + DateTime.Now.ToString() + E.Message + Environment.NewLine);
                using (System.IO.File.AppendText("C:\\Talrovo\\System Folder\\crashLog.txt")) { }
            }
        }

        /// <summary>
        /// Prints a day report computed from the workbook. The scan is the same label walk as
        /// calculateReceivedTodayOffline, but without the early stop at a later date. The totals,
        /// together with the cash figures passed in, go into a text printed through ReceiptPrinter.
        /// </summary>
        private void cashRegisterCheckOffline( string dateToCheck, string omzet, string cash, string bc, string cc, string transfer, string present, string toPay, string werkelijk, string diff, string uitname, string inKassa, string omzetServices, string omzetProducten, string naarBank, string geldinleg, string aantalKlanten, string aantalMannen, string aantalVrouwen, string geldinlegStart)
        {
            try
            {
                double scopedTotaalOmzet = 0;
                double omzetScopedBehandelingen = 0;
                double omzetScopedProducten = 0;
                //afhandeling
                double totaalOmzetScopedCash = 0;
                double totaalOmzetScopedBancontact = 0;
                double totaalOmzetScopedCreditcard = 0;
                double totaalOmzetScopedTransfer = 0;
                double totaalOmzetScopedPresent = 0;
                double totaalOmzetScopedToPay = 0;

                double kassaUitname = 0;

                using (ExcelPackage package = new OfficeOpenXml.ExcelPackage(new FileInfo(@"C:/Talrovo/" + configManager.getConfig("OPTIOSID") + ".xlsx")))
                {



                    ExcelWorksheet worksheet = null;


                    for (int i = 0; i < 2; i++)
                    {
                        if (i == 0)
                        {
                            if (package.Workbook.Worksheets["cash"] == null)
                            {
                                worksheet = package.Workbook.Worksheets.Add("cash");
                            }
                            else
                            {
                                worksheet = package.Workbook.Worksheets["cash"];
                            }

                        }
                        else
                        {
                            if (package.Workbook.Worksheets["andere"] == null)
                            {
                                worksheet = package.Workbook.Worksheets.Add("andere");
                            }
                            else
                            {
                                worksheet = package.Workbook.Worksheets["andere"];
                            }

                        }

                        if (worksheet.Dimension == null) continue;
                        var start = worksheet.Dimension.Start;
                        var end = worksheet.Dimension.End;


                        bool CheckForCustomers = false;
                        bool CheckForTotalBehandelingen = false;
                        bool CheckForTotalProducten = false;

                        // Each sheet is walked column by column, top to bottom, with the same
                        // state flags: a Datum Afgerekend matching the day enables collection, and
                        // the "te goed" row ends it.
                        for (int col = start.Row; col <= end.Column; col++)
                        {
                            for (int row = start.Column; row <= end.Row; row++)
                            {

                                string cellText = worksheet.Cells[row, col].Text;

                                if (cellText.Equals("Datum Afgerekend"))
                                {
                                    string correctDate = worksheet.Cells[row, col + 1].Text;

                                    if (correctDate.Equals(dateToCheck.Substring(6, 4) + "-" + dateToCheck.Substring(3, 2) + "-" + dateToCheck.Substring(0, 2)))
                                    { // correcte datum
                                        CheckForCustomers = true;
                                    }
                                    else
                                    {
                                        CheckForCustomers = false;
                                    }

                                }
                                if (cellText.Equals("Kassa uitname") && worksheet.Cells[row, col + 1].Text.Substring(0, 10).Equals(dateToCheck.Substring(6, 4) + "-" + dateToCheck.Substring(3, 2) + "-" + dateToCheck.Substring(0, 2)))
                                { // correcte datum
                                    // Only commas are replaced here; "-25,00" parses as -25, so
                                    // the withdrawals sum is negative.
                                    string amountUitname = worksheet.Cells[row, col + 2].Text.Replace(',', '.');

                                    if (amountUitname != "-")
                                        kassaUitname += Double.Parse(amountUitname, System.Globalization.CultureInfo.InvariantCulture);

                                }

                                // the discounts (Kortingen) after a sale's last customer end its services and products too
                                if (cellText.Equals("Totaal") || cellText.Equals("Klant") || cellText.Equals("Kortingen"))
                                {
                                    CheckForTotalProducten = false;
                                }

                                if (cellText.Equals("Totaal") || cellText.Equals("Producten") || cellText.Equals("Kortingen"))
                                {
                                    CheckForTotalBehandelingen = false;
                                }

                                if (CheckForCustomers && cellText.Equals("Behandelingen") && (!worksheet.Cells[row + 1, col].Text.Equals("Klant") && !worksheet.Cells[row + 1, col].Text.Equals("Producten") && !worksheet.Cells[row + 1, col].Text.Equals("Totaal")))
                                {
                                    CheckForTotalBehandelingen = true;

                                    row += 1;
                                }

                                if (CheckForCustomers && cellText.Equals("Producten"))
                                {
                                    CheckForTotalProducten = true;
                                    row += 1;
                                }

                                if (CheckForTotalBehandelingen && cellText.Equals("Klant"))
                                {
                                    row += 3;
                                }
                                else
                                {
                                    if (CheckForTotalBehandelingen)
                                    {
                                        // Here ".00" is not stripped; invariant parsing reads
                                        // "15.00" as 15 either way.
                                        string behandelingenAmount = worksheet.Cells[row, col + 1].Text.Replace(',', '.').Replace(" ", "");

                                        omzetScopedBehandelingen += Double.Parse(behandelingenAmount, System.Globalization.CultureInfo.InvariantCulture);
                                    }

                                    if (CheckForTotalProducten)
                                    {
                                        string productenAmount = worksheet.Cells[row, col + 1].Text.Replace(',', '.').Replace(" ", "");

                                        omzetScopedProducten += Double.Parse(productenAmount, System.Globalization.CultureInfo.InvariantCulture);
                                    }

                                    if (CheckForCustomers && cellText.Equals("cash"))
                                    {
                                        string cash1 = worksheet.Cells[row, col + 1].Text.Replace(',', '.').Replace(" ", "");
                                        double cashOmzetScopedSingle = Double.Parse(cash1, System.Globalization.CultureInfo.InvariantCulture);
                                        totaalOmzetScopedCash += cashOmzetScopedSingle;
                                        scopedTotaalOmzet += cashOmzetScopedSingle;
                                    }

                                    if (CheckForCustomers && cellText.Equals("bancontact"))
                                    {
                                        string bancontact1 = worksheet.Cells[row, col + 1].Text.Replace(',', '.').Replace(" ", "");
                                        double bancontactOmzetScopedSingle = Double.Parse(bancontact1, System.Globalization.CultureInfo.InvariantCulture);
                                        totaalOmzetScopedBancontact += bancontactOmzetScopedSingle;
                                        scopedTotaalOmzet += bancontactOmzetScopedSingle;
                                    }

                                    if (CheckForCustomers && cellText.Equals("creditcard"))
                                    {
                                        string creditcard = worksheet.Cells[row, col + 1].Text.Replace(',', '.').Replace(" ", "");
                                        double creditCardOmzetScopedSingle = Double.Parse(creditcard, System.Globalization.CultureInfo.InvariantCulture);
                                        totaalOmzetScopedCreditcard += creditCardOmzetScopedSingle;
                                        scopedTotaalOmzet += creditCardOmzetScopedSingle;
                                    }
                                    if (CheckForCustomers && cellText.Equals("overschrijving"))
                                    {
                                        string overschrijving = worksheet.Cells[row, col + 1].Text.Replace(',', '.').Replace(" ", "");
                                        double overschrijvingSingle = Double.Parse(overschrijving, System.Globalization.CultureInfo.InvariantCulture);
                                        totaalOmzetScopedTransfer += overschrijvingSingle;
                                        scopedTotaalOmzet += overschrijvingSingle;
                                    }
                                    if (CheckForCustomers && cellText.Equals("cadeaubon"))
                                    {
                                        string cadeaubon = worksheet.Cells[row, col + 1].Text.Replace(',', '.').Replace(" ", "");
                                        double presentOmzetScopedSingle = Double.Parse(cadeaubon, System.Globalization.CultureInfo.InvariantCulture);
                                        totaalOmzetScopedPresent += presentOmzetScopedSingle;
                                        scopedTotaalOmzet += presentOmzetScopedSingle;
                                    }
                                    if (CheckForCustomers && cellText.Equals("te goed"))
                                    {
                                        string tg = worksheet.Cells[row, col + 1].Text.Replace(',', '.').Replace(" ", "");
                                        double toPayOmzetScopedSingle = Double.Parse(tg, System.Globalization.CultureInfo.InvariantCulture);
                                        totaalOmzetScopedToPay += toPayOmzetScopedSingle;
                                        scopedTotaalOmzet += toPayOmzetScopedSingle;
                                        CheckForCustomers = false;
                                    }
                                }
                            }
                        }
                    }
                }
                // int.Parse throws on a non-numeric count; the catch then logs the error and
                // nothing is printed.
                string klant = "klant";
                if (int.Parse(aantalKlanten) > 1)
                    klant = "klanten";

                string vrouw = "vrouw";
                if (int.Parse(aantalVrouwen) > 1)
                    vrouw = "vrouwen";

                string man = "man";
                if (int.Parse(aantalMannen) > 1)
                    man = "mannen";

                // Placeholders the browser may send ("", "null", "NaN") are turned into zero
                // amounts before printing.
                if (naarBank == "") naarBank = "0";

                if (geldinlegStart == "null")
                    geldinlegStart = "0.00";

                if (uitname == "NaN")
                    uitname = "0.00";

                if (naarBank == "NaN")
                    naarBank = "0.00";

                if (geldinleg == "NaN")
                    geldinleg = "0.00";


                // Each sum is formatted to two decimals in the current culture and parsed back to
                // decimal, which keeps the two-decimal scale: 15 prints as "15.00" (or "15,00"),
                // not "15". Withdrawals print as the raw negative double, and naarBank gets a "-"
                // prefix.
                string st = "Dagoverzicht " +
                                "\t" + dateToCheck.Substring(0, 10) +
                                "\n________________________________\n" +
                                "Omzet totaal\t" + Convert.ToDecimal(string.Format("{0:0.00}", Convert.ToDecimal(scopedTotaalOmzet))).ToString() + "\tEUR" +
                                "\nOmzet diensten \t" + Convert.ToDecimal(string.Format("{0:0.00}", Convert.ToDecimal(omzetScopedBehandelingen))).ToString() + "\tEUR" +
                                "\nOmzet producten \t" + Convert.ToDecimal(string.Format("{0:0.00}", Convert.ToDecimal(omzetScopedProducten))).ToString() + "\tEUR" +
                                "\n________________________________\n" +
                                "Cash start \t" + geldinlegStart + "\tEUR" +
                                "\nCash ontvangen \t" + Convert.ToDecimal(string.Format("{0:0.00}", Convert.ToDecimal(totaalOmzetScopedCash))).ToString() + "\tEUR" +
                                "\nCash uitname \t" + (kassaUitname) + "\tEUR" +
                                "\nNaar bank \t-" + (naarBank) + "\tEUR" +
                                "\nCash einde \t" + (geldinleg) + "\tEUR" +
                                "\n________________________________\n" +
                                "Bancontact \t" + Convert.ToDecimal(string.Format("{0:0.00}", Convert.ToDecimal(totaalOmzetScopedBancontact))).ToString() + "\tEUR" +
                                "\n________________________________\n" +
                                "Kredietkaart \t" + Convert.ToDecimal(string.Format("{0:0.00}", Convert.ToDecimal(totaalOmzetScopedCreditcard))).ToString() + "\tEUR" +
                                "\n________________________________\n" +
                                "Overschrijving \t" + Convert.ToDecimal(string.Format("{0:0.00}", Convert.ToDecimal(totaalOmzetScopedTransfer))).ToString() + "\tEUR" +
                                "\n________________________________\n" +
                                "Geschenkbon in \t" + Convert.ToDecimal(string.Format("{0:0.00}", Convert.ToDecimal(totaalOmzetScopedPresent))).ToString() + "\tEUR" +
                                "\n________________________________\n" +
                                "Te goed \t\t" + Convert.ToDecimal(string.Format("{0:0.00}", Convert.ToDecimal(totaalOmzetScopedToPay))).ToString() + "\tEUR" +
                                "\n________________________________";

                // The report text is handed to a ReceiptPrinter built for getPrinter's result.
                new ReceiptPrinter(this.getPrinter()).printString(st);
            }
            catch (Exception E)
            {
                System.IO.File.AppendAllText("C:\\Talrovo\\System Folder\\crashLog.txt", "cashRegisterCheckOffline" + DateTime.Now.ToString() + E.Message + Environment.NewLine);
                using (System.IO.File.AppendText("C:\\Talrovo\\System Folder\\crashLog.txt")) { }
            }


        }

        /// <summary>
        /// Records a cash withdrawal as one bordered row on the "cash" sheet: "Kassa uitname", the
        /// current time as yyyy-MM-dd HH:mm:ss, the value with a "-" prefix, the reason and cat.
        /// The report methods find these rows by label and date on whichever sheet they read. Any
        /// failure in the workbook step shows the close-the-spreadsheet message, whatever its
        /// cause.
        /// </summary>
        private void registerReduction(String value, String reason, String cat)
        {
            try
            {
                FileInfo file = new FileInfo(@"C:/Talrovo/" + configManager.getConfig("OPTIOSID") + ".xlsx");

                if (!file.Exists)
                {
                    file = new FileInfo(@"C:/Talrovo/" + configManager.getConfig("OPTIOSID") + ".xlsx");
                }
                else
                {

                }
                //register information in excel
                try
                {
                    using (ExcelPackage package = new OfficeOpenXml.ExcelPackage(file))
                    {

                        ExcelWorksheet worksheet = null;
                        if (package.Workbook.Worksheets["cash"] == null)
                        {
                            worksheet = package.Workbook.Worksheets.Add("cash");
                        }

                        worksheet = package.Workbook.Worksheets["cash"];

                        int range = 1;

                        int rowNumber = range;

                        try
                        {
                            // Two rows below the last used row, or row 1 when the sheet is empty
                            // and Dimension is null.
                            range = worksheet.Dimension.End.Row + 2; //eerste plaats waar nog niks in staat!
                        }
                        catch (Exception ee)
                        {
                            System.IO.File.AppendAllText("C:\\Talrovo\\System Folder\\crashLog.txt", ee.Message + Environment.NewLine);
                            using (System.IO.File.AppendText("C:\\Talrovo\\System Folder\\crashLog.txt")) { }
                        }



                        rowNumber = range;


                        System.Drawing.Color colFromHex = System.Drawing.ColorTranslator.FromHtml("#CCCCCC");

                        worksheet.Cells[range, 1].Style.Font.Bold = true;
                        worksheet.Cells[range, 1].Style.Fill.PatternType = ExcelFillStyle.Solid;
                        worksheet.Cells[range, 1].Style.Fill.BackgroundColor.SetColor(colFromHex);
                        worksheet.Cells[range, 1].Value = "Kassa uitname";

                        DateTime localDate = DateTime.Now;

                        string todayRegister = localDate.ToString("yyyy-MM-dd HH:mm:ss");

                        worksheet.Cells[range, 2].Value = todayRegister;
                        // value is stored as text with a minus sign, so "25,00" becomes "-25,00".
                        // An empty value leaves just "-", which the readers skip.
                        worksheet.Cells[range, 3].Value = "-" + value;

                        worksheet.Cells[range, 4].Value = reason;
                        worksheet.Cells[range, 5].Value = cat;

                        using (ExcelRange rng = worksheet.Cells[rowNumber, 1, range, 5])
                        {
                            rng.Style.Border.BorderAround(ExcelBorderStyle.Medium, Color.Black);
                        }

                        package.Save();
                    }

                }
                catch (Exception Eee) {

                    MessageBox.Show("Gelieve Excel af te sluiten!", "Online synchronisatie", MessageBoxButtons.OK, MessageBoxIcon.None, MessageBoxDefaultButton.Button1, (MessageBoxOptions)262144);


                }
                }
            catch (Exception E)
            {
                System.IO.File.AppendAllText("C:\\Talrovo\\System Folder\\crashLog.txt", "registerReduction: " + DateTime.Now.ToString() + E.Message + Environment.NewLine);
                using (System.IO.File.AppendText("C:\\Talrovo\\System Folder\\crashLog.txt")) { }
            }

        }


            /// <summary>
            /// Forgets the pending caller number and tells the browser to clear its display.
            /// </summary>
            private void resetCallerId()
            {
            try
            {
                customerPhone = "";

                session.Send("resetCallerId:");
            }
            catch(Exception E)
            {
                System.IO.File.AppendAllText("C:\\Talrovo\\System Folder\\crashLog.txt", "resetCallerId: " + DateTime.Now.ToString() + E.Message + Environment.NewLine);
                using (System.IO.File.AppendText("C:\\Talrovo\\System Folder\\crashLog.txt")) { }
            }

        }

        /// <summary>
        /// Prints a day report from amounts computed by the browser rather than from the workbook.
        /// reductions is a comma-separated list of "label:amount" entries, each printed as its own
        /// line after the cash received. Empty entries are skipped, and an entry without ':'
        /// throws. With no try block here, exceptions reach the general catch of
        /// appServer_NewMessageReceived.
        /// </summary>
        private void checkCashDrawerAmount(String date, String omzet, String cash, String bc, String cc, String transfer, String present, String toPay, String werkelijk, String diff, String uitname, String inKassa, String omzetServices, String omzetProducten, String naarBank, String geldinleg, String aantalKlanten, String aantalMannen, String aantalVrouwen, string geldinlegStart, string reductions)
        {


            string[] reductionsArray = reductions.Split(',');

            // Parsed with the invariant '.' decimal point and printed as the cash end figure in
            // the current culture's default format.
            double werkelijkDouble = Double.Parse(inKassa, System.Globalization.CultureInfo.InvariantCulture);

            string klant = "klant";

            if (int.Parse(aantalKlanten) > 1)
                klant = "klanten";

            string vrouw = "vrouw";

            if (int.Parse(aantalVrouwen) > 1)
                vrouw = "vrouwen";

            string man = "man";

            if (int.Parse(aantalMannen) > 1)
                man = "mannen";

            if (naarBank == "") naarBank = "0";

            string st = "Dagoverzicht " +
                                "\t" + date.Substring(0, 10) +
                                "\n________________________________\n" +
                                "Omzet totaal\t" + omzet + "\tEUR" +
                                "\nOmzet diensten \t" + omzetServices + "\tEUR" +
                                "\nOmzet producten \t" + omzetProducten + "\tEUR" +
                                "\n________________________________\n" +
                                "Cash start \t" + geldinlegStart + "\tEUR" +
                                "\nCash ontvangen \t" + cash + "\tEUR";


            foreach (string reduction in reductionsArray)
            {
                if (reduction == "")
                    continue;
                string[] redArray = reduction.Split(':');
                // Only the first two ':' parts are used: "Bank:50.00" prints a "Bank" line with
                // 50.00 EUR.
                st = st + "\n" + redArray[0] + "\t" + redArray[1] + "\tEUR";
            }




            st = st + "\nCash einde \t" + werkelijkDouble + "\tEUR" +
                                "\n________________________________\n" +
                                "Bancontact \t" + bc + "\tEUR" +
                                "\n________________________________\n" +
                                "Kredietkaart \t" + cc + "\tEUR" +
                                "\n________________________________\n" +
                                "Overschrijving \t" + transfer + "\tEUR" +
                                "\n________________________________\n" +
                                "Geschenkbon in \t" + present + "\tEUR" +
                                "\n________________________________\n" +
                                "Te goed \t\t" + toPay + "\tEUR" +
                                "\n________________________________";

            new ReceiptPrinter(this.getPrinter()).printString(st);
        }

        /// <summary>
        /// Session that sent the most recent message. Asynchronous replies (caller ID, barcode,
        /// sale results, upload completion) go to it. It stays null until the first message
        /// arrives.
        /// </summary>
        private WebSocketSession session;

        /// <summary>
        /// Config store created first in the constructor. Most methods read keys through it, while
        /// register and setOnline read OPTIOSID through a fresh instance.
        /// </summary>
        private ConfigManager configManager;

        /// <summary>
        /// eID engine, created anew for each readeID: request and disposed after the read.
        /// </summary>
        private Manager engine;

        /// <summary>
        /// Handles each WebSocket text message. The sender becomes the session for all later
        /// replies. The message is then tested against every command prefix in turn with
        /// case-sensitive Contains, so branches are not exclusive and a prefix anywhere in the text
        /// triggers its branch. No prefix contains another: "cashRegisterCheckOffline:" does not
        /// contain "cashRegisterCheck:". Arguments are indexed without length checks, so too few
        /// fields throw into the general catch.
        /// </summary>
        private void appServer_NewMessageReceived(WebSocketSession session, string message)
        {
            try
            {
                this.session = session;


                try
                {
                    // The scanner port is opened on the first message so barcode events always
                    // have a session. Open errors are ignored; the port then stays closed and
                    // opening is tried again on the next message.
                    if (_serialPort != null)
                    {
                        if (!_serialPort.IsOpen)
                        {
                            string comBarcodeScanner = getBarcodeCom();
                            _serialPort.Handshake = System.IO.Ports.Handshake.None;
                            _serialPort.DataReceived += new System.IO.Ports.SerialDataReceivedEventHandler(sp_DataReceived_barcode);
                            _serialPort.ReadTimeout = 500;
                            _serialPort.WriteTimeout = 500;
                            _serialPort.Open();
                        }
                    }
                }
                catch (Exception predefined)
                {

                }


                // A JSON message carrying data.lines is printed as a receipt. The message still
                // goes on through the prefix checks below.
                if (IsJson(message))
                {
                    JObject json = Newtonsoft.Json.Linq.JObject.Parse(message);
                    this.printReceipt(json["data"]["lines"]);

                }

                // the id names the register file and goes on the browser's command line: letters and digits only
                if (message.Contains("finishInstall:") && message.Replace("finishInstall:", "").All(char.IsLetterOrDigit))
                {
                    string installId = message.Replace("finishInstall:", "");
                    configManager.setConfig("OPTIOSID", installId);
                    // The field is updated too, so later uploads use the new id without a restart;
                    // the browser then opens the admin panel for it.
                    OPTIOSID = installId;
                    configManager.setConfig("newInstallation", "false");

                    System.Diagnostics.Process.Start("chrome.exe", configManager.getConfig("serverUrl") + "admin/adminpanel.php?talrovo_id=" + configManager.getConfig("OPTIOSID"));
                }

                // The acknowledgement is sent before writing, so the browser gets it even when the
                // workbook write fails. Seventeen backslash-separated fields are passed to
                // register in its parameter order.
                if (message.Contains("register:"))
                {
                    session.Send("setAppointmentRegistred");

                    message = message.Replace("register:", "");

                    var allVariables = message.Split('\\');

                    this.register(allVariables[0], allVariables[1], allVariables[2], allVariables[3], allVariables[4], allVariables[5], allVariables[6], allVariables[7], allVariables[8], allVariables[9], allVariables[10], allVariables[11], allVariables[12], allVariables[13], allVariables[14], allVariables[15], allVariables[16]);
                }


                // Replies "setOffline" only when OnlineMode is exactly "0"; any other stored value
                // reports online.
                if (message.Contains("isoffline:"))
                {
                    if (configManager.getConfig("OnlineMode").Equals("0"))
                        session.Send("setOffline");
                    else
                        session.Send("setOnline");
                }



                // Only the first six results are sent, backslash-separated. Null entries after a
                // failed calculation become empty fields.
                if (message.Contains("calcRegisterOffline:")) // overzicht
                {
                    message = message.Replace("calcRegisterOffline:", "");

                    string[] allResults = calculateReceivedTodayOffline(message);

                    session.Send("offlineResults:" + allResults[0] + @"\" + allResults[1] + @"\" + allResults[2] + @"\" + allResults[3] + @"\" + allResults[4] + @"\" + allResults[5]);                    
                }

                if (message.Contains("startTerminal:"))
                {
                    message = message.Replace("startTerminal:", "");

                    // An empty result means either the asynchronous terminal path is in use, whose
                    // OnSaleResult sends its own terminalResult:, or the direct path ended without
                    // a code. Only a non-empty code is logged and sent here.
                    string terminalResult = this.startTerminal(message);

                    if (terminalResult != "")
                    {
                        System.IO.File.AppendAllText("C:\\Talrovo\\System Folder\\terminal.txt", DateTime.Now.ToString() + ": terminalResult:" + terminalResult + Environment.NewLine);
                        using (System.IO.File.AppendText("C:\\Talrovo\\System Folder\\terminal.txt")) { }
                        session.Send("terminalResult:" + terminalResult);
                    }
                }

                // Reports connected while a terminal object exists. Otherwise, unless
                // disableTerminal is "true", it reports connected when an adapter port is detected
                // or COMPORT parses as a number. The port is not opened or tested here.
                if (message.Contains("isTerminalConnected:"))
                {
                    bool error = false;

                    if(this.terminal != null)
                    {
                        session.Send("terminalConnected:");
                    }
                    else if (configManager.getConfig("disableTerminal") == "true")
                    {

                        error = true;
                        session.Send("terminalDisconnected:");
                    }
                    else
                    {
                        string comPortS = getPaymentTerminalPort().Replace("COM", "");

                        int comPort = 0;

                        if (comPortS != "") { comPort = int.Parse(comPortS); error = false; }
                        else
                        {
                            try
                            {
                                comPort = int.Parse(configManager.getConfig("COMPORT"));
                            }
                            catch (Exception EC)
                            {
                                error = true;
                            }
                        }



                        if (!error)
                        {
                            session.Send("terminalConnected:");
                        }
                        else
                        {
                            session.Send("terminalDisconnected:");
                        }
                    }
                }

                if (message.Contains("syncOnline:"))
                {
                    // setOnline may show a message box, which holds this handler until it is
                    // closed.
                    this.setOnline();
                }

                if (message.Contains("putOffline:"))
                {
                    // Only the flag changes; register keeps writing to the workbook in either
                    // mode.
                    configManager.setConfig("OnlineMode", "0");
                }

                // Twenty-four backslash-separated fields map to printTicket's parameters in order,
                // and vat_rate_services is always "0".
                if (message.Contains("printTicket:"))
                {
                    var allVariables = message.Replace("printTicket:", "").Split('\\');

                    this.printTicket(allVariables[0], allVariables[1], allVariables[2], allVariables[3], allVariables[4], allVariables[5], allVariables[6], allVariables[7], allVariables[8], allVariables[9], allVariables[10], allVariables[11], allVariables[12], allVariables[13], allVariables[14], allVariables[15], allVariables[16], allVariables[17], allVariables[18], allVariables[19], allVariables[20], allVariables[21], allVariables[22], allVariables[23], "0");
                }

                // Three fields: remark, date and customer name.
                if (message.Contains("printRemark:"))
                {
                    var remarks = message.Replace("printRemark:", "").Split('\\');


                    this.printRemark(remarks[0], remarks[1], remarks[2]);
                }

                // Six fields: date, street, postcode, city, phone number and website.
                if (message.Contains("printAppointmentDate:"))
                {
                    var allVariables = message.Replace("printAppointmentDate:", "").Split('\\');

                    this.printAppointmentDate(allVariables[0], allVariables[1], allVariables[2], allVariables[3], allVariables[4], allVariables[5]);
                }





                if (message.Contains("openCashDrawer:"))
                {
                    this.openCashDrawer();
                }

                // Twenty fields in cashRegisterCheckOffline's parameter order; the first is the
                // day as dd/MM/yyyy.
                if (message.Contains("cashRegisterCheckOffline:"))
                {
                    var allVariables = message.Replace("cashRegisterCheckOffline:", "").Split('\\');

                    this.cashRegisterCheckOffline(allVariables[0], allVariables[1], allVariables[2], allVariables[3], allVariables[4], allVariables[5], allVariables[6], allVariables[7], allVariables[8], allVariables[9], allVariables[10], allVariables[11], allVariables[12], allVariables[13], allVariables[14], allVariables[15], allVariables[16], allVariables[17], allVariables[18], allVariables[19]);
                }

                // Twenty-one fields; the last one is the "label:amount" reductions list.
                if (message.Contains("cashRegisterCheck:"))
                {
                    var allVariables = message.Replace("cashRegisterCheck:", "").Split('\\');

                    this.checkCashDrawerAmount(allVariables[0], allVariables[1], allVariables[2], allVariables[3], allVariables[4], allVariables[5], allVariables[6], allVariables[7], allVariables[8], allVariables[9], allVariables[10], allVariables[11], allVariables[12], allVariables[13], allVariables[14], allVariables[15], allVariables[16], allVariables[17], allVariables[18], allVariables[19], allVariables[20]);
                }

                // Reads the inserted eID card. Name, address, birth date, gender and card number
                // are appended to eidLog.txt and sent back as "eID:" followed by eight
                // backslash-separated fields. The card photo is saved under Photos as
                // <cardNumber>.jpg and uploaded. When the card gives no identity or address, a
                // message box says so and the fields go out empty. When the read throws, the reply
                // is "eID:" alone.
                if (message.Contains("readeID:"))
                {


                    string eIDStr = "";
                    try
                    {

                        engine = new Manager();


                        engine.Active = true;
                        engine.CardInserted += engine_CardInserted;
                        engine.CardRemoved += engine_CardRemoved;


                        string wonen = "";
                        string number = "";
                        string address = "";
                        string birthDay = "";
                        string cardNumber = "";
                        string city = "";
                        string firstName = "";
                        string lastName = "";
                        string cardMunicipality = "";
                        string gender = "";
                        string zipCode = "";




                        CardReader cardReader = engine.GetReader();


                        Card card = engine.GetReader().GetCard(true);
                        Identity identity = card.ReadIdentity();
                        Address cardAddress = card.ReadAddress();
                        if (identity != null && cardAddress != null)
                        {
                            wonen = cardAddress.Street;

                            wonen = wonen.Trim();

                            // Searches backwards for the last space to split the house number from
                            // the street: "Kerkstraat 12" gives number "12" and address
                            // "Kerkstraat", and a leading '/' on the number is removed. When there
                            // is no space past index 1, the whole text is kept as the address.
                            int i = wonen.Length - 1;
                            while (i > 0)
                            {
                                if (wonen[i] == ' ')
                                {
                                    break;
                                }
                                i--;
                            }

                            if (i > 1)
                            {
                                number = wonen.Substring(i + 1, (wonen.Length - i) - 1);

                                if (number[0] == '/') number = number.Substring(1);

                                address = wonen.Substring(0, i);
                            }
                            else
                            {
                                address = wonen;
                            }


                            birthDay = identity.BirthDate.ToShortDateString();


                            // The card number also names the saved photo file.
                            cardNumber = CardNumber.ToString(identity.CardNumber);

                            city = cardAddress.Municipality;
                            // Only the first of the given first names is kept.
                            firstName = identity.FirstName1.Split(' ')[0];
                            lastName = identity.Surname;
                            cardMunicipality = identity.Municipality;


                            // Any value other than Female is reported as "M".
                            if (identity.Sex == Gender.Female)
                                gender = "F";
                            else
                                gender = "M";

                            zipCode = cardAddress.Zip;

                            Image photo = card.ReadPhoto();
                            // A missing photo only shows a message; the other fields are still
                            // returned.
                            if (photo != null)
                            {
                                Bitmap canvas = new Bitmap(photo);
                                Graphics g = Graphics.FromImage(canvas);
                                Pen pen = new Pen(System.Drawing.Color.Red);
                                pen.Width = 5.0F;

                                // The Photos folder is created on first use.
                                if (!System.IO.Directory.Exists(@"C:\Talrovo\Photos\"))
                                {
                                    System.IO.Directory.CreateDirectory(@"C:\Talrovo\Photos\");
                                }

                                canvas.Save(@"C:\Talrovo\Photos\" + cardNumber + ".jpg", System.Drawing.Imaging.ImageFormat.Jpeg);

                                if (File.Exists(@"C:\\Talrovo\\Photos\\" + cardNumber + ".jpg"))
                                {
                                    try
                                    {

                                        WebClient cl = new WebClient();
                                        Uri uri = new Uri("https://api.salon.example/api/anonymous/customers/upload-avatar?talrovo_id=" + configManager.getConfig("OPTIOSID"));
                                        // The upload starts asynchronously and its outcome is not
                                        // awaited or checked; only errors raised while starting it
                                        // are logged.
                                        cl.UploadFileAsync(uri, @"C:\\Talrovo\\Photos\\" + cardNumber + ".jpg");
                                    }
                                    catch (Exception EE)
                                    {
                                        System.IO.File.AppendAllText("C:\\Talrovo\\System Folder\\crashLog.txt", "uploadEIDPhoto1:" + DateTime.Now.ToString() + EE.Message + Environment.NewLine);
                                        using (System.IO.File.AppendText("C:\\Talrovo\\System Folder\\crashLog.txt")) { }
                                    }
                                }


                            }
                            else
                                MessageBox.Show("Ik kan de foto van de identiteitskaart niet inlezen.",
                                                    "",
                                                    System.Windows.Forms.MessageBoxButtons.OK,
                                                    System.Windows.Forms.MessageBoxIcon.None,
                                                    System.Windows.Forms.MessageBoxDefaultButton.Button1,
                                                    (MessageBoxOptions)262144);
                        }
                        else
                            System.Windows.Forms.MessageBox.Show("Ik kan de identiteitskaart niet lezen, sorry.",
                                                "",
                                                System.Windows.Forms.MessageBoxButtons.OK,
                                                System.Windows.Forms.MessageBoxIcon.None,
                                                System.Windows.Forms.MessageBoxDefaultButton.Button1,
                                                (MessageBoxOptions)262144);
                        // The engine is deactivated and disposed after each read, so every
                        // readeID: request starts a fresh one; the catch below does the same on
                        // failure.
                        engine.Active = false;

                        engine.Dispose();

                        using (StreamWriter sw = File.AppendText("C:\\Talrovo\\System Folder\\eidLog.txt"))
                        {
                            
                            sw.WriteLine(lastName + "\t" + firstName + "\t" + wonen + "\t" + zipCode + "\t" + cardMunicipality + "\t" + birthDay + "\t" + gender + "\t" + cardNumber);
                        }

                        // Reply layout: surname, first name, full street text, postcode, card
                        // municipality, birth date, gender, card number.
                        eIDStr = lastName + @"\" + firstName + @"\" + wonen + @"\" + zipCode + @"\" + cardMunicipality + @"\" + birthDay + @"\" + gender + @"\" + cardNumber;
                    }
                    catch (Exception EE)
                    {
                        System.IO.File.AppendAllText("C:\\Talrovo\\System Folder\\crashLog.txt", "uploadEIDPhoto2:" + DateTime.Now.ToString() + EE.Message + Environment.NewLine);
                        using (System.IO.File.AppendText("C:\\Talrovo\\System Folder\\crashLog.txt")) { }
                        // a card that could not be read leaves no engine active
                        if (engine != null)
                        {
                            engine.Active = false;
                            engine.Dispose();
                        }
                    }



                    session.Send("eID:" + eIDStr);
                }

                // Three fields: value, reason and cat. "registerReducted:" is sent after the write
                // attempt whether or not it succeeded, since registerReduction handles its own
                // errors.
                if (message.Contains("registerReduction:"))
                {
                    var allVariables = message.Replace("registerReduction:", "").Split('\\');

                    this.registerReduction(allVariables[0], allVariables[1], allVariables[2]);
                    session.Send("registerReducted:");
                }

                // Replies with the last caller number, or an empty value when none is pending.
                if (message.Contains("getCallerId:"))
                {
                    this.session.Send("setCallerId:" + customerPhone);
                }

                if(message.Contains("resetCallerId:"))
                {
                    resetCallerId();
                }

                // Replies with the per-ta_id totals string built by calcStarEmployee.
                if (message.Contains("calcStarEmployee:"))
                {
                    string starEmployee = calcStarEmployee();

                    session.Send("starEmployee:" + starEmployee);
                }



            }
            catch (Exception EE)
            {
                System.IO.File.AppendAllText("C:\\Talrovo\\System Folder\\crashLog.txt", "General socket: " + DateTime.Now.ToString() + EE.Message + Environment.NewLine);
                using (System.IO.File.AppendText("C:\\Talrovo\\System Folder\\crashLog.txt")) { }
            }
        }


        /// <summary>
        /// Builds the receipt text from the JSON lines and prints it through printReceipt_print. A
        /// line containing "%s" becomes the text before and after the marker, padded with spaces to
        /// 40 characters; "%b" does the same with dashes. "Total%s12.50" gives "Total", 30 spaces
        /// and "12.50". Other lines are wrapped at 40 by WordWrap. A null lines token prints
        /// nothing.
        /// </summary>
        private void printReceipt(JToken lines)
        {
            ticket = "";
            if (lines != null)
            {
                foreach (JToken line in lines)
                {
                    string text = (string)line;
                    string newText = "";

                    bool printSplitted = false;

                    if(text.Contains("%s"))
                    {
                        int pos = text.IndexOf("%s");

                        string before = text.Substring(0, pos);
                        newText += before;

                        string after = text.Substring(pos + 2, text.Length - (pos + 2));

                        // When the text before and after the marker already fills 40 or more
                        // characters, no padding is added and the two parts touch.
                        for (int i = 0; i < 40 - before.Length - after.Length; i++) { newText += " "; }
                        newText += after;

                        printSplitted = true;
                    }

                    if (text.Contains("%b"))
                    {
                        int pos = text.IndexOf("%b");

                        string before = text.Substring(0, pos);
                        newText += before;

                        string after = text.Substring(pos + 2, text.Length - (pos + 2));

                        for (int i = 0; i < 40 - before.Length - after.Length; i++) { newText += "-"; }
                        newText += after;

                        printSplitted = true;
                    }

                    if (!printSplitted)
                    {
                        int width = 40;

                        ticket += WordWrap(text, width);
                    }
                    else
                    {
                        ticket = ticket + newText + "\n";
                    }

                    System.Console.Write(ticket);
                }

                System.Console.Write(ticket);

                using (WindowsIdentity.Impersonate(IntPtr.Zero))
                {
                    System.Drawing.Printing.PrintDocument pd = new System.Drawing.Printing.PrintDocument();
                    pd.PrinterSettings.PrinterName = getPrinter();
                    pd.PrintPage += new System.Drawing.Printing.PrintPageEventHandler(this.printReceipt_print);
                    pd.Print();
                }

            }
        }

        private void printReceipt_print(object sender, System.Drawing.Printing.PrintPageEventArgs e)
        {
            Graphics g = e.Graphics;

            // The whole ticket is drawn as one block from y 125 in a fixed-width font, which keeps
            // the 40-column padding aligned.
            Font drawFont = new Font("Consolas", 9, FontStyle.Regular);
            g.DrawString(ticket, drawFont, Brushes.Black, new Point(0, 125));
        }

        /// <summary>
        /// Totals today's Behandelingen and Producten prices per ta_id, the value register writes
        /// into column 7 of every item row. Today is formatted as dd/MM/yyyy in the invariant
        /// culture and rearranged to the yyyy-MM-dd text of Datum Afgerekend. The walk matches the
        /// day reports. The result has one entry for each id with Behandelingen sales; ids with
        /// only product sales do not appear. A failed scan gives an empty string.
        /// </summary>
        private String calcStarEmployee()
        {
            string beginDate = DateTime.Now.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);

            Dictionary<int, double> OMZETDICT = new Dictionary<int, double>();
            Dictionary<int, double> PRODUCTENDICT = new Dictionary<int, double>();

            // 1023@131@1538;1027@127@0;
            string result = "";

            try
            {
                using (ExcelPackage package = new OfficeOpenXml.ExcelPackage(new FileInfo(@"C:/Talrovo/" + configManager.getConfig("OPTIOSID") + ".xlsx")))
                {

                    ExcelWorksheet worksheet = null;

                    for (int i = 0; i < 2; i++)
                    {
                        if (i == 0)
                        {
                            if (package.Workbook.Worksheets["cash"] == null)
                            {
                                worksheet = package.Workbook.Worksheets.Add("cash");
                            }
                            else
                            {
                                worksheet = package.Workbook.Worksheets["cash"];
                            }

                        }
                        else
                        {
                            if (package.Workbook.Worksheets["andere"] == null)
                            {
                                worksheet = package.Workbook.Worksheets.Add("andere");
                            }
                            else
                            {
                                worksheet = package.Workbook.Worksheets["andere"];
                            }

                        }


                        if (worksheet.Dimension == null) continue;
                        var start = worksheet.Dimension.Start;
                        var end = worksheet.Dimension.End;
                        bool CheckForCustomers = false;
                        bool CheckForTotalBehandelingen = false;
                        bool CheckForTotalProducten = false;


                        for (int col = start.Row; col <= end.Column; col++)
                        {
                            for (int row = start.Column; row <= end.Row; row++)
                            {

                                string cellText = worksheet.Cells[row, col].Text;

                                if (cellText.Equals("Datum Afgerekend"))
                                {
                                    string correctDate = worksheet.Cells[row, col + 1].Text;

                                    if (correctDate.Equals(beginDate.Substring(6, 4) + "-" + beginDate.Substring(3, 2) + "-" + beginDate.Substring(0, 2)))
                                    { // correcte datum
                                        CheckForCustomers = true;
                                    }
                                    else
                                    {
                                        CheckForCustomers = false;
                                    }

                                }

                                // the discounts (Kortingen) after a sale's last customer end its services and products too
                                if (cellText.Equals("Totaal") || cellText.Equals("Klant") || cellText.Equals("Kortingen"))
                                {
                                    CheckForTotalProducten = false;
                                }

                                if (cellText.Equals("Totaal") || cellText.Equals("Producten") || cellText.Equals("Kortingen"))
                                {
                                    CheckForTotalBehandelingen = false;
                                }

                                if (CheckForCustomers && cellText.Equals("Behandelingen") && (!worksheet.Cells[row + 1, col].Text.Equals("Klant") && !worksheet.Cells[row + 1, col].Text.Equals("Producten") && !worksheet.Cells[row + 1, col].Text.Equals("Totaal")))
                                {
                                    CheckForTotalBehandelingen = true;

                                    row += 1;
                                }

                                if (CheckForCustomers && cellText.Equals("Producten"))
                                {
                                    CheckForTotalProducten = true;
                                    row += 1;
                                }

                                if (CheckForTotalBehandelingen && cellText.Equals("Klant"))
                                {
                                    row += 3;
                                }
                                else
                                {
                                    if (CheckForTotalBehandelingen)
                                    {
                                        string behandelingenAmount = worksheet.Cells[row, col + 1].Text.Replace(',', '.');

                                        double omzetBedrag = Double.Parse(behandelingenAmount, System.Globalization.CultureInfo.InvariantCulture);

                                        int TA_ID = -1;

                                        // Rows with an empty column 7 are left out of the per-id
                                        // totals; a non-numeric value throws and ends the
                                        // calculation.
                                        if (worksheet.Cells[row, 7].Text != "")
                                        {
                                            TA_ID = int.Parse(worksheet.Cells[row, 7].Text);
                                            if (!System.Linq.Enumerable.Contains(OMZETDICT.Keys, TA_ID))
                                            {
                                                OMZETDICT.Add(TA_ID, omzetBedrag);
                                            }
                                            else
                                            {
                                                OMZETDICT[TA_ID] = OMZETDICT[TA_ID] + omzetBedrag;
                                            }
                                        }
                                    }

                                    if (CheckForTotalProducten)
                                    {
                                        string productenAmount = worksheet.Cells[row, col + 1].Text.Replace(',', '.');

                                        double productenBedrag = Double.Parse(productenAmount, System.Globalization.CultureInfo.InvariantCulture);

                                        int TA_ID = -1;

                                        if (worksheet.Cells[row, 7].Text != "")
                                        {
                                            TA_ID = int.Parse(worksheet.Cells[row, 7].Text);
                                            if (!System.Linq.Enumerable.Contains(PRODUCTENDICT.Keys, TA_ID))
                                            {
                                                PRODUCTENDICT.Add(TA_ID, productenBedrag);
                                            }
                                            else
                                            {
                                                PRODUCTENDICT[TA_ID] = PRODUCTENDICT[TA_ID] + productenBedrag;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                foreach (int key in OMZETDICT.Keys)
                {
                    double omzetBedrag = 0;
                    double productenBedrag = 0;
                    if (System.Linq.Enumerable.Contains(OMZETDICT.Keys, key))
                    {
                        omzetBedrag = OMZETDICT[key];
                    }
                    if (System.Linq.Enumerable.Contains(PRODUCTENDICT.Keys, key))
                    {
                        productenBedrag = PRODUCTENDICT[key];
                    }
                    // Amounts are appended in the current culture's default double format, so
                    // 131.5 may read "131,5".
                    result += key + "@" + omzetBedrag + "@" + productenBedrag + ";";
                }
            }
            catch (Exception Ed)
            {
                System.IO.File.AppendAllText("C:\\Talrovo\\System Folder\\crashLog.txt", "calcStarEmployee" + DateTime.Now.ToString() + Ed.Message + Environment.NewLine);
                using (System.IO.File.AppendText("C:\\Talrovo\\System Folder\\crashLog.txt")) { }
            }

            return result;
        }

        #region yomani

        /// <summary>
        /// Card event handlers attached in readeID:; they take no action.
        /// </summary>
        private void engine_CardRemoved(object sender, CardEventArgs e)
        {
        }

        private void engine_CardInserted(object sender, CardEventArgs e)
        {
        }

        /// <summary>
        /// Service callbacks required by the listener interfaces. Among these callbacks, only
        /// OnTerminalConnect and OnSaleResult act.
        /// </summary>
        public void OnServiceError()
        {
        }

        public void OnServiceStart()
        {
        }

        public void OnServiceStop()
        {
        }

        /// <summary>
        /// Stores the terminal reported by the service. startTerminal and isTerminalConnected:
        /// treat a non-null terminal as connected.
        /// </summary>
        public void OnTerminalConnect(Terminal terminal)
        {
            this.terminal = terminal;
        }

        /// <summary>
        /// A disconnect leaves terminal set. startTerminal checks connected() before each sale and
        /// restarts the service when it returns false.
        /// </summary>
        public void OnTerminalDisconnect(Terminal terminal)
        { }

        /// <summary>
        /// Sends the outcome of an asynchronous sale to the last session and logs it to
        /// terminal.txt. Any error code other than NONE sends "A". Otherwise the trimmed,
        /// lower-cased card brand name picks the first card code for the listed brand names and
        /// "CREDITCARD" for all others. These are the codes CreditCardReader returns, so the
        /// browser handles both paths alike.
        /// </summary>
        public void OnSaleResult(SaleResult result)
        {
            if (result.error() != null && result.error().code() != ErrorCode.NONE)
            {

                System.IO.File.AppendAllText("C:\\Talrovo\\System Folder\\terminal.txt", DateTime.Now.ToString() + "terminalResult:A" + Environment.NewLine);
                using (System.IO.File.AppendText("C:\\Talrovo\\System Folder\\terminal.txt")) { }
                session.Send("terminalResult:A");
            }
            else
            {
                System.IO.File.AppendAllText("C:\\Talrovo\\System Folder\\terminal.txt", DateTime.Now.ToString() + "type: " + result.cardBrandName() + Environment.NewLine);
                using (System.IO.File.AppendText("C:\\Talrovo\\System Folder\\terminal.txt")) { }

                if (result.cardBrandName().ToLower().Trim().Equals("bancontact/mca") || result.cardBrandName().ToLower().Trim().Equals("bancontact") || result.cardBrandName().Trim().ToLower().Contains("maestro"))
                {

                    System.IO.File.AppendAllText("C:\\Talrovo\\System Folder\\terminal.txt", DateTime.Now.ToString() + "terminalResult:BANCONTACT" + Environment.NewLine);
                    using (System.IO.File.AppendText("C:\\Talrovo\\System Folder\\terminal.txt")) { }
                    session.Send("terminalResult:BANCONTACT");
                }
                else
                {
                    System.IO.File.AppendAllText("C:\\Talrovo\\System Folder\\terminal.txt", DateTime.Now.ToString() + "terminalResult:CREDITCARD" + Environment.NewLine);
                    using (System.IO.File.AppendText("C:\\Talrovo\\System Folder\\terminal.txt")) { }
                    session.Send("terminalResult:CREDITCARD");
                }
            }
        }
        #endregion

        private void button1_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Terminal events are ignored.
        /// </summary>
        public void OnTerminalEvent(TerminalEvent terminalEvent)
        {
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(9F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(317, 319);
            this.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.Name = "Talrovo";
            this.Text = "Talrovo";
            this.ResumeLayout(false);

        }

        #endregion
    }
}
