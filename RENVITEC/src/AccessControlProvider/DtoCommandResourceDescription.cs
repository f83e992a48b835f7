/*
 * Describes one command's access rule: owner, command, resource names, and whether modify mode is
 * requested.
 */
using System;

namespace AccessControlProvider
{
    public class DtoCommandResourceDescription
    {
        public string ResourceOwnerId { get; set; } = string.Empty;

        public string CommandName { get;  set; } = string.Empty;

        public bool RequestModifyMode { get; set; } = false;

        /// <summary>
        /// Defaults to an empty array rather than null.
        /// </summary>
        public string[] ResourceNames { get; set; } = Array.Empty<string>();
    }
}
