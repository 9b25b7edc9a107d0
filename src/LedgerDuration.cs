/*
 * One ledger row: the index into each column's data, a separator flag and an id.
 */
namespace LanneZa
{
	public class LedgerDuration
	{
		public int Year;
		public bool IsSeparator;
		public string Id;

		public LedgerDuration(int year, bool isSeparator = false, string id = null)
		{
			Year = year;
			IsSeparator = isSeparator;
			Id = id;
		}
	}
}
