/*
 * Holds one ledger column: whether it is shown, its id and title, the format applied to each
 * value, the array the values come from, an optional cell override and its width in percent.
 */
using System;
using System.Collections.Generic;

namespace LanneZa
{
	public class LedgerColumn<P, M>
	{
		public bool Display;
		public string Id;
		public string Title;
		public string Format;
		public Array Data;
		public List<int> Indices;
		public OverrideLedgerCellDelegate<P, M> OverrideLedgerCell;
		public decimal Width;

		public LedgerColumn(bool display, string id, string title, string format, Array data, OverrideLedgerCellDelegate<P, M> method, List<int> indices, decimal width = 0)
		{
			Display = display;
			Id = id;
			Title = title;
			Format = format;
			Data = data;
			Indices = indices;
			OverrideLedgerCell = method;
			Width = width;
		}
	}
}
