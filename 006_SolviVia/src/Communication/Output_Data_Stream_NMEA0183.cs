/*
 * Sends chosen NMEA-0183 sentences about the ROV to the serial port. The base class output thread
 * calls DoOutput about every MinDelay milliseconds, and DoOutput passes the ROV stored by SetROV
 * to OutputData_ROV. SetROV must be called before Start whenever any Send flag is set, because
 * each enabled sentence locks rov.Lock. Each true flag adds one write per pass, in the fixed order
 * DPT, HDG, MTW, PVRND.
 */
using System;
using System.Timers;
using System.Xml.Serialization;
using SolviVia;

namespace SolviVia.Communication
{
    /// <summary>
    /// Generic output comm Port
    /// </summary>
    [Serializable()]
    [XmlRoot("Output_Data_Stream_NMEA0183_Device")]
    public class Output_Data_Stream_NMEA0183 : Output_Data_Stream_Base, IOutputDataStream_ROV
    {
        /// <summary>
        /// All flags start false, so a fresh stream writes nothing until at least one is set.
        /// </summary>
        public bool SendDPT = false;
        public bool SendHDG = false;
        public bool SendPVRND = false;
        public bool SendMTW = false;

        public Output_Data_Stream_NMEA0183()
        {
            // The base constructor runs first and sets 4800; this replaces it with 9600 for this
            // stream.
            BaudRate = 9600;
            PortName = new CommPortName();
            PortName.SimpleName = "COM15";       // This is just a random port.
        }

        ROV rov;
        public void SetROV(ROV _rov)
        {
            rov = _rov;
        }

        public override void DoOutput()
        {
            OutputData_ROV(rov);
        }

        bool once = true;
        byte[] dbgbuf = new byte[64];
        Random rand = new Random();

        DateTime lastTxTime = DateTime.Now;
        public void OutputData_ROV(ROV rov)
        {
            if (once == true)
            {
                rand.NextBytes(dbgbuf);
                once = false;
            }

            // This time check works alongside the thread's own sleep. It skips the pass if less
            // than MinDelay has passed since the last send; with MinDelay 1000 and a send 900 ms
            // ago, nothing is written.
            TimeSpan tOut = DateTime.Now - lastTxTime;


            if (tOut.TotalMilliseconds < MinDelay)
            {
                return;
            }
            
            if (SendDPT)
            {
                double depth;
                // Values are copied under the ROV lock and written after it is released, so the
                // lock is not held during port I/O.
                lock (rov.Lock)
                {
                    depth = rov.navigation.Depth;
                }
                port.Write(NMEA0183_Protocl_Generator.DPT(depth, 0));
            }

            if (SendHDG)
            {
                double mag, magdec;
                lock (rov.Lock)
                {
                    mag = rov.navigation.MagneticRaw;
                    magdec = rov.navigation.MagneticDeclination;

                }

                port.Write(NMEA0183_Protocl_Generator.HDG(mag, 0, magdec));
            }

            if (SendMTW)
            {
                double watertemp = 0;
                lock (rov.Lock)
                {
                    watertemp = rov.watertemp;
                }
                port.Write(NMEA0183_Protocl_Generator.MTW(watertemp));
            }

            if (SendPVRND)
            {
                DateTime now = DateTime.Now;
                double depth, yaw, pitch, roll;
                lock (rov.Lock)
                {
                    depth = rov.navigation.Depth;
                    yaw = rov.navigation.Yaw;
                    pitch = rov.navigation.Pitch;
                    roll = rov.navigation.Roll;
                }
                // The timestamp passed here is UTC.
                port.Write(NMEA0183_Protocl_Generator.PVRND
                    ( 
                    DateTime.UtcNow, 
                    depth, 
                    yaw,
                    pitch,
                    roll));
            }


            // This is only updated when a pass gets past the delay check, so skipped calls do not
            // push the next send later.
            lastTxTime = DateTime.Now;
        }
    }
}
