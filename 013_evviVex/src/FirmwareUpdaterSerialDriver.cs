/*
 * Runs one serial port through a firmware upload. Every received byte is fed to a
 * ModifiedMegaLoadProtocol parser, and the state it returns decides whether to begin, send the
 * next page, finish or report an error. A 2.5-second timer is started once the device is ready for
 * data and restarted after each page. If it runs out, the transfer ends with an error event.
 * Progress goes out through FirmwareUpdateEvent. Bytes are only handled while allow_reflashing is
 * true, and every finished, failed or timed-out transfer clears that flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.IO.Ports;
using System.Timers;
using System.Windows.Threading;
using System.Windows;

namespace evviVex
{
    class FirmwareUpdaterSerialDriver
    {
        const int defaultTimeout_mS = 2500;

        CommPort port;

        Firmware_File firmware;
        /// <summary>
        /// Absolute address of the next page to send; runs from the image's addressStart up to at
        /// least addressEnd.
        /// </summary>
        int writeAddress;

        System.Timers.Timer timeoutTimer;

        private ModifiedMegaLoadProtocol protocol = new ModifiedMegaLoadProtocol();
        public string SerialNumberString
        {
            get
            {
                // Returns "ANY" when every byte is the broadcast value, which also holds for an
                // empty array; otherwise returns the bytes as ASCII text.
                Int32 cnt = 0;
                for (int i = 0; i < protocol.SerialNumberString.Length; i++)
                    if (protocol.SerialNumberString[i] == 0xAB)
                        cnt++;

                if (cnt == protocol.SerialNumberString.Length)
                    return "ANY";

                return System.Text.Encoding.ASCII.GetString(protocol.SerialNumberString);
            }

            set
            {
                if (value == null)
                    return;

                // Upper-casing and trimming make " any " select the protocol's broadcast array;
                // any other text is sent as its ASCII bytes.
                string snUpper = value.ToUpper().Trim();
                if (snUpper == "ANY")
                    protocol.SerialNumberString = protocol.BROADCAST_SN_STR;
                else
                    protocol.SerialNumberString = System.Text.Encoding.ASCII.GetBytes(snUpper);
            }
        }

        public FirmwareUpdaterSerialDriver()
        {
            // The timer is created stopped; the receive handler starts it.
            timeoutTimer = new System.Timers.Timer(defaultTimeout_mS);
            timeoutTimer.Elapsed += new ElapsedEventHandler(timeoutTimer_Elapsed);
        }

        private FirmwareUpdateEventHandler firmwareUpdateHandler;
        public event FirmwareUpdateEventHandler FirmwareUpdateEvent
        {
            // Lock-free add: the combine is retried until no other thread changed the handler
            // field between the read and the compare-exchange, so concurrent subscriptions are not
            // lost.
            add
            {
                FirmwareUpdateEventHandler snapshot;
                FirmwareUpdateEventHandler current = this.firmwareUpdateHandler;
                do
                {
                    snapshot = current;
                    FirmwareUpdateEventHandler updated = (FirmwareUpdateEventHandler)Delegate.Combine(snapshot, value);
                    current = Interlocked.CompareExchange<FirmwareUpdateEventHandler>(ref this.firmwareUpdateHandler, updated, snapshot);
                }
                while (current != snapshot);
            }
            remove
            {
                FirmwareUpdateEventHandler snapshot;
                FirmwareUpdateEventHandler current = this.firmwareUpdateHandler;
                do
                {
                    snapshot = current;
                    FirmwareUpdateEventHandler updated = (FirmwareUpdateEventHandler)Delegate.Remove(snapshot, value);
                    current = Interlocked.CompareExchange<FirmwareUpdateEventHandler>(ref this.firmwareUpdateHandler, updated, snapshot);
                }
                while (current != snapshot);
            }
        }

        private void FireEvent(FirmwareUpdateState state, string sn)
        {
            if (firmwareUpdateHandler != null)
            {
                // Percent is (writeAddress - addressStart) / (addressEnd - addressStart) * 100,
                // capped at 100; for example, start 0, end 16384 and writeAddress 4096 give 25.
                double sizeInBytes = firmware.addressEnd - firmware.addressStart;
                double per = Math.Min(100, (writeAddress-firmware.addressStart)/sizeInBytes * 100);
                FirmwareUpdateEventArgs e = new FirmwareUpdateEventArgs(per, state, sn);

                firmwareUpdateHandler(this, e);
            }
        }

        public bool Open(string portName, Firmware_File file)
        {
            firmware = file;
            if (port != null)
            {
                // A reopened driver disposes its previous port first.
                port.Dispose();
            }
            port = new CommPort();
            try
            {
                // Any exception while subscribing or opening makes Open return false.
                port.ReceivedData += new CommPort.ReceivedDataHandler(port_ReceivedData);
                port.Open(portName);
            }
            catch
            {
                return false;
            }

            return true;
        }

        public void SerialPortWrite(byte[] buf)
        {
            try
            {
                // Write errors are swallowed.
                port.Write(buf);
            }
            catch
            {
            }
        }

        public void Close()
        {
            port.Close();
        }


        void port_ReceivedData(object sender, CommPort.DataReceivedArgs dataArg)
        {
            CommPort port = (CommPort)sender;
            // With reflashing disabled, incoming bytes are discarded without reaching the parser,
            // so its state does not advance.
            if (allow_reflashing == false)
                return;

            // One buffer may carry several protocol steps; each byte is parsed in order and acted
            // on before the next.
            foreach (byte b in dataArg.buffer)
            {
                switch (protocol.parse(b, port))
                {
                    case (ModifiedMegaLoadProtocol.ProtocolState.WAIT_FOR_PROGRAM_READY):
                        {
                            // Stop then Start restarts the 2.5-second countdown from zero.
                            timeoutTimer.Stop();
                            timeoutTimer.Start();
                            writeAddress = firmware.addressStart;
                            FireEvent(FirmwareUpdateState.Downloading, protocol.DetectedSerialNumber);
                        }
                        break;

                    case (ModifiedMegaLoadProtocol.ProtocolState.PROGRAM_FLASH_OK):
                        {
                            // Each '!' from the device sends one page and advances by its size.
                            // With 128-byte pages, start 0 and end 300, pages go out at 0, 128 and
                            // 256. The third brings writeAddress to 384, which ends the transfer.
                            writeAddress += protocol.SendPage(writeAddress, firmware.buffer, firmware.addressStart, port);
                            timeoutTimer.Stop();
                            timeoutTimer.Start();
                            FireEvent(FirmwareUpdateState.Downloading, protocol.DetectedSerialNumber);
                            if (writeAddress >= firmware.addressEnd)
                            {
                                // The done marker follows the last page at once, without waiting
                                // for the device's reply to that page.
                                protocol.SendProgramFlashDone(port);
                                FireEvent(FirmwareUpdateState.Done, protocol.DetectedSerialNumber);
                                Reset();
                                allow_reflashing = false;
                            }
                        }
                        break;

                    case (ModifiedMegaLoadProtocol.ProtocolState.PROGRAM_FLASH_ERR):
                        {
                            FireEvent(FirmwareUpdateState.Error_General, protocol.DetectedSerialNumber);
                            // Reset returns the parser to idle, where a new '$' greeting starts
                            // detection again.
                            Reset();
                            allow_reflashing = false;
                        }
                        break;
                    case (ModifiedMegaLoadProtocol.ProtocolState.SERIAL_VERIFY_ERROR):
                        {
                            FireEvent(FirmwareUpdateState.Error_SN_Verify, protocol.DetectedSerialNumber);
                            Reset();
                            allow_reflashing = false;
                        }
                        break;             
                }
            }
        }

        /// <summary>
        /// Runs on a timer thread when no progress restarted the countdown within 2.5 seconds.
        /// </summary>
        void timeoutTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            FireEvent(FirmwareUpdateState.Error_General, protocol.DetectedSerialNumber);

            allow_reflashing = false;
            Reset();
        }

        /// <summary>
        /// Leaves allow_reflashing alone; callers clear it themselves.
        /// </summary>
        public void Reset()
        {
            timeoutTimer.Stop();
            writeAddress = 0;
            protocol.Reset();
        }

        public Firmware_File Firmware
        {
            set
            {
                // Installing a new image restarts the transfer state from the beginning.
                firmware = value;
                Reset();
            }
        }

        /// <summary>
        /// Set through FirmwareUpdater.AllowReflashing, and cleared here after every done, error or
        /// timeout outcome.
        /// </summary>
        public bool allow_reflashing = false;
    }
}
