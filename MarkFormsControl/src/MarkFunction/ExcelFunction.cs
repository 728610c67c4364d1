/*
 * Reads .xls and .xlsx workbooks through ExcelDataReader. One call lists the header row of each
 * sheet; the other copies the matched columns of one sheet into a DataTable of strings. Both open
 * the file through Read, which disposes the stream and reader once the callback returns. Both turn
 * any exception into a ReturnRet with code 1 and the exception's message. ExcelToDataTable relies
 * on ColIndex values set beforehand, for example by ExcelColumns.MatchColumns.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using ExcelDataReader;
using MarkBase.Result;
using MarkEntity.Other;

namespace MarkFunction
{
    /// <summary>
    /// 读取excel(.xls/.xlsx)
    /// </summary>
    public static class ExcelFunction
    {
        /// <summary>
        /// Cell text is formatted with the invariant culture and trimmed. An index past the row's
        /// FieldCount yields an empty string, so short rows read as blanks, and a null cell also
        /// becomes an empty string.
        /// </summary>
        static string Cell(IExcelDataReader reader, int i)
        {
            return i < reader.FieldCount ? Convert.ToString(reader.GetValue(i), CultureInfo.InvariantCulture).Trim() : "";
        }

        static T Read<T>(string file, Func<IExcelDataReader, T> read)
        {
            // FileShare.ReadWrite lets the workbook be read while another program still has it
            // open for writing.
            using (var stream = File.Open(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var reader = ExcelReaderFactory.CreateReader(stream))
            {
                return read(reader);
            }
        }

        /// <summary>
        /// 每个sheet的表头(第一行)
        /// </summary>
        public static ReturnRet<Dictionary<string, List<string>>> ExcelSheetColumns(string file)
        {
            try
            {
                return new ReturnRet<Dictionary<string, List<string>>>(Read(file, reader =>
                {
                    var sheets = new Dictionary<string, List<string>>();
                    // The do/while visits every sheet, and NextResult moves to the next one. A
                    // sheet with no rows still gets an entry, with an empty list.
                    do
                    {
                        var cols = new List<string>();
                        if (reader.Read())
                        {
                            for (int i = 0; i < reader.FieldCount; i++)
                            {
                                cols.Add(Cell(reader, i));
                            }
                            // Only trailing blank headers are dropped: A, B, "", "" gives [A, B].
                            // A blank in the middle keeps its place, so list positions stay equal
                            // to column indexes.
                            while (cols.Count > 0 && cols[cols.Count - 1] == "")
                            {
                                cols.RemoveAt(cols.Count - 1);
                            }
                        }
                        sheets[reader.Name] = cols;
                    } while (reader.NextResult());
                    return sheets;
                }));
            }
            catch (Exception ex)
            {
                return new ReturnRet<Dictionary<string, List<string>>>(1, "读取excel文件失败:" + ex.Message);
            }
        }

        /// <summary>
        /// 读取sheet中已对应的列, 列名为字段名(去掉*), 空行跳过
        /// </summary>
        /// <param name="justSelectColumn">未对应的字段也返回(空列)</param>
        public static ReturnRet<DataTable> ExcelToDataTable(string file, string sheet, bool hasHeader, ExcelColumns columns, bool justSelectColumn)
        {
            try
            {
                var dt = new DataTable(sheet);
                var cols = new List<ExcelColumn>();
                foreach (var col in columns)
                {
                    // An unmatched field gets a column only when justSelectColumn is set. cols
                    // follows the DataTable's column order, so row[i] lines up with cols[i].
                    if (col.ColIndex >= 0 || justSelectColumn)
                    {
                        dt.Columns.Add(col.ColumnName.TrimStart('*'), typeof(string));
                        cols.Add(col);
                    }
                }
                var found = Read(file, reader =>
                {
                    // Moves forward to the named sheet. The callback returns false if the workbook
                    // ends without it, and that is reported below as not found.
                    while (reader.Name != sheet)
                    {
                        if (!reader.NextResult())
                        {
                            return false;
                        }
                    }
                    // first is true only for the sheet's first row, which is skipped when
                    // hasHeader is set.
                    for (bool first = true; reader.Read(); first = false)
                    {
                        if (first && hasHeader)
                        {
                            continue;
                        }
                        var empty = true;
                        // A row counts as blank when every cell trims to empty; the loop stops at
                        // the first non-blank cell.
                        for (int i = 0; i < reader.FieldCount && empty; i++)
                        {
                            empty = Cell(reader, i) == "";
                        }
                        if (empty)
                        {
                            continue;
                        }
                        var row = dt.NewRow();
                        for (int i = 0; i < cols.Count; i++)
                        {
                            // The cell of an unmatched field stays DBNull in the row.
                            if (cols[i].ColIndex >= 0)
                            {
                                row[i] = Cell(reader, cols[i].ColIndex);
                            }
                        }
                        dt.Rows.Add(row);
                    }
                    return true;
                });
                // A missing sheet is an error result with code 1, not an empty table.
                if (!found)
                {
                    return new ReturnRet<DataTable>(1, "excel中未找到表:" + sheet);
                }
                return new ReturnRet<DataTable>(dt);
            }
            catch (Exception ex)
            {
                return new ReturnRet<DataTable>(1, "读取excel文件失败:" + ex.Message);
            }
        }
    }
}
