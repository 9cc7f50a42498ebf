/*
 * Keeps one channel edit model and one channel id in memory so screens can pass them to each
 * other. Put and Get both copy through the ChannelEditModel copy constructor, so callers never
 * share the stored instance; Get returns null before any Put or after Clear.
 */
using Registrator.UI.Models;

namespace Registrator.UI.SingleModel
{
    public class SingleModel : ISingleModel
    {
        private ChannelEditModel _channelEditModel;

        public void PutChannelEditModel(ChannelEditModel model)
        {
            _channelEditModel = new ChannelEditModel(model);
        }

        public ChannelEditModel GetChannelEditModel()
        {
            if (_channelEditModel != null)
                return new ChannelEditModel(_channelEditModel);
            return null;
        }

        public void ClearChannelEditModel()
        {
            _channelEditModel = null;
        }

        private int _channelId;

        public void PutChannelId(int id)
        {
            _channelId = id;
        }

        public int GetChannelId()
        {
            return _channelId;
        }

        public void ClearChannelId()
        {
            _channelId = 0;        }
    }
}
