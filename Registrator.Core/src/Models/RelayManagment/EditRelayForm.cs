/*
 * Adds an Id, set at construction, to the add-relay form for editing a relay.
 */
namespace Registrator.Core.Models.RelayManagment
{
    public class EditRelayForm : AddRelayForm
    {
        public int Id { get; set; }

        public EditRelayForm(int id)
        {
            Id = id;
        }
    }
}
