/*
 * Plans and carries out a rename, copy, move or ISO-folder placement of one book file and,
 * optionally, its front and back cover images. RenameFile builds NewPath from the user settings
 * and a rename template. The indexer checks NewPath against OldPath and the file system and sets
 * IsValid. PhysicallyRenameBook then moves or copies the files and writes the new locations back
 * through the LogicalDriveController. NewPath is the shared state between these steps, so it has
 * to be set before validation or the file operations use it, while OldPath is always read live
 * from the book.
 */
using System;
using SoltaRia.GALRILOR.Domain;
using System.ComponentModel;
using System.Waf.Foundation;
using SoltaRia.GALRILOR.Applications.Controllers;
using System.Waf.Resources;
using System.Waf.Applications.Services;
using System.Waf.Applications;
using SoltaRia.GALRILOR.Applications.Services;
using System.IO;
using SoltaRia.GALRILOR.Resources;
using NLog;
using SoltaRia.GALRILOR.Domain.Sql.Services;
using NLog.Targets;
using NLog.Config;

namespace SoltaRia.GALRILOR.Applications
{
    public class RenameBook : Model, IDataErrorInfo
    {
        private readonly Book book;
        /// <summary>
        /// Resolved once in the constructor; every change to the book's book and cover locations
        /// goes through it rather than through the Book object directly.
        /// </summary>
        private readonly LogicalDriveController logicalDriveConroller;
        [NonSerialized]
        private readonly DataErrorInfoSupport dataErrorInfoSupport;

        private string newpath;
        private bool isValid;
        /// <summary>
        /// Defaults to false, and the indexer treats false as invalid, so IsValid stays false until
        /// some caller sets this to true.
        /// </summary>
        private bool isUniqueNewPath;

        /// <summary>
        /// Resolves the controller from ApplicationController.Container, so the container must be
        /// composed before any instance is created.
        /// </summary>
        public RenameBook(Book book)
        {
            logicalDriveConroller = ApplicationController.Container.GetExportedValue<
                LogicalDriveController>();
            this.book = book;
            this.dataErrorInfoSupport = new DataErrorInfoSupport(this);
        }

        public Book Book { get { return book; } }

        public string OldPath
        {
            get { return this.book.BookLocation; }
            // The new location is handed to the controller, and the getter reads book.BookLocation
            // back, so the stored value is whatever the controller writes into the book.
            set
            {
                logicalDriveConroller.SetBookLocation(Book,
                    value);
                RaisePropertyChanged(esmiSECghiXXOHjvrI.eNQ3Jf6G6vENo1KFlF.eacsfnmlb(16838));
            }
        }
        public string NewPath
        {
            get { return newpath; }
            set
            {
                this.newpath = value;
                RaisePropertyChanged(esmiSECghiXXOHjvrI.eNQ3Jf6G6vENo1KFlF.eacsfnmlb(16856));
            }
        }
        /// <summary>
        /// Compares ordinally and ignoring case, so "D:\Lib\Dune.epub" and "d:\lib\DUNE.EPUB" count
        /// as equal, and a case-only rename is rejected by the indexer.
        /// </summary>
        public bool IsPathsEquals
        {
            get
            {
                return String.Compare(OldPath, NewPath,
                                      StringComparison.OrdinalIgnoreCase) == 0;
            }
        }
        public bool IsNewPathExists
        {
            get { return File.Exists(NewPath); }
        }
        public bool IsOldPathExists
        {
            get { return File.Exists(OldPath); }
        }
        public bool IsValid
        {
            get { return isValid; }
            set
            {
                this.isValid = value;
                RaisePropertyChanged(esmiSECghiXXOHjvrI.eNQ3Jf6G6vENo1KFlF.eacsfnmlb(16874));
            }
        }
        public string Error
        {
            get { return dataErrorInfoSupport.Error; }
        }

        public bool IsUniqueNewPath
        {
            get { return isUniqueNewPath; }
            set
            {
                this.isUniqueNewPath = value;
                RaisePropertyChanged(esmiSECghiXXOHjvrI.eNQ3Jf6G6vENo1KFlF.eacsfnmlb(16892));
            }
        }
      

        /// <summary>
        /// Reads the indexer only for its side effect: every indexer call recomputes IsValid,
        /// whatever column name is passed.
        /// </summary>
        public void UpdateIsValid()
        {
            string s = this[esmiSECghiXXOHjvrI.eNQ3Jf6G6vENo1KFlF.eacsfnmlb(16910)];
        }

        public string this[string columnName]
        {
            get
            {
                string message = string.Empty;
                // Validate the specified property.
                if (columnName == esmiSECghiXXOHjvrI.eNQ3Jf6G6vENo1KFlF.eacsfnmlb(16928))
                {
                    try
                    {
                        if (string.IsNullOrEmpty(NewPath))
                        {
                            message = Resources.Strings.Filenameempty;
                        }
                        else if (IsPathsEquals)
                        {
                            message = Resources.Strings.Filealreadyexists;
                        }
                        else if (!IsOldPathExists)
                        {
                            message = Resources.Strings.Filenotexists;
                        }
                        else if (IsNewPathExists)
                        {
                            message = Resources.Strings.Filealreadyexists;
                        }
                        else if (string.IsNullOrEmpty(Path.GetFileName(NewPath)))
                        {
                            message = Resources.Strings.Invalidfilename;
                        }
                        else if (string.IsNullOrEmpty(Path.GetFileNameWithoutExtension(NewPath)))
                        {
                            message = Resources.Strings.Invalidfilename;
                        }
                        else if (string.IsNullOrEmpty(Path.GetPathRoot(NewPath)))
                        {
                            message = Resources.Strings.Invalidfilename;
                        }
                        else if (Path.GetFileName(NewPath).IndexOfAny(Path.GetInvalidFileNameChars()) > -1)
                        {
                            message = Resources.Strings.Invalidfilename;
                        }
                        else if (Path.GetFileName(NewPath).IndexOfAny(Path.GetInvalidPathChars()) > -1)
                        {
                            message = Resources.Strings.Invalidfilename;
                        }
                        else if (!Path.GetPathRoot(NewPath).EndsWith(Path.DirectorySeparatorChar.ToString()))
                        {
                            message = Resources.Strings.Invalidfilename;
                        }
                    }
                    catch (Exception ex)
                    {
                        message = ex.Message;
                    }
                }
                // This runs for every column name, not only the validated one, so reading any
                // column resets IsValid from this message; for other names the message is empty,
                // and IsValid becomes true.
                IsValid = string.IsNullOrEmpty(message) ? true : false;

                // Overrides the path checks: while IsUniqueNewPath is false, the result is always
                // invalid, even when every check above passed.
                if (!IsUniqueNewPath)
                {
                    IsValid = IsUniqueNewPath;
                    message = Resources.Strings.Invalidfilename;
                }
                return message;
            }
        }
        /// <summary>
        /// Only computes NewPath and does not touch the file system. The template is expanded once
        /// up front, but only the Rename case uses that result; the other cases read the folder
        /// template from the settings.
        /// </summary>
        public void RenameFile(FileOperation operation, string selectedRenameTemplate)
        {
            IUserSettingsService userSetting = ApplicationController.Container
                                                              .GetExportedValue<IUserSettingsService>
                ();
            string replacedRenameTemplate = RenameHelper.ReplaceTemplatebyParam(
                book, selectedRenameTemplate, userSetting, false);
            switch (operation)
            {
                case FileOperation.Rename:
                    if (string.IsNullOrEmpty(replacedRenameTemplate))
                    {
                        // With an empty template, only the directory and extension remain, so
                        // "D:\Lib\Dune.epub" becomes "D:\Lib\.epub", which the indexer then
                        // rejects as an invalid file name.
                        NewPath = Path.GetDirectoryName(OldPath) + Path.DirectorySeparatorChar +
                                  Path.GetExtension(OldPath);
                    }
                    else
                    {
                        // Example: "D:\Lib\Dune.epub" with the template expanded to "Herbert -
                        // Dune" gives "D:\Lib\Herbert - Dune.epub", keeping the original
                        // extension.
                        NewPath = Path.Combine(Path.GetDirectoryName(OldPath),
                                               replacedRenameTemplate)
                                  + Path.GetExtension(OldPath);
                    }
                    break;
                case FileOperation.CreateISO:
                    string pattern = Path.GetFileNameWithoutExtension(OldPath);
                    pattern = pattern.ValidateString(99);
                    // Characters that are invalid in a path are removed from the base name, since
                    // the name becomes the last segment of NewPath.
                    foreach (char letter in Path.GetInvalidPathChars())
                    {
                        pattern = pattern.Replace(letter.ToString(), string.Empty);
                    }
                    string TargetFileName = string.Empty;
                    if (userSetting.IsIncludeFolders)
                    {
                        // TargetFileName is empty at this point, so RenameWithIncludeFolders falls
                        // back to OldPath.
                        TargetFileName = RenameWithIncludeFolders(userSetting,
                            TargetFileName);
                        // Only the directory part under the rename folder is kept, relative, so
                        // that the ISO path stays in front of it. For example "D:\Lib\SciFi\Dune.epub"
                        // with rename folder "E:\Out" gives "E:\Out\SciFi\Dune.epub", reduced to
                        // "SciFi".
                        TargetFileName = string.IsNullOrEmpty(
                            TargetFileName)
                                             ? string.Empty
                                             : Path.
                                                   GetDirectoryName(
                                                   TargetFileName.Substring(userSetting.RenameFolder.Length).TrimStart(Path.DirectorySeparatorChar));
                    }
                    string fn = string.Empty;
                    if (userSetting.IsCreateFolderRenameParam)
                    {
                        fn = RenameHelper.ReplaceTemplatebyParam(book,
                            userSetting.SelectedRenameParam, userSetting, true);
                        foreach (char letter in Path.GetInvalidPathChars())
                        {
                            fn = fn.Replace(letter.ToString(), string.Empty);
                        }

                    }
                    // Path.Combine skips empty segments, so with ISOPath "F:\Iso", subfolder
                    // "SciFi", no template folder and pattern "Dune", the result is
                    // "F:\Iso\SciFi\Dune.epub". ChangeExtension replaces any dot-suffix left in
                    // the pattern.
                    NewPath =
                        Path.Combine(userSetting.ISOPath, TargetFileName,
                                     fn, Path.ChangeExtension(pattern, Path.GetExtension(OldPath)));
                    break;
                default:
                    // Used for any other operation, including Copy and Move. Without a rename
                    // folder the file keeps its place, and only the template folder, if enabled,
                    // is inserted.
                    string filepath = OldPath;
                    if (!string.IsNullOrEmpty(userSetting.RenameFolder))
                    {
                        // With rename folder "E:\Out", "D:\Lib\SciFi\Dune.epub" becomes
                        // "E:\Out\Dune.epub", or "E:\Out\SciFi\Dune.epub" when folders are
                        // included.
                        filepath = !userSetting.IsIncludeFolders
                                       ? Path.Combine(userSetting.RenameFolder, Path.GetFileName(filepath))
                                       : RenameWithIncludeFolders(userSetting, filepath);
                    }
                    if (userSetting.IsCreateFolderRenameParam)
                    {
                        filepath = RenameWithCreateFolders(userSetting, filepath);
                    }
                    NewPath = filepath;
                    break;
            }
            RaisePropertyChanged(esmiSECghiXXOHjvrI.eNQ3Jf6G6vENo1KFlF.eacsfnmlb(16946));
        }

        /// <summary>
        /// Keeps only the last directory segment of the source. When the file sits at a drive root,
        /// such as "D:\Dune.epub", the split ends in an empty segment, so the result is
        /// "RenameFolder\Dune.epub" with no subfolder.
        /// </summary>
        private string RenameWithIncludeFolders(IUserSettingsService settingsService, string path)
        {
            if (string.IsNullOrEmpty(path))
                path = OldPath;
            string dirName = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(dirName))
            {
                string[] parts = dirName.Split(new char[]{Path.DirectorySeparatorChar});
                if (parts.Length > 0)
                {
                    dirName = parts[parts.Length - 1];
                }
            }
            string newPath = Path.Combine(dirName, Path.GetFileName(
                                                       path));
            return Path.Combine(settingsService.RenameFolder, newPath);
        }

        /// <summary>
        /// Inserts the expanded folder template between the directory and the file name. For
        /// example, "E:\Out\Dune.epub" with the template giving "Herbert" becomes
        /// "E:\Out\Herbert\Dune.epub". An empty template result leaves the path unchanged, because
        /// Combine skips it.
        /// </summary>
        private string RenameWithCreateFolders(IUserSettingsService settingsService, string path)
        {
            if (string.IsNullOrEmpty(path))
                path = OldPath;
            string dirName = string.IsNullOrEmpty(path) ? string.Empty : Path.GetDirectoryName(path);
            string fileName = string.IsNullOrEmpty(path) ? string.Empty : Path.GetFileName(path);
            string Dir = RenameHelper.ReplaceTemplatebyParam(book,
                settingsService.SelectedRenameParam, settingsService, true);
            foreach (char letter in Path.GetInvalidPathChars())
            {
                Dir = Dir.Replace(letter.ToString(), string.Empty);
            }
            return Path.Combine(dirName, Dir, fileName);
        }

        /// <summary>
        /// Names a cover after NewPath's base name, keeping the cover's own extension. IsBack
        /// applies an extra format to the name so that the two covers get different names. Rename
        /// keeps the cover in its current folder; every other operation puts it beside NewPath.
        /// </summary>
        public string RenameAsFile(string path, bool IsBack, FileOperation Operation)
        {
            if (string.IsNullOrEmpty(path))
                return string.Empty;
            string extension = Path.GetExtension(path);
            string filename = Path.GetFileNameWithoutExtension(NewPath);
            if (IsBack)
            {
                filename = string.Format(esmiSECghiXXOHjvrI.eNQ3Jf6G6vENo1KFlF.eacsfnmlb(16964), filename);
            }
            switch (Operation)
            {
                case FileOperation.Rename:
                    return Path.Combine(Path.GetDirectoryName(path),
                                        string.Format(esmiSECghiXXOHjvrI.eNQ3Jf6G6vENo1KFlF.eacsfnmlb(16984), filename, extension));
                default:
                    return Path.Combine(Path.GetDirectoryName(NewPath),
                                        string.Format(esmiSECghiXXOHjvrI.eNQ3Jf6G6vENo1KFlF.eacsfnmlb(17000), filename, extension));
            }
        }

        /// <summary>
        /// Returns false only when an exception escapes. A CopyMoveFile call that returns false
        /// just skips that file's location update, and the method still returns true.
        /// </summary>
        public bool PhysicallyRenameBook(bool isIncludeCovers, FileOperation operation, bool isOverwrite)
        {
            bool IsBook = false;
            bool IsCoverFront = false;
            bool IsCoverBack = false;
            string fcPath = string.Empty;
            string bcPath = string.Empty;

            // The cover targets are computed before anything moves, while the cover locations and
            // NewPath still describe the planned state.
            if (isIncludeCovers)
            {
                fcPath = RenameAsFile(book.FrontCoverLocation, false, operation);
                bcPath = RenameAsFile(book.BackCoverLocation, true, operation);
            }
            try
            {
                switch (operation)
                {
                    case FileOperation.Rename:
                        // The third argument is true only in the Copy case. The Rename and Move
                        // cases pass false for it and afterwards record the new locations.
                        if (FileHelper.CopyMoveFile(OldPath, NewPath,
                                                    false, isOverwrite))
                        {
                            IsBook = true;
                        }
                        if (IsBook)
                        {
                            // Goes through the OldPath setter, which stores the new location via
                            // the controller, so a failed move leaves the recorded location
                            // untouched.
                            OldPath = NewPath;
                        }
                        if (isIncludeCovers)
                        {
                            if (FileHelper.CopyMoveFile(book.FrontCoverLocation,
                                                    fcPath, false, isOverwrite))
                            {
                                IsCoverFront = true;
                            }
                            if (IsCoverFront)
                            {
                                logicalDriveConroller.SetFrontCoverLocation(Book,
                                    fcPath);
                            }
                            if (FileHelper.CopyMoveFile(book.BackCoverLocation,
                                                         bcPath, false, isOverwrite))
                            {
                                IsCoverBack = true;
                            }
                            if (IsCoverBack)
                            {
                                logicalDriveConroller.SetBackCoverLocation(Book,
                                    bcPath);
                            }
                        }
                        break;
                    // No location is updated here, so the book keeps pointing at the originals and
                    // OldPath is not changed.
                    case FileOperation.Copy:
                        if (FileHelper.CopyMoveFile(OldPath, NewPath,
                                                    true, isOverwrite))
                        {
                            IsBook = true;
                        }
                        if (isIncludeCovers)
                        {
                            if (FileHelper.CopyMoveFile(book.FrontCoverLocation,
                                                    fcPath, true, isOverwrite))
                            {
                                IsCoverFront = true;
                            }
                            if (FileHelper.CopyMoveFile(book.BackCoverLocation,
                                                         bcPath, true, isOverwrite))
                            {
                                IsCoverBack = true;
                            }
                        }
                        break;
                    case FileOperation.Move:
                        if (FileHelper.CopyMoveFile(OldPath, NewPath,
                                                    false, isOverwrite))
                        {
                            IsBook = true;
                        }
                        if (isIncludeCovers)
                        {
                            if (FileHelper.CopyMoveFile(book.FrontCoverLocation,
                                                    fcPath, false, isOverwrite))
                            {

                                IsCoverFront = true;
                            }
                            if (FileHelper.CopyMoveFile(book.BackCoverLocation,
                                                         bcPath, false, isOverwrite))
                            {
                                IsCoverBack = true;
                            }
                        }
                        // Unlike Rename, Move updates the cover locations only after both covers
                        // have been attempted, and the book location last.
                        if (IsCoverFront)
                        {
                            logicalDriveConroller.SetFrontCoverLocation(Book, fcPath);
                        }
                        if (IsCoverBack)
                        {
                            logicalDriveConroller.SetBackCoverLocation(Book, bcPath);
                        }
                        if (IsBook)
                        {
                            OldPath = NewPath;
                        }
                        break;

                }

            }
            catch (Exception ex)
            {
                // Failures are logged only when a logger is configured; the method reports them
                // through its return value in either case.
                if (Log.Logger != null)
                    Log.Logger.Error(string.Format(esmiSECghiXXOHjvrI.eNQ3Jf6G6vENo1KFlF.eacsfnmlb(17016), ex.Message));
                return false;
            }
            return true;
        }
    }
}
