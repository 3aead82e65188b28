/// <summary>
/// An empty class whose only member is a parameterless constructor that does nothing.
/// </summary>
public class BidConfig
{
	public BidConfig()
	{
	}
}
