namespace TalvoNix.ResourceServices
{
	/// <summary>
	/// The values of the Resources.ResourceType column (and of Employment.ResourceTypeUID). Types 1, 2
	/// and 7 are the ones without waste (NonFactoryUpgrade 15.0.0.4); the order is the one of the
	/// web services' ResourceType.
	/// </summary>
	public static class ResourceTypes
	{
		public const int Labour = 1;
		public const int OwnedEquipment = 2;
		public const int Material = 3;
		public const int Supplies = 4;
		public const int Sundry = 5;
		public const int InstalledEquipment = 6;
		public const int RentedEquipment = 7;
	}
}
