// Stands in for MvvmCross core (not served here): small working replacement of the presentation bundle type.
namespace MvvmCross.ViewModels
{
    /// <summary>
    /// Only passed along (navigation to presenter); the project reads no member of it.
    /// </summary>
    public interface IMvxBundle
    {
    }
}
