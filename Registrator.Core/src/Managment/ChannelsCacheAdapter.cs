/*
 * Keeps one process-wide channel list. GetChannels returns the list if it is held, and otherwise
 * calls the supplied loader and stores that result's data. UpdateCache swaps in newer copies of
 * cached channels, matched by Id. InvalidateCache drops the list, so the next GetChannels loads
 * again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalmenex.Base;
using Registrator.Core.Models;
using Registrator.Core.Models.Managment;

namespace Registrator.Core.Managment
{
    public static class ChannelsCacheAdapter
    {
        private static IEnumerable<Channel> _cacheChannels;

        public static bool IsValidCache => (_cacheChannels != null);

        public static void InvalidateCache()
        {
            _cacheChannels = null;
        }

        public static void UpdateCache(IEnumerable<Channel> updatedChannels)
        {
            // With nothing cached, the updates are ignored. Channels in the update that are not
            // already cached are never added, so only existing entries are replaced.
            if (_cacheChannels != null)
            {
                var channelsUpdates = updatedChannels.ToList();
                var copyCacheChannels = _cacheChannels.ToList();

                for (int i = 0; i < copyCacheChannels.Count; i++)
                {
                    var findedChannel = channelsUpdates.FirstOrDefault(x => x.Id == copyCacheChannels[i].Id);
                    if (findedChannel != null)
                    {
                        copyCacheChannels[i] = findedChannel;
                    }
                }

                _cacheChannels = copyCacheChannels;

            }
        }

        public static Result<IEnumerable<Channel>, ChannelError> GetChannels(Func<Result<IEnumerable<Channel>, ChannelError>> func)
        {
            if (IsValidCache)
            {
                return new Result<IEnumerable<Channel>, ChannelError>(_cacheChannels);
            }

            var res = func();
            // The loader's Data is stored whether or not the result reports an error. A null Data
            // leaves IsValidCache false, so the next call runs the loader again.
            _cacheChannels = res.Data;
            return res;
        }
    }
}
