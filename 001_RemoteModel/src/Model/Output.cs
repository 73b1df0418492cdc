/*
 * Holds an output channel's settings, adding an output function and an Influence to the base
 * InputOutput. It mirrors Input: Clone and the typed Equals cover those two values plus the base's
 * ExternalAddress, and Equals(InputOutput) redirects base-typed comparisons to the typed check.
 */
using System;
using SenseNET;

namespace RemoteModel.Model
{
    [Serializable]
    public class Output : InputOutput, IEquatable<Output>
    {
        #region Properties

        /// <summary>
        /// This property uses the Influence type, while Input uses InputInfluence, so the two
        /// classes' influence values are not interchangeable.
        /// </summary>
        public Influence Influence
        {
            get => _influence;


            set => SetProperty(ref _influence, value);
            
        }

        public OutputFunction OutputFunction
        {
            get => _outputFunction;


            set => SetProperty(ref _outputFunction, value);
            
        }

        #endregion

        #region Attributes

        private Influence _influence;

        private OutputFunction _outputFunction;

        #endregion

        #region Constructor

        public Output()
        {
        }
        #endregion

        public override object Clone()
        {
            return new Output
            {
                OutputFunction = OutputFunction,
                Influence = Influence,
                ExternalAddress = ExternalAddress
            };
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as Output);
        }

        public override bool Equals(InputOutput other)
        {
            // The as cast makes an Input, or any other non-Output, compare unequal. The GetType
            // check in the typed Equals also rejects subclasses of Output.
            return Equals(other as Output);
        }

        public bool Equals(Output other)
        {
            if (other != null && other.GetType() == GetType()
                              && OutputFunction == other.OutputFunction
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
