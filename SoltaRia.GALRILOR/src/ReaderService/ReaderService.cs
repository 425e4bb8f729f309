using System.Collections.Generic;

namespace AlfaReader.ReaderService
{
}

namespace AlfaReader.ReaderService.Common
{
    /// <summary>
    /// Settings the embedded reader reads while parsing books. The program's settings service
    /// carries them; every member the program uses is declared on IUserSettingsService itself.
    /// </summary>
    public interface IParseSettings
    {
    }
}

namespace AlfaReader.ReaderService.Models
{
    public static class BookFactory
    {
        /// <summary>
        /// File extensions (with the dot) of the book formats that have a reader.
        /// </summary>
        public static IEnumerable<string> AllowedExtensions { get; } = new[]
        {
            ".epub", ".fb2", ".pdf", ".djvu", ".mobi", ".lrf", ".chm", ".txt", ".mp3"
        };
    }
}
