using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Net;
using System.Reflection;
using System.Windows.Data;

namespace RemoteSW.Helpers
{
    /// <summary>
    /// One settable property of a settings object, edited as text: Value reads the property and writes
    /// the typed text back converted to the property's type. A text that does not convert throws, which
    /// a binding with ValidatesOnExceptions shows as a validation error.
    /// </summary>
    public class PropertyRow
    {
        private object _target;
        private PropertyInfo _property;

        public string Name { get; private set; }

        public string Value
        {
            get
            {
                try
                {
                    return Convert.ToString(_property.GetValue(_target, null), CultureInfo.CurrentCulture);
                }
                catch (TargetInvocationException)
                {
                    return "";
                }
            }
            set
            {
                Type type = _property.PropertyType;
                _property.SetValue(_target, type == typeof(IPAddress) ? IPAddress.Parse(value) : TypeDescriptor.GetConverter(type).ConvertFromString(value), null);
            }
        }

        public PropertyRow(object target, PropertyInfo property, string name)
        {
            _target = target;
            _property = property;
            Name = name;
        }
    }

    /// <summary>
    /// The rows of a settings object: its public settable properties of a simple type (value types,
    /// strings, IP addresses), then those of the RemoteModel.Model objects it holds, one level deep, as
    /// "Server.User". Collections and arrays are left out.
    /// </summary>
    public class PropertyRows : List<PropertyRow>
    {
        public PropertyRows(object target, string prefix = "")
        {
            foreach (PropertyInfo property in target.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                Type type = property.PropertyType;
                if (property.GetIndexParameters().Length > 0 || property.GetGetMethod() == null)
                    continue;
                if (type.IsValueType || type == typeof(string) || type == typeof(IPAddress))
                {
                    if (property.GetSetMethod() != null)
                        Add(new PropertyRow(target, property, prefix + property.Name));
                }
                else if (prefix == "" && type.Namespace == "RemoteModel.Model")
                {
                    object part = property.GetValue(target, null);
                    if (part != null)
                        AddRange(new PropertyRows(part, property.Name + "."));
                }
            }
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
