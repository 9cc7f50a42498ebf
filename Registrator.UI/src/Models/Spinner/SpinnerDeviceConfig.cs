/*
 * Wraps a device configuration's id and name for a spinner, which shows the name, together with a
 * flag for empty parameters.
 */
namespace Registrator.UI.Models.Spinner
{
    public class SpinnerDeviceConfig
    {
        public int    Id   { get; set; }
        public string Name { get; set; }

        public bool HaveEmptyParam { get; set; }

        public SpinnerDeviceConfig(int id, string name, bool isHaveEmptyParam)
        {
            Id = id;
            Name = name;
            HaveEmptyParam = isHaveEmptyParam;
        }

        /// <summary>
        ///<para> Конструктор копирования</para> 
        /// </summary>
        public SpinnerDeviceConfig(SpinnerDeviceConfig deviceConfig)
        {
            // The three properties are value types or strings, so changing them on the copy does
            // not change the source.
            Id = deviceConfig.Id;
            Name = deviceConfig.Name;
            HaveEmptyParam = deviceConfig.HaveEmptyParam;
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
