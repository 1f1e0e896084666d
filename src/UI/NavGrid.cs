/*
 * Wraps a details-view ListView with single full-row selection, in which each row carries a code
 * used to find, update and delete it. Initialise must run first, because it creates the columns
 * that AddHeaderRow names and sets the row height that ScrollPage divides by. The header row is
 * kept apart from Items, and only its texts reach the column headers. Every scroll method clamps
 * its target index and sets TopItem.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace Torrimex.Obdatra.Common.UI
{
	public delegate void GridRowClickedEventHandler(object sender, GridRowSelectedEventArgs e);

	public class GridRowSelectedEventArgs : EventArgs
	{
		private int _numRowsSelected;

		public GridRowSelectedEventArgs(int numRowsSelected)
		{
			_numRowsSelected = numRowsSelected;
		}

		public int NumRowsSelected
		{
			get { return _numRowsSelected; }
		}
	}

	public enum ScrollDirection
	{
		Up,
		Down
	}

	/// <summary>
	/// A grid row, found by its code.
	/// </summary>
	public class NavGridRow : ListViewItem
	{
		private string _code;
		private bool _selectable;

		public NavGridRow(string code, string[] texts, bool selectable)
			: base(texts)
		{
			_code = code;
			_selectable = selectable;
		}

		public string Code
		{
			get { return _code; }
		}

		public bool Selectable
		{
			get { return _selectable; }
		}
	}

	/// <summary>
	/// A grid of rows under a header row, one selectable at a time.
	/// </summary>
	public class NavGrid : ListView
	{
		private NavGridRow _headerRow;
		private int _rowHeight;

		public event GridRowClickedEventHandler RowSelected;

		public NavGrid()
		{
			View = View.Details;
			FullRowSelect = true;
			MultiSelect = false;
			HideSelection = false;
			HeaderStyle = ColumnHeaderStyle.Nonclickable;
		}

		public void Initialise(int columns, int rowHeight)
		{
			_rowHeight = rowHeight;
			for (int index = 0; index < columns; index++)
			{
				// Every column starts blank at width 200; AddHeaderRow then writes the header
				// texts into them.
				Columns.Add(String.Empty, 200);
			}
			// the rows are as high as their images
			SmallImageList = new ImageList();
			SmallImageList.ImageSize = new Size(1, rowHeight);
		}

		public NavTheme CurrentTheme
		{
			set { Font = value.GetFont("GridFont"); }
		}

		// Row 0 is the header
		public IList Rows
		{
			get
			{
				ArrayList rows = new ArrayList();
				// Entry 0 is null until AddHeaderRow has run.
				rows.Add(_headerRow);
				rows.AddRange(Items);
				return rows;
			}
		}

		public void AddHeaderRow(string code, string[] texts)
		{
			// The header row stays out of Items, so it can be neither selected nor scrolled. texts
			// must have no more entries than Initialise made columns.
			_headerRow = new NavGridRow(code, texts, false);
			for (int index = 0; index < texts.Length; index++)
			{
				Columns[index].Text = texts[index];
			}
		}

		public void AddRow(string code, string[] texts)
		{
			AddRow(code, texts, true);
		}

		public void AddRow(string code, string[] texts, bool selectable)
		{
			Items.Add(new NavGridRow(code, texts, selectable));
		}

		public void UpdateRow(string code, string[] texts)
		{
			// code must name an existing row, since FindRow gives null otherwise.
			NavGridRow row = FindRow(code);
			for (int index = 0; index < texts.Length; index++)
			{
				row.SubItems[index].Text = texts[index];
			}
		}

		public void DeleteRow(string code)
		{
			Items.Remove(FindRow(code));
		}

		public void DeleteAllRows()
		{
			Items.Clear();
		}

		public string[] SelectedRowCodes()
		{
			string[] codes = new string[SelectedItems.Count];
			for (int index = 0; index < codes.Length; index++)
			{
				codes[index] = ((NavGridRow)SelectedItems[index]).Code;
			}
			return codes;
		}

		public void ScrollToTop()
		{
			ShowRowAtTop(0);
		}

		public void ScrollToBottom()
		{
			ShowRowAtTop(Items.Count - 1);
		}

		public void Scroll(ScrollDirection direction, int rows)
		{
			int top = (TopItem == null) ? 0 : TopItem.Index;
			ShowRowAtTop(direction == ScrollDirection.Up ? top - rows : top + rows);
		}

		public void ScrollPage(ScrollDirection direction)
		{
			// For a client height of 300 and rows 60 high, five rows fit and a page moves four,
			// leaving one row still in view. Math.Max keeps the step at 1 or more for short grids,
			// and Initialise must have set a nonzero row height.
			Scroll(direction, Math.Max(1, ClientSize.Height / _rowHeight - 1));
		}

		protected override void OnItemSelectionChanged(ListViewItemSelectionChangedEventArgs e)
		{
			// A row not marked selectable is unselected at once, and the base handler and
			// RowSelected are skipped for that change.
			if (e.IsSelected && !((NavGridRow)e.Item).Selectable)
			{
				e.Item.Selected = false;
				return;
			}
			base.OnItemSelectionChanged(e);
			if (RowSelected != null)
			{
				// With MultiSelect off the count is 0 or 1, and the event fires on deselection as
				// well as on selection.
				RowSelected(this, new GridRowSelectedEventArgs(SelectedItems.Count));
			}
		}

		private NavGridRow FindRow(string code)
		{
			// Searches Items only, so the header is excluded; with duplicate codes the first row
			// wins.
			foreach (NavGridRow row in Items)
			{
				if (row.Code == code)
				{
					return row;
				}
			}
			return null;
		}

		private void ShowRowAtTop(int index)
		{
			if (Items.Count > 0)
			{
				// With 10 rows, index -3 shows row 0 and index 14 shows row 9; an empty grid is
				// left alone.
				TopItem = Items[Math.Max(0, Math.Min(index, Items.Count - 1))];
			}
		}
	}
}
