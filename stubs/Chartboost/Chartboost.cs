// Stand-in for the Chartboost SDK: the game only names its location type in a callback's signature.
namespace ChartboostSDK
{
	public sealed class CBLocation { }
}
