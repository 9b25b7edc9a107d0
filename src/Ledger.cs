/*
 * Builds ledger tables inside an XML report: one Col element per column, then one Row of Cell
 * elements per duration, all appended to a given table node. GetReportPageColumns turns a page's
 * column list into LedgerColumn objects and finds each column's data array by reflection on the
 * application data. WriteLedger clears the given nodes and then writes the columns and rows from
 * those objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace LanneZa
{
	public class Ledger
	{
		/// <summary>
		/// Returns an array of length iLimit + 1 in which index 0 stays 0 and each index iY from 1
		/// to iLimit holds iOffset + iY. For iLimit 3 and iOffset 10 the result is [0, 11, 12, 13].
		/// </summary>
		public static Array SetData(int iLimit, int iOffset)
		{
			int[] iaRetVal = new int[(iLimit + 1)];

			for (int iY = 1; iY <= iLimit; iY++)
			{
				iaRetVal[iY] = iOffset + iY;
			}

			return iaRetVal;
		}

		public static void WriteColumn<P, M>(ReportData<P, M> data, XmlNode xn, LedgerColumn<P, M> column, bool setWidth)
		{
			// Title is set as InnerXml, so it is parsed as markup and must be a well-formed
			// fragment.
			XmlNode xnCol = xn.OwnerDocument.CreateElement(xn.Prefix, "Col", xn.NamespaceURI);

			Node.SetDisplayFlag(xnCol, column.Display);
			Node.SetAttribute<string>(xnCol, "id", column.Id);
			if (setWidth) Node.SetAttribute<string>(xnCol, "width", $"{ column.Width }%");
			xnCol.InnerXml = column.Title;

			xn.AppendChild(xnCol);
		}

		private static void WriteRowCells<P, M>(ReportData<P, M> data, XmlNode row, List<LedgerColumn<P, M>> columns, LedgerDuration duration)
		{
			XmlDocument xd = row.OwnerDocument;
			XmlNode xnCell;

			foreach (LedgerColumn<P, M> column in columns)
			{
				// Hidden columns get no cell, so a row has one Cell per displayed column, in
				// column order.
				if (column.Display)
				{
					xnCell = xd.CreateElement(row.Prefix, "Cell", row.NamespaceURI);
					// Separator durations show a non-breaking space. Otherwise the value at index
					// duration.Year of the column's array is formatted with the column's format,
					// such as {0:N0}.
					if (duration.IsSeparator)
					{
						xnCell.InnerText = "\u00A0";
					}
					else
					{
						xnCell.InnerText = string.Format(column.Format, column.Data.GetValue(duration.Year));
					}
					// The cell override runs after the default text is set, so it can replace that
					// text, but before the id attribute is added and before the cell joins the
					// row.
					if (column.OverrideLedgerCell != null)
					{
						column.OverrideLedgerCell(data, xnCell, column, duration);
					}
					Node.SetAttribute<string>(xnCell, "id", column.Id);
					row.AppendChild(xnCell);
				}
			}
		}

		public static void WriteRow<P, M>(ReportData<P, M> data, XmlNode xn, LedgerDuration duration, List<LedgerColumn<P, M>> columns, OverrideLedgerRowDelegate<P, M> overrideLedgerRow = null)
		{
			XmlNode xnRow = xn.OwnerDocument.CreateElement(xn.Prefix, "Row", xn.NamespaceURI);
			WriteRowCells<P, M>(data, xnRow, columns, duration);

			// The row override sees the finished cells, but the row is not yet attached to the
			// table node.
			if (overrideLedgerRow != null)
			{
				overrideLedgerRow(data, xnRow, duration);
			}
			xn.AppendChild(xnRow);
		}

		public static void WriteLedger<P, M>(ReportData<P, M> data, XmlNode xn, XmlNodeList list, List<LedgerColumn<P, M>> columns, List<LedgerDuration> durations, OverrideLedgerRowDelegate<P, M> overrideLedgerRow = null)
		{
			// Each node in list must be a child of xn; it is removed so the generated columns and
			// rows replace it.
			foreach (XmlNode xnRow in list)
			{
				xn.RemoveChild(xnRow);
			}

			foreach (LedgerColumn<P, M> column in columns)
			{
				Ledger.WriteColumn<P, M>(data, xn, column, true);
			}

			foreach (LedgerDuration duration in durations)
			{
				WriteRow<P, M>(data, xn, duration, columns, overrideLedgerRow);
			}
		}

		public static ReportPagesPage GetReportPage(string sPageId, List<ReportPagesPage> pagesAvailable)
		{
			foreach (ReportPagesPage page in pagesAvailable)
			{
				if (page.id == sPageId)
				{
					return page;
				}
			}

			return null; // Not found
		}

		public static List<LedgerColumn<P, M>> GetReportPageColumns<P, M>(ReportData<P, M> data,
						ReportPagesPage page, List<SpreadColsCol> spreadColsAvailable,
						Type t, string[] saVarName, short[] iaVarSubscript, short[] iaDecimals, ushort uLang, ushort uOffset = 0)
		{
			List<string> colIds = new List<string>(10);

			foreach (ReportPagesPageCol col in page.Col)
				colIds.Add(col.id);

			// An implied column missing from the page gets IndexOf -1, so it sorts ahead of the
			// page's own columns.
			IOrderedEnumerable<SpreadColsCol> ordered = spreadColsAvailable.Where(col => col.implied || colIds.Contains(col.id)).OrderBy(col => colIds.IndexOf(col.id));
			List<LedgerColumn<P, M>> columns = new List<LedgerColumn<P, M>>(ordered.Distinct().Count());

			foreach (SpreadColsCol col in ordered.Distinct())
			{
				// The id names a member of enum t whose value indexes saVarName, iaVarSubscript
				// and iaDecimals. Non-implied columns are shifted by uOffset.
				int iColInAppData = (int)Enum.Parse(t, col.id);
				if (col.implied == false) iColInAppData = iColInAppData + uOffset;
				Array arrColData = (Array)data.AppData.GetType().GetField("m" + saVarName[iColInAppData]).GetValue(data.AppData); // May be an array of arrays if the variable has subscripts

				if (arrColData is double[][]) // It's an array of arrays as the variable had subscripts
				{
					arrColData = (Array)arrColData.GetValue(iaVarSubscript[iColInAppData]);
				}

				string colFormat = "{0:" + (col.currency ? "C" : "N") + iaDecimals[iColInAppData] + "}"; // {0:C2} or {0:N0}

				// Every column gets the same width: 100 divided by the capacity, which was set to
				// the column count. Four columns give 25 each.
				columns.Add(new LedgerColumn<P, M>(true, col.id, col.Header[uLang].Value, colFormat, arrColData, null, null, (100 / (decimal)columns.Capacity)));
			}
			return columns;
		}
	}
}
