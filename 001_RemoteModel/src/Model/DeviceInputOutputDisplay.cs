/*
 * Adds a list of ApicFunction entries to the input and output lists of DeviceInputOutput, and
 * widens copy and equality to cover that list. The object and DeviceInputOutput overloads of
 * Equals cast with as and forward to the typed Equals, so only another DeviceInputOutputDisplay
 * can match.
 */
using System;
using System.Collections.ObjectModel;
using SenseNET;

namespace RemoteModel.Model
{
    [Serializable]
    public class DeviceInputOutputDisplay : DeviceInputOutput,
                                            IEquatable<DeviceInputOutputDisplay>
    {
        private const int NumberApics = 1;

        /// <summary>
        /// Starts empty. The base constructor runs first and creates the input and output lists.
        /// </summary>
        public ObservableCollection<ApicFunction> ApicsList { get; set; }
        public DeviceInputOutputDisplay()
        {
            ApicsList = new ObservableCollection<ApicFunction>();
        }
        /// <summary>
        /// Rebuilds all three lists instead of calling the base Clone, which would return a plain
        /// DeviceInputOutput. Inputs and outputs are cloned, while each APIC entry is added as it
        /// is.
        /// </summary>
        public override object Clone()
        {
            DeviceInputOutputDisplay deviceIo = new DeviceInputOutputDisplay { InputsList = new ObservableCollection<Input>() };
            foreach (Input input in InputsList)
            {
                deviceIo.InputsList.Add((Input)input.Clone());
            }
            deviceIo.OutputsList = new ObservableCollection<Output>();
            foreach (Output output in OutputsList)
            {
                deviceIo.OutputsList.Add((Output)output.Clone());
            }
            deviceIo.ApicsList = new ObservableCollection<ApicFunction>();
            foreach (ApicFunction apic in ApicsList)
            {
                deviceIo.ApicsList.Add(apic);
            }
            return deviceIo;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as DeviceInputOutputDisplay);
        }

        public override bool Equals(DeviceInputOutput other)
        {
            return Equals(other as DeviceInputOutputDisplay);
        }

        /// <summary>
        /// Inputs, outputs and APICs must match in count and order. Null or a different exact type
        /// gives false.
        /// </summary>
        public bool Equals(DeviceInputOutputDisplay other)
        {
            if (other != null && other.GetType() == GetType())
            {
                if (other.InputsList == null || other.OutputsList == null)
                    return false;
                if (other.InputsList.Count != InputsList.Count ||
                    other.OutputsList.Count != OutputsList.Count ||
                    other.ApicsList.Count != ApicsList.Count)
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
                // The APIC entries are compared in order, like the inputs and outputs above.
                for (int i = 0; i < ApicsList.Count; i++)
                {
                    if (!ApicsList[i].Equals(other.ApicsList[i]))
                        return false;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Uses the base hash of the input and output counts, which leaves the APIC list out. Equal
        /// objects still hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
