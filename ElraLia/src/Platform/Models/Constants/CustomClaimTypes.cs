/*
 * String names for custom claim types that carry user, account, tenant, session and object id
 * values.
 */
namespace ElraLia.Platform.Models.Constants
{
    public static class CustomClaimTypes
    {
        public const string UserId = "UserId";
        public const string AccountId = "AccountId";
        public const string TenantId = "TenantId";
        public const string Session = "Session";
        public const string UserOId = "oid";
    }
}
