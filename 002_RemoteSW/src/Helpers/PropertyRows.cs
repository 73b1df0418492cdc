using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Net;
using System.Reflection;
using System.Windows.Data;

namespace RemoteSW.Helpers
{
    /// <summary>
    /// One settable property of a settings object, or one item of a list, edited as text: Value reads
    /// the property and writes the typed text back converted to the property's (or the item's) type. A
    /// text that does not convert throws, which a binding with ValidatesOnExceptions shows as a
    /// validation error.
    /// </summary>
    public class PropertyRow
    {
        private object _target;
        private PropertyInfo _property;
        /// <summary>
        /// The item's index when the property is the list's indexer, else null.
        /// </summary>
        private object[] _index;

        public string Name { get; private set; }

        public string Value
        {
            get
            {
                try
                {
                    return Convert.ToString(_property.GetValue(_target, _index), CultureInfo.CurrentCulture);
                }
                catch (TargetInvocationException)
                {
                    return "";
                }
            }
            set
            {
                Type type = _index == null ? _property.PropertyType : _property.GetValue(_target, _index).GetType();
                _property.SetValue(_target, type == typeof(IPAddress) ? IPAddress.Parse(value) : TypeDescriptor.GetConverter(type).ConvertFromString(value), _index);
            }
        }

        public PropertyRow(object target, PropertyInfo property, string name, object[] index = null)
        {
            _target = target;
            _property = property;
            Name = name;
            _index = index;
        }
    }

    /// <summary>
    /// The rows of a settings object: its public settable properties of a simple type (value types,
    /// strings, IP addresses), then those of the RemoteModel.Model objects it holds, one level deep, as
    /// "Server.User", and the items of its lists (collections and arrays), one level deep too: an item
    /// of a simple type as "BusDevices[3]", a RemoteModel.Model item by its rows, as "InputsList[0].Name".
    /// </summary>
    public class PropertyRows : List<PropertyRow>
    {
        private static readonly PropertyInfo ListItem = typeof(IList).GetProperty("Item");

        public PropertyRows(object target, string prefix = "")
        {
            foreach (PropertyInfo property in target.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                Type type = property.PropertyType;
                if (property.GetIndexParameters().Length > 0 || property.GetGetMethod() == null)
                    continue;
                if (IsSimple(type))
                {
                    if (property.GetSetMethod() != null)
                        Add(new PropertyRow(target, property, prefix + property.Name));
                }
                else if (prefix == "" && typeof(IList).IsAssignableFrom(type))
                {
                    IList list = (IList)property.GetValue(target, null);
                    for (int i = 0; list != null && i < list.Count; i++)
                    {
                        string name = property.Name + "[" + i + "]";
                        if (list[i] != null && IsSimple(list[i].GetType()))
                            Add(new PropertyRow(list, ListItem, name, new object[] { i }));
                        else if (list[i] != null && list[i].GetType().Namespace == "RemoteModel.Model")
                            AddRange(new PropertyRows(list[i], name + "."));
                    }
                }
                else if (prefix == "" && type.Namespace == "RemoteModel.Model")
                {
                    object part = property.GetValue(target, null);
                    if (part != null)
                        AddRange(new PropertyRows(part, property.Name + "."));
                }
            }
        }

        private static bool IsSimple(Type type)
        {
            return type.IsValueType || type == typeof(string) || type == typeof(IPAddress);
        }
    }

    /// <summary>
    /// Turns a settings object into its PropertyRows (null stays null), for a tab's content.
    /// </summary>
    public class PropertyRowsConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value == null ? null : new PropertyRows(value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
