namespace TalvoNix.DataAccess
{
	/// <summary>
	/// Possible values for versions of the SQL Server product.
	/// </summary>
	public enum MSSqlServerVersion
	{
		/// <summary>
		/// Did not connect successfully or other errors.
		/// </summary>
		Unknown = 0,

		/// <summary>
		/// SQL Server 2000 (8.0).
		/// </summary>
		V2000 = 80,

		/// <summary>
		/// SQL Server 2005 (9.0).
		/// </summary>
		V2005 = 90,

		/// <summary>
		/// SQL Server 2008 (10.0).
		/// </summary>
		V2008 = 100,

		/// <summary>
		/// SQL Server 2008 R2 (10.5).
		/// </summary>
		V2008R2 = 105,

		/// <summary>
		/// SQL Server 2012 (11.0).
		/// </summary>
		V2012 = 110,

		/// <summary>
		/// SQL Server 2014 (12.0).
		/// </summary>
		V2014 = 120,

		/// <summary>
		/// SQL Server 2016 (13.0).
		/// </summary>
		V2016 = 130,

		/// <summary>
		/// SQL Server 2017 (14.0).
		/// </summary>
		V2017 = 140,

		/// <summary>
		/// SQL Server 2019 (15.0).
		/// </summary>
		V2019 = 150,

		/// <summary>
		/// SQL Server 2022 (16.0).
		/// </summary>
		V2022 = 160,

		/// <summary>
		/// SQL Server 2025 (17.0).
		/// </summary>
		V2025 = 170,
	}
}
