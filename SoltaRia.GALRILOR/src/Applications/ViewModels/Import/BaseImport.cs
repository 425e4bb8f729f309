/*
 * Sets the common shape of an import provider: the path of the source database, an asynchronous
 * step that reads ImportBook rows, a second step that turns a collection of them into Book
 * entities, and a progress event that subclasses raise through OnProgressChanged. Both steps take
 * a CancellationTokenSource.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using SoltaRia.GALRILOR.Applications.Helpers;
using SoltaRia.GALRILOR.Applications.Services;
using SoltaRia.GALRILOR.Domain;

namespace SoltaRia.GALRILOR.Applications.ViewModels.Import
{
    /// <summary>
    /// Base of the import providers: the source path and the progress of a conversion.
    /// </summary>
    public abstract class BaseImport : IImport
    {
        public delegate void ProgressChangedDelegate(ProgressArgs args);

        public event ProgressChangedDelegate ProgressChanged;

        public string DataBasePath { get; set; }

        public abstract Task<List<ImportBook>> ImportBooksAsync(CancellationTokenSource cts, IEntityService entityService, Collection<CsvColumn> selectedTemplate);

        public abstract Task<List<Book>> ConvertAsync(CancellationTokenSource cts, IEntityService entityService, ICollection<ImportBook> books);

        protected void OnProgressChanged(ProgressArgs args)
        {
            // With no subscribers the event is null, and the report is dropped without error.
            ProgressChanged?.Invoke(args);
        }
    }
}
