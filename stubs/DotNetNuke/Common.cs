// Stands in for DotNetNuke: filling objects from data readers, null values, module content,
// and the lists a site keeps (countries).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using System.Xml;

namespace DotNetNuke.Common.Utilities
{
	public class Null
	{
		public const int NullInteger = -1;

		/// <summary>The null of the field's type.</summary>
		public static object SetNull(Type type)
		{
			if (type == typeof(string)) return null;
			if (type == typeof(int)) return NullInteger;
			if (type == typeof(DateTime)) return DateTime.MinValue;
			if (type == typeof(bool)) return false;
			return type.IsValueType ? Activator.CreateInstance(type) : null;
		}

		/// <summary>dbNull when the field holds the null of its type, else the field.</summary>
		public static object GetNull(object Field, object DBNull)
		{
			if (Field == null || Field.Equals(SetNull(Field.GetType())))
				return DBNull;
			return Field;
		}
	}

	/// <summary>Fills objects from the rows of a reader: each column into the public property of its name, in any case.</summary>
	public class CBO
	{
		public static List<T> FillCollection<T>(IDataReader dr)
		{
			List<T> list = new List<T>();
			using (dr)
			{
				while (dr.Read())
					list.Add(Fill<T>(dr));
			}
			return list;
		}

		/// <summary>The first row, or the default of T when there is none.</summary>
		public static T FillObject<T>(IDataReader dr)
		{
			using (dr)
			{
				return dr.Read() ? Fill<T>(dr) : default(T);
			}
		}

		private static T Fill<T>(IDataReader dr)
		{
			T obj = Activator.CreateInstance<T>();
			for (int i = 0; i < dr.FieldCount; i++)
			{
				PropertyInfo property = typeof(T).GetProperty(dr.GetName(i), BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
				if (property == null || !property.CanWrite)
					continue;
				object value = dr.GetValue(i);
				Type type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
				if (value == DBNull.Value)
					value = Null.SetNull(property.PropertyType);
				else if (!type.IsInstanceOfType(value))
					value = type.IsEnum ? Enum.ToObject(type, value) : Convert.ChangeType(value, type);
				property.SetValue(obj, value, null);
			}
			return obj;
		}
	}
}

namespace DotNetNuke.Common
{
	public class Globals
	{
		/// <summary>The address of a page (tab) of the site, without a query.</summary>
		public static string NavigateURL(int TabID)
		{
			return "/tabid/" + TabID + "/Default.aspx";
		}

		/// <summary>The element named contentType of the XML content.</summary>
		public static XmlNode GetContent(string Content, string ContentType)
		{
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(Content);
			return doc.SelectSingleNode(ContentType);
		}
	}
}

namespace DotNetNuke.Common.Lists
{
	public class ListEntryInfo
	{
		private string text;

		public ListEntryInfo(string text)
		{
			this.text = text;
		}

		public string Text
		{
			get { return text; }
		}
	}

	public class ListEntryInfoCollection : List<ListEntryInfo>
	{
	}

	public class ListController
	{
		private static readonly string[] Countries = {
			"Australia", "Austria", "Belgium", "Canada", "Denmark", "France", "Germany", "Ireland", "Italy",
			"Netherlands", "New Zealand", "Norway", "Spain", "Sweden", "Switzerland", "United Kingdom", "United States" };

		/// <summary>The entries of a list the site keeps; this host keeps "Country".</summary>
		public ListEntryInfoCollection GetListEntryInfoCollection(string ListName)
		{
			ListEntryInfoCollection list = new ListEntryInfoCollection();
			if (ListName == "Country")
				foreach (string country in Countries)
					list.Add(new ListEntryInfo(country));
			return list;
		}
	}
}
