/*
 * Turns a review selection into highlight rectangles grouped by page, plus one anchor point where
 * its note attaches. Create dispatches on the selection's runtime type. Rectangle selections map
 * directly, text selections ask Ocr for rectangles on each OCR page they span, and composite
 * selections build each part recursively and merge the parts page by page. Coordinates are
 * fractions of the page, which PdfEditor scales by the page size when drawing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace PdfReviewer
{
	/// <summary>
	/// Instances come from Create; the public constructor leaves AnchorPage at 0 and Anchor at
	/// (0,0) until a Create overload sets them.
	/// </summary>
	public class NoteSelectionLayout
	{
		public List<NoteSelectionLayoutForPage> PageSelections { get; set; }
		public int AnchorPage { get; set; }
		public Point Anchor { get; set; }

		public NoteSelectionLayout()
		{
			this.PageSelections = new List<NoteSelectionLayoutForPage>();
		}

		public NoteSelectionLayoutForPage GetPageSelectionLayout(int pageIndex)
		{
			// Returns null when the selection has no rectangles on that page; Annotate and
			// DrawSelection rely on this to skip pages.
			return this.PageSelections.FirstOrDefault(pageSelection => pageSelection.Page == pageIndex);
		}

		public static NoteSelectionLayout Create(Selection selection, Document document)
		{
			// Any other selection type throws NotSupportedException, and a null selection fails at
			// the GetType call.
			if (selection is RectangleSelection)
			{
				return Create((RectangleSelection)selection, document);
			}
			else if (selection is TextSelection)
			{
				return Create((TextSelection)selection, document);
			}
			else if (selection is CompositeSelection)
			{
				return Create((CompositeSelection)selection, document);
			}
			else
				throw new NotSupportedException("Selections of type " + selection.GetType().FullName + " are not supported.");
		}

		/// <summary>
		/// Parts that fall on the same page are appended to one shared page entry, so the result
		/// holds at most one entry per page.
		/// </summary>
		private static NoteSelectionLayout Create(CompositeSelection selection, Document document)
		{
			NoteSelectionLayout layout = new NoteSelectionLayout();

			NoteSelectionLayout subSelectionLayout;
			NoteSelectionLayoutForPage pageSelectionLayout;
			foreach (var subSelection in selection.Selections)
			{
				subSelectionLayout = Create(subSelection, document);
				if (subSelectionLayout == null) // a text selection that covers no text
					continue;

				foreach (var pageSelection in subSelectionLayout.PageSelections)
				{
					pageSelectionLayout = layout.GetPageSelectionLayout(pageSelection.Page);
					if (pageSelectionLayout == null)
					{
						pageSelectionLayout = new NoteSelectionLayoutForPage() { Page = pageSelection.Page };
						layout.PageSelections.Add(pageSelectionLayout);
					}

					pageSelectionLayout.Rectangles.AddRange(pageSelection.Rectangles);

					// The merged anchor moves whenever a part's anchor is later. For example,
					// anchors on page 2 at Y 0.4 and on page 2 at Y 0.7 leave the merged anchor at
					// Y 0.7, whatever their order.
					if (layout.CompareAnchorTo(subSelectionLayout) == -1) // sub selection is new anchor
					{
						layout.Anchor = subSelectionLayout.Anchor;
						layout.AnchorPage = subSelectionLayout.AnchorPage;
					}
				}
			}

			return layout;
		}

		private static NoteSelectionLayout Create(RectangleSelection selection, Document document)
		{
			// The anchor is the rectangle's bottom-right corner, on the rectangle's own page.
			NoteSelectionLayout layout = new NoteSelectionLayout()
			{
				AnchorPage = selection.Page,
				Anchor = new Point(selection.Left + selection.Width, selection.Top + selection.Height),
				PageSelections = new List<NoteSelectionLayoutForPage>()
				{
					new NoteSelectionLayoutForPage()
					{
						Page = selection.Page,
						Rectangles = new List<Rect>() { new Rect(selection.Left, selection.Top, selection.Width, selection.Height) }
					}
				}
			};

			return layout;
		}

		private static NoteSelectionLayout Create(TextSelection selection, Document document)
		{
			NoteSelectionLayout layout = new NoteSelectionLayout();

			NoteSelectionLayoutForPage pageSelection;
			OcrImage ocrPage;
			List<OcrRectangle> ocrSelectionRectangles;
			// Pages run from the beginning page to the ending page inclusive, so a selection
			// within one page runs the loop once.
			for (int pageIndex = selection.Beginning.Page; pageIndex <= selection.Ending.Page; pageIndex++)
			{
				pageSelection = new NoteSelectionLayoutForPage() { Page = pageIndex };

				ocrPage = document.OcrDocument.Pages[pageIndex];
				// pages before the ending run to the page's end, pages after the beginning from the page's start
				ocrSelectionRectangles = Ocr.GetSelectionRectangles(ocrPage,
					pageIndex == selection.Beginning.Page ? selection.Beginning.X : 0,
					pageIndex == selection.Beginning.Page ? selection.Beginning.Y : 0,
					pageIndex == selection.Ending.Page ? selection.Ending.X : 1,
					pageIndex == selection.Ending.Page ? selection.Ending.Y : 1);

				// If any page in the range yields no rectangles, the whole layout becomes null,
				// even when earlier pages had rectangles.
				if (ocrSelectionRectangles.Count == 0)
					return null;

				foreach (var ocrSelectionRectangle in ocrSelectionRectangles)
				{
					pageSelection.Rectangles.Add(new Rect(ocrSelectionRectangle.Left, ocrSelectionRectangle.Top, ocrSelectionRectangle.Width, ocrSelectionRectangle.Height));
				}

				if (pageIndex == selection.Ending.Page)
				{
					// The anchor is the bottom-right corner of the last rectangle on the ending
					// page.
					OcrRectangle lastSelectionRectangle = ocrSelectionRectangles[ocrSelectionRectangles.Count - 1];
					layout.AnchorPage = pageIndex;
					layout.Anchor = new Point(lastSelectionRectangle.Right, lastSelectionRectangle.Bottom);
				}

				layout.PageSelections.Add(pageSelection);
			}

			return layout;
		}

		public int CompareAnchorTo(NoteSelectionLayout layout)
		{
			// The page decides first, Y breaks ties, and X only breaks ties in Y, which gives an
			// order from top to bottom and then left to right.
			var result = this.AnchorPage.CompareTo(layout.AnchorPage);
			if (result == 0)
				result = this.Anchor.Y.CompareTo(layout.Anchor.Y);
			if (result == 0)
				result = this.Anchor.X.CompareTo(layout.Anchor.X);

			return result;
		}
	}

	public class NoteSelectionLayoutForPage
	{
		public int Page { get; set; }
		public List<Rect> Rectangles { get; set; }

		public NoteSelectionLayoutForPage()
		{
			this.Rectangles = new List<Rect>();
		}
	}
}
