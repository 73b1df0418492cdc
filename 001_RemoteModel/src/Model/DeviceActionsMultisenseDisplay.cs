/*
 * Holds the programmed-isolate timeout of a Multisense display module as a byte, together with the
 * inherited LatchingFaults, and supplies copy, equality and hashing over those two values. The
 * timeout bounds 1 and 7 are exposed as read-only properties for callers to use. The setter stores
 * any byte it is given. Clone, Equals and GetHashCode each list the same two values, so they must
 * change together.
 */
using System;
using System.Xml.Serialization;



namespace RemoteModel.Model
{
    /// <summary>
    /// Action settings of a Multisense display module. Here ProgrammedIsolate is a byte timeout
    /// rather than the bool of the Telrovex actions.
    /// </summary>
    [Serializable]
    public class DeviceActionsMultisenseDisplay : DeviceActions, IEquatable<DeviceActionsMultisenseDisplay>
    {
        #region Latching
        //-----------------------------------------------------------
        //  Programmed Isolate Timeout - PCI Page 170, Address 15
        //-----------------------------------------------------------
        private byte _programmedIsolate;
        public byte MinProgIsolateTimeout { get { return 1; } }
        public byte MaxProgIsolateTimeout { get { return 7; } }

        /// <summary>
        /// XmlIgnore leaves the timeout out when XmlSerializer writes or reads this type, so an
        /// instance read back from XML holds the field default of 0 until something sets it.
        /// </summary>
        [XmlIgnore]
        public byte ProgrammedIsolate
        {
            get { return _programmedIsolate; }
            set { SetProperty(ref _programmedIsolate, value); }
        }



        #endregion
        //-----------------------------------------------------------

        #region Clone
        public override Object Clone()
        {
            DeviceActionsMultisenseDisplay res = new DeviceActionsMultisenseDisplay();

            res.LatchingFaults =    this.LatchingFaults;
            res.ProgrammedIsolate = this.ProgrammedIsolate;

            return res;
        }
        #endregion

        //-----------------------------------------------------------

        #region Equals
        public override bool Equals(object obj)
        {
            return this.Equals(obj as DeviceActionsMultisenseDisplay);
        }

        /// <summary>
        /// Equals implementation for base type DeviceActions
        /// </summary>
        public override bool Equals(DeviceActions other)
        {
            // Lets a comparison typed as DeviceActions reach the typed overload. The as cast
            // yields null for any other subtype, and null returns false.
            return this.Equals(other as DeviceActionsMultisenseDisplay);
        }

        public bool Equals(DeviceActionsMultisenseDisplay other)
        {
            // The test short-circuits at the first mismatch. Because of the GetType test, a
            // derived instance is unequal even with matching values. For example, timeouts of 3
            // and 5 fail on the ProgrammedIsolate line.
            if ((other != null)
                    && (other.GetType()                     == this.GetType())
                    && (this.LatchingFaults                 == other.LatchingFaults)
                    && (this.ProgrammedIsolate == other.ProgrammedIsolate)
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
            return new { LatchingFaults, ProgrammedIsolate }.GetHashCode();
        }
        #endregion
        //-----------------------------------------------------------
    }
}
