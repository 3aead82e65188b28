namespace TalvoNix.JobServices
{
	// Storage sizes, in bytes, of the SQL Server column types, used as DatabaseColumn lengths.
	public static class NativeFloat
	{
		public const int WIDTH = 8;
	}

	public static class NativeInteger
	{
		public const int WIDTH = 4;
	}

	public static class NativeGuid
	{
		public const int WIDTH = 16;
	}

	public static class NativeForeignKey
	{
		public const int WIDTH = NativeGuid.WIDTH;
	}

	public static class BytesCount
	{
		public const int BoolByteSize = 1;
		public const int DoubleByteSize = 8;
		public const int DateTimeByteSize = 8;
		public const int GuidByteSize = 16;
	}
}
