/*
 * Reads a FictionBook XML file and copies chosen parts of it onto an FB2Book: ISBNs, a cover image
 * saved to a temporary file, a JPEG thumbnail, and the title, description, authors, language,
 * genres, series, publisher and year. The settings overload only maps the user's four switches
 * onto the flag overload. The flag overload parses the file once and runs each enabled section in
 * turn against the same document and namespace manager. ISBN additions go through DispatchService,
 * while the other fields are set directly. Any exception is logged and ends the remaining
 * sections, leaving fields already set in place.
 */
using System;
using System.Xml;
using System.IO;
using System.Windows.Media.Imaging;
using Log = SoltaRia.GALRILOR.Applications.Log;
using SoltaRia.GALRILOR.Applications.Services;
using ImageFormat = SoltaRia.GALRILOR.Resources.ImageFormat;
using SoltaRia.GALRILOR.Applications.Implementations;
using SoltaRia.GALRILOR.Resources.Properties;
using System.Windows.Media;
using System.Linq;
using System.Runtime.CompilerServices;

namespace SoltaRia.GALRILOR.Applications.FileTypes
{
	public class FB2Service 
	{
		private const string FictionBookNamespace = @"http://www.gribuser.ru/xml/fictionbook/2.0";
		private const string XLinkNamespace = @"http://www.w3.org/1999/xlink";
		
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void ExtractMetaData(IUserSettingsService settingsService, FB2Book scanbook) 
		{
			ExtractMetaData(settingsService.ExtractISBNFileContent, 
							settingsService.ExtractThumb, 
							settingsService.ExtractCover, 
							settingsService.ExtractMetaData, 
							scanbook,
							settingsService.ThumbHeight);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void ExtractMetaData(Boolean extractISBNFileContent, 
			Boolean extractThumb, 
			Boolean extractCover, 
			Boolean extractMetaData, 
			FB2Book scanbook, 
			Int32 thumbHeight) 
		{
			try
			{
				var doc = new System.Xml.XmlDocument();
				// With no resolver, external DTDs and entities that the file refers to are not
				// fetched while loading.
				doc.XmlResolver = null;
				doc.Load(scanbook.FullPath);
				doc.Normalize();

				var xnm = new System.Xml.XmlNamespaceManager(doc.NameTable);
				xnm.AddNamespace("fb", FictionBookNamespace);
				xnm.AddNamespace("l", XLinkNamespace);
				
				var root = doc.DocumentElement;

				if(extractISBNFileContent || extractMetaData)
				{
					if (root != null)
					{
						var isbnNode = root.SelectSingleNode("//fb:publish-info/fb:isbn", xnm);
						if (isbnNode != null)
						{
							// Strips the prefixes, hyphens and spaces, which the ISBN checks don't accept.
							var isbn = isbnNode.InnerText.Replace("ISBN:", string.Empty).Replace("ISBN-13:", string.Empty).Replace("-", string.Empty).Replace(" ", string.Empty);
							// For example, "ISBN: 5-123-45678-9" becomes "5123456789". A prefix
							// written "ISBN " with no colon stays in the string and makes both
							// checks fail.
							if(!string.IsNullOrEmpty(isbn))
							{
								if (ISBN.CheckISBN13(isbn))
								{
									// The duplicate check runs inside the dispatched action, so it
									// sees the list as it is when the action runs.
									DispatchService.Dispatch(() =>
																{
																	if (!scanbook.ListISBN13.Contains(isbn))
																	{
																		scanbook.ListISBN13.Add(isbn);
																	}
																});
								}
								
								// The same cleaned string is also tried as a 10-digit ISBN, and it
								// is stored only in its 13-digit form.
								if (ISBN.CheckISBN10(isbn))
								{
									var isbn13 = ISBN.ConvertISBN10ToISBN13(isbn);
									DispatchService.Dispatch(() =>
																{
																	if (!scanbook.ListISBN13.Contains(isbn13))
																	{
																		scanbook.ListISBN13.Add(isbn13);
																	}
																});
								}
							}
						}
					}
				}
				
				if (extractCover || extractThumb)
				{
					if (root != null)
					{
						// Takes the coverpage's image as the cover.
						var coverImage = root.SelectSingleNode("//fb:coverpage/fb:image", xnm);

						if (coverImage != null && coverImage.Attributes!=null)
						{
							// The image's link, less its '#', is the binary's id; an image with no
							// link throws and is logged.
							var id = coverImage.Attributes["href", XLinkNamespace].InnerText.Replace("#", string.Empty);

							// For instance, an href of "#cover.jpg" gives the id "cover.jpg", and
							// this query finds the binary element whose id attribute equals it.
							var binary = root.SelectSingleNode(string.Format("//fb:binary[@id='{0}']", id), xnm);
							if (binary != null)
							{
								var base64 = binary.InnerText.Replace(Environment.NewLine,
								                                          string.Empty);

								// Malformed Base64 throws a FormatException into the outer catch,
								// which also skips the metadata section.
								var bytes = Convert.FromBase64String(base64);

								using (var memoryStream = new MemoryStream(bytes))
								{
									// Cover and thumbnail each have their own try, so a failure in
									// one still lets the other run.
									if (extractCover)
									{
										try
										{
											// Both decoders read the same stream, so each one
											// rewinds it first.
											memoryStream.Position = 0;
											using (var image = System.Drawing.Image.FromStream(memoryStream))
											if (image != null)
											{
												var file = Path.GetTempFileName();
												// Nothing here deletes the temporary file; its path
												// is handed to LargeImage.
												image.Save(file);
												if (File.Exists(file))
												{
													scanbook.LargeImage = file;
												}
											}
										}
										catch (Exception exception)
										{
											Log.Logger.Error(exception);
										}
									}

									if (extractThumb)
									{
										try
										{
											memoryStream.Position = 0;
											// The WPF decoding sits in a local function, so the rest of the reader runs where WPF is missing.
											void DecodeThumb()
											{
											var bitmapImage = new BitmapImage();
											bitmapImage.BeginInit();
											// Only the height is given, so the decoder keeps the
											// aspect ratio while scaling to thumbHeight.
											bitmapImage.DecodePixelHeight = thumbHeight;
											bitmapImage.StreamSource = memoryStream;
											bitmapImage.CacheOption = BitmapCacheOption.None;
											bitmapImage.EndInit();

											// The conversion runs inside the using block, while
											// the uncached BitmapImage can still read the open
											// stream.
											scanbook.Thumb = ImageHelper.ConvertImageToByteArray(bitmapImage, ImageFormat.Jpeg);
											}
											DecodeThumb();
										}
										catch (Exception exception)
										{
											Log.Logger.Error(exception);
										}
									}
								}
							}
						}
					}
				}

				if(extractMetaData)
				{
					if (root != null)
					{
						// The // queries take the first match anywhere in the document, not only
						// within title-info.
						var titleNode = root.SelectSingleNode("//fb:book-title", xnm);
						if (titleNode != null)
						{
							scanbook.Title = titleNode.InnerText;
						}
					}
				
					var annotationNode = root.SelectSingleNode("//fb:annotation", xnm);
					if (annotationNode != null)
					{
						scanbook.Description = annotationNode.InnerText;
					}
                
					var authorNodes = root.SelectNodes("//fb:title-info/fb:author", xnm);
					foreach (XmlNode authorNode in authorNodes)
					{
						var first = authorNode.SelectSingleNode("fb:first-name", xnm);
						var middle = authorNode.SelectSingleNode("fb:middle-name", xnm);
						var last = authorNode.SelectSingleNode("fb:last-name", xnm);
                        
						var authorName = string.Empty;

						// A first name is used only together with a last name. An author with only
						// a first name gives an empty string and is skipped.
						if(first!=null && last!=null)
						{
							authorName = string.Format("{0} {1}", first.InnerText, last.InnerText);
						}
						else if(last!=null)
						{
							authorName = string.Format("{0}", last.InnerText);
						}

						
						authorName = authorName.Trim();

						if (!string.IsNullOrEmpty(authorName))
						{
							scanbook.Authors.Add(new BaseAuthorInfo(authorName));
						}
					}

					var langNode = root.SelectSingleNode("//fb:lang", xnm);
					// The language is set only while the book has no ISBN13 value.
					if (langNode != null && string.IsNullOrEmpty(scanbook.ISBN13))
					{
						var text = langNode.InnerText;
						// Four codes are mapped through Language.GetLanguage, compared without
						// regard to case. Any other code is stored as written.
						switch (text.ToLower())
						{
							case "de":
								text = Language.GetLanguage("Немецкий");
                                break;
							case "ru":
								text = Language.GetLanguage("Русский");
                                break;
							case "en":
								text = Language.GetLanguage("Английский");
                                break;
							case "fr":
								text = Language.GetLanguage("Французский");
                                break;
						}
						scanbook.Language = text;
					}

					var genreNodes = root.SelectNodes("//fb:title-info/fb:genre", xnm);
					foreach (XmlNode genreNode in genreNodes)
					{
						var value = genreNode.InnerText;
						if (!string.IsNullOrEmpty(value))
						{
							// The genre code must start a line in the fb2genres resource, followed
							// by a space and a hyphen. The captured name runs up to a carriage
							// return, so a line without one never matches and the raw code is
							// kept.
							var r = new System.Text.RegularExpressions.Regex(string.Format(@"^{0} \-(.+)\r", value),
							                                                  System.Text.RegularExpressions.
							                                                  	RegexOptions.Multiline);
							var match =
								r.Match(SoltaRia.GALRILOR.Resources.Properties.Resources.fb2genres);
							if (match.Success && match.Groups.Count > 1)
							{
								var group = match.Groups[1].Value;
								if (!string.IsNullOrEmpty(group))
								{
									// Removes a "Subcategory -" marker and every remaining hyphen
									// from the captured name.
									group = group.Replace("Subcategory -", string.Empty).Replace(@"-", string.Empty).Trim();
								}

								scanbook.Genres.Add(group);
							}
							else
							{
								scanbook.Genres.Add(value);
							}
						}
					}

					var sequenceNodes = root.SelectNodes("//fb:sequence", xnm);
					foreach (XmlNode node in sequenceNodes)
					{
						var attributes = node.Attributes;
						if (attributes["name"] != null)
						{
							// Each sequence overwrites Series, so the last named one in document
							// order wins.
							scanbook.Series = attributes["name"].InnerText;
						}
					}

					var publisherNode = root.SelectSingleNode("//fb:publish-info/fb:publisher", xnm);
					if (publisherNode != null)
					{
						scanbook.Publisher = publisherNode.InnerText;
					}
					var yearNode = root.SelectSingleNode("//fb:publish-info/fb:year", xnm);
					if (yearNode != null)
					{
						// The year text is copied as written, with no parsing.
						scanbook.PublicationDate = yearNode.InnerText;
					}
				}
			}
			catch (Exception exception)
			{
				Log.Logger.Error(exception);
			}
		}
	}
}
