// Stands in for DotNetNuke's modules, portals and users: the module base class that the host
// page fills in, the site's modules and their settings, and a user store with a few seeded users.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Linq;
using System.Web;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Framework.Providers;
using MySqlConnector;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Profile;
using DotNetNuke.Entities.Users;
using DotNetNuke.Security.Membership;

namespace DotNetNuke.Entities.Modules
{
	/// <summary>A module's content, exported and imported as XML.</summary>
	public interface IPortable
	{
		string ExportModule(int ModuleID);

		void ImportModule(int ModuleID, string Content, string Version, int UserID);
	}

	/// <summary>A module's view: the host page loads it and sets what DNN would.</summary>
	public class PortalModuleBase : System.Web.UI.UserControl
	{
		public int ModuleId;
		public int TabId;
		public int PortalId;
		public bool EditMode;
		public UserInfo UserInfo;
		public PortalSettings PortalSettings = new PortalSettings();

		public int UserId
		{
			get { return UserInfo != null ? UserInfo.UserID : -1; }
		}

		private Hashtable settings;

		/// <summary>The module's settings, read once a request.</summary>
		public Hashtable Settings
		{
			get { return settings ?? (settings = new ModuleController().GetModuleSettings(ModuleId)); }
		}
	}

	/// <summary>A module on one of the site's pages (tabs), and the view and controller of its kind.</summary>
	public class ModuleInfo
	{
		public int ModuleID { get; set; }
		public int PortalID { get; set; }
		public int TabID { get; set; }
		public string ModuleTitle { get; set; }
		public string FolderName { get; set; }
		public string ControlSrc { get; set; }
		public string BusinessControllerClass { get; set; }
	}

	/// <summary>The site's modules and their settings, kept in this host's tables Modules and
	/// ModuleSettings (DotNetNuke.sql) on the site's database.</summary>
	public class ModuleController
	{
		private static MySqlConnection Open()
		{
			ProviderConfiguration configuration = ProviderConfiguration.GetProviderConfiguration("data");
			Provider provider = (Provider)configuration.Providers[configuration.DefaultProvider];
			ConnectionStringSettings named = ConfigurationManager.ConnectionStrings[provider.Attributes["connectionStringName"] ?? ""];
			MySqlConnection connection = new MySqlConnection(named != null ? named.ConnectionString : provider.Attributes["connectionString"]);
			connection.Open();
			return connection;
		}

		private static MySqlCommand Command(MySqlConnection connection, string sql, params object[] values)
		{
			MySqlCommand command = new MySqlCommand(sql, connection);
			for (int i = 0; i < values.Length; i++)
				command.Parameters.AddWithValue("@p" + i, values[i] ?? DBNull.Value);
			return command;
		}

		private static Dictionary<int, ModuleInfo> GetModules(string where, int id)
		{
			using (MySqlConnection connection = Open())
			{
				List<ModuleInfo> modules = CBO.FillCollection<ModuleInfo>(Command(connection, "SELECT * FROM Modules WHERE " + where + " = @p0 ORDER BY ModuleID", id).ExecuteReader());
				Dictionary<int, ModuleInfo> byId = new Dictionary<int, ModuleInfo>();
				foreach (ModuleInfo module in modules)
					byId[module.ModuleID] = module;
				return byId;
			}
		}

		/// <summary>The module of that id, or null.</summary>
		public ModuleInfo GetModule(int ModuleId)
		{
			ModuleInfo module;
			return GetModules("ModuleID", ModuleId).TryGetValue(ModuleId, out module) ? module : null;
		}

		/// <summary>The modules on a page, by module id.</summary>
		public Dictionary<int, ModuleInfo> GetTabModules(int TabId)
		{
			return GetModules("TabID", TabId);
		}

		public Hashtable GetModuleSettings(int ModuleId)
		{
			Hashtable settings = new Hashtable();
			using (MySqlConnection connection = Open())
			using (IDataReader reader = Command(connection, "SELECT SettingName, SettingValue FROM ModuleSettings WHERE ModuleID = @p0", ModuleId).ExecuteReader())
			{
				while (reader.Read())
					settings[reader.GetString(0)] = reader.IsDBNull(1) ? null : reader.GetString(1);
			}
			return settings;
		}

		/// <summary>Sets a setting; a null value is kept as null.</summary>
		public void UpdateModuleSetting(int ModuleId, string SettingName, string SettingValue)
		{
			using (MySqlConnection connection = Open())
				Command(connection, "REPLACE INTO ModuleSettings (ModuleID, SettingName, SettingValue) VALUES (@p0, @p1, @p2)", ModuleId, SettingName, SettingValue).ExecuteNonQuery();
		}

		public void DeleteModuleSetting(int ModuleId, string SettingName)
		{
			using (MySqlConnection connection = Open())
				Command(connection, "DELETE FROM ModuleSettings WHERE ModuleID = @p0 AND SettingName = @p1", ModuleId, SettingName).ExecuteNonQuery();
		}
	}
}

namespace DotNetNuke.Entities.Portals
{
	public class PortalSettings
	{
		public string PortalName = "Example Portal";
		/// <summary>The portal's folder as a URL, ending in "/".</summary>
		public string HomeDirectory = "/Portals/0/";
		/// <summary>The portal's folder on disk, ending in a separator.</summary>
		public string HomeDirectoryMapPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "Portals", "0") + System.IO.Path.DirectorySeparatorChar;
	}
}

namespace DotNetNuke.Entities.Profile
{
	public class ProfilePropertyDefinition
	{
		public string PropertyName;
		public string PropertyValue;
	}
}

namespace DotNetNuke.Entities.Users
{
	public class UserMembership
	{
		public bool Approved = true;
		public string Password;
	}

	public class UserProfile
	{
		private Dictionary<string, string> properties = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

		/// <summary>The named profile property, or null when the user has none.</summary>
		public ProfilePropertyDefinition GetProperty(string propName)
		{
			string value;
			if (!properties.TryGetValue(propName, out value))
				return null;
			ProfilePropertyDefinition definition = new ProfilePropertyDefinition();
			definition.PropertyName = propName;
			definition.PropertyValue = value;
			return definition;
		}

		internal void SetProfileProperty(string propName, string propValue)
		{
			properties[propName] = propValue;
		}

		private string Get(string name)
		{
			ProfilePropertyDefinition definition = GetProperty(name);
			return definition != null ? definition.PropertyValue : null;
		}

		public string FirstName { get { return Get("FirstName"); } set { SetProfileProperty("FirstName", value); } }
		public string LastName { get { return Get("LastName"); } set { SetProfileProperty("LastName", value); } }
		public string Unit { get { return Get("Unit"); } set { SetProfileProperty("Unit", value); } }
		public string Street { get { return Get("Street"); } set { SetProfileProperty("Street", value); } }
		public string City { get { return Get("City"); } set { SetProfileProperty("City", value); } }
		public string PostalCode { get { return Get("PostalCode"); } set { SetProfileProperty("PostalCode", value); } }
		public string Region { get { return Get("Region"); } set { SetProfileProperty("Region", value); } }
		public string Country { get { return Get("Country"); } set { SetProfileProperty("Country", value); } }
	}

	public class UserInfo
	{
		public int UserID = -1;
		public int PortalID;
		public string Username;
		public string DisplayName;
		public string Email;
		public bool IsSuperUser;
		public UserProfile Profile = new UserProfile();
		public UserMembership Membership = new UserMembership();
		public string[] Roles = new string[0];

		/// <summary>True for a super user, or a member of the role.</summary>
		public bool IsInRole(string role)
		{
			return IsSuperUser || Array.IndexOf(Roles, role) >= 0;
		}

		public bool IsDeleted { get; set; }
	}

	/// <summary>The site's users, kept by this host: a few seeded ones.</summary>
	public class UserController
	{
		private static List<UserInfo> users = new List<UserInfo>();

		static UserController()
		{
			Add(1, "host", "Host Account", "host@example.org", true, null, null);
			Add(2, "admin", "Site Administrator", "admin@example.org", false, null, null).Roles = new string[] { "Administrators" };
			Add(3, "ann", "Ann Smith", "ann@example.org", false, "Ann", "Smith");
			Add(4, "bob", "Bob Jones", "bob@example.org", false, "Bob", "Jones");
		}

		private static UserInfo Add(int id, string username, string displayName, string email, bool superUser, string firstName, string lastName)
		{
			UserInfo user = new UserInfo();
			user.UserID = id;
			user.Username = username;
			user.DisplayName = displayName;
			user.Email = email;
			user.IsSuperUser = superUser;
			user.Profile.FirstName = firstName;
			user.Profile.LastName = lastName;
			users.Add(user);
			return user;
		}

		/// <summary>Adds a user with a new id, unless the user name is taken.</summary>
		public static UserCreateStatus CreateUser(ref UserInfo objUser)
		{
			lock (users)
			{
				string username = objUser.Username;
				if (String.IsNullOrEmpty(username) || users.Exists(u => String.Equals(u.Username, username, StringComparison.OrdinalIgnoreCase)))
					return UserCreateStatus.DuplicateUserName;
				objUser.UserID = users.Max(u => u.UserID) + 1;
				if (String.IsNullOrEmpty(objUser.DisplayName))
					objUser.DisplayName = username;
				users.Add(objUser);
				return UserCreateStatus.Success;
			}
		}

		/// <summary>The user of a portal with that email, or null.</summary>
		public static UserInfo GetUserByEmail(int portalId, string emailAddress)
		{
			lock (users)
			{
				return users.Find(u => u.PortalID == portalId && String.Equals(u.Email, emailAddress, StringComparison.OrdinalIgnoreCase));
			}
		}

		/// <summary>Signs the user in for this session: the sign-in stand-in of the example site.</summary>
		public static void UserLogin(int portalId, UserInfo user, string portalName, string ip, bool createPersistentCookie)
		{
			HttpContext.Current.Session["UserId"] = user.UserID;
		}

		/// <summary>The user signed in for this session, or for a visitor a new, empty user (UserID -1).</summary>
		public static UserInfo GetCurrentUserInfo()
		{
			object userId = HttpContext.Current.Session["UserId"];
			return (userId is int ? GetUser(0, (int)userId, true) : null) ?? new UserInfo();
		}

		/// <summary>The users of a portal, super users included.</summary>
		public static ArrayList GetUsers(int portalId)
		{
			lock (users)
			{
				return new ArrayList(users.FindAll(u => u.PortalID == portalId || u.IsSuperUser));
			}
		}

		/// <summary>The user of that id, or null.</summary>
		public static UserInfo GetUser(int portalId, int userId, bool isHydrated)
		{
			lock (users)
			{
				return users.Find(u => u.UserID == userId && (u.PortalID == portalId || u.IsSuperUser));
			}
		}
	}
}

namespace DotNetNuke.Security.Membership
{
	public enum UserCreateStatus
	{
		Success,
		DuplicateUserName
	}
}
