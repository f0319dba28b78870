/*
 * Builds a diagnostic report as a WPF FlowDocument in Doc and offers printing, saving to XPS and
 * checklists. Refresh starts a BackgroundWorker that gathers host data into ciData off the UI
 * thread, then queues FinalRefresh on the dispatcher to rebuild Doc. FinalRefresh writes a header,
 * the ROV details or a no-ROV notice, expected USB devices, computer info and assemblies. Report
 * sections go through AddSection and AddLine, where BadLineLatch tints a section red once any line
 * in it is bad, and currentSection groups sections behind page breaks. refreshDone stops a second
 * refresh from starting while one is running, and Update refreshes only when the connection state
 * has changed.
 */
using System;
using System.IO.Ports;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Xps;
using System.Windows.Xps.Packaging;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using System.Printing;
using System.IO;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Diagnostics;
using System.Xml;
using System.Threading;
using System.ComponentModel;
using System.IO.Packaging;

using SolviVia;
using SolviVia.UI;

namespace ixriTo.Diagnostics
{
    /// <summary>
    /// Interaction logic for Maintenance.xaml
    /// </summary>
    public partial class Maintenance : Window
    {
        /// <summary>
        /// Last connection state seen by the constructor or Update; Update refreshes only when the
        /// current state differs from it.
        /// </summary>
        private bool ROVConnected;
        /// <summary>
        /// Starts true so the constructor's first Refresh call runs; false while a worker or its
        /// FinalRefresh is still pending.
        /// </summary>
        private bool refreshDone = true;
        private BackgroundWorker bw;

        public SolviVia.ROV ROV { get; set; }

        /// <summary>
        /// FontSizeGood and FontSizeBad are what AddLine uses; ResetFontSize copies FontSizeSmall
        /// and FontSizeLarge back into them after a section changes them.
        /// </summary>
        private double FontSizeSmall = 10;
        private double FontSizeNormal = 12;
        private double FontSizeLarge = 14;

        private double FontSizeGood = 10;
        private double FontSizeBad = 14;

        /// <summary>
        /// Holds everything CreateComputerInfo collects on the worker thread, so FinalRefresh can
        /// build the document on the UI thread without calling the diagnostics again.
        /// </summary>
        class ComputerInfoData
        {
            public string ResourceString;
            public List<USBDiagnostics.DeviceStatus> CommDeviceList;
            public List<USBDiagnostics.DeviceStatus> VideoCaptureDeviceList;
            public List<USBDiagnostics.DeviceStatus> HIDDeviceList;
            public string IPConfigStr;
        }
        private ComputerInfoData ciData = new ComputerInfoData();

        /// <summary>
        /// ROV must be non-null because IsConnected is read at once, and InitializeComponent must
        /// come before Refresh, which touches waitIcon and later Doc.
        /// </summary>
        public Maintenance( ROV _ROV)
        {
            ROV = _ROV;

            InitializeComponent();

            ROVConnected = ROV.IsConnected;

            Refresh();
        }

        /// <summary>
        /// Runs on a worker thread and only collects plain data; the document is built through
        /// BeginInvoke because FlowDocument elements belong to the UI thread.
        /// </summary>
        private void refreshWorker(object sender, DoWorkEventArgs e)
        {
            CreateComputerInfo();

            Application.Current.Dispatcher.BeginInvoke(new Action(FinalRefresh));

        }
        /// <summary>
        /// Rebuilds Doc from scratch on the UI thread using ciData and the live ROV state, then
        /// hides the wait icon and lets the next Refresh run.
        /// </summary>
        private void FinalRefresh()
        {
            Doc.Blocks.Clear();
            Paragraph p = new Paragraph();
            Inline r = new Run("Diagnostic Report");
            r.FontSize = 24;
            r.FontWeight = FontWeights.Bold;
            p.Inlines.Add(r);
            p.Inlines.Add(new LineBreak());
            r = new Run(DateTime.Now.ToString());
            r.FontSize = 12;
            p.Inlines.Add(r);
            p.TextAlignment = TextAlignment.Center;
            Doc.Blocks.Add(p);

            if( ROV.IsConnected )   // Add in ROV configuration parameters and firmware versions
            {
                AddROV_VersionInfo();
                AddROV_ConfigurationParameters();
            }
            else    // indicate that there is no ROV connected.
            {
                p = new Paragraph();
                r = new Run("No ROV is currently connected.");
                r.FontSize = 16;
                r.FontWeight = FontWeights.Bold;
                r.Foreground = Brushes.Yellow;
                p.Inlines.Add(r);
                p.TextAlignment = TextAlignment.Center;
                // Alpha 64 gives a mostly transparent grey band behind the yellow notice.
                p.Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(64, 64, 64, 64));
                Doc.Blocks.Add(p);
            }

            // currentSection is null here, so the USB section goes straight into Doc; each
            // NewSection(true) starts a page-broken group, and the final CommitSection is needed
            // or the assemblies group would never reach Doc.
            AddExpectedUSB();
            NewSection(true);
            AddComputerInfo();
            NewSection(true);
            AddAssemblyInfo();
            CommitSection();

            waitIcon.Visibility = Visibility.Hidden;
            refreshDone = true;
        }
        /// <summary>
        /// Requests that arrive while a refresh is pending are dropped, not queued.
        /// </summary>
        public void Refresh()
        {
            if (!refreshDone)
                return;
            refreshDone = false;
            waitIcon.Visibility = Visibility.Visible;

            bw = new BackgroundWorker();
            bw.DoWork += new System.ComponentModel.DoWorkEventHandler(refreshWorker);
            bw.RunWorkerAsync();
        }

        /// <summary>
        /// Reads the state under ROV.Lock and only triggers a rebuild on a change, so calling it
        /// repeatedly is cheap.
        /// </summary>
        public void Update()
        {
            bool connected;

            lock (ROV.Lock)
            {
                connected = ROV.IsConnected;
            }

            if (connected != ROVConnected)
            {
                ROVConnected = connected;
                Refresh();
            }
        }
        /// <summary>
        /// Commits any pending group first so groups land in Doc in the order they were started;
        /// BreakPageBefore puts the group on a new page when paginated.
        /// </summary>
        private void NewSection(bool pageBreak)
        {
            if (currentSection != null)
                CommitSection();
            currentSection = new Section();
            currentSection.BreakPageBefore = pageBreak;
        }
        /// <summary>
        /// Adds the pending group to Doc and clears it, so later AddSection calls go straight to
        /// Doc until NewSection runs again.
        /// </summary>
        private void CommitSection()
        {
            Doc.Blocks.Add(currentSection);
            currentSection = null;
        }
        public void AddSection(string title, DateTime timestamp, Block data)
        {
            AddSection(title, timestamp, data, FontSizeNormal);
        }
        /// <summary>
        /// Heading is title at size 20 bold, then the timestamp at size 10; data takes textSize and
        /// a 5-unit margin. The section goes into the pending group when there is one, otherwise
        /// into Doc.
        /// </summary>
        public void AddSection(string title, DateTime timestamp, Block data, double textSize)
        {
            Section s = new Section();
            Inline[] inline = 
                {
                    new Run(title),
                    new LineBreak(),
                    new Run(timestamp.ToString())
                };
            inline[0].FontSize = 20;
            inline[1].FontSize = 10;
            inline[2].FontSize = 10;

            inline[0].FontWeight = inline[1].FontWeight = FontWeights.Bold;

            Paragraph heading = new Paragraph();
            foreach (Inline i in inline)
                heading.Inlines.Add(i);

            heading.Margin = new Thickness(5);
            s.Blocks.Add(heading);


            data.FontSize = textSize;
            data.Margin = new Thickness(5);
            s.Blocks.Add(data);
            // The latch is shared, not tied to a paragraph, so all AddLine calls for data must
            // come after the previous AddSection and before this one.
            if (BadLineLatch == true)
            {
                s.Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(64, 255, 0, 0));
            }

            if (currentSection != null)
                currentSection.Blocks.Add(s);
            else
                Doc.Blocks.Add(s);

            // Clearing here keeps a bad line from tinting the following section.
            BadLineLatch = false;
        }
        private void ResetFontSize()
        {
            FontSizeGood = FontSizeSmall;
            FontSizeBad = FontSizeLarge;
        }
        private bool BadLineLatch = false;
        /// <summary>
        /// Each string becomes its own Run followed by a LineBreak; bad lines are red, bold and
        /// FontSizeBad, and they set BadLineLatch for the next AddSection.
        /// </summary>
        public void AddLine(Paragraph p, string str, bool good)
        {
            Inline r = new Run(str);
            if (good)
            {
                r.FontSize = FontSizeGood;
                r.FontWeight = FontWeights.Normal;
            }
            else
            {
                r.FontSize = FontSizeBad;
                r.FontWeight = FontWeights.Bold;
                r.Foreground = Brushes.Red;
            }
            p.Inlines.Add(r);
            p.Inlines.Add(new LineBreak());
            if (good == false)
                BadLineLatch = true;
        }
        public void AddLine(Paragraph p, string str)
        {
            AddLine(p, str, true);
        }
        /// <summary>
        /// One line per device, flagged by that device's Ok value; a single failing device tints
        /// the whole section, and an empty list yields a heading over an empty paragraph.
        /// </summary>
        public void AddDeviceStatusList(string title, DateTime timestamp, List<USBDiagnostics.DeviceStatus> devStatus)
        {
            Paragraph p = new Paragraph();
            foreach (USBDiagnostics.DeviceStatus str in devStatus)
            {
                AddLine(p, str.ToString(), str.Ok);
            }
            AddSection(title, timestamp, p);
        }
        private Section currentSection;
        /// <summary>
        /// When all three devices pass, only "All OK" is shown; otherwise every device gets its own
        /// line. With comOK true and hidOK false, the RS-485 line is normal, the hand controller
        /// line is red, and the section is tinted.
        /// </summary>
        private void AddExpectedUSB()
        {
            bool comOK, hidOK, videoCaptureOK;
            bool allOK = DiagnosticsManager.USB_diagnostics.PrimaryUSBDevicesOK( out comOK, out hidOK, out videoCaptureOK );

            Paragraph p = new Paragraph();
            if (allOK == true)
            {
                AddLine(p, "All OK");
            }
            else
            {
                if (comOK == false)
                    AddLine(p, "RS-485 comms device was NOT detected!", comOK);
                else
                    AddLine(p, "RS-485 comms device was detected!", comOK);
                if (videoCaptureOK == false)
                    AddLine(p, "Video capture device was NOT detected!", videoCaptureOK);
                else
                    AddLine(p, "Video capture device was detected!", videoCaptureOK);
                if (hidOK == false)
                    AddLine(p, "Hand controller device was NOT detected!", hidOK);
                else
                    AddLine(p, "Hand controller device was detected!", hidOK);
            }

            AddSection("Expected USB Devices:", DateTime.Now, p);
        }

        /// <summary>
        /// Runs on the worker thread and fills ciData before FinalRefresh is queued, so the UI
        /// thread reads only finished values.
        /// </summary>
        private void CreateComputerInfo()
        {
            ciData.ResourceString = DiagnosticsManager.HostComputerDiagnostics.ComputerResourceString();
            ciData.CommDeviceList = DiagnosticsManager.USB_diagnostics.CommDeviceList();
            ciData.VideoCaptureDeviceList = DiagnosticsManager.USB_diagnostics.VideoCaptureDeviceList();
            ciData.HIDDeviceList = DiagnosticsManager.USB_diagnostics.HIDDeviceList();
            ciData.IPConfigStr = DiagnosticsManager.HostComputerDiagnostics.IPConfigStr(false);   
        }

       
        /// <summary>
        /// Builds five sections from ciData; the IP network text uses FontSizeSmall because it is
        /// passed as textSize.
        /// </summary>
        private void AddComputerInfo()
        {
            Block b = new Paragraph(new Run(ciData.ResourceString));
            AddSection("Computer Resources:", DateTime.Now, b);

            AddDeviceStatusList("Computer COM Devices: ", DateTime.Now, ciData.CommDeviceList);
            AddDeviceStatusList("Computer Audio/Video Devices: ", DateTime.Now, ciData.VideoCaptureDeviceList);
            AddDeviceStatusList("Computer HID Devices: ", DateTime.Now, ciData.HIDDeviceList);

            Block b2 = new Paragraph(new Run(ciData.IPConfigStr));
            AddSection("IP Network Info:", DateTime.Now, b2, FontSizeSmall);
        }

        /// <summary>
        /// Lays assemblies out three per row, filled row by row. For 7 assemblies row_N is
        /// ceil(7/3) = 3: row 0 holds 0–2, row 1 holds 3–5, row 2 holds only 6. A count of 0 gives
        /// no rows and no loop passes.
        /// </summary>
        private void AddAssemblyInfo()
        {
            Table t = new Table();
            t.RowGroups.Add(new TableRowGroup());

            int column_N = 3;
            int row_N = (int)Math.Ceiling( ((double)DiagnosticsManager.HostComputerDiagnostics.AssemblyCount)/((double)column_N) );
            int i;
            TableColumn col;
            for (i = 0; i < column_N; i++)
            {
                col = new TableColumn();
                t.Columns.Add(col);
            }

            for (i = 0; i < row_N; i++)
            {
                t.RowGroups[0].Rows.Add(new TableRow());
            }

            int asmCount = 0;
            int rowCount = 0;
            TableRow row;
            while (asmCount < DiagnosticsManager.HostComputerDiagnostics.AssemblyCount)
            {
                // Post-increment moves to the next pre-built row after each pass; the inner check
                // leaves the last row short when the count is not a multiple of three.
                row = t.RowGroups[0].Rows[rowCount++];
                row.FontSize = 10;
                for( int j=0; j<column_N; j++ )
                {
                    if (asmCount < DiagnosticsManager.HostComputerDiagnostics.AssemblyCount)
                    {
                        TableCell cell = new TableCell(new Paragraph(new Run(DiagnosticsManager.HostComputerDiagnostics.AssembliesString(asmCount))));
                        row.Cells.Add(cell);
                        asmCount++;
                    }
                }
            }
            AddSection("Assemblies:", DateTime.Now, t);
        }

        /// <summary>
        /// Setting FontSizeGood to 18 makes every line in this section size 18; ResetFontSize after
        /// AddSection brings later sections back to 10.
        /// </summary>
        private void AddROV_VersionInfo()
        {
            Paragraph p = new Paragraph();
            FontSizeGood = 18;
            AddLine(p, "S/N: " + ROV.SN );
            AddLine(p, "Firmware: " + ROV.FirmwareString);
            AddLine(p, "Hardware Versions:");
            foreach( string hs in ROV.HardwareComponentVersion )
                AddLine(p, "     " + hs);

            // TotalRuntime is split as seconds: 3725 gives 1 hour, 125 left, 2 minutes, 5 left,
            // shown as "01:02:05". The "00" format is a minimum width, so 120 hours prints as
            // "120".
            int tr = ROV.health.TotalRuntime;
            int hours = tr/3600;
            tr -= hours*3600;
            int minutes = tr/60;
            tr -= minutes*60;
            int seconds = tr;
            string str = hours.ToString("00") + ":" + minutes.ToString("00") + ":" + seconds.ToString("00");
            AddLine(p, "Runtime:" + str);
            AddSection("ROV Configuration:", DateTime.Now, p);
            ResetFontSize();
        }

        /// <summary>
        /// Places eight text blocks in a 2-column, 4-row table, two cells per row, taking values
        /// straight from the ROV object.
        /// </summary>
        private void AddROV_ConfigurationParameters()
        {
            Paragraph p = new Paragraph();

            Table table = new Table();
            table.RowGroups.Add(new TableRowGroup());

            // Add 2 columns
            table.Columns.Add(new TableColumn());
            table.Columns.Add(new TableColumn());

            // Add rows
            table.RowGroups[0].Rows.Add(new TableRow());
            table.RowGroups[0].Rows.Add(new TableRow());
            table.RowGroups[0].Rows.Add(new TableRow());
            table.RowGroups[0].Rows.Add(new TableRow());
            // The table has two columns and four rows, with two cells per row. As in the engine
            // room, thruster[2] is the vertical thruster, autoMode[0] depth and autoMode[1] heading.
            string str = String.Format("Port/Starboard Thruster\nSlew Rate: \t{0}\nDead Band: \t{1}\nMax Limit: \t{2}\n\n", ROV.thruster[0].Slew_rate, ROV.thruster[0].Deadband, ROV.thruster[0].Max_limit_set);
            TableCell cell = new TableCell(new Paragraph(new Run(str)));
            table.RowGroups[0].Rows[0].Cells.Add(cell);

            str = String.Format("Vertical Thruster\nSlew Rate: \t{0}\nDead Band: \t{1}\nMax Limit: \t{2}\n\n", ROV.thruster[2].Slew_rate, ROV.thruster[2].Deadband, ROV.thruster[2].Max_limit_set);
            cell = new TableCell(new Paragraph(new Run(str)));
            table.RowGroups[0].Rows[0].Cells.Add(cell);

            // The line labelled Limit shows pid.K; the heading cell below does the same with
            // autoMode[1].
            str = String.Format("AutoDepth \nP: \t{0}\nI: \t{1}\nD: \t{2}\nLimit: \t{3}\n\n", ROV.autoMode[0].pid.P, ROV.autoMode[0].pid.I, ROV.autoMode[0].pid.D, ROV.autoMode[0].pid.K);
            cell = new TableCell(new Paragraph(new Run(str)));
            table.RowGroups[0].Rows[1].Cells.Add(cell);

            str = String.Format("AutoHeading \nP: \t{0}\nI: \t{1}\nD: \t{2}\nLimit: \t{3}\n\n", ROV.autoMode[1].pid.P, ROV.autoMode[1].pid.I, ROV.autoMode[1].pid.D, ROV.autoMode[1].pid.K);
            cell = new TableCell(new Paragraph(new Run(str)));
            table.RowGroups[0].Rows[1].Cells.Add(cell);

            // T, R and L here map to Voltage_LimitMin, the voltage decrement and the voltage
            // increment; the current and thrust cells follow the same pattern.
            str = String.Format("Power Manager Voltage \nT: \t{0}\nR: \t{1}\nL: \t{2}\n\n", ROV.powerManager.Voltage_LimitMin, ROV.powerManager.PowerAvailable_Voltage_decrement, ROV.powerManager.PowerAvailable_Voltage_increment);
            cell = new TableCell(new Paragraph(new Run(str)));
            table.RowGroups[0].Rows[2].Cells.Add(cell);

            str = String.Format("Power Manager Current \nT: \t{0}\nR: \t{1}\nL: \t{2}\n\n", ROV.powerManager.Current_LimitMax, ROV.powerManager.PowerAvailable_Current_decrement, ROV.powerManager.PowerAvailable_Current_increment);
            cell = new TableCell(new Paragraph(new Run(str)));
            table.RowGroups[0].Rows[2].Cells.Add(cell);

            str = String.Format("Power Manager Thrust \nT: \t{0}\nR: \t{1}\nL: \t{2}\n\n", ROV.powerManager.ThrustDelta_LimitMax, ROV.powerManager.PowerAvailable_MaxThrust_clamp, ROV.powerManager.PowerAvailable_MaxThrust_increment);
            cell = new TableCell(new Paragraph(new Run(str)));
            table.RowGroups[0].Rows[3].Cells.Add(cell);

            str = String.Format("Power Limits \nMin: \t{0}\nMax: \t{1}\n\n", ROV.powerManager.Absolute_Power_min, ROV.powerManager.Absolute_Power_max);
            cell = new TableCell(new Paragraph(new Run(str)));
            table.RowGroups[0].Rows[3].Cells.Add(cell);

            AddSection("ROV Parameters:", DateTime.Now, table);
            ResetFontSize();
        }

        /// <summary>
        /// Writes a paginated copy of the document to a temporary XPS file, sized to the first
        /// print queue's imageable area, then reopens it read-only and shows it in a DocumentViewer
        /// window built from the XAML string. Errors are traced, not shown, and the temp file is
        /// removed in finally.
        /// </summary>
        internal void DoPreview(string title, FlowDocument Doc)
        {
            string windowXML =
            @"<Window
            xmlns                 ='http://schemas.microsoft.com/netfx/2007/xaml/presentation'
            xmlns:x               ='http://schemas.microsoft.com/winfx/2006/xaml'
            Title                 ='Print Preview - @@TITLE'
            Height                ='200'
            Width                 ='300'
            WindowStartupLocation ='CenterOwner'>
            <DocumentViewer Name='dv1'/>
            </Window>";

            // Random file name in user temp directory
            string file = System.IO.Path.GetTempPath() + System.IO.Path.GetRandomFileName();

            try
            {
                // Save current content to disk as an XPS file
                using (var xpsd = new XpsDocument(file, FileAccess.ReadWrite))
                {
                    // Get a collection of all the printers on this computer
                    PrintQueue pq = null;
                    // The first queue found is used, which need not be the default printer. With
                    // none, the message shows, MoveNext fails and the method returns; finally
                    // still removes the file.
                    var printServer = new LocalPrintServer();
                    PrintQueueCollection printQueuesOnLocalServer = printServer.GetPrintQueues();

                    // Make sure we have one 
                    if (printQueuesOnLocalServer == null || printQueuesOnLocalServer.Count() == 0)
                        MessageBox.Show("There are no printers defined on this computer.", "Error");
                    var ie = printQueuesOnLocalServer.GetEnumerator();
                    if (ie.MoveNext())
                        pq = (PrintQueue)ie.Current;
                    else
                        return;

                    // Get the default print ticket for from printer
                    System.Printing.PrintTicket ticket = pq.DefaultPrintTicket;
                    // Get the capabilities of the printer.
                    System.Printing.PrintCapabilities capabilities = pq.GetPrintCapabilities();

                    XpsDocumentWriter writer = XpsDocument.CreateXpsDocumentWriter(xpsd);

                    // get information about the dimensions of the seleted printer+media.
                    System.Printing.PageImageableArea area = capabilities.PageImageableArea;

                    // Round-tripping through XAML gives a separate FlowDocument, so the page size,
                    // padding and column width set below leave the on-screen Doc unchanged.
                    MemoryStream mem = new MemoryStream();
                    TextRange range = new TextRange(Doc.ContentStart, Doc.ContentEnd);
                    range.Save(mem, DataFormats.Xaml);
                    mem.Seek(0, SeekOrigin.Begin);
                    FlowDocument copyDoc = new FlowDocument();
                    TextRange copyRange = new TextRange(copyDoc.ContentStart, copyDoc.ContentEnd);
                    copyRange.Load(mem, System.Windows.DataFormats.Xaml);
                    DocumentPaginator dp = ((IDocumentPaginatorSource)copyDoc).DocumentPaginator;

                    // Change the size to match the printer
                    dp.PageSize = new Size(area.ExtentWidth, area.ExtentHeight);
                    // Set up a pagination matrix which scales print area to the printer margins.
                    Thickness t2 = new Thickness(72);
                    // Each side gets at least 72 units: with an OriginWidth of 20, the left
                    // padding becomes max(20, 72) = 72.
                    copyDoc.PagePadding = new Thickness(
                                    Math.Max(area.OriginWidth, t2.Left),
                                    Math.Max(area.OriginHeight, t2.Top),
                                    Math.Max(area.ExtentWidth - (area.OriginWidth + area.ExtentWidth), t2.Right),
                                    Math.Max(area.ExtentHeight - (area.OriginHeight + area.ExtentHeight), t2.Bottom));

                    // Infinite column width keeps a single column across the page instead of the
                    // FlowDocument's default multi-column layout.
                    copyDoc.ColumnWidth = double.PositiveInfinity;
                    // Writing inside the using block means the package is closed and flushed
                    // before it is reopened read-only below.
                    writer.Write(dp);
                }

                // Read the XPS file and open the viewer window
                using (var fixedDoc_seq = new XpsDocument(file, FileAccess.Read))
                {
                    // Get a sequence interface for the document XPS file
                    var fds = fixedDoc_seq.GetFixedDocumentSequence();
                    // Generate a window to host a document viewer
                    string s1 = windowXML;
                    // Use the given title
                    s1 = s1.Replace("@@TITLE", title.Replace("'", "&apos;"));
                    using (var reader = new XmlTextReader(new StringReader(s1)))
                    {
                        var window = XamlReader.Load(reader) as Window;
                        // Finds the viewer by the Name given in the XAML string.
                        var dv = LogicalTreeHelper.FindLogicalNode(window, "dv1") as DocumentViewer;
                        dv.Document = fds;
                        PrintDialog printDialog = new PrintDialog();
                        printDialog.PageRangeSelection = PageRangeSelection.AllPages;
                        printDialog.UserPageRangeEnabled = true;
                        window.Topmost = true;

        	            // ShowDialog blocks until the preview closes, so the read-only XpsDocument
        	            // stays open while the viewer shows it and is disposed before the file is
        	            // deleted.
        	            window.Owner = this;
                        window.Width = 700;
                        window.Height = 600;
                        window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        TopmostHelper.Clear(window);
                        window.ShowDialog();
                        TopmostHelper.Reset();
                    }
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("Error in diagnostics print preview: " + e.ToString());
            }
            finally
            {
                // Deletion failures are swallowed so cleanup never replaces the preview's outcome.
                if (File.Exists(file))
                {
                    try { File.Delete(file); }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Double-clicking the report regenerates it, subject to the refreshDone guard.
        /// </summary>
        private void FlowDocumentScrollViewer_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            Refresh();
        }

        /// <summary>
        /// Loads the whole previous log into one 10-size paragraph and sends it through the same
        /// preview path as the report.
        /// </summary>
        private void ShowErrorLog_Click(object sender, RoutedEventArgs e)
        {
            if (File.Exists(DiagnosticsManager.LogfilePrevious))
            {
                Paragraph b = new Paragraph();
                b.Inlines.Add(File.ReadAllText(DiagnosticsManager.LogfilePrevious));
                b.FontSize = 10;
                FlowDocument doc = new FlowDocument(b);
                DoPreview("Trace Log", doc);
            }
            else
            {
                MessageBox.Show("Could not find " + DiagnosticsManager.LogfilePrevious + "\n\nThis is normal if this is the first time the software has been run.", "Warning", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Opens the per-user SolviVia folder under LocalApplicationData through the shell.
        /// </summary>
        private void ShowConfigFolder_Click(object sender, RoutedEventArgs e)
        {
            Process.Start(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\SolviVia\");
        }

        private void PrintDiagnostic_Click(object sender, RoutedEventArgs e)
        {
            DoPreview("DiagnosticsReport", Doc);
        }

        /// <summary>
        /// FileMode.Create replaces any existing file at path. ColumnWidth is set on the given
        /// document before SaveAsXaml paginates it, so it prints as a single column.
        /// </summary>
        public static void SaveAsXps(string path, System.Windows.Documents.FlowDocument document)
        {
            using (Package container = Package.Open(path, FileMode.Create))
            {
                using (var xpsDoc = new XpsDocument(container, CompressionOption.Maximum))
                {
                    var xpsSm = new System.Windows.Xps.Serialization.XpsSerializationManager(
                      new System.Windows.Xps.Serialization.XpsPackagingPolicy(xpsDoc), false);
                    DocumentPaginator paginator =
                      ((IDocumentPaginatorSource)document).DocumentPaginator;

                    document.ColumnWidth= double.PositiveInfinity;
                    xpsSm.SaveAsXaml(paginator);
                }
            }
        }

        /// <summary>
        /// Opens the dialog in C:\temp with an .xps filter; the XAML copy made on confirm keeps
        /// SaveAsXps from changing the column width of the displayed Doc.
        /// </summary>
        private void SaveDiagnostic_Click(object sender, RoutedEventArgs e)
        {
            // Configure save file dialog box
            Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
            dlg.InitialDirectory = "C:\\temp\\";
            dlg.DefaultExt = ".xps"; // Default file extension
            dlg.Filter = "Diagnostic Log files (.xps)|*.xps"; // Filter files by extension

            // Show save file dialog box
            bool? result = dlg.ShowDialog();

            // Process save file dialog box results
            if (result == true)
            {
                // Save document
                string filename = dlg.FileName;
                MemoryStream mem = new MemoryStream();
                TextRange range = new TextRange(Doc.ContentStart, Doc.ContentEnd);
                range.Save(mem, DataFormats.Xaml);
                mem.Seek(0, SeekOrigin.Begin);
                FlowDocument copyDoc = new FlowDocument();
                TextRange copyRange = new TextRange(copyDoc.ContentStart, copyDoc.ContentEnd);
                copyRange.Load(mem, System.Windows.DataFormats.Xaml);

                SaveAsXps(filename, copyDoc );
            }
        }

        /// <summary>
        /// Opens the checklist only after the signature dialog is accepted and passes it that
        /// signature with the file path; returns true then and false on cancel.
        /// </summary>
        private bool RunCheckList(string list)
        {
            SignatureDialog dlg = new SignatureDialog();
            dlg.Owner = this;
            if (dlg.ShowDialog() == true)
            {
                CheckList c = new CheckList();
                c.Owner = this;
                c.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                // Checklist files are looked up by file name under the per-user
                // SolviVia\CheckLists folder.
                string Path = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\SolviVia\CheckLists\";
                c.Show(Path + list, dlg.Signature);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Each checklist button differs only in the file name passed to RunCheckList, and its
        /// return value is ignored.
        /// </summary>
        private void PreDiveButton_Click(object sender, RoutedEventArgs e)
        {
            RunCheckList("Pre-dive.clf");
        }

        private void PostDiveButton_Click(object sender, RoutedEventArgs e)
        {
            RunCheckList("Post-dive.clf");
        }

        private void ScheduledMaintenance_Click(object sender, RoutedEventArgs e)
        {
            RunCheckList("Scheduled Maintenance.clf");
        }

        private void Help_Click(object sender, RoutedEventArgs e)
        {

        }

                /// <summary>
                /// Hands off to the shared cockpit display manager for the comms diagnostic view.
                /// </summary>
                private void Comms_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            CockpitDisplayManager.ShowCommsDiagnostic();
        }
    }
}
