/*
 * Holds every read sheet of the test paper and, in Rows, those passing all the header filters the
 * library stores through AddFilterByType. FilterChange refills Rows from the full list with change
 * events off and then resets the bindings once; FilterList can leave out one filter named by type
 * and key. RemoveRow takes a sheet out of both lists and, when asked, out of the data file and
 * scan folder.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using MarkBase.Entity;
using MarkBase.Result;
using MarkEntity.CustomItems.Ext;
using MarkEntity.Filters;
using MarkEntity.Read;
using MarkInterface;
using static MarkService.Constants;

namespace MarkFormsControl.Example;

// What the caller hands in: every read sheet with the header filters (the parent), and the filtered rows the grids show.
class Sheets : List<ReadData>, IFilterBindingList<ReadData>, IDatas
{
	/// <summary>
	/// One filter per type and key; adding the same pair again replaces it.
	/// </summary>
	readonly Dictionary<(FilterTypes, string), CustomFilter> filters = new Dictionary<(FilterTypes, string), CustomFilter>();
	public Shown Rows { get; }
	public Sheets(IEnumerable<ReadData> all) : base(all)
	{
		// Rows has to exist before FilterChange fills it; with no filters yet every sheet is
		// shown.
		Rows = new Shown(this);
		FilterChange();
	}

	public class Shown : BindingList<ReadData>, IFilterListChild
	{
		/// <summary>
		/// Links the shown list back to the full list and its filters.
		/// </summary>
		public Shown(Sheets parent) => Parent = parent;
		public IFilterBindingList<ReadData> Parent { get; }
	}

	static bool Match(ReadData rd, CustomFilter f)
	{
		// Only a column text filter has a text to test, the BlockString of the block whose code is
		// the key; other filters and missing blocks give "".
		string text = f.FilterType == FilterTypes.ColumnTextFilter && rd.AnswersObj.TryGetValue(short.Parse(f.Key), out var ud) ? ud.BlockString ?? "" : "";
		// Value types not handled here let every sheet through; for Text the record-count filter
		// tests the error bits, the page filter the page index, and the others compare the block
		// text.
		return f.ValueType switch
		{
			FilterValueTypes.AllError => rd.ReadState != 0,
			FilterValueTypes.AllAccurate => rd.ReadState == 0,
			FilterValueTypes.AllNull => text.Length == 0,
			FilterValueTypes.NotNull => text.Length > 0,
			FilterValueTypes.Text => f.FilterType switch
			{
				FilterTypes.RecordCountFilter => (rd.ReadState & int.Parse(f.Value)) != 0,
				FilterTypes.PageIndexFilter => rd.PageIndex == int.Parse(f.Value),
				_ => text == f.Value,
			},
			_ => true,
		};
	}

	public void FilterList(FilterTypes filterType, string key, IList<ReadData> result)
	{
		// A sheet is kept when it passes every filter except the one with this type and key;
		// FilterChange passes a type and key no filter has, so all apply.
		foreach (var rd in this.Where(r => filters.All(f => f.Key == (filterType, key) || Match(r, f.Value)))) result.Add(rd);
	}
	public void AddFilterByType(FilterTypes filterType, string key, CustomFilter filter) => filters[(filterType, key)] = filter;
	public void RemoveFilterByType(FilterTypes filterType, string key) => filters.Remove((filterType, key));
	public bool ContainsByType(FilterTypes filterType, string key) => filters.ContainsKey((filterType, key));
	public void FilterChange()
	{
		StartLoad();
		Rows.Clear();
		FilterList((FilterTypes)(-1), null, Rows);
		FinishLoad();
	}
	// The answers were read with the sheets (DBHelper.GetReadDatas).
	public void LoadAnswersBatch() { }

	public IList<ReadData> ExamListFilter => Rows;
	public ReadData SelectedItem { get; set; }
	public int SelectedCount() => Rows.Count(r => r.Selected == 1);
	public void StartLoad() => Rows.RaiseListChangedEvents = false;
	public void FinishLoad()
	{
		Rows.RaiseListChangedEvents = true;
		// One reset makes the bound grids reload after the silent refill.
		Rows.ResetBindings();
	}

	// Removes the row and, with deleteData, the sheet from the data file with its scan; the sheets of the same student are refreshed.
	public ReturnRet<List<ReadData>> RemoveRow(Transaction tran, int rowIndex, bool deleteData)
	{
		// rowIndex counts in the filtered Rows.
		var rd = Rows[rowIndex];
		Rows.RemoveAt(rowIndex);
		Remove(rd);
		if (deleteData)
		{
			// Deletes the sheet's answers and page row by its UserSheetPagesId inside the caller's
			// transaction.
			foreach (var table in new[] { "mk_user_sheet_answer", "mk_user_sheet_pages" })
				DataHelper.ExecuteNonQuery(tran, $"delete from {table} where user_sheet_pages_id=@id", new DataPara("@id", rd.UserSheetPagesId));
			// File.Delete does not throw when the file is missing.
			System.IO.File.Delete(MarkFunction.ReadFunc.GetLocalPicturePath(DataHelper, rd) + "_" + rd.PageIndex + ".jpg");
		}
		// The other sheets with the same exam number, found after this one left the list; a sheet
		// without an exam number returns none.
		return new ReturnRet<List<ReadData>>(this.Where(r => r.ExamNumber.Length > 0 && r.ExamNumber == rd.ExamNumber).ToList());
	}
}
