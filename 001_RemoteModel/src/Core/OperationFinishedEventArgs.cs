/*
 * Carries the outcome of an operation to OperationFinished subscribers. It holds which operation
 * ended, whether it succeeded, an exception or a list of error ids, an optional new address and
 * port, and whether the initial sequence should follow. Each constructor sets a different subset
 * of these and handles IsFinishedCorrectly in its own way: from the exception, from the error
 * list's count, unconditionally true, or leaving it unset. Equality compares all seven values,
 * with Ip, Error and ErrorId compared by reference.
 */
namespace RemoteModel.Core
{
    using System;
    using System.Collections.Generic;
    using System.Net;

    public class OperationFinishedEventArgs : EventArgs
    {
        public MainState Operation { get; private set; }

        public bool IsFinishedCorrectly { get; private set; }

        public Exception Error { get; private set; }

        public List<int> ErrorId { get; private set; } 

        public IPAddress Ip { get; private set; }

        public int TcpPort { get; private set; }

        public bool StartInitialSequence { get; private set; }

        /// <summary>
        /// Here success means only that error is null.
        /// </summary>
        public OperationFinishedEventArgs(MainState operation, Exception error = null)
        {
            Operation = operation;
            this.Error = error;
            if (error != null)
            {
                this.IsFinishedCorrectly = false;
            }
            else
            {
               this.IsFinishedCorrectly = true; 
            }  
        }

        public OperationFinishedEventArgs(MainState operation, List<int> errorId, Exception error = null)
        {
            Operation = operation;
            this.ErrorId = errorId;
            this.Error = error;
            // errorId must not be null; an empty list means success even when error is non-null.
            if (errorId.Count == 0)
            {
                IsFinishedCorrectly = true;
            }
            else
            {
                IsFinishedCorrectly = false;
            }
        }

        /// <summary>
        /// Used when a step ends with a new address and port to connect to. It always reports
        /// success; the error list passed in is kept for Core to pass on.
        /// </summary>
        public OperationFinishedEventArgs(MainState operation, List<int> errorId, IPAddress ip, int tcpPort)
        {
            Operation = operation;
            this.ErrorId = errorId;
            this.Ip = ip;
            this.TcpPort = tcpPort;
            this.IsFinishedCorrectly = true;
        }

        /// <summary>
        /// IsFinishedCorrectly is not set by this constructor, and Error stays null.
        /// </summary>
        public OperationFinishedEventArgs(MainState operation, bool startInitialSequence = false)
        {
            Operation = operation;
            this.StartInitialSequence = startInitialSequence;
        }

        public override bool Equals(object obj)
        {
            OperationFinishedEventArgs eventArg = obj as OperationFinishedEventArgs;
            if (eventArg == null)
            {
                return false;
            }

            // Ip, Error and ErrorId are compared with ==, which for these types compares
            // references, so args built from two separate lists with the same ids are not equal.
            if (eventArg.Ip == this.Ip &&
                eventArg.TcpPort == this.TcpPort &&
                eventArg.Operation == this.Operation &&
                eventArg.Error == this.Error &&
                eventArg.ErrorId == this.ErrorId &&
                eventArg.IsFinishedCorrectly == this.IsFinishedCorrectly &&
                this.StartInitialSequence == eventArg.StartInitialSequence)
            {
                return true;
            }
            return false;
        }

        public override int GetHashCode()
        {
            // Hashes the same seven values through an anonymous type, so args that compare equal
            // also give equal hashes.
            return new { Ip, TcpPort, Operation, Error, ErrorId, IsFinishedCorrectly, StartInitialSequence }.GetHashCode();
        }
    }
}
