/*
 * Pairs a register code with a display name; ToString returns the name, so any text rendering of
 * the object shows it.
 */
namespace Registrator.UI.Models
{
    public class RegisterModel
    {
        public RegisterModel(string registerCode, string name)
        {
            RegisterCode = registerCode;
            Name = name;
        }
        /// <summary>
        /// Copies both strings into a new instance, so later property changes on either object
        /// leave the other unchanged.
        /// </summary>
        public RegisterModel(RegisterModel model)
        {
            RegisterCode = model.RegisterCode;
            Name = model.Name;
        }

        public string RegisterCode { get; set; }

        public string Name { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
