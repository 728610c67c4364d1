using System.Collections.Generic;
using System.Data;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using MarkBase.Entity;
using MarkFormsControl.Menu;

namespace MarkFormsControl
{
    /// <summary>
    /// Text box whose autocomplete rows come from the local data: Sql with {value} standing for the
    /// typed text, SqlEmpty while the box is empty. A row is (title, value, detail...).
    /// </summary>
    public class TextBoxValue : TextBox
    {
        private static readonly Regex valueLiteral = new Regex(@"'([^']*)\{value\}([^']*)'");

        /// <summary>Which column after the first holds a row's value (0: the second column).</summary>
        public int ItemType { get; set; }
        public string Placeolder { get; set; }
        public string Sql { get; set; }
        public string SqlEmpty { get; set; }
        /// <summary>Value of the chosen row.</summary>
        public string Value { get; set; }
        /// <summary>The value before the last choice.</summary>
        public string ValueBak { get; set; }
        /// <summary>True: a chosen row shows its title and keeps its value in Value; false: the box shows the value.</summary>
        public bool ValueEnabled { get; set; }

        /// <summary>
        /// Runs Sql (or SqlEmpty for an empty text) with the typed text as parameters and turns the
        /// rows into list items.
        /// </summary>
        internal List<AutocompleteItem> GetItems(string text)
        {
            var items = new List<AutocompleteItem>();
            string sql = string.IsNullOrEmpty(text) ? SqlEmpty : Sql;
            if (string.IsNullOrEmpty(sql))
            {
                return items;
            }
            var paras = new List<DataPara>();
            sql = valueLiteral.Replace(sql, m =>
            {
                string name = "@value" + paras.Count;
                paras.Add(new DataPara(name, m.Groups[1].Value + text + m.Groups[2].Value));
                return name;
            });
            DataTable dt = MarkService.Constants.DataHelper.ExecuteDataset(sql, paras.ToArray()).Tables[0];
            int valueCol = dt.Columns.Count > 1 ? System.Math.Min(ItemType + 1, dt.Columns.Count - 1) : 0;
            foreach (DataRow row in dt.Rows)
            {
                var cells = new List<string>();
                foreach (var v in row.ItemArray)
                {
                    cells.Add(v?.ToString());
                }
                items.Add(new AutocompleteItem(cells[valueCol], string.Join(" ", cells.ToArray()).Trim()) { Tag = cells[0] });
            }
            return items;
        }

        /// <summary>
        /// Takes a chosen row: its value into Value (and into the text unless ValueEnabled shows the title).
        /// </summary>
        internal void SetItem(AutocompleteItem item)
        {
            ValueBak = Value;
            Value = item.Text;
            Text = ValueEnabled ? item.Tag as string : item.Text;
        }
    }
}
