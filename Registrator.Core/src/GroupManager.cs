/*
 * Keeps named channel groups in a JSON file through IFileService, and rereads or rewrites the
 * whole list on every operation instead of caching it. The constructor makes sure a non-editable
 * group named "Все" holding channels 1 to 32 exists and selects it as the actual group. Add, Edit
 * and Delete load the raw list, validate, then save. Only GetAll and ActualGroup filter channel
 * numbers against the live list from the injected function, so stored numbers for channels that
 * are absent right now survive later saves. Only the actual group's id is kept in memory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalmenex.Base;
using Registrator.Core.Service;
using Registrator.DAL.Db;
using Registrator.DAL.Db.Manager;
using Registrator.DAL.Db.Models;
using Newtonsoft.Json;
using Registrator.Core.Utils;

namespace Registrator.Core
{
    public class GroupManager : IGroupManager
    {
        /// <summary>
        /// Only the id is held; the ActualGroup getter resolves it against a fresh load each time
        /// it is read.
        /// </summary>
        private int actualGroup_id;
        private Func<IReadOnlyList<int>> _getChannelsFunc;
        private IFileService _fileService;
        string _fileName = "groups.json";
        public ScreenType ActualScreenType { get; set; }
        /// <summary>
        /// Falls back to the first group when the stored id no longer exists, for example after
        /// SetDefault. First needs at least one group, which the constructor's general group and
        /// Delete's last-group rule keep in the file.
        /// </summary>
        public GroupChannel ActualGroup
        {
            get
            {
                var list = GetAll();
                var first = list.First();
                var fod = list.FirstOrDefault(x => x.Id == actualGroup_id);
                if (fod == null)
                    return first;

                return fod;
            }

            set
            {
                actualGroup_id = value.Id;
            }
        }

        /// <summary>
        /// Creates the general group if the loaded list lacks one, then selects it. A file that
        /// fails to load counts as empty, so the group gets recreated.
        /// </summary>
        public GroupManager(Func<IReadOnlyList<int>> getChannelsFunc, IFileService fileService)
        {
            _getChannelsFunc = getChannelsFunc;
            _fileService = fileService;

            var groupChannels = LoadGroups();
            var any = groupChannels.Exists(x => x.Name == "Все");
            if (!any)
            {
                var channelNumbers = new List<int>();
                for (int index = 0; index < 32; index++)
                    channelNumbers.Add(index + 1);

                Add("Все", channelNumbers, false);
                ActualGroup = GetAll().FirstOrDefault(x => x.Name == "Все");
            }
            else
            {
                ActualGroup = GetAll().FirstOrDefault(x => x.Name == "Все");
            }
        }

        /// <summary>
        /// Same creation step as the constructor, used after SetDefault clears the file. Unlike the
        /// constructor, it selects the general group only when it had to create it.
        /// </summary>
        private void CheckGeneralGroup()
        {
            var groupChannels = LoadGroups();
            var any = groupChannels.Exists(x => x.Name == "Все");
            if (!any)
            {
                var channelNumbers = new List<int>();
                for (int index = 0; index < 32; index++)
                    channelNumbers.Add(index + 1);

                Add("Все", channelNumbers, false);
                ActualGroup = GetAll().FirstOrDefault(x => x.Name == "Все");
            }
        }

        /// <summary>
        /// Changes go to the loaded copy and are saved only when the new name is unique. An unknown
        /// id makes First throw, which is reported as GroupError.Undefined.
        /// </summary>
        public Result<bool, GroupError> Edit(int id, string name, List<int> channelNumbers)
        {
            var groups = LoadGroups();
            try
            {
                var group = groups.First(x => x.Id == id);

                if (!group.IsEditable)
                    return new Result<bool, GroupError>(GroupError.IsNotEditable, "Is Not Editable");

                group.Name = name;
                group.ChannelNumbers.Clear();
                group.ChannelNumbers.AddRange(channelNumbers);

                // Checked after renaming so the new name is compared. The group's own Id is
                // excluded, so keeping the same name passes.
                if (IsConflictByName(group, groups))
                    return new Result<bool, GroupError>(GroupError.ConflictName, "name conflict");

                SaveGroups(groups);

                return new Result<bool, GroupError>(true);
            }
            catch (Exception e)
            {
                return new Result<bool, GroupError>(GroupError.Undefined, e.Message);
            }
        }

        public Result<GroupChannel, GroupError> Add(string name, List<int> channelNumbers)
        {
            return Add(name, channelNumbers, true);
        }

        /// <summary>
        /// isEditable is false only for the general group created internally; the public Add always
        /// yields editable groups.
        /// </summary>
        private Result<GroupChannel, GroupError> Add(string name, List<int> channelNumbers, bool isEditable)
        {
            try
            {
                var groups = LoadGroups();

                var newgCh = new GroupChannel();
                newgCh.Id = Db.GenerateId();
                newgCh.Name = name;
                newgCh.IsEditable = isEditable;
                newgCh.ChannelNumbers.AddRange(channelNumbers);

                if (IsConflictByName(newgCh, groups))
                    return new Result<GroupChannel, GroupError>(GroupError.ConflictName, "name conflict");

                groups.Add(newgCh);

                SaveGroups(groups);
                return new Result<GroupChannel, GroupError>(newgCh);
            }
            catch (Exception e)
            {
                return new Result<GroupChannel, GroupError>(GroupError.Undefined, e.Message);
            }
        }

        /// <summary>
        /// Example: with groups {1:"A", 2:"B"}, renaming group 2 to "A" conflicts, while renaming
        /// group 1 to "A" does not.
        /// </summary>
        private bool IsConflictByName(GroupChannel group, IList<GroupChannel> groups)
        {
            return groups.Any(x => x.Name == group.Name && x.Id != group.Id);
        }

        public Result<bool> Delete(int id)
        {
            var groups = LoadGroups();
            try
            {
                var group = groups.First(x => x.Id == id);

                // Refuses locked groups and the last remaining group, so at least one group stays
                // in the file for the groups.First() below.
                if (!group.IsEditable || groups.Count == 1)
                    return new Result<bool>(1, "Group cannot be deleted");

                groups.Remove(group);
                SaveGroups(groups);

                if (actualGroup_id == id)
                    ActualGroup = groups.First();

                return new Result<bool>(true);
            }
            catch (Exception e)
            {
                return new Result<bool>(1, e.Message);
            }
        }

        /// <summary>
        /// Clears the file, then recreates the general group, leaving that single group.
        /// </summary>
        public void SetDefault()
        {
            SaveGroups(new List<GroupChannel>());
            CheckGeneralGroup();
        }


        /// <summary>
        /// Filtered view: channel numbers not reported by the channels function are removed from
        /// the returned copies only, never from the file.
        /// </summary>
        public List<GroupChannel> GetAll()
        {
            return LoadGroups(true);
        }

        private void SaveGroups(List<GroupChannel> groupChannels)
        {
            // Exceptions from serializing or saving are passed on to the caller.
            try
            {
                // The whole list is serialized and handed to the file service each time; there is
                // no partial update.
                var s = JsonConvert.SerializeObject(groupChannels);
                _fileService.Save(_fileName, s);
            }
            catch (Exception)
            {
                throw;
            }
        }

        private List<GroupChannel> LoadGroups(bool enableFilter = false)
        {
            try
            {
                var s = _fileService.Load(_fileName);
                // Any load or parse failure falls through to an empty list, which callers treat as
                // having no groups.
                var groupChannels = JsonConvert.DeserializeObject<List<GroupChannel>>(s);
                if (enableFilter)
                    groupChannels.ForEach(x => RemoveUndefoundChannels(x.ChannelNumbers));

                return groupChannels ?? new List<GroupChannel>();
            }
            catch (Exception) { }
            return new List<GroupChannel>();
        }

        private void RemoveUndefoundChannels(List<int> channelNumbers)
        {
            // Called once per group, so every group filtered queries the channel source again.
            var numbers = _getChannelsFunc().ToList();
            // Walks backwards so RemoveAt does not shift entries not yet checked. For example,
            // [1,5,40] checked against channels 1..32 becomes [1,5].
            for (var i = channelNumbers.Count - 1; i >= 0; i--)
            {
                if (!numbers.Exists(number => number == channelNumbers[i]))
                {
                    channelNumbers.RemoveAt(i);
                }
            }
        }
    }
}
