namespace CMCCommon
{
	/// <summary>A bag of configuration properties for a CMC object.</summary>
	/// <remarks>Stand-in for the class of the CMCCommon library, which this project does not hold: nothing calls a member of it, so it has none.</remarks>
	public class CMCPropertyBag
	{
	}
}
