using System;
using System.Diagnostics;

namespace RemoteModel.Helpers
{
    /// <summary>
    /// Trace class for logging.
    /// </summary>
    public static class DebugTrace {
        /// <summary>
        /// Type of information to log.
        /// </summary>
        public enum TraceType {
            Exception,
            Information,
            Event,
            Error
        };


        /// <summary>
        /// Returns the trace source configured for the remote model library.
        /// </summary>
        public static TraceSource Source
        {
            // The same instance lives for the whole process. It takes its settings from the trace
            // source named "RemoteModel" in the application configuration.
            get { return _remoteModelTrace; }
        }


        /// <summary>
        /// Trace entry point; it currently writes nothing.
        /// </summary>
        /// <param name="type"></param>
        /// <param name="currentClass"></param>
        /// <param name="currentMethod"></param>
        /// <param name="message"></param>
        public static void WriteLine(TraceType type, string currentClass, string currentMethod, string message) {
         
        }

        /// <summary>
        /// Converts message bytes to a readable string in hex.
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        public static string ConvertMessageBytesToString(byte[] message) {
            // An empty array returns an empty string. A null array throws when the loop starts.
            string msg = "";

            foreach (var aB in message)
            {
                // Each byte becomes two uppercase hex digits and a space, so {0x0A, 0xFF} gives
                // "0A FF " with a trailing space.
                msg = msg + aB.ToString("X2") + " ";
            }

            return msg;
        }


        // Private global variables ------------------------------------

        private static TraceSource _remoteModelTrace = new TraceSource("RemoteModel");
    }


    /// <summary>
    /// Remote Model Trace Listener. It is the listener for event raised from the Remote Model.
    /// </summary>
    public class RemoteModelListener : DefaultTraceListener
    {
        public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string message)
        {
            // Only the message text is written. Source, event type and id are dropped.
            WriteLine(message);
        }
    }
}
