/*
 * Holds an array of IChannelGroup, the type that StartGroupChannel takes.
 */
namespace Registrator.DAL.Models
{
    public interface IChannelGroups
    {
        IChannelGroup[] Groups { get; }
    }
}
