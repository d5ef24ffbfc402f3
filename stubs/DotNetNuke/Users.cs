// Stand-in of the DNN Platform API (the host, not rebuilt): users, roles and sign-in, kept in
// memory for the life of the process. Signing in sets the cookie .DOTNETNUKE to the username;
// the requests that follow are made by that user.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Web;
using DotNetNuke.Security.Membership;
using DotNetNuke.Security.Roles;

namespace DotNetNuke.Entities.Users
{
    public class UserInfo
    {
        public int UserID { get; set; } = -1;

        public string Username { get; set; }

        public int PortalID { get; set; }

        public string DisplayName { get; set; }

        public string Email { get; set; }

        public UserMembership Membership { get; set; } = new UserMembership();

        public bool IsInRole(string role)
        {
            return RoleController.IsUserInRole(this, role);
        }

        internal UserInfo Copy()
        {
            var copy = (UserInfo)MemberwiseClone();
            copy.Membership = new UserMembership { Password = Membership.Password };
            return copy;
        }
    }

    public class UserMembership
    {
        public string Password { get; set; }
    }

    public class UserController
    {
        internal const string SignInCookie = ".DOTNETNUKE";
        private static readonly List<UserInfo> users = new List<UserInfo>();

        public static ArrayList GetUsers(int portalId)
        {
            return new ArrayList(Find(user => user.PortalID == portalId).ToList());
        }

        public static UserInfo GetUserByName(int portalId, string username)
        {
            return Find(user => user.PortalID == portalId && string.Equals(user.Username, username, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
        }

        /// <summary>A blank email finds nobody.</summary>
        public static UserInfo GetUserByEmail(int portalId, string emailToMatch)
        {
            if (string.IsNullOrEmpty(emailToMatch))
            {
                return null;
            }
            return Find(user => user.PortalID == portalId && string.Equals(user.Email, emailToMatch, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
        }

        public static UserInfo GetUserById(int portalId, int userId)
        {
            return Find(user => user.PortalID == portalId && user.UserID == userId).FirstOrDefault();
        }

        public static string GeneratePassword(int length)
        {
            const string chars = "abcdefghijkmnopqrstuvwxyzABCDEFGHJKLMNPQRSTUVWXYZ23456789";
            var bytes = new byte[length];
            using (var rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(bytes);
            }
            return new string(bytes.Select(b => chars[b % chars.Length]).ToArray());
        }

        /// <summary>Stores a copy of the user under a new UserID, which is set on the user.</summary>
        public static UserCreateStatus CreateUser(ref UserInfo user)
        {
            // Only the username is checked here. DNN's membership provider also checks the
            // password and email, and it has result statuses that this enum lacks.
            if (string.IsNullOrWhiteSpace(user.Username))
            {
                return UserCreateStatus.InvalidUserName;
            }
            lock (users)
            {
                if (GetUserByName(user.PortalID, user.Username) != null)
                {
                    return UserCreateStatus.DuplicateUserName;
                }
                user.UserID = users.Count == 0 ? 1 : users.Max(stored => stored.UserID) + 1;
                users.Add(user.Copy());
                return UserCreateStatus.Success;
            }
        }

        public static void UpdateUser(int portalId, UserInfo user)
        {
            lock (users)
            {
                int index = users.FindIndex(stored => stored.PortalID == portalId && stored.UserID == user.UserID);
                if (index >= 0)
                {
                    users[index] = user.Copy();
                }
            }
        }

        public static void UserLogin(int portalId, UserInfo user, string portalName, string ip, bool createPersistentCookie)
        {
            // The cookie holds the plain username and is a session cookie. The portal, portal
            // name, IP and createPersistentCookie are ignored, whereas DNN issues a forms
            // authentication ticket.
            HttpContext.Current.Response.SetCookie(new HttpCookie(SignInCookie, user.Username) { HttpOnly = true });
        }

        /// <summary>The user whose sign-in cookie the request holds; UserID -1 when there is none.</summary>
        internal static UserInfo SignedIn(HttpRequestBase request, int portalId)
        {
            HttpCookie cookie = request.Cookies[SignInCookie];
            return (cookie == null ? null : GetUserByName(portalId, cookie.Value)) ?? new UserInfo { PortalID = portalId };
        }

        private static IEnumerable<UserInfo> Find(Func<UserInfo, bool> match)
        {
            lock (users)
            {
                return users.Where(match).Select(user => user.Copy()).ToList();
            }
        }
    }
}

namespace DotNetNuke.Security.Membership
{
    public enum UserCreateStatus
    {
        Success,
        DuplicateUserName,
        InvalidUserName
    }
}

namespace DotNetNuke.Security.Roles
{
    using DotNetNuke.Entities.Users;

    public class RoleInfo
    {
        public int RoleID { get; set; }

        public int PortalID { get; set; }

        public string RoleName { get; set; }
    }

    /// <summary>The portal holds DNN's default roles; AddUserRole gives one to a user.</summary>
    public class RoleController
    {
        private static readonly List<RoleInfo> roles = new[] { "Administrators", "Registered Users", "Subscribers", "Translator (en-US)", "Unverified Users" }
            .Select((name, id) => new RoleInfo { RoleID = id, PortalID = 0, RoleName = name }).ToList();
        private static readonly List<Tuple<int, int>> userRoles = new List<Tuple<int, int>>();

        public RoleInfo GetRoleByName(int portalId, string roleName)
        {
            return roles.FirstOrDefault(role => role.PortalID == portalId && string.Equals(role.RoleName, roleName, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// portalId, effectiveDate and expiryDate are ignored, so the role counts at once and never
        /// lapses. DNN keeps both dates with the user's role.
        /// </summary>
        public void AddUserRole(int portalId, int userId, int roleId, DateTime effectiveDate, DateTime expiryDate)
        {
            lock (userRoles)
            {
                if (!userRoles.Contains(Tuple.Create(userId, roleId)))
                {
                    userRoles.Add(Tuple.Create(userId, roleId));
                }
            }
        }

        internal static bool IsUserInRole(UserInfo user, string roleName)
        {
            RoleInfo role = new RoleController().GetRoleByName(user.PortalID, roleName);
            lock (userRoles)
            {
                return role != null && userRoles.Contains(Tuple.Create(user.UserID, role.RoleID));
            }
        }
    }
}

namespace DotNetNuke.Security
{
    public enum SecurityAccessLevel
    {
        Edit
    }
}
