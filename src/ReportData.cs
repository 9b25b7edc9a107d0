/*
 * Bundles the application parameters, application data, string table and image list that are
 * handed to the ledger writers, the override delegates and the dynamic methods.
 */
using System.Xml;

namespace LanneZa
{
	public class ReportData<P, M>
	{
		public P AppParams { get; }
		public M AppData { get; }
		public XmlNode StringTable { get; }
		public ReportImageList ImageList { get; }

		public ReportData(P appParams, M appData, XmlNode stringTable, ReportImageList imageList)
		{
			this.AppData = appData;
			this.AppParams = appParams;
			this.StringTable = stringTable;
			this.ImageList = imageList;
		}
	}
}
