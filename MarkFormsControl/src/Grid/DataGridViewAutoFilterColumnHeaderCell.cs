/*
 * Supplies the filter drop-down for the grid's column headers, reading and changing filters on the
 * parent list behind the grid's IFilterListChild source. PopulateFilters builds the options in one
 * of three ways, depending on the owning column: record read-state errors, page numbers, or the
 * distinct answer texts of the block named by the column's DataPropertyName. UpdateFilter applies
 * the picked option to the parent list under the column's filter types and a key taken from
 * DataPropertyName. ResetFilter clears the header's own selection once the parent list no longer
 * holds that filter.
 */
using MarkEntity.CustomItems.Ext;
using MarkEntity.Filters;
using MarkEntity.Read;
using MarkInterface;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace MarkFormsControl.Grid
{
    public class DataGridViewAutoFilterColumnHeaderCell : DataGridViewAutoFilterColumnHeaderCellSelf
    {
        protected override void PopulateFilters()
        {
            if (this.DataGridView == null) return;
            if (!filteringEnabled) return;
            IFilterListChild child = DataGridView.DataSource as IFilterListChild;
            if (child == null) return;
            IFilterBindingList<ReadData> parentList = child.Parent;
            // FilterList is handed this list, and the loops below build options from the records
            // it then holds.
            IList<ReadData> readDatas = new List<ReadData>();

            short blockCode = 0;
            filters.Clear();
            bool haveNoErr = false, haveErr = false;
            List<String> answerTexts = new List<string>(((ICollection<ReadData>)parentList).Count);
            if (this.OwningColumn is CustomMessageTextBoxColumn)
            {
                //添加记录通知错误类型选项
                parentList.FilterList(GetFilterTypes(), "0", readDatas);
                //添加一条所有记录选项
                filters.Add(new CustomFilter(FilterTypes.RecordCountFilter, "所有", "", FilterValueTypes.Reset, "所有"));
                // Read states are bit flags OR-ed together: states 0, 1 and 4 give 5, so error
                // types keyed 1 and 4 get options, and both the all-correct and all-error options
                // appear.
                int readState = 0;
                foreach (ReadData readData in readDatas)
                {
                    readState |= readData.ReadState;
                    if (readData.ReadState == 0)
                    {
                        haveNoErr = true;
                    }
                    else
                    {
                        haveErr = true;
                    }
                }
                foreach (KeyValuePair<int, string> kv in MarkEntity.Enums.ReadErrorType.Strings)
                {
                    if (kv.Key > 0 && (readState & kv.Key) != 0)
                        filters.Add(new CustomFilter(FilterTypes.RecordCountFilter, kv.Value, "", FilterValueTypes.Text, kv.Value, kv.Key.ToString()));
                }
                if (haveErr)
                {
                    filters.Insert(1, new CustomFilter(FilterTypes.RecordCountFilter, "所有错误", "", FilterValueTypes.AllError, "所有错误"));
                }
                if (haveNoErr)
                {
                    // Inserting at index 1 twice puts 所有正确 before 所有错误, both right after 所有 and
                    // ahead of the single error types.
                    filters.Insert(1, new CustomFilter(FilterTypes.RecordCountFilter, "所有正确", "", FilterValueTypes.AllAccurate, "所有正确"));
                }
            }
            else if (this.OwningColumn is CustomPageIndexColumn)
            {
                parentList.FilterList(GetFilterTypes(), "0", readDatas);
                //添加一条所有记录选项
                filters.Add(new CustomFilter(FilterTypes.PageIndexFilter, "所有", "", FilterValueTypes.Reset, "所有"));
                CustomPageIndexColumn column = this.OwningColumn as CustomPageIndexColumn;
                HashSet<int> pageSet = new HashSet<int>(8);
                foreach (ReadData readData in readDatas)
                {
                    // Each distinct page index becomes one option, and the options are listed in
                    // ascending order.
                    if (!pageSet.Contains(readData.PageIndex)) pageSet.Add(readData.PageIndex);
                }
                List<int> pages = pageSet.ToList();
                pages.Sort();
                foreach (int page in pages)
                {
                    // The check runs before each add, so the list stops at 101 entries.
                    if (filters.Count > 100) return;
                    // The label is the 1-based sheet and the value is the raw index: with
                    // PerReadCount 2, indexes 0, 2 and 4 show as 1, 2 and 3, and indexes 0 and 1
                    // would both show as 1.
                    filters.Add(new CustomFilter(FilterTypes.PageIndexFilter, "页码", "页码", FilterValueTypes.Text, ((page / column.paper.PerReadCount) + 1).ToString(), page.ToString()));
                }
            }
            else
            {
                // A DataPropertyName that isn't a number, or is outside short range, leaves
                // blockCode 0.
                short.TryParse(this.OwningColumn.DataPropertyName, out blockCode);
                parentList.FilterList(GetFilterTypes(), blockCode.ToString(), readDatas);
                filters.Add(new CustomFilter(FilterTypes.ColumnTextFilter, "所有", blockCode.ToString(), FilterValueTypes.Reset, "所有"));
                // Answers are loaded here so that AnswersObj can be read below.
                parentList.LoadAnswersBatch();
                Dictionary<String, String> seenTexts = new Dictionary<string, string>(100);
                foreach (ReadData readData in readDatas)
                {
                    // Records without an answer for this block add no option.
                    if (!readData.AnswersObj.ContainsKey(blockCode))
                        continue;
                    String blockString = readData.AnswersObj[blockCode].BlockString;
                    // In this branch haveNoErr and haveErr record that an empty answer and a
                    // non-empty answer were seen.
                    if (blockString == null || blockString.Length == 0)
                    {
                        haveNoErr = true;
                    }
                    else
                    {
                        haveErr = true;

                        // The dictionary keeps only the first occurrence of each text, so
                        // answerTexts holds distinct values in first-seen order until it is
                        // sorted.
                        if (!seenTexts.ContainsKey(blockString))
                        {
                            answerTexts.Add(blockString);
                            seenTexts.Add(blockString, null);
                        }
                    }
                }
                // The empty and non-empty options are added only when both kinds of answer exist
                // among the records.
                if (haveNoErr & haveErr)
                {
                    if (haveNoErr)
                    {
                        filters.Add(new CustomFilter(FilterTypes.ColumnTextFilter, "所有为空", blockCode.ToString(), FilterValueTypes.AllNull, "所有为空"));
                    }
                    if (haveErr)
                    {
                        filters.Add(new CustomFilter(FilterTypes.ColumnTextFilter, "所有非空", blockCode.ToString(), FilterValueTypes.NotNull, "所有非空"));
                    }
                }

                //如果记录为空将不进行查询,集数据大满足100条以后停止查询
                answerTexts.Sort();
                foreach (string answerText in answerTexts)
                {
                    // As with pages, the check before each add caps the list at 101 entries.
                    if (filters.Count > 100) return;
                    if (string.IsNullOrEmpty(answerText)) continue;
                    filters.Add(new CustomFilter(FilterTypes.ColumnTextFilter, this.OwningColumn.HeaderText, blockCode.ToString(), FilterValueTypes.Text, answerText, answerText));
                }
            }
        }

        protected override void UpdateFilter()
        {
            if (!filteringEnabled) return;
            // Picking the option that is already active again, with the same ValueType and Value,
            // changes nothing.
            if (dropDownListBox.SelectedItem is CustomFilter picked && selectedFilterValue != null && picked.ValueType == selectedFilterValue.ValueType && picked.Value == selectedFilterValue.Value) return;
            int blockCode = 0;
            // A DataPropertyName that isn't a number gives key "0", the same key PopulateFilters
            // uses for the read-state and page columns. A number in short range gives the same
            // string as the short parse there.
            int.TryParse(this.OwningColumn.DataPropertyName, out blockCode);
            selectedFilterValue = dropDownListBox.SelectedItem as CustomFilter;
            IFilterListChild child = (DataGridView.DataSource as IFilterListChild);
            IFilterBindingList<ReadData> parentList = child.Parent;
            // No selection or the 所有 option removes this column's filter, and any other option is
            // added under the column's types and key.
            if (selectedFilterValue == null || selectedFilterValue.ValueType == FilterValueTypes.Reset)
            {
                parentList.RemoveFilterByType(GetFilterTypes(), blockCode.ToString());
                parentList.FilterChange();
                filtered = false;
                currentColumnFilter = String.Empty;
            }
            else
            {
                parentList.AddFilterByType(GetFilterTypes(), blockCode.ToString(), selectedFilterValue);
                parentList.FilterChange();
                filtered = true;
                currentColumnFilter = null;
            }
        }

        public override void ResetFilter()
        {
            if (this.DataGridView == null) return;
            IFilterListChild child = (DataGridView.DataSource as IFilterListChild);
            if (child == null) return;
            IFilterBindingList<ReadData> parentList = child.Parent;
            int.TryParse(this.OwningColumn.DataPropertyName, out int blockCode);
            // The header's selection is cleared only when the parent list holds no filter for this
            // column's types and key, so an active filter keeps its shown selection.
            if (parentList == null || !parentList.ContainsByType(GetFilterTypes(), blockCode.ToString()))
            {
                filtered = false;
                selectedFilterValue = null;
                currentColumnFilter = String.Empty;
            }
        }

        public override bool FilteringEnabled
        {
            get
            {
                // Always reports true, though a value that is set is still passed to the base.
                return true;
            }
            set
            {
                base.FilteringEnabled = value;
            }
        }
    }
}
