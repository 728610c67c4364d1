using System.Collections.Generic;
using MarkBase.Result;
using MarkEntity.Read;

namespace MarkInterface
{
    /// <summary>
    /// The caller's list of read sheets behind the grid.
    /// </summary>
    public interface IDatas
    {
        /// <summary>The sheets as the grid shows them (filtered).</summary>
        IList<ReadData> ExamListFilter { get; }

        /// <summary>The sheet the grid's current row shows.</summary>
        ReadData SelectedItem { get; set; }

        /// <summary>Number of sheets with Selected == 1.</summary>
        int SelectedCount();

        /// <summary>Suspends the grid's updates during a batch.</summary>
        void StartLoad();

        void FinishLoad();

        /// <summary>Removes the row of ExamListFilter (and its data); returns the sheets to refresh.</summary>
        ReturnRet<List<ReadData>> RemoveRow(MarkBase.Entity.Transaction tran, int rowIndex, bool deleteData);
    }
}
