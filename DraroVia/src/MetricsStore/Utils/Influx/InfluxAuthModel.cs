using System.Collections.Generic;
using Newtonsoft.Json;

namespace MetricsStore.Utils.Influx
{
    /// <summary>
    /// One element of the JSON array printed by "influx auth list --json"; the JsonProperty names
    /// must match the CLI's keys exactly. InfluxAuthHelper matches Status against "active" and
    /// UserName against the requested user, then returns Token.
    /// </summary>
    public class InfluxAuthModel
    {
        /// <summary>
        /// The auth ID.
        /// </summary>
        [JsonProperty("id")]
        public string Id { get; set; }
        /// <summary>
        /// The auth description.
        /// </summary>
        [JsonProperty("description")]
        public string Description { get; set; }
        /// <summary>
        /// The actual token of the auth.
        /// </summary>
        [JsonProperty("token")]
        public string Token { get; set; }
        /// <summary>
        /// Whether the auth is active. This can only be “active” or “inactive”.
        /// </summary>
        [JsonProperty("status")]
        public string Status { get; set; }
        /// <summary>
        /// The username of the user who creates the auth.
        /// </summary>
        [JsonProperty("userName")]
        public string UserName { get; set; }
        /// <summary>
        /// The user ID of the user who creates the auth. If a user has two authorizations, and the
        /// userIDand organizationID are the same, then the permissions are the same.
        /// </summary>
        [JsonProperty("userID")]
        public string UserID { get; set; }
        /// <summary>
        /// An array of permission objects. Each permission object is described below.
        /// </summary>
        [JsonProperty("permissions")]
        public List<string> Permissions { get; set; }
    }
}
