// Stand-in for RelatedObjects.Storage, a CHM (ITSS/IStorage) reader over a Windows COM component: the members the
// CHM reader calls. Without that component no storage can be opened, so opening one reports it.
using System;
using System.Collections.Generic;
using RelatedObjects.Storage.IBaseStorageWrapper.FileObjects;

namespace RelatedObjects.Storage
{
    public class ITStorageWrapper
    {
        public ITStorageWrapper(string path)
        {
            throw new NotSupportedException("Reading CHM storage needs the Windows ITSS component: " + path);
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
        public bool CanRead { get; set; }

        public string FileName { get; set; }

        public long Length { get; set; }

        public string ReadFromFile()
        {
            return string.Empty;
        }

        public int Read(byte[] buffer, int offset, int count)
        {
            return 0;
        }
    }
}
