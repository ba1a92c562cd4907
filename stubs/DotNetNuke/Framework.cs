// Stands in for DotNetNuke: the provider configuration (the dotnetnuke/data section of the
// site's configuration) and the creation of the configured data provider.
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Configuration;
using System.Xml;

namespace DotNetNuke.Framework.Providers
{
	public class Provider
	{
		private NameValueCollection attributes = new NameValueCollection();

		public string Name
		{
			get { return attributes["name"]; }
		}

		public NameValueCollection Attributes
		{
			get { return attributes; }
		}
	}

	/// <summary>
	/// A provider section: &lt;data defaultProvider="..."&gt;&lt;providers&gt;&lt;add name="..." .../&gt;.
	/// </summary>
	public class ProviderConfiguration
	{
		private Hashtable providers = new Hashtable();
		private string defaultProvider;

		public static ProviderConfiguration GetProviderConfiguration(string strProvider)
		{
			return (ProviderConfiguration)ConfigurationManager.GetSection("dotnetnuke/" + strProvider);
		}

		public string DefaultProvider
		{
			get { return defaultProvider; }
		}

		public Hashtable Providers
		{
			get { return providers; }
		}

		internal void LoadValuesFromConfigurationXml(XmlNode node)
		{
			defaultProvider = node.Attributes["defaultProvider"].Value;
			foreach (XmlNode add in node.SelectNodes("providers/add"))
			{
				Provider provider = new Provider();
				foreach (XmlAttribute attribute in add.Attributes)
					provider.Attributes.Add(attribute.Name, attribute.Value);
				providers[provider.Name] = provider;
			}
		}
	}

	public class ProviderConfigurationHandler : IConfigurationSectionHandler
	{
		public object Create(object parent, object context, XmlNode node)
		{
			ProviderConfiguration configuration = new ProviderConfiguration();
			configuration.LoadValuesFromConfigurationXml(node);
			return configuration;
		}
	}
}

namespace DotNetNuke.Framework
{
	using DotNetNuke.Framework.Providers;

	public class Reflection
	{
		/// <summary>
		/// Makes the configured provider of a type: the class named ns + "." + the default provider,
		/// looked up without regard to case among the loaded assemblies.
		/// </summary>
		public static object CreateObject(string ObjectProviderType, string ObjectNamespace, string ObjectAssemblyName)
		{
			ProviderConfiguration configuration = ProviderConfiguration.GetProviderConfiguration(ObjectProviderType);
			string typeName = ObjectNamespace + "." + configuration.DefaultProvider;
			foreach (System.Reflection.Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type type = assembly.GetType(typeName, false, true);
				if (type != null)
					return Activator.CreateInstance(type);
			}
			throw new TypeLoadException("No provider " + typeName);
		}
	}
}
