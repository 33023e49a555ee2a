using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Xml;
using Valbeto.Registration.Products;

namespace Valbeto.Registration
{
	/// <summary>
	/// The base of every product licence: its type, version limits, expiry and licensed values.
	/// </summary>
	public abstract class License : ICloneable
	{
		internal IDictionary<string, object> licensedValues = new Dictionary<string, object>();
		internal IList<string> valuesToNotMerge = new List<string>();
		internal DateTime? expires;

		public string LicenseType { get; internal set; }
		public string ProductName { get; internal set; }

		/// <summary>
		/// The highest product versions the licence covers; -1 means no limit.
		/// </summary>
		public int MaxMajorVersion { get; internal set; } = -1;
		public int MaxMinorVersion { get; internal set; } = -1;
		public int MaxRevisionVersion { get; internal set; } = -1;

		/// <summary>
		/// Set when the licence is taken into the active licenses.
		/// </summary>
		public bool IsActive { get; internal set; }

		public bool IsExpired
		{
			get { return expires.HasValue && DateTime.Now > expires.Value; }
		}

		/// <summary>
		/// A leased licence has an expiry date.
		/// </summary>
		public bool IsLeased()
		{
			return expires.HasValue;
		}

		/// <summary>
		/// The licence a product has when none is loaded for it, or null for none.
		/// </summary>
		internal abstract License CreateBaseLicense();

		/// <summary>
		/// The value as text, empty when the licence does not hold it.
		/// </summary>
		public virtual string GetDescriptiveValue(string key)
		{
			object value;
			return licensedValues.TryGetValue(key, out value) ? Convert.ToString(value, CultureInfo.InvariantCulture) : string.Empty;
		}

		/// <summary>
		/// The value, or default(T) when the licence does not hold it.
		/// </summary>
		public T GetValue<T>(string key)
		{
			object value;
			return licensedValues.TryGetValue(key, out value) ? (T)value : default(T);
		}

		/// <summary>
		/// A copy with its own licensed values.
		/// </summary>
		public object Clone()
		{
			License copy = (License)MemberwiseClone();
			copy.licensedValues = new Dictionary<string, object>(licensedValues);
			return copy;
		}

		/// <summary>
		/// Reads a license element: the product class named by its type (else a GenericLicense),
		/// its expiry and version limits, and its values.
		/// </summary>
		internal static License FromXml(XmlNode node)
		{
			string type = node.Attributes["type"].Value;
			Type productType = typeof(License).Assembly.GetType(typeof(GenericLicense).Namespace + "." + type);
			License license = productType != null && productType.IsPublic && productType.IsSubclassOf(typeof(License))
				? (License)Activator.CreateInstance(productType)
				: new GenericLicense();
			license.LicenseType = type;

			XmlAttribute expires = node.Attributes["expires"];
			if (expires != null)
				license.expires = DateTime.ParseExact(expires.Value, "yyyy-MM-dd", CultureInfo.InvariantCulture);
			license.MaxMajorVersion = ReadVersion(node, "maxmajorversion");
			license.MaxMinorVersion = ReadVersion(node, "maxminorversion");
			license.MaxRevisionVersion = ReadVersion(node, "maxrevisionversion");

			foreach (XmlNode valueNode in node.SelectNodes("value"))
			{
				// A value the product class has a property for is set through it, so it is stored
				// under the key and with the type that the property reads back.
				string name = valueNode.Attributes["name"].Value;
				PropertyInfo property = license.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
				MethodInfo setter = property == null ? null : property.GetSetMethod(true);
				if (setter == null)
					license.licensedValues[name] = valueNode.InnerText;
				else
					setter.Invoke(license, new object[] { property.PropertyType.IsEnum
						? Enum.Parse(property.PropertyType, valueNode.InnerText)
						: Convert.ChangeType(valueNode.InnerText, property.PropertyType, CultureInfo.InvariantCulture) });
			}
			return license;
		}

		private static int ReadVersion(XmlNode node, string name)
		{
			XmlAttribute attribute = node.Attributes[name];
			return attribute == null ? -1 : int.Parse(attribute.Value, CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// A copy of first with second's values merged in: numbers add, true/false and byte values
		/// are OR-ed, texts join with ';', and anything else takes second's value. Names in first's
		/// valuesToNotMerge keep first's value.
		/// </summary>
		internal static License CombineValues(License first, License second)
		{
			License combined = (License)first.Clone();
			foreach (KeyValuePair<string, object> pair in second.licensedValues)
			{
				object value;
				if (!combined.licensedValues.TryGetValue(pair.Key, out value))
					combined.licensedValues[pair.Key] = pair.Value;
				else if (!first.valuesToNotMerge.Contains(pair.Key))
					combined.licensedValues[pair.Key] = MergeValue(value, pair.Value);
			}
			return combined;
		}

		private static object MergeValue(object first, object second)
		{
			if (first is int && second is int)
				return (int)first + (int)second;
			if (first is bool && second is bool)
				return (bool)first | (bool)second;
			if (first is byte && second is byte)
				return (byte)((byte)first | (byte)second);
			if (first is string && second is string)
				return (string)first + ";" + (string)second;
			return second;
		}
	}
}
