/*
 * Implements IFileConnectionFactory for the MOBI reader over local files: openFile wraps a
 * non-empty path in an MFile, the separator comes from FileHelper, and the size and
 * path-descriptor queries return 0 and null.
 */
namespace SoltaRia.GALRILOR.Applications.Scan.FileTypes.MOBI
{
    using com.amazon.system.io;
    using com.amazon.winphone.util;
    using System;
    using System.Runtime.CompilerServices;

    public class FileFactory : IFileConnectionFactory
    {
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public long avaliableSizeForPath(string path)
        {
            // Reports 0 bytes available for any path.
            long availableSpace = 0L;
            return availableSpace;
        }

         
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void createDirectory(string localDir)
        {
        }

        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public char getFileSeparator()
        {
            return FileHelper.separatorChar();
        }

        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public IPathDescriptor getPathDescriptor()
        {
            // Callers get no path descriptor from this factory.
            return null;
            
        }

        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public IFileConnection openFile(string filename)
        {
            // Null and empty names throw ArgumentException; other names are not checked here and
            // go straight into a new MFile.
            if (string.IsNullOrEmpty(filename))
            {
                throw new System.ArgumentException("Filename is not valid. Filename: " + filename);
            }
            return new MFile(filename);
        }
    }
}
