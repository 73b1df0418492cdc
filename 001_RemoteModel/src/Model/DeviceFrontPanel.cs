/*
 * Holds three front-panel switch states, Reset, Test and Isolate, each set through SetProperty
 * with its property name. It adds copy, value equality and a hash that agrees with that equality.
 */
using System;
using RemoteModel.Helpers;

namespace RemoteModel.Model
{
    [Serializable]
    public class DeviceFrontPanel : BindableBase, ICloneable,
                                    IEquatable<DeviceFrontPanel>
    {
        #region Public Properties
        
        private bool _reset;

        public bool Reset 
        {
            get { return _reset; }
            set
            {
                SetProperty(ref _reset, value, "Reset");
            }
        }
        
        private bool _test;

        public bool Test
        {
            get { return _test; }
            set
            {
                SetProperty(ref _test, value, "Test");
            }
        }
        
        private bool _isolate;

        public bool Isolate
        {
            get { return _isolate; }
            set
            {
                SetProperty(ref _isolate, value, "Isolate");
            }
        }
        
        #endregion
        public DeviceFrontPanel()
        {
        }
        /// <summary>
        /// All three values are bools, so the copy shares no state with its source.
        /// </summary>
        public object Clone()
        {
            return new DeviceFrontPanel()
                   {
                       Reset = this.Reset,
                       Test = this.Test,
                       Isolate = this.Isolate
                   };
        }

        /// <summary>
        /// Two panels are equal only when they have the same exact type and all three flags match.
        /// Null gives false.
        /// </summary>
        public bool Equals(DeviceFrontPanel other)
        {
            if (other != null && other.GetType() == GetType() &&
                this.Reset == other.Reset && this.Test == other.Test &&
                this.Isolate == other.Isolate)
                return true;
            return false;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as DeviceFrontPanel);
        }

        /// <summary>
        /// Hashes the same three flags that Equals compares, so equal panels give equal hashes. For
        /// example, two panels with only Test set hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            return new { Reset, Test, Isolate }.GetHashCode();
        }
    }
}
