/*
 * Holds the fields an import expects and maps each one to an Excel column. FromField builds the
 * list with every index at -1, and MatchColumns then sets each index from the header row.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MarkEntity.Other
{
    public class ExcelColumns : List<ExcelColumn>
    {
        public string SheetName { get; set; }

        public static ExcelColumns FromField(params string[] columnNames)
        {
            var columns = new ExcelColumns();
            columns.AddRange(columnNames.Select(name => new ExcelColumn { ColumnName = name }));
            return columns;
        }

        /// <summary>
        /// 表头与字段名(去掉*)相同的列预先对应, 其余为-1
        /// </summary>
        public void MatchColumns(string[] excelColumns)
        {
            var heads = excelColumns.Select(s => (s ?? "").Trim()).ToList();
            foreach (var item in this)
            {
                // The header must equal the field name without its leading * and trimmed. A null
                // header counts as empty, and no match leaves -1.
                item.ColIndex = heads.IndexOf(item.ColumnName.TrimStart('*').Trim());
            }
        }
    }
}
