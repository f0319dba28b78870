using System;

using SolviVia.Util;

namespace SolviVia.Communication
{
    /// <summary>
    /// This can get really complicated simply because its difficult to explain in english words.
    /// I use this method so I can general event handling for any sentence, and I have event
    /// handling for specific sentences.
    /// </summary>
    static class NMEA0183_Protocol_Manager
    {
        /// <summary>
        /// Declaration for an event type, I use the generic type so I don't have to create
        /// the same event type over and over for every  different NMEA0183 data sentence.
        /// </summary>
        public delegate void SentenceHandler<T>(object sender, SentenceHandlerEventArgs<T> e);

        /// <summary>
        /// This event handler just needs 1 type because GPS is so easy.  It carries the data
        /// package of the sentence that arrived.
        /// </summary>
        public class SentenceHandlerEventArgs<T> : EventArgs
        {
            public T data;

            public SentenceHandlerEventArgs(T dataPackage)
            {
                data = dataPackage;
            }
        }
        
        // This is an event handler for the general case where I don't need to parse the data
        // on the fly, but can wait until the consumer can to it
        private static SentenceHandler<NMEA0183_DataObject> handlerSentenceAll;
        public static event SentenceHandler<NMEA0183_DataObject> HANDLER_ALL
        {
            add 
            {
                // Take a snapshot of the current list, build a new combined list from it, and swap
                // it in only if nobody changed the field meanwhile. Delegates are immutable, so a
                // failed swap just retries with the value that won.
                SentenceHandler<NMEA0183_DataObject> eventHandler = handlerSentenceAll;
                SentenceHandler<NMEA0183_DataObject> comparison;

                do
                {
                    comparison = eventHandler;
                    // Delegate.Combine accepts a null first argument, so the first subscriber
                    // becomes the whole list.
                    SentenceHandler<NMEA0183_DataObject> newTemp = (SentenceHandler<NMEA0183_DataObject>)Delegate.Combine(comparison, value);
                    // CompareExchange returns what was in the field; if that differs from our
                    // snapshot another thread got in first and the loop goes around again.
                    eventHandler = System.Threading.Interlocked.CompareExchange(ref handlerSentenceAll, newTemp, comparison);
                } while (eventHandler != comparison);

            }
            remove 
            {
                // Same lock-free retry as add. Delegate.Remove leaves the list as it was if the
                // handler was never subscribed, and yields null when the last one goes.
                SentenceHandler<NMEA0183_DataObject> eventHandler = handlerSentenceAll;
                SentenceHandler<NMEA0183_DataObject> comparison;

                do
                {
                    comparison = eventHandler;
                    SentenceHandler<NMEA0183_DataObject> newTemp = (SentenceHandler<NMEA0183_DataObject>)Delegate.Remove(comparison, value);
                    eventHandler = System.Threading.Interlocked.CompareExchange(ref handlerSentenceAll, newTemp, comparison);
                } while (eventHandler != comparison);

            }
        }

        // These event handlers will be automatically fired when their specific types of NMEA0183
        // data sentences arrive from the source device
        // - GGA
        private static SentenceHandler<NMEA0183_GGA> handlerGGA;
        public static event SentenceHandler<NMEA0183_GGA> HANDLER_GGA
        {
            add
            {
                SentenceHandler<NMEA0183_GGA> eventHandler = handlerGGA;
                SentenceHandler<NMEA0183_GGA> comparison;

                do
                {
                    comparison = eventHandler;
                    // Same compare-and-swap loop as HANDLER_ALL, kept separate because each
                    // sentence type has its own backing field.
                    SentenceHandler<NMEA0183_GGA> newTemp = (SentenceHandler<NMEA0183_GGA>)Delegate.Combine(comparison, value);
                    eventHandler = System.Threading.Interlocked.CompareExchange(ref handlerGGA, newTemp, comparison);
                } while (eventHandler != comparison);
            }
            remove
            {
                SentenceHandler<NMEA0183_GGA> eventHandler = handlerGGA;
                SentenceHandler<NMEA0183_GGA> comparison;

                do
                {
                    comparison = eventHandler;
                    SentenceHandler<NMEA0183_GGA> newTemp = (SentenceHandler<NMEA0183_GGA>)Delegate.Remove(comparison, value);
                    eventHandler = System.Threading.Interlocked.CompareExchange(ref handlerGGA, newTemp, comparison);
                } while (eventHandler != comparison);
            }
        }

        // This is where the protocol parser will fire the events.  It will create new event arguments
        // for the ALL case, and for the GGA case.  In the specific cases, its assumed the consumer is
        // ready to consume the data as it comes in.
        //
        // Also note, you dont have to register for all if you don't want - its just implied
        public static void FireEvents(string src, string sentence)
        {
            // Is there anyone that cares about this (each field is read once, as a remove may
            // clear it between a check and a call)
            SentenceHandler<NMEA0183_DataObject> all = handlerSentenceAll;
            if (all != null)
            {
                // Handler was registered!  Hit it!
                all(null, new SentenceHandlerEventArgs<NMEA0183_DataObject>(new NMEA0183_DataObject(src, sentence)));
            }

            // Look at the format so we can fire off the specialized events
            string format = NMEA0183_Protocol_Parser.GetFormat(sentence);
            // Only GGA has a typed event; every other format reaches listeners through HANDLER_ALL
            // alone.
            if (format == "GGA")
            {
                SentenceHandler<NMEA0183_GGA> gga = handlerGGA;
                if (gga != null)
                {
                    // Handlers run on the caller's thread, with a null sender, and a throwing
                    // handler stops the rest of FireEvents.
                    gga(null, new SentenceHandlerEventArgs<NMEA0183_GGA>(new NMEA0183_GGA(src, sentence)));
                }
            }
        }

        // I may not even need these here, just an idea how to at least package the event handler
        // like this
        class GGA_EventWrapper
        {
            public event SentenceHandler<NMEA0183_GGA> handler;

            public void fire(NMEA0183_GGA data)
            {
                // Throws if nothing has subscribed, since the handler is invoked without a null
                // check.
                handler(null, new SentenceHandlerEventArgs<NMEA0183_GGA>(data));
            }

            public int test = 1;
        }
    }
}
