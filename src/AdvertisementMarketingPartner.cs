/// <summary>
/// Ad networks named in marketing events; ToString gives the name reported.
/// </summary>
public enum AdvertisementMarketingPartner
{
	supersonic
}
