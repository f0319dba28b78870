using System;
using System.Collections.Generic;
using System.Text;

namespace SolviVia.Communication
{
    class NMEA0183_Protocol_Parser
    {
        // It is used to parse bytes out of the communication stream.
        public const char DELIM_SYNC = '$';
        public const char DELIM_FIELD = ',';
        public const char DELIM_CHKSUM = '*';
        public const char DELIM_EOL = '\n';

        // I cannot have a new buffer for each new sentence that arrives
        private const int MAX_SENTENCE_LENGTH = 256; 

        // These are legacy, but the PRO4 accepts them
        private const string GPGGA_SYNC = "GPGGA,";		// Could conceivably do fix and timing sync
        private const string GPZDA_SYNC = "GPZDA,";		// Sync time only (preferred method)
        private string syncStr = GPZDA_SYNC; // default

        public enum Status
        {
            SENTENCE_NOT_COMPLETE = 0,		// byte accepted, sentence not full
            SENTENCE_VALID = 1,				// good parse
            BAD_CHECKSUM = 2,				// bad parse
            ERR_OVERFLOW = 4,				// overflow 
            ERR_RESYNC = 8,					// unexpected sync
        };

        /// <summary>
        /// Assumes a '$' and a two-character talker before the three-character format.
        /// </summary>
        public static string GetFormat(string sentence)
        {
            return sentence.Substring(3, 3);
        }

        // Parse VR Commands From Data
        byte[] sentenceBuffer;
        uint len; // length of completed sentence
        uint si; // sentence counter
        public enum SyncState { no_sync = 0, data = 1 };
        private SyncState syncState;

        // These should be moved out at the point that we have other pieces of the GPS passed to NMEA properly!
        private StringBuilder syncTimeBuffer;
        private enum SyncTimeState { unsync = 0, syncStart, syncTime, syncDay, syncMonth, syncYear };
        private SyncTimeState timeSyncState;

        // One or the other but not both
        public static bool syncTime_onGGA = false;
        public static bool syncTime_onZDA = true;
        private string syncTimeTime = "";
        private string syncTimeDay = "";
        private string syncTimeMonth = "";
        private string syncTimeYear = "";


        public NMEA0183_Protocol_Parser()
            : base()
        {
            sentenceBuffer = new byte[MAX_SENTENCE_LENGTH];
            syncState = SyncState.no_sync;
            si = 0;
            len = 0;

            syncTimeBuffer = new StringBuilder(32);
            timeSyncState = SyncTimeState.unsync;

        }

        /// <summary>
        /// Feeds one byte at a time. SENTENCE_VALID means Str now holds a whole sentence, including
        /// the '\n'.
        /// </summary>
        public Status Parse(byte b)
        {
            Status status = Status.SENTENCE_NOT_COMPLETE; // default
            switch (syncState)
            {
                case SyncState.no_sync:
                    si = 0;
                    // Bytes before a '$' are written to slot 0 and overwritten, so the buffer
                    // starts with '$' once sync is found.
                    sentenceBuffer[si++] = b;
                    if (b == DELIM_SYNC)
                        syncState = SyncState.data;
                    status = Status.SENTENCE_NOT_COMPLETE;
                    break;

                case SyncState.data:
                    if (syncStr != null)
                    {
                        // si already counts the stored '$', so ctr is this byte's position after
                        // '$'. The first data byte is at position 0, which restarts time-sync
                        // tracking.
                        uint ctr = si - 1; // Already incremented?
                        if (ctr == 0)
                        {
                            timeSyncState = SyncTimeState.syncStart;
                            syncTimeBuffer.Remove(0, syncTimeBuffer.Length);
                        }
                        // Matches the sentence header one character at a time against syncStr; any
                        // mismatch drops time tracking until the next sentence.
                        if (ctr < syncStr.Length)
                        {
                            // Not the right message, fail.
                            // This should not be equal to the 0th character being passed in.
                            if (b != syncStr[(int)ctr])
                                timeSyncState = SyncTimeState.unsync;

                        }
                        else if (timeSyncState != SyncTimeState.unsync)
                        {
                            if (b == ',')
                            {
                                // Each comma moves to the next state and saves the text collected
                                // since the previous comma. This relies on the enum values staying
                                // in field order.
                                timeSyncState++;
                                switch (timeSyncState)
                                {
                                    case SyncTimeState.syncTime: syncTimeTime = syncTimeBuffer.ToString(); break;
                                    case SyncTimeState.syncDay: syncTimeDay = syncTimeBuffer.ToString(); break;
                                    case SyncTimeState.syncMonth: syncTimeMonth = syncTimeBuffer.ToString(); break;
                                    case SyncTimeState.syncYear: syncTimeYear = syncTimeBuffer.ToString(); break;
                                }

                                syncTimeBuffer.Remove(0, syncTimeBuffer.Length);
                            }
                            else syncTimeBuffer.Append((char)b);


                            if (syncTime_onZDA)
                            {
                                if (timeSyncState == SyncTimeState.syncYear)
                                {
                                    NMEA0183_TimeStamp ts = new NMEA0183_TimeStamp(syncTimeTime);
                                    timeSyncState = SyncTimeState.unsync;
                                }

                            }
                            else if (syncTime_onGGA)
                            {
                                if (timeSyncState == SyncTimeState.syncTime)
                                {
                                    timeSyncState = SyncTimeState.unsync;
                                }
                            }


                        }

                    }


                    // The sentence ends on '\n' alone. Any '\r' was already stored as data, and
                    // the checksum is not checked here.
                    if (b == DELIM_EOL)
                    {
                        // Currently this assumes "\r\n"
                        sentenceBuffer[si++] = b;
                        syncState = SyncState.no_sync;
                        len = si;
                        status = Status.SENTENCE_VALID;
                    }
                    else if (b == DELIM_SYNC)
                    {
                        // Often times we can loose sync, and a bad checksum can cause us to mis-socket
                        // a sync character and a null char that are pretty valid since the data is binary.
                        // instead of corrupting the data buffer simply reset and dump the current buffer.
                        // if the below code loops on itself we won't reset and should end up ignoring
                        // anything like this that may exist till we hit a terminal character. We need
                        // this to be the only place where we ignore such input, other wise the above if for
                        // sync synchronization is bunk.
                        si = 0;
                        sentenceBuffer[si++] = b;
                        status = Status.ERR_RESYNC;
                    }
                    else
                    {
                        // Check Buffer overflow
                        sentenceBuffer[si++] = b;
                        // Keeps si inside the buffer. The overflow status is overwritten just
                        // below, so the caller only sees SENTENCE_NOT_COMPLETE and the data is
                        // dropped.
                        if (si >= sentenceBuffer.Length)
                        {
                            si = 0;
                            syncState = SyncState.no_sync;
                            status = Status.ERR_OVERFLOW;
                        }
                        status = Status.SENTENCE_NOT_COMPLETE;
                    }
                    break;
            }

            return status;
        }
        public string Str
        {
            get
            {
                // len is set only on a completed sentence, so this returns the last complete one,
                // or an empty string before any.
                return Encoding.ASCII.GetString(sentenceBuffer, 0, (int)len);
            }
        }
    }
}
