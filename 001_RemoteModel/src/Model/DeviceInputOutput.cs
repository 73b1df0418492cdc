/*
 * Holds a device's lists of inputs and outputs, with deep copy and ordered, element-by-element
 * equality. The XmlInclude attribute lets XmlSerializer write and read a DeviceInputOutputDisplay
 * wherever this type is declared. Clone and Equals are virtual so the display subclass can take
 * its extra list into account.
 */
using System;
using System.Collections.ObjectModel;
using RemoteModel.Helpers;

namespace RemoteModel.Model
{
    [Serializable]
    [System.Xml.Serialization.XmlInclude(typeof(DeviceInputOutputDisplay))]
    public class DeviceInputOutput : BindableBase, ICloneable,
                                     IEquatable<DeviceInputOutput>
    {
        private const int NumberInputs = 2;
        private const int NumberOutputs = 3;

        /// <summary>
        /// Both address limits are read straight from InputOutput and cannot be set here.
        /// </summary>
        public byte MinExternalAddress
        {
            get { return InputOutput.MinExternalAddress; }
        }

        public byte MaxExternalAddress
        {
            get { return InputOutput.MaxExternalAddress; }
        }
        
        /// <summary>
        /// Both lists start empty from the constructor and can be replaced as a whole through the
        /// setters.
        /// </summary>
        public ObservableCollection<Input> InputsList { get; set; }
        public ObservableCollection<Output> OutputsList { get; set; }

        public DeviceInputOutput()
        {
            InputsList = new ObservableCollection<Input>();
            OutputsList = new ObservableCollection<Output>();
        }
        
        /// <summary>
        /// Each Input and Output is cloned into new collections, so edits to the copy's entries do
        /// not reach this object.
        /// </summary>
        public virtual object Clone()
        {
            DeviceInputOutput deviceIo = new DeviceInputOutput { InputsList = new ObservableCollection<Input>() };
            foreach (Input input in InputsList)
            {
                deviceIo.InputsList.Add((Input)input.Clone());
            }

            deviceIo.OutputsList = new ObservableCollection<Output>();
            foreach (Output output in OutputsList)
            {
                deviceIo.OutputsList.Add((Output)output.Clone());
            }
            return deviceIo;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as DeviceInputOutput);
        }

        /// <summary>
        /// The lists must match in count and order, so [A, B] and [B, A] differ. A null list on
        /// other gives false. A different exact type, such as DeviceInputOutputDisplay, also gives
        /// false.
        /// </summary>
        public virtual bool Equals(DeviceInputOutput other)
        {
            if (other != null && other.GetType() == GetType())
            {
                if (other.InputsList == null || other.OutputsList == null)
                    return false;
                if (other.InputsList.Count != InputsList.Count ||
                    other.OutputsList.Count != OutputsList.Count)
                    return false;
                for (int i = 0; i < InputsList.Count; i++)
                {
                    if (!InputsList[i].Equals(other.InputsList[i]))
                        return false;
                }
                for (int i = 0; i < OutputsList.Count; i++)
                {
                    if (!OutputsList[i].Equals(other.OutputsList[i]))
                        return false;
                }
                return true;
            }
            return false;
        }

        public override int GetHashCode()
        {
            // The entries are compared one by one in Equals; only their numbers are hashed.
            return new { Inputs = InputsList?.Count, Outputs = OutputsList?.Count }.GetHashCode();
        }
    }
}
