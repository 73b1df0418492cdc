/*
 * Abstract base for device-specific miscellaneous settings, serialized to XML through the base
 * type, with each subclass supplying its own cloning and equality.
 */
using System;
using System.Xml.Serialization;

using RemoteModel.Helpers;

namespace RemoteModel.Model
{
	/// <summary>
	/// XmlSerializer only handles subclasses listed here when working through this base type, so
	/// each new subclass needs its own XmlInclude.
	/// </summary>
	[Serializable]
	[XmlInclude(typeof(DeviceMiscellaneousTelrovex))]
	[XmlInclude(typeof(DeviceMiscellaneousTelrovexNano))]
	[XmlInclude(typeof(DeviceMiscellaneousMultisense))]
	public abstract class DeviceMiscellaneous : BindableBase, ICloneable, IEquatable<DeviceMiscellaneous>
	{
		public DeviceMiscellaneous() { }

		/// <summary>
		/// These fixed bounds are the same for every subclass: months 0 to 12, years 0 to 2100.
		/// </summary>
		public int MinMonth { get { return 0; } }
		public int MaxMonth { get { return 12; } }
		public int MinYear { get { return 0; } }
		public int MaxYear { get { return 2100; } }

		#region ICloneable Members

		public abstract object Clone();

		#endregion

		#region IEquatable<DeviceMiscellaneous> Members

		public abstract bool Equals(DeviceMiscellaneous other);

		#endregion
	}
}
