/*
 * Request framing for a transport: Send builds the whole message in memory and writes it in one
 * send transaction. Receive is called after the transport has read the marker and uid, then reads
 * the length and body and checks the body's UID against the header. Serialize and Deserialize
 * define the body layout and must stay in step field by field. As a side effect, both set the
 * request's cached data length, measured from the start of Data to the end of the named values.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;

namespace TalvoNix.NetworkServices.Common
{
	/// <summary>
	/// Writes and reads requests on a transport. A request travels as the 16-byte
	/// RequestMarker, the 16-byte request UID, a 4-byte body length and the body. Data and named
	/// values are written through IRequestData.Serialize when they implement it (rebuilt through
	/// the type's (Stream) constructor), otherwise with the BinaryFormatter.
	/// </summary>
	public static class RequestSerializer
	{
		/// <summary>
		/// The marker that starts every request message.
		/// </summary>
		public static readonly Guid RequestMarker = new Guid("{0E8F5A52-3C7B-4D1E-9B39-6A0D2C7E41F3}");

		/// <summary>
		/// One tag byte precedes every written value and selects how ReadValue rebuilds it.
		/// </summary>
		private const byte TagNull = 0;
		private const byte TagRequestData = 1;
		private const byte TagFormatter = 2;

		/// <summary>
		/// Sends one request as a single send transaction.
		/// </summary>
		public static void Send(ITransport transport, IRequest request)
		{
			// The layout is marker at bytes 0–15, UID at 16–31, body length at 32–35 in
			// BitConverter byte order, then the body. A 100-byte body gives a 136-byte message.
			byte[] body = Serialize(request);
			byte[] message = new byte[36 + body.Length];
			Buffer.BlockCopy(RequestMarker.ToByteArray(), 0, message, 0, 16);
			Buffer.BlockCopy(request.UID.ToByteArray(), 0, message, 16, 16);
			Buffer.BlockCopy(BitConverter.GetBytes(body.Length), 0, message, 32, 4);
			Buffer.BlockCopy(body, 0, message, 36, body.Length);

			// The finally block closes the transaction even when Send throws, so the transport is
			// not left inside an open transaction.
			transport.BeginSendTransaction();
			try
			{
				int sent = transport.Send(message, 0, message.Length);
				if (sent != message.Length)
				{
					throw new IOException(string.Format("The connection closed after {0} of {1} bytes of {2}.", sent, message.Length, request.Type));
				}
			}
			finally
			{
				transport.EndSendTransaction();
			}
		}

		/// <summary>
		/// Reads the rest of a request message whose header (marker and uid) the transport has
		/// just raised. Returns null when the marker is not a request marker or the connection
		/// closed before the whole message arrived.
		/// </summary>
		public static IRequest Receive(ITransport transport, Guid marker, Guid uid)
		{
			if (marker != RequestMarker)
			{
				return null;
			}

			byte[] lengthBytes = new byte[4];
			if (transport.Receive(lengthBytes, 0, 4) != 4)
			{
				return null;
			}

			int length = BitConverter.ToInt32(lengthBytes, 0);
			// A negative length is rejected before any buffer is sized from it.
			if (length < 0)
			{
				throw new InvalidDataException("Request: negative length.");
			}

			using (MemoryStream body = new MemoryStream(length))
			{
				if (transport.Receive(body, length) != length)
				{
					return null;
				}

				// Receive wrote into the stream and left it at the end, so reading must restart at
				// 0.
				body.Position = 0;
				Request request = Deserialize(body);
				if (request.UID != uid)
				{
					throw new InvalidDataException("Request: the header UID does not match the body.");
				}

				return request;
			}
		}

		public static byte[] Serialize(IRequest request)
		{
			using (MemoryStream stream = new MemoryStream())
			{
				BinaryWriter writer = new BinaryWriter(stream);
				writer.Write(request.UID.ToByteArray());
				writer.Write(request.ResponseUID.ToByteArray());
				writer.Write(request.RequestorUID.ToByteArray());
				// A null Type is written as an empty string and comes back as empty, not null.
				writer.Write(request.Type ?? string.Empty);
				writer.Write(request.IsInstantResponse);
				WriteGuids(writer, request.RecipientUIDs);
				WriteGuids(writer, request.ResponseRecipientUIDs);
				WriteGuids(writer, request.JobsRequired);
				WriteGuids(writer, request.JobsAffected);
				writer.Write(request.Time.ToBinary());
				writer.Write(request.LocalTime.ToBinary());

				// The measured span starts here, so the cached length covers the Data value and
				// the whole named-values section, including its count.
				long dataStart = stream.Position;
				WriteValue(writer, request.Data);

				// Only the concrete Request class carries named values; other IRequest
				// implementations write -1.
				Hashtable values = (request is Request) ? ((Request)request).DataValues : null;
				writer.Write((values == null) ? -1 : values.Count);
				if (values != null)
				{
					foreach (DictionaryEntry entry in values)
					{
						// Keys are cast to string, so a non-string key throws
						// InvalidCastException.
						writer.Write((string)entry.Key);
						WriteValue(writer, entry.Value);
					}
				}

				writer.Flush();
				if (request is Request)
				{
					((Request)request).mSerializedDataLength = (int)(stream.Position - dataStart);
				}

				return stream.ToArray();
			}
		}

		public static Request Deserialize(Stream stream)
		{
			BinaryReader reader = new BinaryReader(stream);
			Guid uid = new Guid(reader.ReadBytes(16));
			Guid responseUid = new Guid(reader.ReadBytes(16));
			Guid requestorUid = new Guid(reader.ReadBytes(16));
			string type = reader.ReadString();
			bool isInstantResponse = reader.ReadBoolean();
			Guid[] recipients = ReadGuids(reader);
			Guid[] responseRecipients = ReadGuids(reader);
			Guid[] jobsRequired = ReadGuids(reader);
			Guid[] jobsAffected = ReadGuids(reader);

			Request request = new Request(uid, responseUid, requestorUid, type, isInstantResponse, recipients, responseRecipients,
				jobsRequired, jobsAffected);
			request.Time = DateTime.FromBinary(reader.ReadInt64());
			request.LocalTime = DateTime.FromBinary(reader.ReadInt64());

			long dataStart = stream.Position;
			// Setting Data resets the cached length to -1, which is why the length is assigned
			// only at the end.
			request.Data = ReadValue(reader);

			int count = reader.ReadInt32();
			// A count of -1 leaves DataValues null, while 0 gives an empty table, matching what
			// Serialize wrote.
			if (count >= 0)
			{
				Hashtable values = new Hashtable(count);
				for (int i = 0; i < count; i++)
				{
					string key = reader.ReadString();
					values[key] = ReadValue(reader);
				}

				request.DataValues = values;
			}

			request.mSerializedDataLength = (int)(stream.Position - dataStart);
			return request;
		}

		internal static int GetSerializedDataLength(Request request)
		{
			try
			{
				// The whole request is serialized and the bytes are thrown away; only the side
				// effect on the cached length is needed. Failures are logged as debug and count as
				// 0.
				Serialize(request);
				return request.mSerializedDataLength;
			}
			catch (Exception ex)
			{
				Utils.Log(true, ex.ToString());
				return 0;
			}
		}

		private static void WriteGuids(BinaryWriter writer, Guid[] guids)
		{
			// Writing -1 keeps a null array distinct from an empty one for ReadGuids.
			writer.Write((guids == null) ? -1 : guids.Length);
			if (guids != null)
			{
				foreach (Guid guid in guids)
				{
					writer.Write(guid.ToByteArray());
				}
			}
		}

		private static Guid[] ReadGuids(BinaryReader reader)
		{
			int count = reader.ReadInt32();
			if (count < 0)
			{
				return null;
			}

			Guid[] guids = new Guid[count];
			for (int i = 0; i < count; i++)
			{
				guids[i] = new Guid(reader.ReadBytes(16));
			}

			return guids;
		}

		private static void WriteValue(BinaryWriter writer, object value)
		{
			if (value == null)
			{
				writer.Write(TagNull);
			}
			else if (value is IRequestData)
			{
				using (MemoryStream data = new MemoryStream())
				{
					((IRequestData)value).Serialize(data);
					writer.Write(TagRequestData);
					// The assembly-qualified name lets Type.GetType find the type on the receiving
					// side, and the length prefix lets the reader take exactly this value's bytes.
					writer.Write(value.GetType().AssemblyQualifiedName);
					writer.Write((int)data.Length);
					writer.Write(data.GetBuffer(), 0, (int)data.Length);
				}
			}
			else
			{
				using (MemoryStream data = new MemoryStream())
				{
					new BinaryFormatter().Serialize(data, value);
					writer.Write(TagFormatter);
					writer.Write((int)data.Length);
					writer.Write(data.GetBuffer(), 0, (int)data.Length);
				}
			}
		}

		private static object ReadValue(BinaryReader reader)
		{
			byte tag = reader.ReadByte();

			switch (tag)
			{
				case TagNull:
					return null;

				case TagRequestData:
				{
					string typeName = reader.ReadString();
					int length = reader.ReadInt32();
					// Passing true makes an unresolvable type name throw instead of returning
					// null.
					Type type = Type.GetType(typeName, true);
					if (!typeof(IRequestData).IsAssignableFrom(type))
					{
						throw new InvalidDataException(string.Format("Request: {0} is not request data.", typeName));
					}

					// The value's bytes are taken from the outer reader before the constructor
					// runs, so the outer stream stays aligned even if construction fails. The
					// constructor must read what it needs before returning, because the stream is
					// disposed right after.
					using (MemoryStream data = new MemoryStream(reader.ReadBytes(length)))
					{
						ConstructorInfo constructor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
							null, new Type[] { typeof(Stream) }, null);
						if (constructor == null)
						{
							throw new InvalidDataException(string.Format("Request: {0} has no (Stream) constructor.", typeName));
						}

						return constructor.Invoke(new object[] { data });
					}
				}

				case TagFormatter:
				{
					int length = reader.ReadInt32();
					// A formatter value is framed the same way, with an int length and then its
					// bytes.
					using (MemoryStream data = new MemoryStream(reader.ReadBytes(length)))
					{
						return new BinaryFormatter().Deserialize(data);
					}
				}

				default:
					throw new InvalidDataException(string.Format("Request: unknown data tag {0}.", tag));
			}
		}
	}
}
