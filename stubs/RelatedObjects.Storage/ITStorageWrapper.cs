// Stand-in for RelatedObjects.Storage, a CHM (ITSS/IStorage) reader over a Windows COM component: the members the
// CHM reader calls. It hands on to Debian's extract_chmLib (libchm-bin), which writes every file of the storage into
// a folder; each file is read from there, and the folder is removed again.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using RelatedObjects.Storage.IBaseStorageWrapper.FileObjects;

namespace RelatedObjects.Storage
{
    public class ITStorageWrapper
    {
        public ITStorageWrapper(string path)
        {
            var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            try
            {
                var psi = new ProcessStartInfo("extract_chmLib", string.Format("\"{0}\" \"{1}\"", path, folder))
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    CreateNoWindow = true
                };
                using (var process = Process.Start(psi))
                {
                    process.StandardOutput.ReadToEnd();
                    process.WaitForExit();
                }
                if (!Directory.Exists(folder))
                {
                    throw new IOException("Not a CHM storage: " + path);
                }
                foreach (var file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories))
                {
                    foCollection.Add(new FileObject(file.Substring(folder.Length).Replace(Path.DirectorySeparatorChar, '/'), File.ReadAllBytes(file)));
                }
            }
            finally
            {
                if (Directory.Exists(folder))
                {
                    Directory.Delete(folder, true);
                }
            }
        }

        public List<FileObject> foCollection { get; } = new List<FileObject>();
    }
}

namespace RelatedObjects.Storage.IBaseStorageWrapper.FileObjects
{
    /// <summary>
    /// One file inside the storage.
    /// </summary>
    public class FileObject
    {
        private readonly byte[] data;
        private int position;

        public FileObject(string fileName, byte[] data)
        {
            FileName = fileName;
            this.data = data;
        }

        public bool CanRead => true;

        public string FileName { get; }

        public long Length => data.Length;

        public string ReadFromFile()
        {
            return Encoding.UTF8.GetString(data);
        }

        public int Read(byte[] buffer, int offset, int count)
        {
            var read = Math.Min(count, data.Length - position);
            Array.Copy(data, position, buffer, offset, read);
            position += read;
            return read;
        }
    }
}
