/*
 * Decides whether the current Windows user holds a given file-system right on a file or folder. It
 * walks the access rules, explicit and inherited, resolved to security identifiers. A rule counts
 * only when it names the user or a group the user belongs to, and only when it covers every bit of
 * the requested right.
 */
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;

namespace rensaRen.Utils
{
    /// <summary>
    /// Class that wraps all current user's security stuff: rights, groups, role
    /// </summary>
    public class CurrentUserSecurity
    {
        /// <summary>
        /// Captured once at construction, so later changes to the process identity are not seen.
        /// </summary>
        private readonly WindowsIdentity _currentUser;
        private readonly WindowsPrincipal _currentPrincipal;

        public CurrentUserSecurity()
        {
            _currentUser = WindowsIdentity.GetCurrent();
            _currentPrincipal = new WindowsPrincipal(_currentUser);
        }

        /// <summary>
        /// Проверяются ли права пользователя на папку
        /// </summary>
        public bool HasAccess(DirectoryInfo directory, FileSystemRights right)
        {
            // Get the collection of authorization rules that apply to the directory.
            var acl = directory.GetAccessControl().GetAccessRules(true, true, typeof(SecurityIdentifier));
            return HasFileOrDirectoryAccess(right, acl);
        }

        /// <summary>
        /// Проверяются ли права пользователя на файл
        /// </summary>
        public bool HasAccess(FileInfo file, FileSystemRights right)
        {
            var acl = file.GetAccessControl().GetAccessRules(true, true, typeof(SecurityIdentifier));
            return HasFileOrDirectoryAccess(right, acl);
        }

        /// <summary>
        /// An explicit deny returns false at once. Otherwise an explicit allow wins, and failing
        /// that an inherited allow wins only when there is no inherited deny. For example,
        /// inherited Allow Read plus inherited Deny Read gives false, while explicit Allow Read
        /// plus inherited Deny Read gives true. With no matching rule, the result is false.
        /// </summary>
        private bool HasFileOrDirectoryAccess(FileSystemRights right, AuthorizationRuleCollection acl)
        {
            var allow = false;
            var inheritedAllow = false;
            var inheritedDeny = false;
            for (var i = 0; i < acl.Count; i++)
            {
                var currentRule = (FileSystemAccessRule) acl[i];
                // If the current rule applies to the current user.
                if (_currentUser.User.Equals(currentRule.IdentityReference) ||
                    _currentPrincipal.IsInRole((SecurityIdentifier) currentRule.IdentityReference))
                {
                    if (currentRule.AccessControlType.Equals(AccessControlType.Deny))
                    {
                        // A rule must contain all the requested bits, so a deny covering only part
                        // of the right is ignored. Likewise, an allow of Read alone does not
                        // satisfy a request for ReadAndExecute.
                        if ((currentRule.FileSystemRights & right) == right)
                        {
                            if (currentRule.IsInherited)
                            {
                                inheritedDeny = true;
                            }
                            else
                            {
                                // Non inherited "deny" takes overall precedence.
                                return false;
                            }
                        }
                    }
                    else if (currentRule.AccessControlType
                        .Equals(AccessControlType.Allow))
                    {
                        if ((currentRule.FileSystemRights & right) == right)
                        {
                            if (currentRule.IsInherited)
                            {
                                inheritedAllow = true;
                            }
                            else
                            {
                                allow = true;
                            }
                        }
                    }
                }
            }

            if (allow)
            {
                // Non inherited "allow" takes precedence over inherited rules.
                return true;
            }
            return inheritedAllow && !inheritedDeny;
        }
    }
}
