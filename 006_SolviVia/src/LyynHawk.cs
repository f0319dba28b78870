/*
 * Controls a LYYN Hawk device over a serial port from a background thread, and also declares a
 * laser accessory module. Each public setting setter clamps its value and stores it in a FlagVal,
 * which marks it changed and sets one shared AutoResetEvent. The comms thread started by Start
 * waits on that event and, holding Lock, sends each changed value as a four-letter ASCII command,
 * then clears its flag. Until the device answers a serial-number query, the thread reopens the
 * port and probes again every 400 ms, then reads every setting back. Stop wakes the thread through
 * EndThread, waits for it and closes the port.
 */
using System;
using System.Text;
using System.Xml.Serialization;
using SolviVia.Communication;
using System.Threading;
using System.Diagnostics;
using SolviVia.Util;
using SolviVia.Device;







namespace SolviVia
{
    #region LyynHawk
    public class LyynHawk
    {
        public static string FriendlyCommName = "SolviVia LYYN Hawk Serial Port";
        #region Communication Constants


        /// <summary>
        /// Used only by the parameterless Open; Open(string, int) takes its own rate.
        /// </summary>
        private const int BaudRate = 9600;
        /// <summary>
        /// Pause in milliseconds between the clearing carriage returns, and after the serial-number
        /// query before the reply is read.
        /// </summary>
        private const int StandardSleep = 100;

        private CommPort port;
        public CommPortName PortName;

        #endregion

        #region LYYN Methods
        /// <summary>
        /// Signature shared by the COMMANDS methods, so Request can take any of them; SERN is a
        /// property and is passed straight to SendCommand instead.
        /// </summary>
        public delegate byte[] lyyncomand_func(string val);

        /// <summary>
        /// Each method returns the ASCII bytes of a four-letter mnemonic, its argument and a
        /// carriage return; BRIG("120") gives "BRIG120" followed by 0x0D, and BRIG("?") gives the
        /// query form.
        /// </summary>
        public static class COMMANDS
        {
            public static byte[] BRIG(string val)
            {
                return ASCIIEncoding.ASCII.GetBytes("BRIG" + val + '\r');
            }
            public static byte[] BYPA(string val)
            {
                return ASCIIEncoding.ASCII.GetBytes("BYPA" + val + '\r');
            }
            public static byte[] CHUE(string val)
            {
                return ASCIIEncoding.ASCII.GetBytes("CHUE" + val + '\r');
            }
            public static byte[] CONT(string val)
            {
                return ASCIIEncoding.ASCII.GetBytes("CONT" + val + '\r');
            }
            public static byte[] INVE(string val)
            {
                return ASCIIEncoding.ASCII.GetBytes("INVE" + val + '\r');
            }
            public static byte[] LYYN(string val)
            {
                // The method is LYYN but the bytes sent spell "LYNN".
                return ASCIIEncoding.ASCII.GetBytes("LYNN" + val + '\r');
            }
            public static byte[] OUTP(string val)
            {
                return ASCIIEncoding.ASCII.GetBytes("OUTP" + val + '\r');
            }
            public static byte[] POSN(string val)
            {
                return ASCIIEncoding.ASCII.GetBytes("POSN" + val + '\r');
            }
            public static byte[] RVID(string val)
            {
                return ASCIIEncoding.ASCII.GetBytes("RVID" + val + '\r');
            }
            public static byte[] SATU(string val)
            {
                return ASCIIEncoding.ASCII.GetBytes("SATU" + val + '\r');
            }
            /// <summary>
            /// Fixed query with no argument; LyynInit sends it and looks for the revision text in
            /// the reply.
            /// </summary>
            public static byte[] SERN
            {
                get
                {
                    return ASCIIEncoding.ASCII.GetBytes("SERN?" + '\r');
                }
            }
            public static byte[] SHRP(string val)
            {
                return ASCIIEncoding.ASCII.GetBytes("SHRP" + val + '\r');
            }
            public static byte[] SIZE(string val)
            {
                return ASCIIEncoding.ASCII.GetBytes("SIZE" + val + '\r');
            }
            public static byte[] SYDH(string val)
            {
                return ASCIIEncoding.ASCII.GetBytes("SYDH" + val + '\r');
            }
            public static byte[] SYDL(string val)
            {
                return ASCIIEncoding.ASCII.GetBytes("SYDL" + val + '\r');
            }
            public static byte[] SYNC(string val)
            {
                return ASCIIEncoding.ASCII.GetBytes("SYNC" + val + '\r');
            }
            public static byte[] TEST(string val)
            {
                return ASCIIEncoding.ASCII.GetBytes("TEST" + val + '\r');
            }
            public static byte[] TOPL(string val)
            {
                return ASCIIEncoding.ASCII.GetBytes("TOPL" + val + '\r');
            }
        }
        #endregion

        #region Threads
        /// <summary>
        /// Shared with every FlagVal, so any setting change, and any write to EndThread, wakes the
        /// comms thread. Because it resets automatically, several sets before the thread wakes
        /// collapse into one pass, and that pass still finds every flagged value.
        /// </summary>
        AutoResetEvent signal;
        bool _EndThread = false;
        private Thread CommsThread;
        /// <summary>
        /// Held by every setting setter and by the comms thread while it sends changes, so the
        /// thread cannot read a value and clear its flag while a setter is between storing and
        /// flagging.
        /// </summary>
        [XmlIgnore()]
        public object Lock { get; private set; }
        /// <summary>
        /// Writing this also sets signal, so a thread blocked in WaitOne wakes and reaches the loop
        /// condition; without the Set, Stop would wait out its full 5000 ms join.
        /// </summary>
        private bool EndThread
        {
            get
            {
                return _EndThread;
            }
            set
            {
                _EndThread = value;
                signal.Set();
            }
        }
        #endregion

        #region Properties
        // change flag is used for inter thread communication.
        private class FlagVal
        {
            private int _val = 0;
            private bool flag = false;
            public AutoResetEvent signal;
            /// <summary>
            /// Every assignment, even of an unchanged number, marks the value changed and wakes the
            /// comms thread; signal must be assigned first or the Set call throws.
            /// </summary>
            public int val
            {
                get
                {
                    return _val;
                }
                set
                {
                    _val = value;
                    flag = true;
                    signal.Set();
                }
            }
            /// <summary>
            /// Called by the comms thread after the value has been sent; val keeps its number.
            /// </summary>
            public void Clear()
            {
                flag = false;
            }
            public bool IsChanged
            {
                get
                {
                    return flag;
                }
            }
        }

        /// <summary>
        /// One per device setting; the constructor gives each one the shared signal.
        /// </summary>
        private FlagVal _Lyynification = new FlagVal();
        private FlagVal _Brightness = new FlagVal();
        private FlagVal _Hue = new FlagVal();
        private FlagVal _Saturation = new FlagVal();
        private FlagVal _Contrast = new FlagVal();
        private FlagVal _Bypass = new FlagVal();
        private FlagVal _Position = new FlagVal();
        private FlagVal _Size = new FlagVal();
        private FlagVal _Sharpness = new FlagVal();
        private FlagVal _Invert = new FlagVal();

        /// <summary>
        /// Stays -1 until the first Control call, which only records a baseline.
        /// </summary>
        private int lastControlInput = -1;
        #endregion


        /// <summary>
        /// The port name defaults to COM30 until Open(string, int) replaces PortName. The flags are
        /// wired to signal here, before any setter can run.
        /// </summary>
        public LyynHawk()
        {
            PortName = new CommPortName();
            PortName.SimpleName = "COM30";
            port = new CommPort();
            Lock = new object();
            signal = new AutoResetEvent(false);

            // pass sync signal to all flags.
            _Lyynification.signal = signal;
            _Brightness.signal = signal;
            _Hue.signal = signal;
            _Saturation.signal = signal;
            _Contrast.signal = signal;
            _Bypass.signal = signal;
            _Position.signal = signal;
            _Size.signal = signal;
            _Sharpness.signal = signal;
            _Invert.signal = signal;
        }

        /// <summary>
        /// EndThread is cleared before the thread starts, so a previous Stop does not end the new
        /// loop on its first check.
        /// </summary>
        public void Start()
        {
            Trace.WriteLine("Lyyn Start");
            CommsThread = new Thread(new ParameterizedThreadStart(LynnCommsThreadLoop));
            CommsThread.Name = "LyynHawk Thread";
            EndThread = false;
            CommsThread.Start(this);                

            Trace.WriteLine("Lyyn Start Done");
        }
        /// <summary>
        /// Sets EndThread, which wakes a waiting loop, then joins for up to 5000 ms and aborts the
        /// thread if it has not finished. The port is closed only after that, and any exception in
        /// these steps is swallowed.
        /// </summary>
        public void Stop()
        {
            Trace.WriteLine("Lyyn Stop");
            EndThread = true;
            Trace.WriteLine("Lyyn Stopping Thread");
            
            try
            {
                if (CommsThread != null && CommsThread.ThreadState != System.Threading.ThreadState.Stopped)
                {
                    if (!CommsThread.Join(5000))
                    {
                        CommsThread.Abort();
                        Trace.WriteLine("Lyyn Thread had to be aborted");
                    }
                }
                Trace.WriteLine("Lyyn Thread stopped or aborted.");
                port.Close();
                Trace.WriteLine("Lyyn Stop Done");
            }
            catch
            {
            }
        }
        /// <summary>
        /// Only tells the loop to end; it neither joins the thread nor closes the port.
        /// </summary>
        ~LyynHawk()
        {
            EndThread = true;
        }
        /// <summary>
        /// Sends three bare carriage returns, 100 ms apart, before the serial-number query in
        /// LyynInit; it does nothing when the port is closed.
        /// </summary>
        private void ClearComms()
        {
            if (port.IsOpen)
            {
                for (int i = 0; i < 3; i++)
                {
                    port.Write(0x0D);
                    Thread.Sleep(StandardSleep);
                }
            }
        }
        /// <summary>
        /// A command of n bytes takes about n × 10 ms; "BRIG120\r" is 8 bytes, so about 80 ms.
        /// </summary>
        void SendCommand(byte[] command)
        {
            // send the bytes individually - the lynn cannot handle multiple commands w/o a pause
            for (int i = 0; i < command.Length; i++)
            {
                port.Write(command[i]);
                Thread.Sleep(10);
            }
        }
        /// <summary>
        /// Polls the port for up to 500 ms, appending each received byte as a character, and stops
        /// after the second carriage return. The text between the first and second carriage return
        /// is parsed as an integer: "BRIG?\r120\r" splits into "BRIG?", "120" and "", which gives
        /// 120. A timeout, or a second segment that is not an integer, returns -1.
        /// </summary>
        int GetResponse()
        {
            DateTime start = DateTime.Now;
            bool responseFound = false;
            string message = "";

            int CRCount = 0;
            while (!responseFound && (((DateTime.Now-start).TotalMilliseconds<500))) // only search for 500ms
			{
                if(port.RxCount>0)
				{
                    foreach(var b in port.RxData)
					{
                        char ch = (char)b;
						message += ch;
                        if( ch =='\r')
						{
                            CRCount++;
                            // Bytes that follow the second carriage return in the same batch are
                            // still appended, but they do not change segment 1.
                            if(CRCount==2)
                            {
                                responseFound = true;
                            }
						}
					}
				}
                
            }


            try
            {
                if (responseFound)
                {
                    return int.Parse(message.Split('\r')[1]);

                }
            }
            catch
            {
                Console.WriteLine("!");
            }
            return -1;
        }

        /// <summary>
        /// Query form: sends the command with "?" as its argument.
        /// </summary>
        public int Request(lyyncomand_func command_func)
        {
            return Request(command_func, -1);
        }
        /// <summary>
        /// A val of -1 selects the query form; any other number is sent as its decimal text, so
        /// Request(COMMANDS.SIZE, 5) sends "SIZE5\r". Up to three send-and-read attempts are made
        /// until GetResponse returns something other than -1; -1 after all three means no usable
        /// reply.
        /// </summary>
        public int Request(lyyncomand_func command_func, int val)
        {
            // try 3 times
            int retries = 3;
            int ret_val = -1;
            while (retries > 0)
            {
                if (val == -1)
                {
                    SendCommand(command_func("?"));
                }
                else
                {
                    SendCommand(command_func(val.ToString()));
                }
                ret_val = GetResponse();

                if (ret_val != -1)
                { // done....
                    retries = 0;
                }
                else
                {
                    retries--;
                }
            }
            return ret_val;
        }

        /// <summary>
        /// Reopens the port at the stored name and 9600 baud, which also clears _isInitialized,
        /// then probes with SERN?. It marks the instance initialized only when the reply holds both
        /// "REV FPGA" and "REV HW"; otherwise it returns quietly and the loop tries again after 400
        /// ms.
        /// </summary>
        private static void LyynInit(LyynHawk lyyn)
        {
            if (lyyn.PortName == null)
            {
                return;
            }
            if (lyyn.port.IsOpen)
            {
                lyyn.port.Close();
            }
            lyyn.Open();

            if (lyyn.port.IsOpen)
            { // clear everything so we can init.
                lyyn.port.DiscardBuffers();
                lyyn.ClearComms();
                lyyn.SendCommand(LyynHawk.COMMANDS.SERN);
                Thread.Sleep(StandardSleep);
                if (lyyn.port.RxCount > 0)
                {
                    // Only what RxData yields after the single 100 ms wait is checked; the probe
                    // is not repeated within this call.
                    var simpleRead = ASCIIEncoding.ASCII.GetString(lyyn.port.RxData);
                    if (simpleRead.Contains("REV FPGA") && simpleRead.Contains("REV HW"))
                    { // all jealousy aside, we've got a card!
                        // Each setting is read back through its public setter, so the value is
                        // clamped (a failed read of -1 becomes 0). Lyynification, Brightness,
                        // Contrast, Hue and Saturation are flagged when the value differs, and
                        // Bypass, Position, Size, Sharpness and Invert on every assignment, so the
                        // loop's first pass writes them back to the device.
                        lyyn.Lyynification = lyyn.Request(COMMANDS.LYYN);
                        lyyn.Brightness = lyyn.Request(COMMANDS.BRIG);
                        lyyn.Contrast = lyyn.Request(COMMANDS.CONT);
                        lyyn.Hue = lyyn.Request(COMMANDS.CHUE);
                        lyyn.Saturation = lyyn.Request(COMMANDS.SATU);
                        lyyn.Bypass = lyyn.Request(COMMANDS.BYPA);
                        lyyn.Position = lyyn.Request(COMMANDS.POSN);
                        lyyn.Size = lyyn.Request(COMMANDS.SIZE);
                        lyyn.Sharpness = lyyn.Request(COMMANDS.SHRP);
                        lyyn.Invert = lyyn.Request(COMMANDS.INVE);
                        lyyn._isInitialized = true;
                    }
                }
            }
        }
        /// <summary>
        /// Sends a flagged value and clears its flag. The flag is cleared even when all three
        /// attempts fail, so a failed write is not repeated until the setting is assigned again.
        /// </summary>
        private static void CheckAndDoRequest(LyynHawk lyyn, FlagVal val, lyyncomand_func command)
        {
            if (val.IsChanged)
            {
                lyyn.Request(command, val.val);
                val.Clear();
            }
        }
        /// <summary>
        /// Runs until EndThread is set. While IsInitialized is false, including after the port
        /// closes, it reruns LyynInit every 400 ms; once initialized it blocks on signal and then,
        /// holding Lock, sends the flagged settings in a fixed order with Bypass last. EndThread is
        /// checked only after a pass, so a wake from Stop still runs one pass over the flags first.
        /// </summary>
        private static void LynnCommsThreadLoop(object lyynObject)
        {
            LyynHawk lyyn = (LyynHawk)lyynObject;
            Trace.WriteLine("Lyyn Hawk Starting Comms Loop");
            DateTime currentTime = DateTime.Now;
            do
            {
                if (!lyyn.IsInitialized)
                {
                    LyynInit(lyyn);
                    currentTime = DateTime.Now;
                    Thread.Sleep(400);
                }
                else
                {
                    // blocking.
                    lyyn.signal.WaitOne();

                    #region PROCESS COMMANDS
                    lock (lyyn.Lock)
                    {
                        CheckAndDoRequest(lyyn, lyyn._Lyynification, COMMANDS.LYYN);
                        CheckAndDoRequest(lyyn, lyyn._Brightness, COMMANDS.BRIG);
                        CheckAndDoRequest(lyyn, lyyn._Hue, COMMANDS.CHUE);
                        CheckAndDoRequest(lyyn, lyyn._Saturation, COMMANDS.SATU);
                        CheckAndDoRequest(lyyn, lyyn._Contrast, COMMANDS.CONT);
                        CheckAndDoRequest(lyyn, lyyn._Size, COMMANDS.SIZE);
                        CheckAndDoRequest(lyyn, lyyn._Position, COMMANDS.POSN);
                        CheckAndDoRequest(lyyn, lyyn._Invert, COMMANDS.INVE);
                        CheckAndDoRequest(lyyn, lyyn._Sharpness, COMMANDS.SHRP);
                        if (lyyn._Bypass.IsChanged)
                        { // need time delays.
                            // Sends the held Bypass value and then sleeps 400 ms while still
                            // holding Lock, so any setter called in that time blocks until the
                            // pause ends.
                            lyyn.Request(COMMANDS.BYPA, lyyn.Bypass);
                            lyyn._Bypass.Clear();

                            Thread.Sleep(400);
                            currentTime = DateTime.Now;
                        }
                    }
                    #endregion
                }

            } while (!lyyn.EndThread);
            Trace.WriteLine("Lyyn Hawk Ending Comms Loop");
        }
        /// <summary>
        /// True only when the port is open and the last LyynInit probe succeeded; any exception
        /// from the port check reads as false.
        /// </summary>
        [XmlIgnore()]
        public bool IsInitialized
        {
            get
            {
                bool ret = true;
                try
                {
                    if (!port.IsOpen)
                    {
                        ret = false;
                    }
                    else
                    {
                        ret = this._isInitialized;
                    }
                }
                catch
                {
                    return false;
                }
                return ret;
            }
        }
        /// <summary>
        /// Replaces the stored port name and opens at the given rate. Like Open(), it clears
        /// _isInitialized, so the comms loop runs LyynInit again at its next iteration.
        /// </summary>
        public bool Open(string portName, int baudRate)
        {
            _isInitialized = false;
            PortName = new CommPortName();
            PortName.SimpleName = portName;
            return port.Open(portName, baudRate, false);
        }
        /// <summary>
        /// Uses PortName and the 9600 baud constant; returns false without opening when PortName is
        /// null.
        /// </summary>
        public bool Open()
        {
            _isInitialized = false;
            if (PortName == null)
            {
                return false;
            }
            return port.Open(PortName.SimpleName, LyynHawk.BaudRate, false);
        }

        // Common Variables
        private bool _isInitialized = false;
        /// <summary>
        /// On is the inverse of Bypass: setting true writes 0 and false writes 1, and reading gives
        /// true only when Bypass is 0.
        /// </summary>
        [XmlIgnore()]
        public bool On
        {
            get
            {
                return Bypass == 0;
            }
            set
            {
                if (value)
                {
                    Bypass = 0;
                }
                else
                {
                    Bypass = 1;
                }
            }
        }

        /// <summary>
        /// Clamped to 0-9. The change check compares the raw value before clamping, so assigning 12
        /// while 9 is held still flags a resend of 9.
        /// </summary>
        [XmlIgnore()]
        public int Lyynification
        {
            get
            {
                return _Lyynification.val;
            }
            set
            {
                lock (this.Lock)
                {
                    if (value != _Lyynification.val)
                    {
                        int val = value;
                        val = System.Math.Max(0, value);
                        val = System.Math.Min(9, val);
                        _Lyynification.val = val;
                    }
                }
            }
        }

        /// <summary>
        /// Clamped to 0-255, and equal values are ignored; Hue, Saturation and Contrast below
        /// follow the same pattern.
        /// </summary>
        [XmlIgnore()]
        public int Brightness
        {
            get
            {
                return _Brightness.val;
            }
            set
            {
                lock (Lock)
                {
                    if (value != _Brightness.val)
                    {
                        int val = value;
                        val = System.Math.Max(0, value);
                        val = System.Math.Min(255, val);
                        _Brightness.val = val;

                    }
                }
            }
        }
        [XmlIgnore()]
        public int Hue
        {
            get
            {
                return _Hue.val;
            }
            set
            {
                lock (Lock)
                {
                    if (value != _Hue.val)
                    {
                        int val = value;
                        val = System.Math.Max(0, value);
                        val = System.Math.Min(255, val);
                        _Hue.val = val;
                    }
                }
            }
        }
        [XmlIgnore()]
        public int Saturation
        {
            get
            {
                return _Saturation.val;
            }
            set
            {
                lock (Lock)
                {
                    if (value != _Saturation.val)
                    {
                        int val = value;
                        val = System.Math.Max(0, value);
                        val = System.Math.Min(255, val);
                        _Saturation.val = val;
                    }
                }
            }
        }
        [XmlIgnore()]
        public int Contrast
        {
            get
            {
                return _Contrast.val;
            }
            set
            {
                lock (Lock)
                {
                    if (value != _Contrast.val)
                    {
                        int val = value;
                        val = System.Math.Max(0, value);
                        val = System.Math.Min(255, val);
                        _Contrast.val = val;
                    }
                }
            }
        }
        /// <summary>
        /// Clamped to 0-1 and, unlike the settings above, flagged on every assignment, so each
        /// write triggers a BYPA send and the 400 ms pause in the loop.
        /// </summary>
        [XmlIgnore()]
        public int Bypass
        {
            get
            {
                return _Bypass.val;
            }
            set
            {
                lock (Lock)
                {
                    {
                        int val = value;
                        val = System.Math.Max(0, value);
                        val = System.Math.Min(1, val);
                        _Bypass.val = val;
                    }
                }
            }
        }
        /// <summary>
        /// Clamped to 0-9 and flagged on every assignment, even an unchanged one.
        /// </summary>
        [XmlIgnore()]
        public int Position
        {
            get
            {
                return _Position.val;
            }
            set
            {
                lock (Lock)
                {
                    {
                        int val = value;
                        val = System.Math.Max(0, value);
                        val = System.Math.Min(9, val);
                        _Position.val = val;
                    }
                }
            }
        }
        /// <summary>
        /// Clamped to 0-9 and flagged on every assignment.
        /// </summary>
        [XmlIgnore()]
        public int Size
        {
            get
            {
                return _Size.val;
            }
            set
            {
                lock (Lock)
                {
                    {
                        int val = value;
                        val = System.Math.Max(0, value);
                        val = System.Math.Min(9, val);
                        _Size.val = val;
                    }
                }
            }
        }
        /// <summary>
        /// Clamped to 0-3 and flagged on every assignment.
        /// </summary>
        [XmlIgnore()]
        public int Sharpness
        {
            get
            {
                return _Sharpness.val;
            }
            set
            {
                lock (Lock)
                {
                    {
                        int val = value;
                        val = System.Math.Max(0, value);
                        val = System.Math.Min(3, val);
                        _Sharpness.val = val;
                    }
                }
            }
        }
        /// <summary>
        /// Clamped to 0-3 and flagged on every assignment.
        /// </summary>
        [XmlIgnore()]
        public int Invert
        {
            get
            {
                return _Invert.val;
            }
            set
            {
                lock (Lock)
                {
                    {
                        int val = value;
                        val = System.Math.Max(0, value);
                        val = System.Math.Min(3, val);
                        _Invert.val = val;
                    }
                }
            }
        }
        #region Control Input
        // Control input from -1.0 to 1.0 -> will map to Lyynification to 0-9 like an 
        // old waterfall thruster.
        public void Control(double val)
        {

            // Examples: -1.0 gives 0, 0.0 gives 4.5 truncated to 4, 0.5 gives 6.75 truncated to 6,
            // and 1.0 gives 9. Inputs outside -1 to 1 are clamped after the cast.
            int newLyyn = (int)(((val + 1.0) * 4.5));
            newLyyn = System.Math.Max(newLyyn, 0);
            newLyyn = System.Math.Min(newLyyn, 9);
            // The first input only sets the baseline, so the first call never changes
            // Lyynification.
            if(this.lastControlInput == -1)
            {
                this.lastControlInput = newLyyn;
                return;
            }
            // Later inputs update Lyynification only when the 0-9 step differs from the last one,
            // so movement within one step sends nothing.
            if(newLyyn!=this.lastControlInput)
            {
                this.Lyynification = newLyyn;
                lastControlInput = newLyyn;
            }
        }
        /// <summary>
        /// Adds the integer part of val: 0.7 adds nothing, 2.9 adds 2 and -1.5 subtracts 1. The
        /// Lyynification setter then clamps the sum to 0-9, so 8 + 3 stores 9.
        /// </summary>
        public void Control_Add(double val)
        {
            if(val==0.0)
            {
                return;
            }if (val > 0.0)
            {
                if (this.Lyynification < 128)
                {
                    this.Lyynification += (int)(val);
                }
            }
            else if (val < 0.0)
            {
                if (this.Lyynification > 0)
                {
                    this.Lyynification += (int)(val);
                }
            }


        }


        #endregion
    }
    #endregion



    #region Laser
    /// <summary>
    /// Accessory module whose DeviceType reports DeviceTypes.DEVICE_LASER as a byte.
    /// </summary>
    public class Laser : PAM_AccessoryModule
    {
        public override byte DeviceType
        {
            get { return (byte)DeviceTypes.DEVICE_LASER; }

        }
    }
    #endregion
}
