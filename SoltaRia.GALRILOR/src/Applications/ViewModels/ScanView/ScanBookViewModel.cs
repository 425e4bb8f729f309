using System;
using System.IO;
using System.Linq;
using System.Waf.Applications;
using System.Waf.Foundation;
using SoltaRia.GALRILOR.Applications.Controllers;
using SoltaRia.GALRILOR.Applications.Services;

namespace SoltaRia.GALRILOR.Applications.ViewModels.ScanView
{
    /// <summary>
    /// One file found by the scan: its reader's results and whether the library holds it already.
    /// </summary>
    public class ScanBookViewModel : Model
    {
        private readonly IView view;
        private readonly IEntityService entityService = ApplicationController.Container.GetExportedValue<IEntityService>();
        private readonly IUserSettingsService settingsService = ApplicationController.Container.GetExportedValue<IUserSettingsService>();

        public ScanBookViewModel(IView view)
        {
            this.view = view;
        }

        public ScanBook ScanBook { get; private set; }

        public string FilePath => ScanBook.FullPath;

        public string FileName => Path.GetFileName(ScanBook.FullPath);

        public string FileNameWithoutExtension => ScanBook.Name;

        /// <summary>
        /// The folder holding the file, as the chapters of an audio book share one.
        /// </summary>
        public string Album => Path.GetFileName(Path.GetDirectoryName(ScanBook.FullPath));

        public long Size => ScanBook.Size;

        public string MD5 => ScanBook.MD5;

        public string Title
        {
            get { return ScanBook.Title; }
            set
            {
                ScanBook.Title = value;
                RaisePropertyChanged();
            }
        }

        public string SelectedISBN13
        {
            get { return ScanBook.SelectedISBN13; }
            set
            {
                ScanBook.SelectedISBN13 = value;
                RaisePropertyChanged();
                SetISBN13Exist();
            }
        }

        public bool IsISBN13Exist { get; private set; }

        public bool IsFullPathExist { get; private set; }

        public bool IsMD5Exists { get; private set; }

        public void InitScanViewModel(string path, long length)
        {
            ScanBook = (ScanBook)ScanListViewModel.CreateScanBook(ApplicationController.Container, entityService, view, path, length);
        }

        /// <summary>
        /// Reads the file as the settings say, and takes its MD5 when they ask for it.
        /// </summary>
        public void Scan()
        {
            ScanListViewModel.ParseBook(settingsService, ScanBook);
            if (settingsService.IsCalculateMD5)
            {
                using (var md5 = System.Security.Cryptography.MD5.Create())
                using (var stream = File.OpenRead(FilePath))
                {
                    ScanBook.MD5 = BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", string.Empty);
                }
            }
        }

        /// <summary>
        /// A book without a title is titled by its file name; the flags tell which stored books share
        /// its ISBN, path (in any case) or MD5.
        /// </summary>
        public void SetDefaultParametres()
        {
            if (string.IsNullOrEmpty(Title))
            {
                Title = ScanBook.Name;
            }
            SetISBN13Exist();
            var files = entityService.SyncBookFiles.ToList();
            IsFullPathExist = files.Any(f => string.Equals(f.BookLocation, FilePath, StringComparison.OrdinalIgnoreCase));
            IsMD5Exists = !string.IsNullOrEmpty(MD5) && files.Any(f => f.MD5 == MD5);
        }

        private void SetISBN13Exist()
        {
            IsISBN13Exist = !string.IsNullOrEmpty(SelectedISBN13) && entityService.SyncBooks.Any(b => b.ISBN13 == SelectedISBN13);
        }
    }
}
