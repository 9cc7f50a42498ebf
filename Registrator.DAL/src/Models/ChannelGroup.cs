/*
 * Immutable-by-setter holder for a numbered group of channels.
 */
namespace Registrator.DAL.Models
{
	public class ChannelGroup : IChannelGroup
	{
		public int Id { get; private set; }
		public string Name { get; private set; }
		public int[] ChannelNumbers { get; private set; }

		public ChannelGroup(int id, string name, int[] channelNumbers)
		{
			Id = id;
			Name = name;
			// The array is stored as passed, not copied.
			ChannelNumbers = channelNumbers;
		}
	}
}
