namespace Registrator.UI.Interactions
{
    /// <summary>
    /// Chart display modes; members use default numbering from zero, so order matters.
    /// </summary>
    public enum ChartState
    {
        Create,
        Live,
        Archive,
        Crop,

        // The same four states under the names the chart interactions and views use.
        Actual = Create, Filter = Crop,
        NEW = Create, LIVE = Live, ARCHIVE = Archive, CROP = Crop,
        CreateChart = Create, UpdateChart = Live, ArchiveChart = Archive, CropChart = Crop
    }

}
