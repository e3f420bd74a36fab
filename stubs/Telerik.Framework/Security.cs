// Stand-in for the host: users, roles and rights (Telerik.Security, Telerik.Security.Permissions).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Security;
using System.Web;
using System.Web.Hosting;
using System.Web.Security;
using Telerik.Security.Permissions;

namespace Telerik.Security
{
    /// <summary>Implemented by items that have an owner.</summary>
    public interface IOwnership
    {
        string Owner { get; set; }
    }

    /// <summary>
    /// The current user and the rights stored for secured objects, per role provider and role.
    /// Users and roles come from ASP.NET (forms authentication and the role manager of the site).
    /// In a web site the rights are kept in App_Data/Permissions.txt, so that they survive a
    /// restart; elsewhere they are kept in memory.
    /// </summary>
    public class SecurityManager
    {
        /// <summary>Members of this role pass every demand.</summary>
        public const string UnrestrictedRole = "administrators";

        private static readonly Dictionary<string, int[]> store = new Dictionary<string, int[]>(StringComparer.OrdinalIgnoreCase);
        private static bool loaded;
        private readonly string providerName;

        public SecurityManager(string providerName)
        {
            this.providerName = providerName;
        }

        public string ProviderName
        {
            get { return providerName; }
        }

        public static string GetCurrentUserName()
        {
            HttpContext context = HttpContext.Current;
            if (context != null && context.User != null && context.User.Identity.IsAuthenticated)
                return context.User.Identity.Name;
            return string.Empty;
        }

        public static bool IsCurrentUserUnrestricted()
        {
            HttpContext context = HttpContext.Current;
            return context != null && context.User != null && context.User.Identity.IsAuthenticated
                && context.User.IsInRole(UnrestrictedRole);
        }

        /// <summary>The roles of the current user.</summary>
        public static string[] GetCurrentUserRoles()
        {
            HttpContext context = HttpContext.Current;
            if (context == null || context.User == null || !context.User.Identity.IsAuthenticated || !Roles.Enabled)
                return new string[0];
            return Roles.GetRolesForUser(context.User.Identity.Name);
        }

        private static string Key(Guid securedId, string roleProvider, string role)
        {
            return securedId.ToString() + "|" + roleProvider + "|" + role;
        }

        /// <summary>The file of the rights (one "key, tab, grant, tab, deny" line each), or null when not hosted.</summary>
        private static string StoreFile
        {
            get { return HostingEnvironment.IsHosted ? Path.Combine(HttpRuntime.AppDomainAppPath, "App_Data", "Permissions.txt") : null; }
        }

        /// <summary>Reads the file once; called inside the lock.</summary>
        private static void EnsureLoaded()
        {
            if (loaded)
                return;
            loaded = true;
            string file = StoreFile;
            if (file == null || !File.Exists(file))
                return;
            foreach (string line in File.ReadAllLines(file))
            {
                string[] parts = line.Split('\t');
                if (parts.Length == 3)
                    store[parts[0]] = new int[] { int.Parse(parts[1], CultureInfo.InvariantCulture), int.Parse(parts[2], CultureInfo.InvariantCulture) };
            }
        }

        /// <summary>Grant and deny of a role on a secured object, or null when none are stored.</summary>
        public int[] GetRights(Guid securedId, string roleProvider, string role)
        {
            lock (store)
            {
                EnsureLoaded();
                int[] value;
                return store.TryGetValue(Key(securedId, roleProvider, role), out value) ? (int[])value.Clone() : null;
            }
        }

        public void SetRights(Guid securedId, string roleProvider, string role, int grant, int deny)
        {
            lock (store)
            {
                EnsureLoaded();
                store[Key(securedId, roleProvider, role)] = new int[] { grant, deny };
                string file = StoreFile;
                if (file == null)
                    return;
                List<string> lines = new List<string>();
                foreach (KeyValuePair<string, int[]> pair in store)
                    lines.Add(pair.Key + "\t" + pair.Value[0].ToString(CultureInfo.InvariantCulture) + "\t" + pair.Value[1].ToString(CultureInfo.InvariantCulture));
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                File.WriteAllLines(file, lines.ToArray());
            }
        }
    }

    /// <summary>
    /// The provider of the site's users, who sign in with the forms credentials of web.config. The
    /// site names it as its role provider: the rights of roles are kept per provider name, and the
    /// module exports those of each user provider. Nothing reads or changes users through it.
    /// </summary>
    public class ConfigMembershipProvider : MembershipProvider
    {
        public override string ApplicationName { get; set; }
        public override bool EnablePasswordReset { get { return false; } }
        public override bool EnablePasswordRetrieval { get { return false; } }
        public override int MaxInvalidPasswordAttempts { get { return 0; } }
        public override int MinRequiredNonAlphanumericCharacters { get { return 0; } }
        public override int MinRequiredPasswordLength { get { return 0; } }
        public override int PasswordAttemptWindow { get { return 0; } }
        public override MembershipPasswordFormat PasswordFormat { get { return MembershipPasswordFormat.Clear; } }
        public override string PasswordStrengthRegularExpression { get { return string.Empty; } }
        public override bool RequiresQuestionAndAnswer { get { return false; } }
        public override bool RequiresUniqueEmail { get { return false; } }

        public override bool ValidateUser(string username, string password) { throw Unsupported(); }
        public override bool ChangePassword(string username, string oldPassword, string newPassword) { throw Unsupported(); }
        public override bool ChangePasswordQuestionAndAnswer(string username, string password, string newPasswordQuestion, string newPasswordAnswer) { throw Unsupported(); }
        public override MembershipUser CreateUser(string username, string password, string email, string passwordQuestion, string passwordAnswer, bool isApproved, object providerUserKey, out MembershipCreateStatus status) { throw Unsupported(); }
        public override bool DeleteUser(string username, bool deleteAllRelatedData) { throw Unsupported(); }
        public override MembershipUserCollection FindUsersByEmail(string emailToMatch, int pageIndex, int pageSize, out int totalRecords) { throw Unsupported(); }
        public override MembershipUserCollection FindUsersByName(string usernameToMatch, int pageIndex, int pageSize, out int totalRecords) { throw Unsupported(); }
        public override MembershipUserCollection GetAllUsers(int pageIndex, int pageSize, out int totalRecords) { throw Unsupported(); }
        public override int GetNumberOfUsersOnline() { throw Unsupported(); }
        public override string GetPassword(string username, string answer) { throw Unsupported(); }
        public override MembershipUser GetUser(string username, bool userIsOnline) { throw Unsupported(); }
        public override MembershipUser GetUser(object providerUserKey, bool userIsOnline) { throw Unsupported(); }
        public override string GetUserNameByEmail(string email) { throw Unsupported(); }
        public override string ResetPassword(string username, string answer) { throw Unsupported(); }
        public override bool UnlockUser(string userName) { throw Unsupported(); }
        public override void UpdateUser(MembershipUser user) { throw Unsupported(); }

        private static Exception Unsupported()
        {
            return new NotSupportedException("The users are set in web.config.");
        }
    }

    /// <summary>
    /// The site's roles, from the provider's "roles" attribute in web.config:
    /// "role:user,user;role:user" (for example "administrators:admin;editors:editor").
    /// </summary>
    public class ConfigRoleProvider : RoleProvider
    {
        private readonly Dictionary<string, List<string>> members = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);

        public override string ApplicationName { get; set; }

        public override void Initialize(string name, System.Collections.Specialized.NameValueCollection config)
        {
            base.Initialize(name, config);
            foreach (string entry in (config["roles"] ?? string.Empty).Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] parts = entry.Split(':');
                List<string> users = new List<string>();
                if (parts.Length > 1)
                    foreach (string user in parts[1].Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                        users.Add(user.Trim());
                members[parts[0].Trim()] = users;
            }
        }

        public override string[] GetAllRoles()
        {
            return new List<string>(members.Keys).ToArray();
        }

        public override bool RoleExists(string roleName)
        {
            return members.ContainsKey(roleName);
        }

        public override string[] GetUsersInRole(string roleName)
        {
            List<string> users;
            return members.TryGetValue(roleName, out users) ? users.ToArray() : new string[0];
        }

        public override bool IsUserInRole(string username, string roleName)
        {
            List<string> users;
            return members.TryGetValue(roleName, out users) && users.Exists(delegate(string u) { return string.Equals(u, username, StringComparison.OrdinalIgnoreCase); });
        }

        public override string[] GetRolesForUser(string username)
        {
            List<string> roles = new List<string>();
            foreach (string role in members.Keys)
                if (IsUserInRole(username, role))
                    roles.Add(role);
            return roles.ToArray();
        }

        public override string[] FindUsersInRole(string roleName, string usernameToMatch)
        {
            return Array.FindAll(GetUsersInRole(roleName), delegate(string u) { return u.IndexOf(usernameToMatch, StringComparison.OrdinalIgnoreCase) >= 0; });
        }

        public override void CreateRole(string roleName)
        {
            throw new NotSupportedException("The roles are set in web.config.");
        }

        public override bool DeleteRole(string roleName, bool throwOnPopulatedRole)
        {
            throw new NotSupportedException("The roles are set in web.config.");
        }

        public override void AddUsersToRoles(string[] usernames, string[] roleNames)
        {
            throw new NotSupportedException("The roles are set in web.config.");
        }

        public override void RemoveUsersFromRoles(string[] usernames, string[] roleNames)
        {
            throw new NotSupportedException("The roles are set in web.config.");
        }
    }

    /// <summary>The users of the site.</summary>
    public static class UserManager
    {
        public static string GetCurrentUserName()
        {
            return SecurityManager.GetCurrentUserName();
        }

        public static string GetCurrentRoleProviderName()
        {
            return Roles.Enabled ? Roles.Provider.Name : string.Empty;
        }
    }
}

namespace Telerik.Security.Permissions
{
    /// <summary>A set of named rights, each a bit of an integer mask.</summary>
    public class Rights
    {
        protected List<string> keys = new List<string>();

        public IList<string> Keys
        {
            get { return keys; }
        }

        public object GetValue(string key)
        {
            int index = keys.IndexOf(key);
            if (index < 0)
                throw new ArgumentOutOfRangeException("key", key);
            return 1 << index;
        }

        /// <summary>The mask of all rights of the set.</summary>
        public int All
        {
            get { return (1 << keys.Count) - 1; }
        }
    }

    /// <summary>View, create, modify, delete and change permissions.</summary>
    public class CrudRights : Rights
    {
        private static readonly CrudRights instance = new CrudRights();

        protected CrudRights()
        {
            keys.Add("View");
            keys.Add("Create");
            keys.Add("Modify");
            keys.Add("Delete");
            keys.Add("ChangePermissions");
        }

        public static CrudRights Instance { get { return instance; } }
        public static int View { get { return (int)instance.GetValue("View"); } }
        public static int Create { get { return (int)instance.GetValue("Create"); } }
        public static int Modify { get { return (int)instance.GetValue("Modify"); } }
        public static int Delete { get { return (int)instance.GetValue("Delete"); } }
        public static int ChangePermissions { get { return (int)instance.GetValue("ChangePermissions"); } }
    }

    /// <summary>An object on which rights are granted to roles.</summary>
    public interface ISecured
    {
        Guid ID { get; }
        Rights GetRights();
        IDictionary<string, ApplicationPermission> GetPermissions(string roleProvider);
        void SetPermissions(int grant, int deny, string roleProvider, string role);
        SecurityManager SecurityManager { get; }
    }

    /// <summary>Base of the secured objects: the rights they know and where their grants are kept.</summary>
    public abstract class SecuredBase : ISecured
    {
        protected Rights rights = CrudRights.Instance;
        protected SecurityManager securityManager = new SecurityManager(string.Empty);

        public abstract Guid ID { get; }

        public Rights GetRights()
        {
            return rights;
        }

        public SecurityManager SecurityManager
        {
            get { return securityManager; }
        }

        /// <summary>The permissions stored for each role of the role provider.</summary>
        public IDictionary<string, ApplicationPermission> GetPermissions(string roleProvider)
        {
            Dictionary<string, ApplicationPermission> result = new Dictionary<string, ApplicationPermission>(StringComparer.OrdinalIgnoreCase);
            if (!Roles.Enabled)
                return result;
            foreach (string role in Roles.GetAllRoles())
            {
                int[] stored = securityManager.GetRights(ID, roleProvider, role);
                if (stored != null)
                    result[role] = new ApplicationPermission(this, 0, stored[0], stored[1]);
            }
            return result;
        }

        public void SetPermissions(int grant, int deny, string roleProvider, string role)
        {
            securityManager.SetRights(ID, roleProvider, role, grant, deny);
        }
    }

    /// <summary>A demand of rights on a secured object, checked against the current user's roles.</summary>
    public class ApplicationPermission
    {
        /// <summary>The rights an owner has on what he owns.</summary>
        public static readonly int DefaultOwnerRights = CrudRights.View | CrudRights.Modify | CrudRights.Delete;

        private readonly ISecured secured;
        private readonly int requestedRights;
        private readonly int grant;
        private readonly int deny;

        public ApplicationPermission(ISecured secured, int requestedRights)
        {
            this.secured = secured;
            this.requestedRights = requestedRights;
        }

        internal ApplicationPermission(ISecured secured, int requestedRights, int grant, int deny)
            : this(secured, requestedRights)
        {
            this.grant = grant;
            this.deny = deny;
        }

        public int Grant { get { return grant; } }
        public int Deny { get { return deny; } }

        public virtual bool CheckDemand()
        {
            return CheckDemand(requestedRights);
        }

        /// <summary>True when the current user's roles grant every requested right and deny none.</summary>
        public virtual bool CheckDemand(int rights)
        {
            if (SecurityManager.IsCurrentUserUnrestricted())
                return true;
            int granted = 0, denied = 0;
            string provider = UserManager.GetCurrentRoleProviderName();
            foreach (string role in SecurityManager.GetCurrentUserRoles())
            {
                int[] stored = secured.SecurityManager.GetRights(secured.ID, provider, role);
                if (stored == null)
                    continue;
                granted |= stored[0];
                denied |= stored[1];
            }
            granted &= ~denied;
            return (granted & rights) == rights;
        }

        public void Demand()
        {
            if (!CheckDemand())
                throw new SecurityException("The current user lacks the rights that this operation needs.");
        }
    }
}
