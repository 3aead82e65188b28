/*
 * Serializable exception with one fixed message, saying direct database access is unsupported in
 * network mode.
 */
using System;

namespace TalvoNix.DataAccess
{
    [Serializable]
    public class DatabaseAccessNotAllowedException : Exception
    {
        private const string ErrorMessage = "Direct client access to the database is not supported in network mode.  Use DataAccessManager.RequestDatabaseWork() instead.";
        
        /// <summary>
        /// Always passes the fixed message, so callers cannot supply their own text.
        /// </summary>
        public DatabaseAccessNotAllowedException() : base(ErrorMessage)
        {
        }
    }
}
