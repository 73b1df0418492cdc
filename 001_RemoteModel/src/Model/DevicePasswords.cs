using System;
using System.Xml.Serialization;

using RemoteModel.Helpers;

namespace RemoteModel.Model
{
	/// <summary>
	/// Listing subclasses lets XmlSerializer write them through a DevicePasswords reference.
	/// </summary>
	[Serializable]
	[XmlInclude(typeof(DevicePasswordsTelrovex))]
	[XmlInclude(typeof(DeviceMultisensePasswords))]
	public abstract class DevicePasswords : BindableBase, IEquatable<DevicePasswords>
	{
		// This constructor must be empty, as it is called by derived objects
		public DevicePasswords() { }

		#region Clone

		/// <summary>
		/// Declared without ICloneable, so only DevicePasswords references expose it.
		/// </summary>
		public abstract object Clone();

		#endregion

		#region IEquatable<DevicePasswords> Members

		public abstract bool Equals(DevicePasswords other);

		#endregion		
	}
}
