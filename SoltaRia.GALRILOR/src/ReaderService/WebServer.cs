/*
 * Serves the books with an HttpListener. The root path answers with an Atom feed listing every
 * book that has at least one file, and file/{guid} streams the matching BookFile from disk. Start
 * opens the listener and runs an accept loop on the thread pool, which answers each request on its
 * own task. Dispose closes the listener, and that ends the loop. When a credential is given,
 * Answer checks every request against it before serving anything.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using System.Xml.Linq;
using SoltaRia.GALRILOR.Applications;
using SoltaRia.GALRILOR.Domain;

namespace AlfaReader.ReaderService
{
    /// <summary>
    /// The library over HTTP: an OPDS (Atom) catalogue of the books that have files at the root,
    /// and each file under file/{BookFileId}.
    /// </summary>
    public class WebServer : IDisposable
    {
        /// <summary>
        /// The OPDS acquisition-feed type, sent both as the catalogue's Content-Type and as its
        /// self link's type.
        /// </summary>
        private const string CatalogueType = "application/atom+xml;profile=opds-catalog;kind=acquisition";
        private static readonly XNamespace Atom = "http://www.w3.org/2005/Atom";

        /// <summary>
        /// The e-book types the system's map lacks; OPDS readers choose links by type.
        /// </summary>
        private static readonly Dictionary<string, string> BookTypes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { ".epub", "application/epub+zip" },
            { ".fb2", "application/x-fictionbook+xml" },
            { ".mobi", "application/x-mobipocket-ebook" },
            { ".djvu", "image/vnd.djvu" },
            { ".lrf", "application/x-sony-bbeb" },
            { ".chm", "application/vnd.ms-htmlhelp" }
        };

        private readonly HttpListener listener = new HttpListener();
        private readonly string title;
        /// <summary>
        /// The sequence is enumerated again on each request, so the catalogue and the file lookup
        /// reflect its contents at that moment.
        /// </summary>
        private readonly IEnumerable<Book> books;
        private readonly NetworkCredential credential;

        /// <summary>
        /// Listens on the prefix (e.g. "http://+:8080/"); with a credential every request must
        /// give that user and password (HTTP Basic).
        /// </summary>
        public WebServer(string prefix, string title, IEnumerable<Book> books, NetworkCredential credential)
        {
            // HttpListener requires a prefix ending in '/', and Add throws otherwise.
            listener.Prefixes.Add(prefix);
            this.title = title;
            this.books = books;
            this.credential = credential;
            if (credential != null)
            {
                // With Basic, the listener only decodes the user name and password. Answer
                // compares them with the credential.
                listener.AuthenticationSchemes = AuthenticationSchemes.Basic;
            }
        }

        public void Start()
        {
            // The listener is started before the loop runs, so IsListening is true on the loop's
            // first test.
            listener.Start();
            Task.Run(Listen);
        }

        public void Dispose()
        {
            listener.Close();
        }

        private async Task Listen()
        {
            // The loop stops when IsListening turns false or when the accept throws.
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception)
                {
                    // The listener was closed.
                    return;
                }
                // The answer is not awaited, so a long download does not hold up the next accept.
                var _ = Task.Run(() => Answer(context));
            }
        }

        private void Answer(HttpListenerContext context)
        {
            var response = context.Response;
            try
            {
                // Trimming both ends means "/" gives an empty path, which selects the catalogue,
                // and "/file/{id}/" gives "file/{id}".
                var path = context.Request.Url.AbsolutePath.Trim('/');
                var user = context.User?.Identity as HttpListenerBasicIdentity;
                // A missing identity, or one whose name or password differs, gets 401 with a Basic
                // challenge that uses the title as realm.
                if (credential != null && (user == null || user.Name != credential.UserName || user.Password != credential.Password))
                {
                    response.StatusCode = (int)HttpStatusCode.Unauthorized;
                    response.AddHeader("WWW-Authenticate", "Basic realm=\"" + title + "\"");
                }
                else if (path.Length == 0)
                {
                    response.ContentType = CatalogueType;
                    // The feed is rebuilt for every request.
                    var bytes = Encoding.UTF8.GetBytes(Catalogue().ToString());
                    response.OutputStream.Write(bytes, 0, bytes.Length);
                }
                else
                {
                    // Only "file/" followed by a parseable Guid is looked up, so "file/abc" or any
                    // other path gives null and then 404. The first file with that id across all
                    // books is taken.
                    var file = path.StartsWith("file/") && Guid.TryParse(path.Substring(5), out var id)
                        ? books.SelectMany(b => b.BookFiles.ToList()).FirstOrDefault(f => f.BookFileId == id)
                        : null;
                    // A file that is still listed but missing on disk also gives 404.
                    if (file == null || !File.Exists(file.BookLocation))
                    {
                        response.StatusCode = (int)HttpStatusCode.NotFound;
                        return;
                    }
                    response.ContentType = ContentType(file);
                    // "attachment" asks the client to save the body under the file's FileName
                    // instead of displaying it.
                    response.AddHeader("Content-Disposition", "attachment; filename=\"" + file.FileName + "\"");
                    using (var stream = File.OpenRead(file.BookLocation))
                    {
                        // The length is set before copying, so the body goes out with a
                        // Content-Length header.
                        response.ContentLength64 = stream.Length;
                        stream.CopyTo(response.OutputStream);
                    }
                }
            }
            catch (Exception e)
            {
                // Errors are logged and not rethrown, and the finally block still closes the
                // response.
                Log.Logger.Error(e);
            }
            finally
            {
                // Closing sends the response on every branch, including 401 and the 404 return.
                response.Close();
            }
        }

        private XDocument Catalogue()
        {
            // One timestamp serves both the feed's updated element and every book without a
            // DateAdd.
            var now = XmlDate(DateTime.Now);
            return new XDocument(new XElement(Atom + "feed",
                new XElement(Atom + "id", "urn:galrilor:catalogue"),
                new XElement(Atom + "title", title),
                new XElement(Atom + "updated", now),
                new XElement(Atom + "link", new XAttribute("rel", "self"), new XAttribute("href", "/"), new XAttribute("type", CatalogueType)),
                books.Where(b => b.BookFiles.Count > 0).Select(b => new XElement(Atom + "entry",
                    new XElement(Atom + "id", "urn:uuid:" + b.BookId),
                    new XElement(Atom + "title", b.Title ?? string.Empty),
                    b.Authors.Select(a => new XElement(Atom + "author", new XElement(Atom + "name", a.FullName))),
                    new XElement(Atom + "updated", b.DateAdd.HasValue ? XmlDate(b.DateAdd.Value) : now),
                    b.BookFiles.ToList().Select(f => new XElement(Atom + "link",
                        new XAttribute("rel", "http://opds-spec.org/acquisition"),
                        new XAttribute("href", "/file/" + f.BookFileId),
                        new XAttribute("type", ContentType(f))))))));
        }

        private static string ContentType(BookFile file)
        {
            // The table is checked first with case ignored, so "a.EPUB" gives
            // application/epub+zip. Other extensions, such as .pdf or .txt, fall back to
            // System.Web's MimeMapping.
            return BookTypes.TryGetValue(Path.GetExtension(file.FileName), out var type) ? type : MimeMapping.GetMimeMapping(file.FileName);
        }

        private static string XmlDate(DateTime date)
        {
            // The time is converted to UTC and written with a literal Z. A value of unspecified
            // kind is treated as local time by ToUniversalTime.
            return date.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ");
        }
    }
}
