using System;
using System.IO;

namespace TalvoNix.NetworkServices.Common
{
	/// <summary>
	/// The memory that a RequestDataObjectStream writes to and reads from.
	/// </summary>
	public class RequestDataObjectStreamStore : MemoryStream
	{
	}

	/// <summary>
	/// A stream for serialized request data, kept in a store. The stream has its own position, so
	/// Storage can always be copied out whole from its start.
	/// </summary>
	public class RequestDataObjectStream : Stream
	{
		private readonly RequestDataObjectStreamStore mStore;
		private long mPosition;

		public RequestDataObjectStream(RequestDataObjectStreamStore store)
		{
			mStore = store;
		}

		/// <summary>
		/// The store, positioned at its start.
		/// </summary>
		public Stream Storage
		{
			get
			{
				mStore.Position = 0;
				return mStore;
			}
		}

		public override bool CanRead { get { return true; } }
		public override bool CanSeek { get { return true; } }
		public override bool CanWrite { get { return true; } }
		public override long Length { get { return mStore.Length; } }

		public override long Position
		{
			get { return mPosition; }
			set { mPosition = value; }
		}

		public override void Flush()
		{
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			mStore.Position = mPosition;
			int read = mStore.Read(buffer, offset, count);
			mPosition += read;
			return read;
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			mStore.Position = mPosition;
			mStore.Write(buffer, offset, count);
			mPosition += count;
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			switch (origin)
			{
				case SeekOrigin.Begin: mPosition = offset; break;
				case SeekOrigin.Current: mPosition += offset; break;
				case SeekOrigin.End: mPosition = mStore.Length + offset; break;
			}

			return mPosition;
		}

		public override void SetLength(long value)
		{
			mStore.SetLength(value);
		}
	}
}
