/*
 * Text importer that also accepts a DateTime through SetDate.
 */
using System;

namespace Registrator.DAL.Importer
{
    internal interface IInnerTextImporter<TData> : ITextImporter<TData> where TData : IBaseImportData
    {
        void SetDate(DateTime dateTime);
    }
}
