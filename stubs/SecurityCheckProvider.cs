// Stands in for the host program's security check provider.
using System.Collections.Generic;
using System.ComponentModel.Composition;

namespace BrimerelFisher.Xcalibur.Service.Contract
{
    public interface ISecurityCheckProvider
    {
        bool IsAuthorizationTurnedOn();

        bool IsPermissionIdExist(uint permissionId);

        bool IsForbidden(uint permissionId);

        bool IsControlDisabled(uint permissionId);
    }

    /// <summary>
    /// Answers from its own state: authorization off and no permission existing, forbidden or
    /// disabled, until set.
    /// </summary>
    [Export(typeof(ISecurityCheckProvider))]
    public class SecurityCheckProvider : ISecurityCheckProvider
    {
        public bool AuthorizationTurnedOn { get; set; }

        public HashSet<uint> PermissionIds { get; } = new HashSet<uint>();

        public HashSet<uint> ForbiddenIds { get; } = new HashSet<uint>();

        public HashSet<uint> DisabledIds { get; } = new HashSet<uint>();

        public bool IsAuthorizationTurnedOn() => AuthorizationTurnedOn;

        public bool IsPermissionIdExist(uint permissionId) => PermissionIds.Contains(permissionId);

        public bool IsForbidden(uint permissionId) => ForbiddenIds.Contains(permissionId);

        public bool IsControlDisabled(uint permissionId) => DisabledIds.Contains(permissionId);
    }
}
