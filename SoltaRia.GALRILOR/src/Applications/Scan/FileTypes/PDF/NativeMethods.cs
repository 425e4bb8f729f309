// Stands in for the MuPDF wrapper (P/Invoke into the native MuPDF renderer) that PDFService calls to render
// pages. The native library is not part of this build, so every call reports that rendering is unavailable;
// the PDF reader catches it and leaves the thumbnail and cover empty.
using System;

namespace SoltaRia.GALRILOR.Applications.Scan.FileTypes.PDF
{
    /// <summary>
    /// Transform passed to the renderer: A and D scale x and y.
    /// </summary>
    public struct Matrix
    {
        public float A, D;
    }

    public static class NativeMethods
    {
        private static Exception Unavailable()
        {
            return new NotSupportedException("PDF page rendering needs the native MuPDF library.");
        }

        public static IntPtr NewContext(IntPtr alloc, IntPtr locks, uint maxStore) => throw Unavailable();

        public static IntPtr OpenFile(IntPtr context, string fileName) => throw Unavailable();

        public static IntPtr OpenDocumentStream(IntPtr context, string kind, IntPtr stream) => throw Unavailable();

        public static IntPtr LoadPage(IntPtr document, int pageNumber) => throw Unavailable();

        public static Rectangle BoundPage(IntPtr document, IntPtr page) => throw Unavailable();

        public static IntPtr FindDeviceColorSpace(IntPtr context, string name) => throw Unavailable();

        public static IntPtr NewPixmap(IntPtr context, IntPtr colorSpace, int width, int height) => throw Unavailable();

        public static void ClearPixmap(IntPtr context, IntPtr pixmap, int value) => throw Unavailable();

        public static IntPtr NewDrawDevice(IntPtr context, IntPtr pixmap) => throw Unavailable();

        public static void RunPage(IntPtr document, IntPtr page, IntPtr device, Matrix transform, IntPtr cookie) => throw Unavailable();

        public static IntPtr GetSamples(IntPtr context, IntPtr pixmap) => throw Unavailable();

        public static void FreeDevice(IntPtr device) => throw Unavailable();

        public static void DropPixmap(IntPtr context, IntPtr pixmap) => throw Unavailable();

        public static void FreePage(IntPtr document, IntPtr page) => throw Unavailable();

        public static void CloseDocument(IntPtr document) => throw Unavailable();

        public static void CloseStream(IntPtr stream) => throw Unavailable();

        public static void FreeContext(IntPtr context) => throw Unavailable();
    }
}
