// Plain stand-in for ibex4.FODocument, a commercial XSL-FO renderer that can't be had. It does not
// lay out the FO: it writes one PDF paragraph with the text of each fo:block that holds no other
// fo:block, through iTextSharp. Named images are kept but not drawn.
using System.Collections.Generic;
using System.IO;
using System.Xml;
using iTextSharp.text;
using iTextSharp.text.pdf;

namespace ibex4
{
	public class FODocument
	{
		private const string FoNamespace = "http://www.w3.org/1999/XSL/Format";

		private Dictionary<string, byte[]> images = new Dictionary<string, byte[]>();

		public void addNamedImage(string key, byte[] image)
		{
			images[key] = image;
		}

		/// <summary>
		/// Malformed FO throws. closeOutput says whether the PDF stream is closed at the end.
		/// </summary>
		public void generate(Stream fo, Stream pdf, bool closeOutput)
		{
			XmlDocument xd = new XmlDocument();
			xd.Load(fo);

			Document doc = new Document();
			PdfWriter writer = PdfWriter.GetInstance(doc, pdf);
			writer.CloseStream = closeOutput;
			doc.Open();

			foreach (XmlElement xeBlock in xd.GetElementsByTagName("block", FoNamespace))
			{
				if (xeBlock.GetElementsByTagName("block", FoNamespace).Count == 0)
				{
					doc.Add(new Paragraph(xeBlock.InnerText));
				}
			}

			doc.Close();
		}
	}
}
