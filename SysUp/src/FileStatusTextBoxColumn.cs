/*
 * Supplies a grid column whose cells show each FileItem's computed status instead of a bound
 * property. The column forces its cell template to DataGridViewFileStatusCell. That cell reads the
 * grid's data source whenever a value is requested, looks up the row's FileItem and returns
 * getStatusText. As a result, the text follows state changes whenever the grid is invalidated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace SysUp
{
	public class DataGridViewFileStatusCell : DataGridViewTextBoxCell
	{
		internal short BlockCode = 0;

		public DataGridViewFileStatusCell()
			: base()
		{ }
		protected override object GetValue(int rowIndex)
		{
			// Negative indexes, such as -1 for shared rows, have no item, so the default value is
			// used.
			if (rowIndex < 0)
			{
				return base.GetValue(rowIndex);
			}

			// Only a List<FileItem> source is recognised; any other source, or a row beyond its
			// end, falls back to the default value.
			var list = this.DataGridView.DataSource as List<FileItem>;
			if (list == null || rowIndex >= list.Count)
			{
				return base.GetValue(rowIndex);
			}
			var item = list[rowIndex];
			if (item == null)
			{
				return base.GetValue(rowIndex);
			}


			return item.getStatusText();
		}
	}

	public class FileStatusTextBoxColumn : DataGridViewTextBoxColumn
	{
		public FileStatusTextBoxColumn()
		{
			this.CellTemplate = new DataGridViewFileStatusCell();
		}
		public override DataGridViewCell CellTemplate
		{
			get
			{
				return base.CellTemplate;
			}
			// A null value or a cell of another type is ignored without error, so the template
			// always stays a DataGridViewFileStatusCell.
			set
			{
				if (value != null)
				{
					if (!(value is DataGridViewFileStatusCell))
					{
						return;
					}
					else
					{
						base.CellTemplate = value;
					}
				}
			}
		}
	}
}
