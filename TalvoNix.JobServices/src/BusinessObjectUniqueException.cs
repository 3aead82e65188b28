/*
 * A serializable exception subtype that adds no state of its own and hands every constructor
 * argument straight to BusinessObjectException.
 */
using TalvoNix.DataAccess;
using TalvoNix.NetworkServices;
using System;
using System.Runtime.Serialization;
using System.Security.Cryptography;

namespace TalvoNix.JobServices
{
    [Serializable]
    public class BusinessObjectUniqueException : BusinessObjectException
    {
        public BusinessObjectUniqueException(BusinessObject sourceObject, BusinessObjectFactory sourceFactory, string text, Exception ex) : base(sourceObject, sourceFactory, text, ex) { }

        /// <summary>
        /// The serialization constructor, which lets this [Serializable] type be rebuilt from
        /// SerializationInfo; restoring the fields is left to the base class.
        /// </summary>
        protected BusinessObjectUniqueException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

}
