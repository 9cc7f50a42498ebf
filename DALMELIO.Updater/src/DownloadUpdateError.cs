/*
 * Failure codes for downloads. Values 1 to 4 match UpdateInfoError, so manifest errors can be cast
 * into this enum.
 */
namespace DALMELIO.Updater
{
    public enum DownloadUpdateError
    {
        Cancel = 0,
        CheckSumError = 1,
        ConnectionError = 2,
        UnknownError = 3,
        InvalidUrl = 4,
        
        UpdateInfoAbsent = 201,
        InvalidUpdateInfo = 202,
        InvalidFolder = 203,
        RequestedRangeNotSatisfiable = 204,
        DownloadingProgress = 205,
        NotFound = 206
    }
}
