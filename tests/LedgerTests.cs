/*
 * Tests Ledger and ReportImageList. The ledger test fills a small template and compares the whole
 * XML, which fixes element order, attributes, separator rows and hidden columns; a second run
 * checks the namespace. The page test deserializes page and column definitions and checks how
 * GetReportPageColumns finds data, titles and formats through parallel variable tables. The image
 * test covers add, get and remove by key.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using Xunit;

namespace LanneZa.Tests
{
	public class LedgerTests
	{
		/// <summary>
		/// The order gives the positions that the offset shifts into the tables: Year 0, Sales 1,
		/// Costs 2, Other 3.
		/// </summary>
		public enum ColId { Year, Sales, Costs, Other }

		public class AppData
		{
			/// <summary>
			/// SetData(3, 2000) puts 2001 at index 1 and 2003 at index 3, which the expected rows
			/// read.
			/// </summary>
			public int[] mYear = (int[])Ledger.SetData(3, 2000);
			public double[] mSales = { 0, 1.5, 2.25, 3 };
			/// <summary>
			/// A jagged array: a column takes one inner array, as Costs takes mCosts[1] through
			/// table entry 1.
			/// </summary>
			public double[][] mCosts = { new double[] { 0, 1, 2, 3 }, new double[] { 0, 7, 8, 9 } };
		}

		[Fact]
		public void WriteLedgerWritesHeadersAndRows()
		{
			ReportData<object, AppData> data = new ReportData<object, AppData>(null, new AppData(), null, null);
			XmlDocument xd = new XmlDocument();
			// Both Row placeholders are dropped, Keep stays first, and the Col headers and new
			// Rows are appended after it.
			xd.LoadXml("<Ledger><Row>placeholder</Row><Keep/><Row/></Ledger>");
			// Hidden still gets a Col header with display False but no Cell in any row; the Sales
			// title is markup and comes out as an i element.
			List<LedgerColumn<object, AppData>> columns = new List<LedgerColumn<object, AppData>>
			{
				new LedgerColumn<object, AppData>(true, "Year", "Year", "{0}", data.AppData.mYear, null, null, 50),
				new LedgerColumn<object, AppData>(false, "Hidden", "Hidden", "{0}", data.AppData.mYear, null, null, 0),
				new LedgerColumn<object, AppData>(true, "Sales", "Sales <i>net</i>", "{0:N2}", data.AppData.mSales,
					(d, xnCell, column, duration) => Node.SetAttribute<int>(xnCell, "year", duration.Year), null, 50)
			};
			// The middle duration is a separator: its cells hold a no-break space, yet the cell
			// callback still runs and writes year 0.
			List<LedgerDuration> durations = new List<LedgerDuration> { new LedgerDuration(1, false, "a"), new LedgerDuration(0, true, "sep"), new LedgerDuration(3, false, "c") };

			// The row callback gives the rows the ids a, sep and c.
			Ledger.WriteLedger<object, AppData>(data, xd.DocumentElement, xd.SelectNodes("/Ledger/Row"), columns, durations,
				(d, xnRow, duration) => Node.SetAttribute<string>(xnRow, "id", duration.Id));

			// N2 depends on the current culture, so the expected text is formatted the same way.
			string sSales = string.Format("{0:N2}", 1.5);
			Assert.Equal("<Ledger><Keep />"
				+ "<Col display=\"True\" id=\"Year\" width=\"50%\">Year</Col>"
				+ "<Col display=\"False\" id=\"Hidden\" width=\"0%\">Hidden</Col>"
				+ "<Col display=\"True\" id=\"Sales\" width=\"50%\">Sales <i>net</i></Col>"
				+ "<Row id=\"a\"><Cell id=\"Year\">2001</Cell><Cell year=\"1\" id=\"Sales\">" + sSales + "</Cell></Row>"
				+ "<Row id=\"sep\"><Cell id=\"Year\">\u00A0</Cell><Cell year=\"0\" id=\"Sales\">\u00A0</Cell></Row>"
				+ "<Row id=\"c\"><Cell id=\"Year\">2003</Cell><Cell year=\"3\" id=\"Sales\">" + string.Format("{0:N2}", 3.0) + "</Cell></Row>"
				+ "</Ledger>", xd.OuterXml);

			// Headers take the template node's namespace, as rows and cells do.
			xd.LoadXml("<Ledger xmlns=\"urn:r\"/>");
			// One column and one duration give one Col and one Row.
			Ledger.WriteLedger<object, AppData>(data, xd.DocumentElement, xd.DocumentElement.ChildNodes, columns.GetRange(0, 1), durations.GetRange(0, 1));
			// Only the root's children are counted, so the Row's Cell is not among the two.
			Assert.Equal(2, xd.SelectNodes("/*/*[namespace-uri() = 'urn:r']").Count);
		}

		/// <summary>
		/// The root name is passed because the fragments' roots, Page and Col, differ from the type
		/// names.
		/// </summary>
		private static T Read<T>(string sRoot, string sXml)
		{
			return (T)new XmlSerializer(typeof(T), new XmlRootAttribute(sRoot)).Deserialize(new StringReader(sXml));
		}

		[Fact]
		public void GetReportPageColumnsBuildsPageColumns()
		{
			ReportData<object, AppData> data = new ReportData<object, AppData>(null, new AppData(), null, null);
			List<ReportPagesPage> pages = new List<ReportPagesPage>
			{
				Read<ReportPagesPage>("Page", "<Page id=\"p0\"><Col id=\"Sales\"/></Page>"),
				Read<ReportPagesPage>("Page", "<Page id=\"p1\"><Title/><Col id=\"Costs\"/><Col id=\"Sales\"/></Page>")
			};
			List<SpreadColsCol> spreadCols = new List<SpreadColsCol>
			{
				Read<SpreadColsCol>("Col", "<Col id=\"Sales\"><Header>Sales</Header><Header>Umsatz</Header></Col>"),
				Read<SpreadColsCol>("Col", "<Col id=\"Other\"><Header>Other</Header><Header>Andere</Header></Col>"),
				Read<SpreadColsCol>("Col", "<Col id=\"Costs\" currency=\"false\"><Header>Costs</Header><Header>Kosten</Header></Col>"),
				Read<SpreadColsCol>("Col", "<Col id=\"Year\" implied=\"true\" currency=\"false\"><Header>Year</Header><Header>Jahr</Header></Col>")
			};
			ReportPagesPage page = Ledger.GetReportPage("p1", pages);

			// An id that matches no page gives null.
			Assert.Null(Ledger.GetReportPage("p9", pages));
			Assert.Equal("p1", page.id);

			// Page columns are shifted by the offset 1 in the variable tables; the implied Year is not.
			List<LedgerColumn<object, AppData>> columns = Ledger.GetReportPageColumns<object, AppData>(data, page, spreadCols, typeof(ColId),
				new string[] { "Year", "-", "Sales", "Costs", "Other" }, new short[] { 0, 0, 0, 1, 0 }, new short[] { 0, 9, 2, 1, 0 }, 1, 1);

			// Year comes first though the page doesn't list it, because it is implied; Costs and
			// Sales follow in page order, and Other, absent from the page, is left out.
			Assert.Equal(new string[] { "Year", "Costs", "Sales" }, columns.ConvertAll(column => column.Id));
			// Each title is the Col's second Header.
			Assert.Equal(new string[] { "Jahr", "Kosten", "Umsatz" }, columns.ConvertAll(column => column.Title));
			// Traced: Year uses slot 0, with 0 decimals and currency false, giving {0:N0}; Costs
			// is ColId 2 plus 1, slot 3, with 1 decimal and currency false, giving {0:N1}; Sales
			// at slot 2 has 2 decimals and no currency attribute, giving {0:C2}.
			Assert.Equal(new string[] { "{0:N0}", "{0:N1}", "{0:C2}" }, columns.ConvertAll(column => column.Format));
			Assert.Same(data.AppData.mYear, columns[0].Data);
			// Slot 3 of the first short table is 1, which picks the second inner array.
			Assert.Same(data.AppData.mCosts[1], columns[1].Data);
			Assert.Same(data.AppData.mSales, columns[2].Data);
			// Three shown columns share 100, so each width is 100/3 as a decimal.
			Assert.All(columns, column => Assert.True(column.Display && column.Width == 100m / 3));
		}
	}

	public class ReportImageListTests
	{
		[Fact]
		public void ReportImageListKeepsImagesByKey()
		{
			ReportImageList images = new ReportImageList();
			byte[] baLogo = { 1, 2, 3 };

			images.AddImage("logo", baLogo);
			// GetImage returns the very array that was added.
			Assert.Same(baLogo, images.GetImage("logo"));
			// A key already present throws ArgumentException; after removal, a lookup throws
			// KeyNotFoundException.
			Assert.Throws<System.ArgumentException>(() => images.AddImage("logo", new byte[0]));
			images.RemoveImage("logo");
			Assert.Throws<KeyNotFoundException>(() => images.GetImage("logo"));
		}
	}
}
