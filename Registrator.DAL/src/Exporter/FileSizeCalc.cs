/*
 * Estimates export sizes from channel and record counts, returning 0 when either count is not
 * positive; for example GetExcel(2, 1000) gives 27600 and GetCsv(2, 1000) gives 8528.
 */
namespace Registrator.DAL.Exporter
{
    public class FileSizeCalc
    {
        public static int GetExcel(int channelCount, int recordCount)
        {
            if (channelCount <= 0 || recordCount <= 0)
            {
                return 0;
            }
            return (int)(8.8 * channelCount * recordCount) + 10000;
        }

        public static int GetCsv(int channelCount, int recordCount)
        {
            if (channelCount <= 0 || recordCount <= 0)
            {
                return 0;
            }
            return (int)(4.264 * channelCount * recordCount);
        }
    }
}
