/*
 * Wraps a DataType member for a spinner and shows it by its name.
 */
using Registrator.Core.Common;

namespace Registrator.UI.Models.Spinner
{
    public class SpinnerDataType
    {
        public DataType DataType;

        public SpinnerDataType(DataType dataType)
        {
            DataType = dataType;
        }

        public override string ToString()
        {
            return DataType.ToString("G");
        }
    }
}
