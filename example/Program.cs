/*
 * Builds a PDF report from Report.xml. Main expands the template with XslFo.GetSourceContent,
 * which calls the NSRuntime methods through NSCommon.Dynamic. XslFo.XmlToPdf then runs Report.xsl
 * over the result, and each returned part is written to a file. ReportTitle fills in the company,
 * and ReportLedger turns the ledger node into a table of years, sales and costs whose arrays share
 * one index.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Xsl;
using LanneZa;

namespace NSDynamic
{
	/// <summary>
	/// The dynamic methods that Report.xml calls, each named after its element's path.
	/// </summary>
	public class NSRuntime
	{
		public static string ReportTitle(ReportData<Example.ExampleParams, Example.ExampleData> data, string attrib, string value)
		{
			return value.Replace("{Company}", data.AppParams.Company);
		}

		public static XmlNode[] ReportLedger(ReportData<Example.ExampleParams, Example.ExampleData> data, XmlNode xn)
		{
			// The widths 20, 40 and 40 add up to 100, and the ledger writes each one as a
			// percentage.
			List<LedgerColumn<Example.ExampleParams, Example.ExampleData>> columns = new List<LedgerColumn<Example.ExampleParams, Example.ExampleData>>
			{
				new LedgerColumn<Example.ExampleParams, Example.ExampleData>(true, "Year", "Year", "{0}", data.AppData.Years, null, null, 20),
				new LedgerColumn<Example.ExampleParams, Example.ExampleData>(true, "Sales", "Sales", "{0:N0}", data.AppData.Sales, null, null, 40),
				new LedgerColumn<Example.ExampleParams, Example.ExampleData>(true, "Costs", "Costs", "{0:N0}", data.AppData.Costs, null, null, 40)
			};
			List<LedgerDuration> durations = new List<LedgerDuration>();

			// Starts at 1 because slot 0 holds FirstYear - 1 and zero sales and costs; each later
			// slot becomes one row.
			for (int iY = 1; iY < data.AppData.Years.Length; iY++)
			{
				durations.Add(new LedgerDuration(iY));
			}

			// The template's placeholder rows are replaced by the ledger.
			Ledger.WriteLedger(data, xn, xn.SelectNodes("Row"), columns, durations);
			((XmlElement)xn).RemoveAttribute("code");

			// The returned nodes take the template node's place in the expanded source, so
			// returning xn keeps the filled ledger.
			return new XmlNode[] { xn };
		}
	}
}

namespace Example
{
	public class ExampleParams
	{
		public string Company = "Lanne Trading";
		public int FirstYear = 2024;
		public int YearCount = 3;
	}

	public class ExampleData
	{
		public Array Years;
		public double[] Sales = { 0, 120500, 134250, 151900 };
		public double[] Costs = { 0, 98300, 104100, 112750 };
	}

	public class Program
	{
		/// <summary>
		/// Writes the report's parts to &lt;prefix&gt;0.pdf, &lt;prefix&gt;1.pdf and so on.
		/// </summary>
		public static void Main(string[] args)
		{
			ExampleParams appParams = new ExampleParams();
			ExampleData appData = new ExampleData();
			NSCommon.Dynamic exec = new NSCommon.Dynamic(typeof(NSDynamic.NSRuntime).Assembly);
			XslCompiledTransform trans = new XslCompiledTransform();
			MemoryStream msXml;

			// With FirstYear - 1 as the base, slot 1 holds FirstYear; this must run before
			// GetSourceContent calls ReportLedger, which reads Years.
			appData.Years = Ledger.SetData(appParams.YearCount, appParams.FirstYear - 1);

			using (XmlReader xr = XmlReader.Create(Path.Combine(AppContext.BaseDirectory, "Report.xml")))
			{
				msXml = XslFo.GetSourceContent(exec, appParams, appData, new ReportImageList(), xr, null, false);
			}
			trans.Load(Path.Combine(AppContext.BaseDirectory, "Report.xsl"));

			// args[0] must be given, or this indexing throws; 2 is the count the tests use, where
			// three shown thread sections make two parts.
			MemoryStream[] msaPdf = XslFo.XmlToPdf(trans, msXml, null, 2, false, args[0]);

			for (int i = 0; i < msaPdf.Length; i++)
			{
				// Each part's index goes into the file name, even when there is only one part.
				File.WriteAllBytes(args[0] + i + ".pdf", msaPdf[i].ToArray());
				Console.WriteLine(args[0] + i + ".pdf");
			}
		}
	}
}
