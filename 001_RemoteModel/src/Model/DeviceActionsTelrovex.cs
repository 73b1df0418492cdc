/*
 * Holds the action settings of a Telrovex detector: three byte remote values, three bool
 * remote-input flags, programmed-isolate and latching-alarm flags, two networking flags, and the
 * LatchingFaults inherited from DeviceActions. Each property declared here is stored through
 * SetProperty with its own backing field. Clone, Equals and GetHashCode each list the same eleven
 * values. A property added to the class therefore has to be added to all three, or a clone could
 * compare unequal to its source, or two equal objects could hash apart.
 */
using System;
using System.Xml.Serialization;



namespace RemoteModel.Model
{
    /// <summary>
    /// Action settings of an Telrovex detector. They cover remote-input values and flags, latching
    /// and networking options, plus LatchingFaults from DeviceActions.
    /// </summary>
    [Serializable]
    public class DeviceActionsTelrovex : DeviceActions, IEquatable<DeviceActionsTelrovex>
    {
        #region Network Setup
        //-----------------------------------------------------------
        //  Remote Isolate - PCI Page 127, Address 127
        //-----------------------------------------------------------
        private Byte _remoteIsolate;
        /// <summary>
        /// The three remote values are bytes, while the IsRemote properties further down are
        /// separate bools. The class does not tie a value to its flag, so each is set, copied and
        /// compared on its own.
        /// </summary>
        public Byte RemoteIsolate
        {
            get { return _remoteIsolate; }
            set { SetProperty(ref _remoteIsolate, value); }
        }

        //-----------------------------------------------------------
        //  Remote Reset - PCI Page 127, Address 126
        //-----------------------------------------------------------
        private Byte _remoteReset;
        public Byte RemoteReset
        {
            get { return _remoteReset; }
            set { SetProperty(ref _remoteReset, value); }
        }

        //-----------------------------------------------------------
        //  Remote Day/Night - PCI Page 127, Address 125
        //-----------------------------------------------------------
        private Byte _remoteDayNight;
        public Byte RemoteDayNight
        {
            get { return _remoteDayNight; }
            set { SetProperty(ref _remoteDayNight, value); }
        }
        #endregion
        //-----------------------------------------------------------
        #region Latching

        //-----------------------------------------------------------
        //  Programmed Isolate - PCI Page 170, Address 15
        //-----------------------------------------------------------
        private bool _programmedIsolate;
        /// <summary>
        /// XmlIgnore keeps this flag out of XmlSerializer output and input, yet Clone, Equals and
        /// GetHashCode still include it. So it survives a copy but not an XML round trip, where it
        /// comes back false.
        /// </summary>
        [XmlIgnore]
        public bool ProgrammedIsolate
        {
            get { return _programmedIsolate; }
            set { SetProperty(ref _programmedIsolate, value); }
        }


        //-----------------------------------------------------------
        //  Latching Alarms - PCI Page 170, Address 30
        //-----------------------------------------------------------
        private bool _latchingAlarms;
        public bool LatchingAlarms
        {
            get { return _latchingAlarms; }
            set { SetProperty(ref _latchingAlarms, value); }

        }

        #endregion
        //-----------------------------------------------------------
        #region Remote Inputs

        //-----------------------------------------------------------
        //  IsRemote Day/Night - PCI Page 127, Address 119
        //-----------------------------------------------------------
        private bool _isRemoteDayNight;
        public bool IsRemoteDayNight
        {
            get { return _isRemoteDayNight; }
            set { SetProperty(ref _isRemoteDayNight, value); }
        }

        //-----------------------------------------------------------
        //  IsRemote Isolate - PCI Page 127, Address 118
        //-----------------------------------------------------------
        private bool _isRemoteIsolate;
        public bool IsRemoteIsolate
        {
            get { return _isRemoteIsolate; }
            set { SetProperty(ref _isRemoteIsolate, value); }
        }

        //-----------------------------------------------------------
        //  IsRemote Reset - PCI Page 127, Address 117
        //-----------------------------------------------------------
        private bool _isRemoteReset;
        public bool IsRemoteReset
        {
            get { return _isRemoteReset; }
            set { SetProperty(ref _isRemoteReset, value); }
        }

        #endregion


        //-----------------------------------------------------------
        #region Networking

        //-----------------------------------------------------------
        //  Cascading Alarms - PCI Page 170, Address 193
        //-----------------------------------------------------------
        private bool _cascadingAlarms;
        public bool CascadingAlarms
        {
            get { return _cascadingAlarms; }
            set { SetProperty(ref _cascadingAlarms, value); }
        }

        //-----------------------------------------------------------
        //  Networking of Faults - PCI Page 170, Address 192
        //-----------------------------------------------------------
        private bool _networkingFaults;
        public bool NetworkingFaults
        {
            get { return _networkingFaults; }
            set { SetProperty(ref _networkingFaults, value); }
        }
        #endregion


        //-----------------------------------------------------------

        #region Clone
        public override Object Clone()
        {
            // Each property is copied by plain assignment. The ten declared in this class are
            // bytes or bools, so the copy holds its own values for all of them.
            DeviceActionsTelrovex res = new DeviceActionsTelrovex();

            res.NetworkingFaults =  this.NetworkingFaults;
            res.CascadingAlarms =   this.CascadingAlarms;
            res.LatchingAlarms =    this.LatchingAlarms;
            res.LatchingFaults =    this.LatchingFaults;
            res.ProgrammedIsolate =    this.ProgrammedIsolate;
            res.RemoteDayNight =    this.RemoteDayNight;
            res.RemoteReset =       this.RemoteReset;
            res.RemoteIsolate =     this.RemoteIsolate;
            res.IsRemoteDayNight =  this.IsRemoteDayNight;
            res.IsRemoteIsolate =   this.IsRemoteIsolate;
            res.IsRemoteReset =     this.IsRemoteReset;

            return res;
        }
        #endregion

        //-----------------------------------------------------------

        #region Equals
        public override bool Equals(object obj)
        {
            // The as cast turns any object that is not a DeviceActionsTelrovex into null, which
            // the typed overload answers with false.
            return this.Equals(obj as DeviceActionsTelrovex);
        }

        /// <summary>
        /// Equals implementation for base type DeviceActions
        /// </summary>
        public override bool Equals(DeviceActions other)
        {
            return this.Equals(other as DeviceActionsTelrovex);
        }

        public bool Equals(DeviceActionsTelrovex other)
        {
            // The test short-circuits at the first field that differs. The GetType test keeps a
            // derived instance unequal even when all eleven values match. For example, two
            // instances that differ only in RemoteReset, 2 against 3, pass the first four value
            // checks and fail at the RemoteReset line.
            if ((other != null)
                && (other.GetType()                      == this.GetType())
                && (this.LatchingFaults                  == other.LatchingFaults)
                && (this.CascadingAlarms                 == other.CascadingAlarms)
                && (this.NetworkingFaults                == other.NetworkingFaults)
                && (this.LatchingAlarms                  == other.LatchingAlarms)
                && (this.RemoteIsolate                   == other.RemoteIsolate)
                && (this.RemoteReset                     == other.RemoteReset)
                && (this.RemoteDayNight                  == other.RemoteDayNight)
                && (this.IsRemoteIsolate                 == other.IsRemoteIsolate)
                && (this.IsRemoteReset                   == other.IsRemoteReset)
                && (this.IsRemoteDayNight                == other.IsRemoteDayNight)
                && (this.ProgrammedIsolate                  == other.ProgrammedIsolate)
               )
            {
                return true;
            }
            else
                return false;
        }


        /// <summary>
        /// Hashes the values Equals compares, so equal objects hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            // The anonymous type combines the hashes of its eleven members, so any two instances
            // that Equals accepts yield the same hash. The member list must stay in step with the
            // fields Equals compares.
            return new
            {
                LatchingFaults, CascadingAlarms, NetworkingFaults, LatchingAlarms, RemoteIsolate, RemoteReset,
                RemoteDayNight, IsRemoteIsolate, IsRemoteReset, IsRemoteDayNight, ProgrammedIsolate
            }.GetHashCode();
        }
        #endregion
        //-----------------------------------------------------------
    }
}
