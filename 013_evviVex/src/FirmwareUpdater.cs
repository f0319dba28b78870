/*
 * Coordinates a firmware update across serial ports. It picks the newest .hex file from a list of
 * folders, loads it into a Firmware_File, and gives it, with the serial number and reflash flag,
 * to one FirmwareUpdaterSerialDriver per port. OpenFile may run before OpenSerialPorts, in which
 * case the file is passed to each driver's Open. It may also run after, in which case it is pushed
 * through the drivers' Firmware setter. Attach, Detach, AllowReflashing and SerialPortWrite only
 * reach drivers that exist when they are called, so they belong after OpenSerialPorts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;

namespace evviVex
{
    class FirmwareUpdater
    {
        const string FirmwareExtention = ".hex";

        Firmware_File firmwareFile;
        FirmwareUpdaterSerialDriver[] driver;

        string _SerialNumberString;

        /// <summary>
        /// Keeps the highest version parsed from files named baseName*.hex across all folders, and
        /// returns null if none is above 0. Names that don't parse and folders that raise
        /// IOException are skipped. On equal versions the first file found wins.
        /// </summary>
        public string FindLatestFirmwareLocal(List<string> searchPath, string baseName)
        {
            double maxSoFarVersion = 0;
            string maxSoFarFilename = null;
            string[] fnames = null;

            foreach (string path in searchPath)
            {
                try
                {
                    fnames = Directory.GetFiles(path, baseName + "*" + FirmwareExtention);
                    foreach (string f in fnames)
                    {
                        try
                        {
                            // Both naming styles are compared on one scale: "fw_2.hex" gives 2
                            // while "fw_1_2_3.hex" gives 10203, so the three-field name ranks
                            // higher.
                            double myVersion = FirmwareUpdater.GetVersionFromFilename(f);
                            if (myVersion > maxSoFarVersion)
                            {
                                maxSoFarVersion = myVersion;
                                maxSoFarFilename = f;
                            }
                        }
                        catch (FormatException)
                        {
                            continue;
                        }
                    }
                }
                catch (System.IO.IOException)
                {
                }
            }
            return maxSoFarFilename;
        }
        public bool OpenFile(string fname)
        {
            firmwareFile = new Firmware_File();

            if (firmwareFile.Open(fname) == false)
            {
                return false;
            }

            FileInfo finfo = new FileInfo(fname);
            // A copy is kept in the Firmware folder that SearchPath also scans; a failed copy, for
            // example when the file is already there, is ignored.
            String localFilename =
                        System.Environment.GetFolderPath(
                        System.Environment.SpecialFolder.LocalApplicationData) +
                        @"\SolviVia\Firmware\" + finfo.Name;


            try
            {
                finfo.CopyTo(localFilename);
            }
            catch
            {
            }

            // The Firmware setter also resets each driver's transfer state.
            if (driver != null)
                foreach (FirmwareUpdaterSerialDriver d in driver)
                    d.Firmware = firmwareFile;

            return true;
        }
        public void Attach(FirmwareUpdateEventHandler handler)
        {
            if (driver != null)
                foreach (FirmwareUpdaterSerialDriver d in driver)
                    d.FirmwareUpdateEvent += new FirmwareUpdateEventHandler(handler);
        }
        public void Detach(FirmwareUpdateEventHandler handler)
        {
            if (driver != null)
                foreach (FirmwareUpdaterSerialDriver d in driver)
                    d.FirmwareUpdateEvent -= new FirmwareUpdateEventHandler(handler);
        }
        public void OpenSerialPorts(string portName)
        {
            String[] portList = null;

            // A null name opens a driver on every port the system lists; otherwise only the named
            // port is opened.
            if (portName == null)
                portList = SerialPort.GetPortNames();
            else
                portList = new String[1] { portName };

            driver = new FirmwareUpdaterSerialDriver[portList.Length];

            int i = 0;
            foreach (String s in portList)
            {
                driver[i] = new FirmwareUpdaterSerialDriver();
                driver[i].Open(s, firmwareFile);
                // Copies the stored SerialNumberString value, even one set before any port was
                // opened.
                driver[i].SerialNumberString = SerialNumberString;
                i++;
            }
        }
        public void CloseSerialPorts()
        {
            if (driver != null)
                foreach (FirmwareUpdaterSerialDriver d in driver)
                    d.Close();
        }

        /// <summary>
        /// Splits the file name on '_' and '.'; any other count throws FormatException. Example:
        /// "fw_12.hex" gives 12, and "fw_1_2_3.hex" gives 1*10000 + 2*100 + 3 = 10203.
        /// </summary>
        public static double GetVersionFromFilename(string fname)
        {
            string[] splitVec = Path.GetFileName(fname).Split(new char[] { '_', '.' });
            if (splitVec.Length == 3)
            {
                double val = Double.Parse(splitVec[splitVec.Length - 2]);
                return val;
            }
            else if (splitVec.Length == 5)
            {
                double val = 0;
                int index = splitVec.Length - 2;

                val += Double.Parse(splitVec[index]);
                --index;
                val += Double.Parse(splitVec[index]) * 100;
                --index;
                // Each lower field is weighted by 100, so versions keep their order only while
                // those fields stay below 100.
                val += Double.Parse(splitVec[index]) * 10000;
                --index;
                return val;
            }

            throw new FormatException();
        }

        /// <summary>
        /// Write-only, and only applied to drivers that already exist.
        /// </summary>
        public bool AllowReflashing
        {
            set
            {
                if (driver != null)
                {
                    foreach (FirmwareUpdaterSerialDriver d in driver)
                        d.allow_reflashing = value;
                }
            }
        }

        public void SerialPortWrite(byte[] buf)
        {
            // The same bytes go to every open port.
            if (driver != null)
                foreach (FirmwareUpdaterSerialDriver d in driver)
                d.SerialPortWrite(buf);
        }

        public string SerialNumberString
        {
            get
            {
                return _SerialNumberString;
            }
            set
            {
                // A null is ignored and the previous value kept; the value is stored even with no
                // drivers, so ports opened later pick it up.
                if (value == null)
                    return;

                _SerialNumberString = value;

                if (driver == null)
                    return;

                if (driver.Length == 0)
                    return;

                foreach (FirmwareUpdaterSerialDriver d in driver)
                    d.SerialNumberString = value;
            }
        }
    }
}
