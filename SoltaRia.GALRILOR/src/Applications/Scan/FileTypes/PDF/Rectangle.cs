/*
 * Stores a rectangle as four float edges, with no methods or validation.
 */
using System.Runtime.InteropServices;
using System.Drawing;
using System.Security;
using PdfSharp.Pdf;
using PdfSharp.Pdf.Content;
using PdfSharp.Pdf.Content.Objects;
using PdfSharp.Pdf.Advanced;
using PdfSharp.Pdf.IO;
using PdfSharp.Drawing;

namespace SoltaRia.GALRILOR.Applications.Scan.FileTypes.PDF
{
    /// <summary>
    /// Sequential layout keeps the fields in declared order when marshalled to native code.
    /// </summary>
    [System.Runtime.InteropServices.StructLayout(LayoutKind.Sequential)]
    public struct Rectangle
    {
      public float Left, Top, Right, Bottom;
    }
}
