namespace Registrator.DAL.Importer
{
    /// <summary>
    /// Selects how a document is parsed: the whole tree loaded at once, or read as a stream of
    /// events.
    /// </summary>
    public enum ParseType
    {
        DOM,
        SAX
    }
}
