/*
 * Holds the latching-alarm flag of a Multisense detector alongside the LatchingFaults inherited
 * from DeviceActions, and gives the pair value copy, value equality and a matching hash. Clone,
 * Equals and GetHashCode each cover exactly these two flags, so a property added here has to be
 * added to all three, or copies and their source would compare unequal.
 */
using System;
using System.Xml.Serialization;



namespace RemoteModel.Model
{
    [Serializable]
    public class DeviceActionsMultisenseDetector : DeviceActions, IEquatable<DeviceActionsMultisenseDetector>
    {
        #region Latching

        //-----------------------------------------------------------
        //  Latching Alarms - PCI Page 169, Address 30
        //-----------------------------------------------------------
        private bool _latchingAlarms;
        public bool LatchingAlarms
        {
            get { return _latchingAlarms; }
            set { SetProperty(ref _latchingAlarms, value); }

        }

        #endregion
        //-----------------------------------------------------------

        #region Clone
        public override Object Clone()
        {
            // The copy is built with the parameterless constructor and then given both flags, so
            // it equals the source under Equals.
            DeviceActionsMultisenseDetector res = new DeviceActionsMultisenseDetector();

            res.LatchingAlarms =    this.LatchingAlarms;
            res.LatchingFaults =    this.LatchingFaults;

            return res;
        }
        #endregion

        //-----------------------------------------------------------

        #region Equals
        public override bool Equals(object obj)
        {
            return this.Equals(obj as DeviceActionsMultisenseDetector);
        }

        /// <summary>
        /// Equals implementation for base type DeviceActions
        /// </summary>
        public override bool Equals(DeviceActions other)
        {
            return this.Equals(other as DeviceActionsMultisenseDetector);
        }

        public bool Equals(DeviceActionsMultisenseDetector other)
        {
            // A null other returns false; this includes a failed as cast in the other two
            // overloads. The GetType test makes an instance of a derived class unequal even when
            // both flags match.
            if ((other != null)
                    && (other.GetType() == this.GetType())
                    && (this.LatchingFaults == other.LatchingFaults)    
                    && (this.LatchingAlarms == other.LatchingAlarms)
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
            // The anonymous type's hash is built from its member values, so two instances that
            // both hold LatchingFaults false and LatchingAlarms true hash the same.
            return new { LatchingFaults, LatchingAlarms }.GetHashCode();
        }
        #endregion
        //-----------------------------------------------------------
    }
}
