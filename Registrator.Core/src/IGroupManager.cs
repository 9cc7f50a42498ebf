/*
 * Manages channel groups and the current screen type and group. Edit and Add report failures
 * through GroupError, while Delete and SetDefault do not.
 */
using System.Collections.Generic;
using Jalmenex.Base;

namespace Registrator.Core
{
    /// <summary>
    /// Failure reasons for group changes; None means success.
    /// </summary>
    public enum GroupError
    {
        None,
        Undefined,
        IsNotEditable,
        ConflictName,
        InternalError
    }


    public interface IGroupManager
    {
        ScreenType ActualScreenType { get; set; }
        GroupChannel ActualGroup { get; set; }
        List<GroupChannel> GetAll();
        Jalmenex.Base.Result<bool, GroupError> Edit(int id, string name, List<int> channelNumbers);
        Jalmenex.Base.Result<GroupChannel, GroupError> Add(string name, List<int> channelNumbers);
        Result<bool> Delete(int id);
        void SetDefault();
    }
}
