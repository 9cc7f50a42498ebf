/*
 * Named channel group with an integer Id and the channel numbers it contains.
 */
namespace Registrator.DAL.Models
{
    public interface IChannelGroup
    {
        int Id { get; }

        string Name { get; }

        int[] ChannelNumbers { get; }
    }
}
