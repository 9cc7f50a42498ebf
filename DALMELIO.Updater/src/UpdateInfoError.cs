/*
 * Failure codes for getting a manifest. Values 1 to 4 share names and numbers with
 * DownloadUpdateError; 101 and up are manifest-specific.
 */
namespace DALMELIO.Updater
{
    public enum UpdateInfoError
    {
        CheckSumError = 1,
        ConnectionError = 2,
        UnknownError = 3,
        InvalidUrl = 4,
        
        InvalidJsonFile = 101,
        GettingProgress = 102,
        InvalidLocalDir = 103,
        NoExistLocalDir = 104,
        NoExistLocalFile = 105,
        NoLocalData = 106,
    }
}
