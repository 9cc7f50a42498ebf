/*
 * Declares an updater contract that adds no members to IBaseUpdater.
 */
namespace DALMELIO.Updater
{
    public interface IHttpUpdater : IBaseUpdater
    {
    }
}
