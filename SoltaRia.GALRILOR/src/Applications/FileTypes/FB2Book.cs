/*
 * Supplies the FictionBook form of a scanned book. It reports that thumbnail, ISBN, cover,
 * metadata and full-data extraction are all available, and hands each one to
 * FB2Service.ExtractMetaData. Each single-purpose method turns on exactly one of the service's
 * four flags and passes the thumbnail height from SettingService, so every call re-reads and
 * re-parses the whole file.
 */
using System;
using System.Runtime.CompilerServices;
using SoltaRia.GALRILOR.Applications.Services;
using SoltaRia.GALRILOR.Applications.Implementations;

namespace SoltaRia.GALRILOR.Applications.FileTypes
{
	public class FB2Book : ScanBook
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public FB2Book(object view, string file, long size)
			: base(view, file, size)
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override void ExtractThumbMethod()
		{
			// Only the thumbnail flag is set, so the service stores just the decoded image in
			// Thumb.
			FB2Service.ExtractMetaData(false, true, false, false, this, SettingService.ThumbHeight);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override Boolean CanExtractThumb()
		{
			return true;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override void ExtractISBNFileContentMethod()
		{
			FB2Service.ExtractMetaData(true, false, false, false, this, SettingService.ThumbHeight);
			base.ExtractISBNFileContentMethod();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override Boolean CanExtractISBNFileContent()
		{
			return true;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override void ExtractCoverMethod(Int32 pagenumber)
		{
			// The page number is ignored: the cover always comes from the coverpage image.
			FB2Service.ExtractMetaData(false, false, true, false, this, SettingService.ThumbHeight);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override void ExtractMetaDataMethod()
		{
			FB2Service.ExtractMetaData(false, false, false, true, this, SettingService.ThumbHeight);
			base.ExtractMetaDataMethod();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override Boolean CanExtractMetaData()
		{
			return true;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override void ExtractDataMethod()
		{
			// Uses the settings-driven overload, so the user's settings pick the parts to extract
			// rather than a fixed flag.
			FB2Service.ExtractMetaData(SettingService, this);
			base.ExtractDataMethod();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override Boolean CanExtractData()
		{
			return true;
		}

		public override Uri DefaultImage
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return new Uri(@"Resources/Images/fb2-64x64.png", UriKind.Relative); }
		}
	}
}
