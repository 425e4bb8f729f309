using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using NLog;
using SoltaRia.GALRILOR.Applications.Controllers;
using SoltaRia.GALRILOR.Applications.Repository;
using SoltaRia.GALRILOR.Applications.Services;
using SoltaRia.GALRILOR.Domain;

namespace SoltaRia.GALRILOR.Applications.ViewModels.ScanView
{
    /// <summary>
    /// Turns scanned files into books: the files of one group become one book holding each file.
    /// </summary>
    public class ScanBookViewModelConverter
    {
        public Logger Logger { get; set; }

        /// <summary>
        /// Raised once per scanned file; the book is null for a file that joined the book of its group,
        /// was skipped or failed.
        /// </summary>
        public event Action<ScanBookViewModel, Book> BookConverted;

        /// <summary>
        /// Groups by the key given, or else by the grouping the settings choose (ISBN-13, title, file
        /// name without extension, album); files with an empty key stay alone. With SkipBooks set, a
        /// group whose first file's ISBN-13 is stored already makes no book. Stops between groups once
        /// cancelled.
        /// </summary>
        public void GroupAndConvertScanBooks(List<ScanBookViewModel> books, Func<ScanBookViewModel, string> groupKey, CancellationToken token)
        {
            var settingsService = ApplicationController.Container.GetExportedValue<IUserSettingsService>();
            groupKey = groupKey ?? GroupKey(settingsService);
            foreach (var group in books.GroupBy(b => string.IsNullOrEmpty(groupKey(b)) ? (object)b : groupKey(b)))
            {
                if (token.IsCancellationRequested)
                {
                    return;
                }
                var first = group.First();
                Book book = null;
                if (!settingsService.SkipBooks || !first.IsISBN13Exist)
                {
                    try
                    {
                        book = new BookConverter<ScanBook>(new[] { first.ScanBook }).ConvertToBook().FirstOrDefault();
                        if (book != null)
                        {
                            var bookManager = new BookManager(book);
                            foreach (var other in group.Skip(1))
                            {
                                bookManager.AddBookFile(BookManager.CreateBookFile(other.FilePath, other.MD5, other.Size));
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger?.Error("Convert '" + first.FilePath + "' exception:" + Environment.NewLine + ex.Message);
                    }
                }
                foreach (var scanBook in group)
                {
                    BookConverted?.Invoke(scanBook, scanBook == first ? book : null);
                }
            }
        }

        private static Func<ScanBookViewModel, string> GroupKey(IUserSettingsService settingsService)
        {
            if (settingsService.IsGroupScanBooks)
            {
                switch (settingsService.ScanSelectedGroupIndex)
                {
                    case 0:
                        return b => b.SelectedISBN13;
                    case 1:
                        return b => b.Title;
                    case 2:
                        return b => b.FileNameWithoutExtension;
                    case 3:
                        return b => b.Album;
                }
            }
            return b => null;
        }
    }
}
