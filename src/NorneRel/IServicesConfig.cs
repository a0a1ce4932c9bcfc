/*
 * Supplies the game name and a URL for each ServicesConfigData.Server value.
 */
namespace NorneRel
{
    public interface IServicesConfig
    {
        string GetGameName();
        string GetURL(ServicesConfigData.Server server);
    }
}
