/*
 * Abstract models for pipe airflow settings: PipeFlowRate keeps a high and a low flow limit as
 * bytes, and the abstract PipeFlowRateTelrovex adds a FlowRate byte. Both store values through
 * BindableBase.SetProperty. XmlInclude lets XmlSerializer handle the six listed derived types
 * through a PipeFlowRate reference.
 */
using System;
using System.Xml.Serialization;


namespace RemoteModel.Model
{
    [Serializable]
    [XmlInclude(typeof(PipeFlowRateHSSD2))]
    [XmlInclude(typeof(PipeFlowRateOther))]
	[XmlInclude(typeof(PipeFlowRateStratosNano))]
	[XmlInclude(typeof(PipeFlowRateStampStratos))]
	[XmlInclude(typeof(PipeFlowRateMultisense))]
	[XmlInclude(typeof(PipeFlowRateTelrovex))]
	public abstract class PipeFlowRate : Helpers.BindableBase, ICloneable, IEquatable<PipeFlowRate>
    {
        private byte _flowHighLimit;

        public byte FlowHighLimit
        {
            get { return _flowHighLimit; }
            set { SetProperty(ref _flowHighLimit, value); }
        }

        /// <summary>
        /// No check keeps FlowLowLimit at or below FlowHighLimit.
        /// </summary>
        private byte _flowLowLimit;
        public byte FlowLowLimit
        {
            get { return _flowLowLimit; }
            set { SetProperty(ref _flowLowLimit, value); }
        }

        public abstract object Clone();

        public abstract bool Equals(PipeFlowRate other);
    }
	[Serializable]
	public abstract class PipeFlowRateTelrovex : PipeFlowRate, IEquatable<PipeFlowRateTelrovex>
	{
		private byte _flowRate;

		public byte FlowRate
		{
			get { return _flowRate; }
			set { SetProperty(ref _flowRate, value); }
		}
		/// <summary>
		/// This is redeclared abstract, so every concrete Telrovex type must supply its own copy.
		/// </summary>
		public abstract override object Clone();

		/// <summary>
		/// An overload beside Equals(PipeFlowRate), so concrete Telrovex types implement both; a
		/// call whose argument is typed PipeFlowRateTelrovex binds to this one.
		/// </summary>
		public abstract bool Equals(PipeFlowRateTelrovex other);
	}
}
