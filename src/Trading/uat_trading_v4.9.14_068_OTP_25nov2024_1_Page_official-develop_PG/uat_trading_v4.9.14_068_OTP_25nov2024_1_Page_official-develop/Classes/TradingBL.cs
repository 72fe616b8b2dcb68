/*
 * Data kept for the signed-in user: identity, flags, and allowed segments and products. The
 * sign-in handler fills it in, and SessionManager reads it back.
 */
using System.Collections.Generic;

namespace FT.TradingBL
{
    /// <summary>The signed-in user, kept in the ASP.NET session.</summary>
    public class User
    {
        public string UserId { get; set; }
        public string GroupId { get; set; }
        public string UserCode { get; set; }
        public string ManagerVersion { get; set; }
        public bool OdinUser { get; set; }
        public bool LoginThroughOdin { get; set; }
        public bool Inactive { get; set; }
        /// <summary>
        /// Keyed by the upper-cased, trimmed entry, as ToDictionary builds it at sign-in.
        /// </summary>
        public Dictionary<string, string> MktSegmentsAllowed { get; set; }
        public Dictionary<string, string> ProductsAllowed { get; set; }
        public UserInfo UserInfo { get; set; }
    }

    public class UserInfo
    {
        public string OCProfileDBConString { get; set; }
    }
}
