/*
 * A data grid view whose painting is double-buffered to reduce flicker.
 */
using System.Windows.Forms;
using MarkFormsControl.Grid;

namespace MarkFormsControl;

public class DataGrid : DataGridView
{
	public DataGrid()
	{
		SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.DoubleBuffer | ControlStyles.AllPaintingInWmPaint, true);
		UpdateStyles();
	}
	/// <summary>
	/// Calls HideDropDownList on each column header that is a
	/// DataGridViewAutoFilterColumnHeaderCellSelf and leaves other headers alone.
	/// </summary>
	public void Init()
	{
		foreach (DataGridViewColumn c in Columns)
		{
			if (c.HeaderCell is DataGridViewAutoFilterColumnHeaderCellSelf headerCellSelf)
			{
				headerCellSelf.HideDropDownList();
			}
		}
	}
}
