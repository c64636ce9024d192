using PdfSharp.Drawing;
using System;
using System.Linq;

namespace PdfReviewer
{
	/// <summary>
	/// PDFsharp's text formatter with the measuring that PdfEditor needs to stack the notes.
	/// </summary>
	internal class XTextFormatter : PdfSharp.Drawing.Layout.XTextFormatter
	{
		private XGraphics m_graphics;

		public XTextFormatter(XGraphics graphics)
			: base(graphics)
		{
			m_graphics = graphics;
		}

		/// <summary>
		/// The height that DrawString gives the text in the width: its lines, wrapped at spaces and at its own line breaks, times the line height.
		/// </summary>
		public double MeasureHeight(string text, XFont font, double width, XStringFormat format)
		{
			if (text.Length == 0)
				return 0;

			double spaceWidth = m_graphics.MeasureString("x x", font).Width - m_graphics.MeasureString("xx", font).Width;
			int lineCount = 0;
			foreach (string paragraph in text.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n'))
			{
				lineCount++;
				double x = 0;
				foreach (string word in paragraph.Split(' ', '\t').Where(word => word.Length > 0))
				{
					double wordWidth = m_graphics.MeasureString(word, font).Width;
					if (x > 0 && x + wordWidth > width)
					{
						lineCount++;
						x = 0;
					}
					x += wordWidth + spaceWidth;
				}
			}

			return lineCount * font.GetHeight();
		}
	}
}
