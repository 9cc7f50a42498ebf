/*
 * Supplies the channel-number source that GroupManager filters against, plus the GroupChannel
 * model that it serializes to JSON.
 */
using System;
using Jalmenex.Base;
using Registrator.DAL.Db.Manager;
using System.Collections.Generic;
using System.Linq;
using Registrator.DAL.Db.Models;

namespace Registrator.Core
{

    public static class GroupManagerHelper
    {
        public static Func<List<int>> GetChannelsFunction(ChannelDbManager channelDbManager)
        {
            return () =>
            {
                // Opens the database on demand. An open or query failure yields an empty list,
                // which makes GroupManager.GetAll strip every channel number from its groups.
                if (channelDbManager.IsClosed())
                    if (channelDbManager.Open().IsError)
                        return new List<int>();

                var r = channelDbManager.GetAllByMarked(false);
                if (r.IsError)
                    return new List<int>();

                // Only channels returned by GetAllByMarked(false) count as present.
                return r.Data.Select(x => x.Number).ToList();
            };
        }
    }

    public class GroupChannel
    {
        public int Id { get; set; }
        //Name of group
        public string Name { get; set; }
        /// <summary>
        /// Defaults to editable; only the general group is created with false.
        /// </summary>
        public bool IsEditable { get; set; } = true;
        /// <summary>
        /// Initialized so new instances, and JSON that lacks this field, still allow AddRange.
        /// </summary>
        public List<int> ChannelNumbers { get; set; } = new List<int>();
    }
}
