/*
 * Wraps a channel Id; its internal constructor limits creation to this assembly.
 */
namespace Registrator.Core.Models.Managment
{
    public class ChannelInitModel
    {
        public int Id { get; }

        internal ChannelInitModel(int id)
        {
            Id = id;
        }
    }
}
