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
        Crop
    }

}
