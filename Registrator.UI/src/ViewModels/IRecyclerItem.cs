/*
 * A list item that handles a click, receiving an untyped argument.
 */
namespace Registrator.UI.ViewModels
{
    public interface IRecyclerItem
    {
        void OnClick(object arg);
    }
}
