namespace Registrator.DAL.Importer
{
    /// <summary>
    /// Selects how a document is parsed: the whole tree loaded at once, or read as a stream of
    /// events.
    /// </summary>
    public enum ParseType
    {
        DOM,
        SAX,
        /// <summary>
        /// The importer picks the mode itself (the Excel importers read it as DOM).
        /// </summary>
        Auto
    }
}
