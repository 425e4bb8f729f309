/*
 * Import contract in two stages: ImportBooksAsync yields ImportBook records from a CsvColumn
 * template, and ConvertAsync turns ImportBook records into Book objects. A List<ImportBook>
 * implements ICollection<ImportBook>, so the first result can feed the second.
 */
using SoltaRia.GALRILOR.Applications.Helpers;
using SoltaRia.GALRILOR.Applications.Services;
using SoltaRia.GALRILOR.Domain;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;

namespace SoltaRia.GALRILOR.Applications.ViewModels.Import
{
    public interface IImport
    {
        Task<List<ImportBook>> ImportBooksAsync(CancellationTokenSource cts, IEntityService entityService, Collection<CsvColumn> selectedTemplate);

        string DataBasePath { get; set; }

        event BaseImport.ProgressChangedDelegate ProgressChanged;

        Task<List<Book>> ConvertAsync(CancellationTokenSource cts, IEntityService entityService, ICollection<ImportBook> books);
    }
}
