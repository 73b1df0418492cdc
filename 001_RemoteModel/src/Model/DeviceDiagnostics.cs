/*
 * Wraps one SenseNET.DiagnosticsType value in a bindable model that starts at ALL, with a copy and
 * a value comparison of that single field.
 */
using System;
using RemoteModel.Helpers;

namespace RemoteModel.Model
{
    [Serializable]
    public class DeviceDiagnostics : BindableBase, ICloneable, IEquatable<DeviceDiagnostics>
    {
        public SenseNET.DiagnosticsType Diagnostics { get { return _diagnostics; } set { SetProperty(ref _diagnostics, value); } }
        private SenseNET.DiagnosticsType _diagnostics;

        public DeviceDiagnostics()
        {
            // Every new instance starts at ALL, including each clone before its field is copied.
            Diagnostics = SenseNET.DiagnosticsType.ALL;
        }

        public object Clone()
        {
            var clone = new DeviceDiagnostics();

            clone.Diagnostics = Diagnostics;

            return clone;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as DeviceDiagnostics);
        }

        public bool Equals(DeviceDiagnostics other)
        {
            // Only an object of the exact same runtime type with the same Diagnostics value counts
            // as equal; null gives false.
            if (other != null && other.GetType() == GetType())
            {
                if (other.Diagnostics != Diagnostics)
                    return false;

                return true;
            }
            return false;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
