/*
 * Tracks one communication request, identified by a packet number and a request number. A
 * stopwatch measures its processing time, a non-null error message marks failure, and an optional
 * reset event lets callers block until the request is done.
 */
using System;
using System.Threading;

namespace Meldevio.Device.Dtm
{
    class CommunicationRequestStatistic
    {
        public int PacketNumber;
        public int RequestNumber;
        public System.Diagnostics.Stopwatch Stopwatch;
        public bool IsCompleted;
        public String ErrorMessage;
        public ManualResetEvent CompletedEvent;

        public CommunicationRequestStatistic( int packetNumber, int requestNumber )
        {
            PacketNumber = packetNumber;
            RequestNumber = requestNumber;
            Stopwatch = new System.Diagnostics.Stopwatch();
            IsCompleted = false;
            ErrorMessage = null;
            CompletedEvent = null;
        }

        public int ProcessTime
        {
            get
            {
                return (int)Stopwatch.ElapsedMilliseconds;
            }
        }

        public bool IsErrorOccured
        {
            get
            {
                return ErrorMessage != null;
            }
        }

        /// <summary>
        /// Returns at once when no event has been assigned, which is the state the constructor
        /// leaves behind.
        /// </summary>
        public void Wait()
        {
            if (CompletedEvent != null)
                CompletedEvent.WaitOne();
        }
    }
}
