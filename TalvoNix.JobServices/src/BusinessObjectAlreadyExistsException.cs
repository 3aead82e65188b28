using TalvoNix.DataAccess;
using System;
using System.Runtime.Serialization;

namespace TalvoNix.JobServices
{
	/// <summary>	
	/// This class represents an exception where a business object already exists with the
	/// operation failing.
	/// </summary>
	[Serializable]
	public class BusinessObjectAlreadyExistsException : BusinessObjectException
	{
		/// <summary>
		/// Initializes a new instance of the BusinessObjectAlreadyExistsException class.
		/// </summary>
		public BusinessObjectAlreadyExistsException()
		{
		}

		/// <summary>
		/// Initializes a new instance of the BusinessObjectAlreadyExistsException class with 
		/// the specified text.
		/// </summary>
		/// <param name="text">The text that explains the exception.</param>
		public BusinessObjectAlreadyExistsException(string text) 
			: base(text)
		{
		}

		/// <summary>
		/// Initializes a new instance of the BusinessObjectAlreadyExistsException class with 
		/// source information.
		/// </summary>
		/// <param name="sourceObject">The object the cause the exception.</param>
		/// <param name="sourceFactory">The object factory that caused the exception.</param>
		public BusinessObjectAlreadyExistsException(BusinessObject sourceObject, BusinessObjectFactory sourceFactory) 
			: base(sourceObject, sourceFactory)
		{
		}

		/// <summary>
		/// Initializes a new instance of the BusinessObjectAlreadyExistsException class with
		/// source information.
		/// </summary>
		/// <param name="sourceObject">The object the cause the exception.</param>
		/// <param name="sourceFactory">The object factory that caused the exception.</param>
		/// <param name="text">The text that explains the exception.</param>
		public BusinessObjectAlreadyExistsException(BusinessObject sourceObject, BusinessObjectFactory sourceFactory, string text) 
			: base(sourceObject, sourceFactory, text)
		{
		}

		/// <summary>
		/// Initializes a new instance of the BusinessObjectAlreadyExistsException class with 
		/// serialized data.
		/// </summary>
		/// <param name="info">Stores all the data needed to serialize or deserialize an object.</param>
		/// <param name="context">Describes the source and destination of a given serialized stream, and 
		/// provides an additional caller-defined context.</param>
		protected BusinessObjectAlreadyExistsException(SerializationInfo info, StreamingContext context) 
			: base(info, context)
		{
		}
	}
}
