/*
 * Stores one ChannelEditModel and one channel id, each with its own put, get and clear method, so
 * callers can share them.
 */
using Registrator.UI.Models;

namespace Registrator.UI.SingleModel
{
    public interface ISingleModel
    {
        void PutChannelEditModel(ChannelEditModel model);
        ChannelEditModel GetChannelEditModel();
        void ClearChannelEditModel();
        void PutChannelId(int id);
        int GetChannelId();
        void ClearChannelId();
    }
}
