/*
 * Tests XslFo. GetSourceContentExpandsTemplate expands a template through the NSRuntime methods
 * below and checks how code elements, attributes and text are replaced, with and without
 * whitespace between tags. XmlToPdfSharesThreadSectionsOverParts transforms a small report with a
 * stylesheet that writes one fo:block for each shown child, then checks which sections land in
 * which part. The template's paths name the methods: Report/Page/Ledger calls ReportPageLedger.
 */
using System.IO;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Xsl;
using LanneZa;
using Xunit;

namespace NSDynamic
{
	/// <summary>
	/// The host's dynamic methods that the test template calls.
	/// </summary>
	public class NSRuntime
	{
		/// <summary>
		/// Replaces the code element: the Table's text is the AppParams string plus the count of
		/// Row children, and After shows that more than one node can take its place.
		/// </summary>
		public static XmlNode[] ReportPageLedger(ReportData<string, int> data, XmlNode xn)
		{
			XmlNode xnTable = xn.OwnerDocument.CreateElement("Table");
			xnTable.InnerText = data.AppParams + xn.SelectNodes("Row").Count;

			return new XmlNode[] { xnTable, xn.OwnerDocument.CreateElement("After") };
		}

		/// <summary>
		/// attrib is the attribute's name, so the title attribute of Part comes out as title:{t}.
		/// </summary>
		public static string ReportPart(ReportData<string, int> data, string attrib, string value)
		{
			return attrib + ":" + value;
		}

		public static string ReportPartTitle(ReportData<string, int> data, string attrib, string value)
		{
			// AppParams is a string and AppData an int, so the + joins them as text: "Year " and 7
			// give Year 7.
			return value.Replace("{a}", data.AppParams + data.AppData);
		}
	}
}

namespace LanneZa.Tests
{
	public class XslFoTests
	{
		/// <summary>
		/// Covers a code element nested under a single-letter ancestor, code elements without a
		/// method, text around empty and code elements, a prefixed namespace and an unknown
		/// placeholder.
		/// </summary>
		private const string sTemplate = @"<Report xmlns:x=""urn:x"">
	<Page>
		<Ledger code=""true"">
			<Row/>
			<Row/>
		</Ledger>
		<b><Ledger code=""true""><Row/></Ledger></b>
	</Page>
	<Part title=""{t}"" note=""plain"">
		<Ledger code=""true""/>
		<Title>[{a}]<Br/>{a}<Br code=""true""/>{a}</Title>
		<x:Note x:kind=""n""> plain text </x:Note>
		<Missing>{m}</Missing>
	</Part>
</Report>";

		/// <summary>
		/// The filter keeps children whose display is missing or true, so hidden sections never
		/// reach the FO.
		/// </summary>
		private const string sXslt = @"<xsl:stylesheet version=""1.0"" xmlns:xsl=""http://www.w3.org/1999/XSL/Transform"" xmlns:fo=""http://www.w3.org/1999/XSL/Format"">
	<xsl:template match=""/Report"">
		<fo:root><fo:page-sequence master-reference=""p""><fo:flow flow-name=""b"">
			<xsl:for-each select=""*[not(@display) or @display='true']""><fo:block><xsl:value-of select="".""/></fo:block></xsl:for-each>
		</fo:flow></fo:page-sequence></fo:root>
	</xsl:template>
</xsl:stylesheet>";

		private static XmlDocument Expand(string sXml)
		{
			NSCommon.Dynamic exec = new NSCommon.Dynamic(typeof(NSDynamic.NSRuntime).Assembly);
			XmlReader xrST = XmlReader.Create(new StringReader("<Strings><S id=\"1\">One</S></Strings>"));
			// The strings table's root ends up as the Report's first child.
			MemoryStream ms = XslFo.GetSourceContent<string, int>(exec, "Year ", 7, new ReportImageList(), XmlReader.Create(new StringReader(sXml)), xrST, false);
			XmlDocument xd = new XmlDocument();

			// ToArray copies the whole buffer whatever the stream's position, so the load starts
			// at the beginning.
			xd.Load(new MemoryStream(ms.ToArray()));
			return xd;
		}

		[Theory]
		[InlineData(false)]
		[InlineData(true)]
		public void GetSourceContentExpandsTemplate(bool bCompact)
		{
			// Stripping whitespace between tags checks that indentation text nodes change none of
			// the results.
			XmlDocument xd = Expand(bCompact ? Regex.Replace(sTemplate, @">\s+<", "><") : sTemplate);

			Assert.Equal("Strings", xd.DocumentElement.FirstChild.Name);
			// A single-letter ancestor is left out of the method name: ReportPageLedger again.
			Assert.Equal("<Page><Table>Year 2</Table><After /><b><Table>Year 1</Table><After /></b></Page>", xd.SelectSingleNode("/Report/Page").OuterXml);
			// ReportPart leaves {t} alone and only prefixes the attribute name.
			Assert.Equal("title:{t}", xd.SelectSingleNode("/Report/Part/@title").Value);
			Assert.Equal("plain", xd.SelectSingleNode("/Report/Part/@note").Value);
			// Text after an empty element or a code element is named from its own parent.
			Assert.Equal("[Year 7]Year 7Year 7", xd.SelectSingleNode("/Report/Part/Title").InnerText);
			XmlElement xeNote = (XmlElement)xd.GetElementsByTagName("Note", "urn:x")[0];
			// The text comes out trimmed, and the prefixed element and attribute keep their
			// namespace.
			Assert.Equal("plain text", xeNote.InnerText);
			Assert.Equal("n", xeNote.GetAttribute("kind", "urn:x"));
			// No ReportPartLedger nor ReportPartMissing method: traced, the element dropped and the
			// text kept as it was.
			Assert.Null(xd.SelectSingleNode("//Ledger"));
			// Text with no matching method stays as written.
			Assert.Equal("{m}", xd.SelectSingleNode("/Report/Part/Missing").InnerText);
		}

		private static string[] Render(string sXml, string sOut)
		{
			XslCompiledTransform trans = new XslCompiledTransform();
			trans.Load(XmlReader.Create(new StringReader(sXslt)));
			ReportImageList images = new ReportImageList();
			images.AddImage("logo", new byte[] { 1 });
			// With true, the .fo files read below get written; with 2, sections are shared as the
			// next test checks.
			MemoryStream[] msaPdf = XslFo.XmlToPdf(trans, new MemoryStream(System.Text.Encoding.UTF8.GetBytes(sXml)), images, 2, true, sOut);
			string[] saFo = new string[msaPdf.Length];

			for (int i = 0; i < msaPdf.Length; i++)
			{
				Assert.StartsWith("%PDF", System.Text.Encoding.ASCII.GetString(msaPdf[i].ToArray()));
				// The .fo name carries the part index only when there is more than one part.
				saFo[i] = File.ReadAllText(sOut + (msaPdf.Length > 1 ? i.ToString() : "") + ".fo");
			}
			return saFo;
		}

		[Fact]
		public void XmlToPdfSharesThreadSectionsOverParts()
		{
			// A random name in the temp folder keeps runs apart.
			string sOut = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			// Indented wider than the parts are saved, so each part's XML comes out shorter than its input.
			string[] saFo = Render("<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<Report>\n    <Title>Head</Title>\n    <S threadSection=\"true\" display=\"true\">SecA</S>\n    <S threadSection=\"true\" display=\"false\">SecH</S>"
						+ "\n    <S threadSection=\"true\" display=\"true\">SecB</S>\n    <S threadSection=\"true\" display=\"true\">SecC</S>\n</Report>", sOut);

			// Three shown sections at two per part give two parts; the hidden SecH isn't counted,
			// or SecB would fall into the second part.
			Assert.Equal(2, saFo.Length);
			// Head is no thread section, so it repeats in each part.
			Assert.Contains("Head", saFo[0]);
			Assert.Contains("SecA", saFo[0]);
			Assert.Contains("SecB", saFo[0]);
			Assert.DoesNotContain("SecC", saFo[0]);
			Assert.Contains("Head", saFo[1]);
			Assert.Contains("SecC", saFo[1]);
			Assert.DoesNotContain("SecA", saFo[1]);
			Assert.DoesNotContain("SecB", saFo[1]);
			Assert.DoesNotContain("SecH", saFo[0] + saFo[1]);

			// Without thread sections the report stays one part, and its .fo name has no index.
			saFo = Render("<Report><Title>Head</Title><S>Plain</S></Report>", sOut);
			Assert.Single(saFo);
			Assert.Contains("Plain", saFo[0]);
		}
	}
}
