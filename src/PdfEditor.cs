/*
 * Opens a PDF with PdfSharp, draws review notes into it and can later take them out again.
 * Annotate widens every page by a right margin and draws each note's highlight, a dashed pointer
 * and a boxed note text. It then records the content reference it added per page and stores the
 * review, serialized and compressed, in a private dictionary in the document catalog. Deannotate
 * uses those stored references to remove the added content and shrink the pages, and
 * GetEmbeddedInfo decodes the stored review. Load must run before the other instance members,
 * since they all use the opened document.
 */
using PdfSharp.Drawing;
using PdfSharp.Drawing.Layout;
using PdfSharp.Fonts;
using PdfSharp.Pdf;
using PdfSharp.Pdf.Advanced;
using PdfSharp.Pdf.IO;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Media;

namespace PdfReviewer
{
	internal class PdfEditor
	{
		/// <summary>
		/// Margin layout in points: a 150-wide strip holds the notes, with 15 left of the note box,
		/// 5 right of it and 3 of padding inside, leaving 124 for text.
		/// </summary>
		private static double s_rightNoteMarginWidth = 150;
		private static double s_rightNoteLeftMargin = 15;
		private static double s_rightNoteRightMargin = 5;
		private static double s_rightNotePadding = 3;
		private static double s_noteSpacing = 5;

		private static PdfSharp.Drawing.XBrush s_noteBackgroundBrush = new XSolidBrush(XColor.FromArgb(255, 255, 221, 221));
		private static XPen s_noteBorderPen = new XPen(XColor.FromArgb(255, 255, 0, 0), 0.5);
		private static PdfSharp.Drawing.XBrush s_noteTextBrush = XBrushes.Black;
		private static PdfSharp.Drawing.XBrush s_highlightBrush = new XSolidBrush(XColor.FromArgb(64, 255, 85, 85));
		private static XPen s_pointerPen = new XPen(XPens.Red) { DashPattern = new double[] { 3, 3 }, Width = 0.5 };

		#region Properties

		public int PageCount
		{
			get { return m_document.PageCount; }
		}

		#endregion

		private PdfDocument m_document;

		/// <summary>
		/// Font settings are global to PdfSharp, so the static constructor sets them once, before
		/// any editor draws text.
		/// </summary>
		static PdfEditor()
		{
			GlobalFontSettings.UseWindowsFontsUnderWindows = true;
			GlobalFontSettings.FallbackFontResolver = new PdfSharp.Snippets.Font.FailsafeFontResolver();
		}

		public PdfEditor()
		{
		}

		public PdfEditor(string path)
		{
			this.Load(path);
		}

		/// <summary>
		/// An InvalidOperationException while opening is rethrown as an IOException naming the
		/// path, with the original kept as the inner exception.
		/// </summary>
		public void Load(string path)
		{
			try
			{
				m_document = PdfReader.Open(path);
			}
			catch (InvalidOperationException x)
			{
				throw new IOException("Could not load file " + path + ".", x);
			}
		}

		public void Save(string path)
		{
			m_document.Save(path);
		}

		public void Close()
		{
			m_document.Close();
		}

		public Rect[] GetPagesBounds()
		{
			Rect[] bounds = new Rect[m_document.Pages.Count];
			for (int i = 0; i < m_document.Pages.Count; i++)
				bounds[i] = GetPageBounds(i);

			return bounds;
		}

		public Rect GetPageBounds(int pageIndex)
		{
			if (m_document == null)
				throw new InvalidOperationException("No document is open.");

			PdfRectangle mediaBox = m_document.Pages[pageIndex].MediaBox;
			if (mediaBox == null)
				throw new Exception("The media box is unknown.");
			// The rectangle is in PDF points taken straight from the media box, so after Annotate
			// it includes the added note margin.
			return new Rect(mediaBox.X1, mediaBox.Y1, mediaBox.Width, mediaBox.Height);
		}

		public void Annotate(PdfEmbeddedInfo info, Document document)
		{
			if (m_document == null)
				throw new InvalidOperationException("No document is open.");

			// Notes are copied once, but their layouts are rebuilt for every page, and a note is
			// drawn only on pages its selection touches.
			var notes = info.Review.Notes.ToList();

			// The version is stored as major times ten plus minor, so 14 means 1.4; newer versions
			// are kept as they are.
			m_document.Version = Math.Max(14, m_document.Version); // XGraphics.FromPdfPage requires at least Version 1.4, raise the level for this PDF

			List<PdfReference> pageGraphicsReferences = new List<PdfReference>();

			double minTop;
			PdfPage pdfPage;
			for (int pageIndex = 0; pageIndex < m_document.Pages.Count; pageIndex++)
			{
				// minTop is reset for each page, so notes stack only against earlier notes on the
				// same page.
				minTop = 0;

				pdfPage = m_document.Pages[pageIndex];

				// Make the page larger for the sticky notes
				if (!pdfPage.MediaBox.IsEmpty)
					pdfPage.MediaBox = new PdfRectangle(new XRect(
						pdfPage.MediaBox.X1,
						pdfPage.MediaBox.Y1,
						pdfPage.MediaBox.Width + s_rightNoteMarginWidth,
						pdfPage.MediaBox.Height));
				// The crop box is widened only when the page declares one; otherwise readers use
				// the media box, which is already widened.
				if (pdfPage.Elements.ContainsKey("/CropBox") && !pdfPage.CropBox.IsEmpty)
					pdfPage.CropBox = new PdfRectangle(new XRect(
						pdfPage.CropBox.X1,
						pdfPage.CropBox.Y1,
						pdfPage.CropBox.Width + s_rightNoteMarginWidth,
						pdfPage.CropBox.Height));

				// One XGraphics per page draws every note that touches the page, and it is
				// disposed before the page's content list is read below.
				using (XGraphics xGraphics = XGraphics.FromPdfPage(pdfPage))
				{
					foreach (var note in notes)
					{
						var selection = NoteSelectionLayout.Create(note.Selection, document);
						if (selection != null && selection.GetPageSelectionLayout(pageIndex) != null)
							PlaceNote(pdfPage, xGraphics, note, document, pageIndex, selection, ref minTop);
					}
				}

				// Find the delta reference to the new graphics
				var reference = (PdfReference)pdfPage.Contents.Elements[pdfPage.Contents.Elements.Count - 1];
				// The added drawing is taken as the last entry of Contents. These references, kept
				// in page order, let Deannotate remove exactly them.
				pageGraphicsReferences.Add(reference);
			}

			// Both calls fetch or create the same catalog dictionary, so the review and the page
			// references are stored side by side.
			SetEmbeddedInfo(info);
			InsertPageGraphicsReferences(pageGraphicsReferences);
		}

		/// <summary>
		/// Draws one note on one page and advances minTop, so calling it for a page's notes in
		/// order stacks them without overlap.
		/// </summary>
		private static void PlaceNote(PdfPage pdfPage, XGraphics graphics, Note note, Document document, int pageIndex, NoteSelectionLayout selectionLayout, ref double minTop)
		{
			// Y origin of standard coordinate systems: top; of PDF: bottom
			XRect drawingArea = new XRect(pdfPage.MediaBox.X1, -pdfPage.MediaBox.Y1, pdfPage.MediaBox.Width, pdfPage.MediaBox.Height);
			// drawingArea already includes the 150-point margin, so selections scale against the
			// original width. For example, a 612-wide page becomes 762, and a selection X of 0.5
			// maps to 306.
			double originalPageWidth = drawingArea.Width - s_rightNoteMarginWidth;

			XTextFormatter textFormatter = new XTextFormatter(graphics);
			textFormatter.Alignment = XParagraphAlignment.Left;
			XFont font = new XFont("Verdana", 6, XFontStyleEx.Regular);
			double fontHeight = font.GetHeight();

			// Note anchor: the text selection end point or rectangle selection bottom right (one character width) point
			XPoint anchor = new XPoint(
				drawingArea.Left + selectionLayout.Anchor.X * originalPageWidth,
				drawingArea.Top + selectionLayout.Anchor.Y * drawingArea.Height);

			// Example: if the previous note's background ended at 300, minTop is 305, so a note
			// whose anchor is at 250 starts at 305 instead.
			double noteTop = Math.Max(minTop, anchor.Y - fontHeight); // when rendering the first note for a page, it'll make sure that the content of the note will start (not center) at the vertical position where the text selection is on the page

			// 150 - 15 - 5 - 3 * 2 = 124 points of text width.
			double noteWidth = s_rightNoteMarginWidth - s_rightNoteLeftMargin - s_rightNoteRightMargin - s_rightNotePadding * 2;
			double noteHeight = textFormatter.MeasureHeight(note.Text, font, noteWidth, XStringFormats.TopLeft);
			if (noteHeight == 0)
				noteHeight = fontHeight; // if text is empty, calculate height as if for one line
			// Note bounds: positioned horizontally on the right margin of the page
			XRect noteBounds = new XRect(
				drawingArea.Left + drawingArea.Width - s_rightNoteMarginWidth + s_rightNoteLeftMargin + s_rightNotePadding,
				noteTop, // spaces the notes: align below the previous pdfPage note or start at the text selection's vertical position
				noteWidth, noteHeight);

			// With the 3-point padding, the background starts 15 points into the margin and ends 5
			// points before the page edge.
			XRect noteBackgroundBounds = noteBounds;
			noteBackgroundBounds.Inflate(s_rightNotePadding, s_rightNotePadding);

			DrawSelection(graphics, drawingArea, originalPageWidth, selectionLayout, pageIndex, note.Selection);

			XPoint pointerLineStart = anchor; // align with vertical anchor
			// The dashed pointer runs level from the anchor to the start of the margin, then
			// slants to the note's left edge at the middle of its first text line.
			XPoint pointerLineFold = new XPoint(drawingArea.Left + drawingArea.Width - s_rightNoteMarginWidth, pointerLineStart.Y);
			XPoint pointerLineEnd = new XPoint(noteBackgroundBounds.Left, noteBounds.Top + fontHeight / 2); // pointer-end is in the middle of the first line
			graphics.DrawLines(s_pointerPen, new XPoint[] { pointerLineStart, pointerLineFold, pointerLineEnd });

			graphics.DrawRoundedRectangle(s_noteBorderPen, s_noteBackgroundBrush, noteBackgroundBounds, new XSize(10, 10));
			textFormatter.DrawString(note.Text, font, s_noteTextBrush, noteBounds, XStringFormats.TopLeft);

			// The next note on this page may start no higher than 5 points below this note's
			// background.
			minTop = noteBackgroundBounds.Bottom + s_noteSpacing;
		}

		private static void DrawSelection(XGraphics graphics, XRect drawingArea, double originalPageWidth, NoteSelectionLayout documentSelectionLayout, int pageIndex, Selection selection)
		{
			NoteSelectionLayoutForPage pageSelectionLayout = documentSelectionLayout.GetPageSelectionLayout(pageIndex);
			if (pageSelectionLayout == null)
				return;

			XGraphicsPath xSelectionRectanglesPath = new XGraphicsPath();
			// All rectangles go into one path filled once with the winding rule, so overlaps form
			// one area and the translucent highlight does not darken where rectangles overlap.
			xSelectionRectanglesPath.FillMode = XFillMode.Winding;

			XRect xSelectionRectangle;
			foreach (var selectionRectangle in pageSelectionLayout.Rectangles)
			{
				// Note we store the rectangles relative to a page scaling of 1, converting them back to the actual rectangle here
				xSelectionRectangle = new XRect(
					drawingArea.Left + selectionRectangle.Left * originalPageWidth,
					drawingArea.Top + selectionRectangle.Top * drawingArea.Height,
					selectionRectangle.Width * originalPageWidth,
					selectionRectangle.Height * drawingArea.Height);

				xSelectionRectanglesPath.AddRectangle(xSelectionRectangle);
			}

			graphics.DrawPath(s_highlightBrush, xSelectionRectanglesPath);
		}

		#region Embedded Info

		/// <summary>
		/// Catalog key under which the review data and the page graphics references are stored.
		/// </summary>
		private static string s_pdfRootElementName = "/XX_PdfReviewer_9A5E53AB4BB64064B6011750B49A4508"; // need to be able to quickly locate the pdf reviewer elements

		/// <summary>
		/// Creates the dictionary on first use, so whichever of SetEmbeddedInfo and
		/// InsertPageGraphicsReferences runs first adds it to the catalog.
		/// </summary>
		private PdfDictionary GetRootStorageElement(PdfDocument document)
		{
			PdfDictionary rootElement;

			if (!document.Internals.Catalog.Elements.ContainsKey(s_pdfRootElementName))
			{
				rootElement = new PdfDictionary(document);
				document.Internals.Catalog.Elements[s_pdfRootElementName] = rootElement;
			}
			else
			{
				rootElement = (PdfDictionary)document.Internals.Catalog.Elements[s_pdfRootElementName];
			}

			return rootElement;
		}

		private void SetEmbeddedInfo(PdfEmbeddedInfo info)
		{
			var rootElement = this.GetRootStorageElement(m_document);

			// make a new version of the embedded info at the current location
			string xml = SerializationHelper.SerializeToString(info);
			// The review is stored as XML, encoded as UTF-8, gzip-compressed and Base64-encoded
			// into a PdfString under /Info. GetEmbeddedInfo undoes these steps in reverse.
			byte[] bytes = Encoding.UTF8.GetBytes(xml);
			byte[] compressedBytes = CompressionUtility.Compress(bytes);
			string serializedText = Convert.ToBase64String(compressedBytes);

			rootElement.Elements["/Info"] = new PdfString(serializedText);
			m_document.Internals.Catalog.Elements[s_pdfRootElementName] = rootElement;
		}

		private void InsertPageGraphicsReferences(List<PdfReference> pageGraphicsReferences)
		{
			var rootElement = this.GetRootStorageElement(m_document);
			// The array holds one reference per page in page order, which Deannotate reads by page
			// index.
			rootElement.Elements["/PageGraphics"] = new PdfArray(m_document, pageGraphicsReferences.ToArray());
		}

		#endregion

		public PdfEmbeddedInfo GetEmbeddedInfo()
		{
			// Returns null for a document that never had review data stored.
			if (!m_document.Internals.Catalog.Elements.ContainsKey(s_pdfRootElementName))
				return null;

			PdfDictionary rootElement = (PdfDictionary)m_document.Internals.Catalog.Elements[s_pdfRootElementName];
			PdfString pdfCompressedData = (PdfString)rootElement.Elements["/Info"];
			string base64CompressedDataText = pdfCompressedData.Value;
			byte[] gzipData = Convert.FromBase64String(base64CompressedDataText);
			byte[] xmlData = CompressionUtility.Decompress(gzipData);
			string xmlText = Encoding.UTF8.GetString(xmlData);

			var embeddedInfo = SerializationHelper.DeserializeFromString<PdfEmbeddedInfo>(xmlText);
			return embeddedInfo;
		}

		public void Deannotate()
		{
			if (m_document.Internals.Catalog.Elements.ContainsKey(s_pdfRootElementName))
			{
				var rootElement = (PdfDictionary)m_document.Internals.Catalog.Elements[s_pdfRootElementName];
				var pageGraphicsReferences = (PdfArray)rootElement.Elements["/PageGraphics"];

				// Pages are walked from last to first. For each page, the stored reference at the
				// same index is matched by object and generation number and removed from the
				// page's content.
				for (int pageIndex = m_document.Pages.Count - 1; pageIndex >= 0; pageIndex--)
				{
					PdfPage pdfPage = m_document.Pages[pageIndex];
					var embeddedInfo = GetEmbeddedInfo();
					// The review is cleared and Annotated is set to false, so the stored info no
					// longer describes any notes.
					embeddedInfo.Annotated = false;
					embeddedInfo.Review = null;
					SetEmbeddedInfo(embeddedInfo);

					var reference = (PdfReference)pageGraphicsReferences.Elements[pageIndex];
					pdfPage.Contents.Elements.RemoveAt(GetReferenceIndex(pdfPage, reference.ObjectNumber, reference.GenerationNumber));

					// Make the page smaller again, removing the margin of the sticky notes
					if (!pdfPage.MediaBox.IsEmpty)
						pdfPage.MediaBox = new PdfRectangle(new XRect(
							pdfPage.MediaBox.X1,
							pdfPage.MediaBox.Y1,
							pdfPage.MediaBox.Width - s_rightNoteMarginWidth,
							pdfPage.MediaBox.Height));
					// Both boxes shrink by the same 150 points that Annotate added, restoring the
					// original page size.
					if (pdfPage.Elements.ContainsKey("/CropBox") && !pdfPage.CropBox.IsEmpty)
						pdfPage.CropBox = new PdfRectangle(new XRect(
							pdfPage.CropBox.X1,
							pdfPage.CropBox.Y1,
							pdfPage.CropBox.Width - s_rightNoteMarginWidth,
							pdfPage.CropBox.Height));
				}

				// The references are cleared so they are not used again against pages that no
				// longer hold that content.
				pageGraphicsReferences.Elements.Clear();
			}
		}

		/// <summary>
		/// Searches the page's content entries in order and returns -1 when no reference matches.
		/// </summary>
		private static int GetReferenceIndex(PdfPage page, int objectNumber, int generationNumber)
		{
			for (int i = 0; i < page.Contents.Elements.Count; i++)
			{
				PdfItem item = page.Contents.Elements[i];
				if (item is PdfReference)
				{
					PdfReference reference = (PdfReference)item;
					if (reference.ObjectNumber == objectNumber && reference.GenerationNumber == generationNumber)
						return i;
				}
			}

			return -1;
		}
	}
}
