/*
 * Starts the library web server on a free loopback port and checks it over HTTP. The Atom feed
 * lists only books that have files, and the acquisition link serves the file's bytes. An unknown
 * file id gets 404, and with a credential set only matching Basic authentication is served. The
 * constructor writes dune.epub into a fresh temp folder and points the book's file at it; Dispose
 * deletes the folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Xml.Linq;
using AlfaReader.ReaderService;
using SoltaRia.GALRILOR.Domain;
using Xunit;

namespace SoltaRia.GALRILOR.Tests
{
    public class WebServerTests : IDisposable
    {
        private static readonly XNamespace Atom = "http://www.w3.org/2005/Atom";
        private readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        private readonly string prefix;
        private readonly Book book = new Book { Title = "Dune" };

        public WebServerTests()
        {
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "dune.epub"), "the book");
            var file = new BookFile { Drive = new Drive { Letter = folder } };
            file.SetPath(Path.Combine(folder, "dune.epub"));
            book.BookFiles.Add(file);
            book.Authors.Add(new Author { FirstName = "Frank", LastName = "Herbert" });

            // Port 0 makes the system pick a free port. The listener is stopped at once so the
            // server can bind that same port through the prefix.
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            prefix = "http://127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port + "/";
            free.Stop();
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        [Fact]
        public void CatalogueListsTheBooksWithFilesAndServesTheFile()
        {
            // Paper only has no file, so the feed must hold just the Dune entry.
            using (var server = new WebServer(prefix, "Library", new[] { book, new Book { Title = "Paper only" } }, null))
            {
                server.Start();

                var feed = XDocument.Parse(Encoding.UTF8.GetString(Get("", null).Item2));
                var entry = feed.Root.Elements(Atom + "entry").Single();
                Assert.Equal("Dune", entry.Element(Atom + "title").Value);
                Assert.Equal("Frank Herbert", entry.Element(Atom + "author").Element(Atom + "name").Value);
                var link = entry.Elements(Atom + "link").Single(l => (string)l.Attribute("rel") == "http://opds-spec.org/acquisition");
                Assert.Equal("application/epub+zip", (string)link.Attribute("type"));

                // Any leading slash on the href is trimmed, because prefix already ends with one.
                Assert.Equal("the book", Encoding.UTF8.GetString(Get(((string)link.Attribute("href")).TrimStart('/'), null).Item2));
                // A random Guid names no file, so the server answers 404.
                Assert.Equal(HttpStatusCode.NotFound, Get("file/" + Guid.NewGuid(), null).Item1);
            }
        }

        [Fact]
        public void WithACredentialOnlyThatUserIsServed()
        {
            using (var server = new WebServer(prefix, "Library", new[] { book }, new NetworkCredential("reader", "secret")))
            {
                server.Start();

                // No header and a wrong password both get 401; only reader:secret gets 200.
                Assert.Equal(HttpStatusCode.Unauthorized, Get("", null).Item1);
                Assert.Equal(HttpStatusCode.Unauthorized, Get("", "reader:wrong").Item1);
                Assert.Equal(HttpStatusCode.OK, Get("", "reader:secret").Item1);
            }
        }

        private Tuple<HttpStatusCode, byte[]> Get(string path, string userAndPassword)
        {
            // Returns the status and the body. The ten-second timeout keeps a server that never
            // answers from hanging the test.
            var request = (HttpWebRequest)WebRequest.Create(prefix + path);
            request.Timeout = 10000;
            if (userAndPassword != null)
            {
                // The Basic scheme sends user:password as UTF-8 bytes encoded in Base64.
                request.Headers[HttpRequestHeader.Authorization] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(userAndPassword));
            }
            try
            {
                using (var response = (HttpWebResponse)request.GetResponse())
                using (var body = new MemoryStream())
                {
                    response.GetResponseStream().CopyTo(body);
                    return Tuple.Create(response.StatusCode, body.ToArray());
                }
            }
            catch (WebException e) when (e.Response is HttpWebResponse response)
            {
                // Error statuses arrive as a WebException carrying the response, and its status is
                // returned with an empty body.
                return Tuple.Create(response.StatusCode, new byte[0]);
            }
        }
    }
}
