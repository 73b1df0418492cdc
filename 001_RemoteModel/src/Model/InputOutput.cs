/*
 * Abstract bindable base for inputs and outputs that carries an external address and makes
 * subclasses supply Clone and typed Equals. The XmlInclude attributes let XmlSerializer handle
 * Input and Output through this base type.
 */
using System;
using System.Xml.Serialization;
using RemoteModel.Helpers;

namespace RemoteModel.Model
{
    [Serializable]
    [XmlInclude(typeof(Input))]
    [XmlInclude(typeof(Output))]
    public abstract class InputOutput : BindableBase,IEquatable<InputOutput>
    {
        private int _externalAddress;

        public abstract object Clone();

        public abstract bool Equals(InputOutput other);

        public int ExternalAddress
        {
            get
            {
                return _externalAddress;
            }
            set
            {
                SetProperty(ref _externalAddress, value);
            }
        }

        /// <summary>
        /// The 1 to 127 bounds are only published here; the ExternalAddress setter does not enforce
        /// them.
        /// </summary>
        public static byte MinExternalAddress => 1;

        public static byte MaxExternalAddress => 127;
    }
}
