/*
 * Abstracts querying and enabling device location services, each returning a boolean.
 */
namespace FenvoVex.Common.DependancyService
{
    public interface ILocationService
    {
        bool IsGlobalLocationServiceEnabled();

        bool EnableLocationService();
    }
}
