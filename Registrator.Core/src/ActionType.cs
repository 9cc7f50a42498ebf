/*
 * Kinds of change an item can undergo: add, delete or edit.
 */
namespace Registrator.Core
{
    public enum ActionType
    {
        Add,
        Delete,
        Edit
    }
}
