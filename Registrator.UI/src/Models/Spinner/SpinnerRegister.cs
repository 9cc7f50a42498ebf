/*
 * Pairs a register's ushort address with the name a spinner shows for it.
 */
namespace Registrator.UI.Models.Spinner
{
    public class SpinnerRegister
    {
        public string Name { get; set; }

        public ushort Address { get; set; }

        public SpinnerRegister(ushort address, string name)
        {
            Name = name;
            Address = address;
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
