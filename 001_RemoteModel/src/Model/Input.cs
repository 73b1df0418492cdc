/*
 * Holds an input channel's settings, adding an input function and an influence to the base
 * InputOutput. Clone and the Equals overloads cover those two values plus ExternalAddress from the
 * base. The override of Equals(InputOutput) sends comparisons made from base-typed code to the
 * typed check.
 */
using System;

using SenseNET;

namespace RemoteModel.Model
{
    [Serializable]
    public class Input : InputOutput, IEquatable<Input>
    {
        #region Properties

        public InputFunction InputFunction
        {
            get => _inputFunction;


            set => SetProperty(ref _inputFunction, value);
            
        }

        public InputInfluence Influence
        {
            get => _influence;


            set => SetProperty(ref _influence, value);
            
        }

        #endregion

        #region Attributes

        private InputFunction _inputFunction;

        private InputInfluence _influence;

        #endregion

        #region Constructor

        public Input()
        {
        }
        #endregion

        public override object Clone()
        {
            // Copies only InputFunction, Influence and ExternalAddress. Any other state the base
            // holds keeps the new instance's defaults.
            return new Input
            {
                InputFunction = InputFunction,
                Influence = Influence,
                ExternalAddress = ExternalAddress
            };
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as Input);
        }

        public override bool Equals(InputOutput other)
        {
            // The as cast gives null for an Output or for null, so such a comparison returns
            // false.
            return Equals(other as Input);
        }

        public bool Equals(Input other)
        {
            if (other != null && other.GetType() == GetType()
                              && InputFunction == other.InputFunction
                              && ExternalAddress == other.ExternalAddress
                              && Influence == other.Influence)
            {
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
