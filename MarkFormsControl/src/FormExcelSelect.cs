/*
 * Lets the user map each configured ExcelColumn to a header of a chosen sheet in an Excel file,
 * using one static dialog instance that is reused across calls. SelectColumns loads the form's
 * fileName, columns and sheet list and shows it modally. SelectDatas calls SelectColumns and, once
 * the user confirms, reads the workbook into a DataTable using that mapping. Choosing a sheet
 * rebuilds one row per column; each row is a combo box whose index 0 is a placeholder and whose
 * later items are the sheet's headers. btnOk_Click writes the chosen indexes and sheet name back
 * into the caller's ExcelColumns, so the result is read from the object that was passed in.
 */
using MarkBase.Result;
using MarkEntity.Other;
using MarkFunction;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace MarkFormsControl
{
    public partial class FormExcelSelect : Form
    {
        /// <summary>
        /// 唯一的窗口
        /// </summary>
        static FormExcelSelect form;
        /// <summary>
        /// 用户取消的返回
        /// </summary>
        static ReturnRet cancel = new ReturnRet("");

        /// <summary>
        /// 打开的excel sheets columns
        /// </summary>
        Dictionary<string, List<string>> excel;
        /// <summary>
        /// excel文件
        /// </summary>
        string fileName;
        /// <summary>
        /// 配置字段
        /// </summary>
        ExcelColumns columns;
        public FormExcelSelect()
        {
            InitializeComponent();
        }
        /// <param name="selectFirst">是否先选择excel文件再对应列层</param>
        public static ReturnRet SelectColumns(ExcelColumns columns, bool selectFirst = false)
        {
            // With selectFirst, the file is picked and read before the dialog opens, and the file
            // button panel is hidden. Otherwise the dialog opens with no file and its Shown
            // handler opens the picker.
            if (selectFirst)
            {
                var dlg = new OpenFileDialog();
                dlg.Filter = "excel 文件|*.xlsx;*.xls";
                if (dlg.ShowDialog() != DialogResult.OK)
                {
                    return cancel;
                }
                // Reads the sheet names and their header texts. On failure the error's code and
                // message go back to the caller and no dialog is shown.
                var retExcel = ExcelFunction.ExcelSheetColumns(dlg.FileName);
                if (retExcel.isError())
                {
                    return new ReturnRet<Dictionary<string, int>>(retExcel.Code, retExcel.Message);
                }
                // The instance is created on first use and reused afterwards. A form shown with
                // ShowDialog is hidden, not disposed, when it closes, so its fields can still be
                // read after the call.
                if (form == null)
                {
                    form = new FormExcelSelect();
                }
                form.fileName = dlg.FileName;
                // columns must be assigned before SetExcelColumns, because selecting the first
                // sheet there rebuilds the rows from columns.
                form.columns = columns;
                form.SetExcelColumns(retExcel.Data);
                form.pnlSelect.Visible = false;
            }
            else
            {
                if (form == null)
                {
                    form = new FormExcelSelect();
                }
                // A null fileName makes FormExcelSelect_Shown build the rows and open the file
                // picker once the dialog appears. excel keeps the sheets of an earlier call until
                // a new file is read.
                form.fileName = null;
                form.columns = columns;
                form.pnlSelect.Visible = true;
            }
            // Only btnOk_Click sets DialogResult.OK. The cancel button or closing the window
            // returns the shared cancel result.
            if (form.ShowDialog() != DialogResult.OK)
            {
                return cancel;
            }
            return ReturnRet.Ok();
        }
        /// <summary>
        /// 指定对应名称关系 *开头为必填项 不选择无法通过确认 </br>
        /// 用户需要先选择文件在选择 Sheet和列关系
        /// </summary>
        public static ReturnRet<DataTable> SelectDatas(params string[] columnNames)
        {
            // A name starting with * becomes a column that btnOk_Click requires to be mapped.
            return SelectDatas(ExcelColumns.FromField(columnNames));
        }
        /// <summary>
        /// 用户需要先选择文件在选择 Sheet和列关系
        /// </summary>
        public static ReturnRet<DataTable> SelectDatas(ExcelColumns columns)
        {
            return SelectDatas(columns, false); 
        }
        /// <summary>
        /// 用户需要先选择文件在选择 Sheet和列关系
        /// </summary>
        /// <param name="justSelectColumn">是否指选择column,留空的也会返回</param>
        public static ReturnRet<DataTable> SelectDatas(ExcelColumns columns, bool justSelectColumn)
        {
            var retSelect = SelectColumns(columns, false);
            if (retSelect.isError())
            {
                return new ReturnRet<DataTable>(retSelect.Code, retSelect.Message);
            }
            // fileName and SheetName are the values set while the dialog ran; the remaining
            // arguments go straight to ExcelToDataTable.
            return ExcelFunction.ExcelToDataTable(form.fileName, columns.SheetName,true, columns, justSelectColumn);
        }



        /// <summary>
        /// 设置能用的表头并绑定
        /// </summary>
        void SetExcelColumns(Dictionary<string, List<string>> excel)
        {
            this.excel = excel;
            // Clearing leaves no selection, so setting index 0 below is a change that raises
            // cmbSheet_SelectedIndexChanged and rebuilds the rows for the first sheet. With no
            // sheets, the rows are not rebuilt here.
            cmbSheet.Items.Clear();
            foreach (var sheet in excel)
            {
                cmbSheet.Items.Add(sheet.Key);
            }
            if (cmbSheet.Items.Count > 0)
            {
                cmbSheet.SelectedIndex = 0;
            }
        }

        void addColumnRows()
        {
            // Disposing a control removes it from flp.Controls, so the loop runs from the end to
            // keep the remaining indexes valid.
            for (int i = flp.Controls.Count - 1; i > -1; i--)
            {
                flp.Controls[i].Dispose();
            }
            flp.Controls.Clear();
            var selectSheetName = cmbSheet.Text;
            List<string> excelColumns = null;
            // A sheet name missing from excel, or no workbook loaded yet, gives an empty header
            // list, so each row offers only its placeholder.
            if (excel != null && excel.ContainsKey(selectSheetName))
            {
                excelColumns = excel[selectSheetName];
            }
            else
            {
                excelColumns = new List<string>();
            }
            columns.MatchColumns(excelColumns.ToArray());
            foreach (var item in columns)
            {
                Panel pnlCol = new Panel();
                ComboBox cmbField = new ComboBox();
                // The panel's Tag holds its combo box and the combo's Tag holds its ExcelColumn.
                // btnOk_Click follows these two links to write the choice back.
                pnlCol.Tag = cmbField;
                cmbField.Tag = item;
                var lblColName = new Label();
                cmbField.DropDownStyle = ComboBoxStyle.DropDownList;
                cmbField.FlatStyle = FlatStyle.Flat;
                cmbField.FormattingEnabled = true;
                cmbField.Location = new Point(110, 3);
                cmbField.Name = "comboBox2";
                cmbField.Size = new Size(201, 29);
                cmbField.TabIndex = 1;
                cmbField.SelectedIndexChanged += cmbField_SelectedIndexChanged;
                // Item 0 is the placeholder, so header k sits at combo index k + 1.
                cmbField.Items.Add("请选择" + item.ColumnName.Replace("*", ""));
                foreach (var col in excelColumns)
                {
                    cmbField.Items.Add(col);
                }
                // ColIndex −1 selects the placeholder, and ColIndex 2 selects the third header at
                // index 3. A ColIndex outside −1 to header count − 1 makes this setter throw. The
                // handler is already attached, so the row is coloured at once.
                cmbField.SelectedIndex = item.ColIndex + 1;
                lblColName.Location = new Point(6, 7);
                lblColName.Name = "label2";
                lblColName.Size = new Size(98, 21);
                lblColName.TabIndex = 0;
                // A leading * marks a required column; it is shown in red and enforced by
                // btnOk_Click.
                if (item.ColumnName.StartsWith("*"))
                {
                    lblColName.ForeColor = Color.Red;
                }
                lblColName.Text = item.ColumnName;
                lblColName.TextAlign = ContentAlignment.MiddleRight;
                pnlCol.Controls.Add(cmbField);
                pnlCol.Controls.Add(lblColName);

                if (!string.IsNullOrEmpty(item.Memo))
                {
                    var lblMemo = new Label();
                    lblMemo.Location = new Point(315, 7);
                    lblMemo.Name = "label2";
                    lblMemo.Text = item.Memo;
                    lblMemo.AutoSize = true;
                    lblMemo.TextAlign = ContentAlignment.MiddleRight;
                    pnlCol.Controls.Add(lblMemo);
                }

                pnlCol.Size = new Size(513, 38);
                pnlCol.Location = new Point(3, 3);
                pnlCol.Name = "panel3";
                pnlCol.Dock = DockStyle.Top;
                pnlCol.TabIndex = 0;
                flp.Controls.Add(pnlCol);
            }


        }

        private void cmbField_SelectedIndexChanged(object sender, EventArgs e)
        {
            var cmb = sender as ComboBox;
            // The placeholder stays white; any chosen header turns the box light blue.
            if (cmb.SelectedIndex == 0)
            {
                cmb.BackColor = Color.White;
            }
            else
            {
                cmb.BackColor = Color.LightSkyBlue;
            }
        }



        private void cmbSheet_SelectedIndexChanged(object sender, EventArgs e)
        {
            addColumnRows();
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            // Confirming needs a file read during this dialog and at least one sheet.
            if (fileName == null || excel == null || excel.Count == 0)
            {
                MessageBox.Show(this, "请先选择文件");
                return;
            }
            // The cast relies on addColumnRows adding only Panel rows to flp.
            foreach (Panel item in flp.Controls)
            {
                if (item == null)
                {
                    continue;
                }
                if (!(item.Tag is ComboBox cmb))
                {
                    continue;
                }
                if (!(cmb.Tag is ExcelColumn col))
                {
                    continue;
                }
                // A required column left on the placeholder stops the loop, keeps the dialog open
                // and drops the box down. Columns earlier in the loop already have their new
                // ColIndex.
                if (col.ColumnName.StartsWith("*") && cmb.SelectedIndex <= 0)
                {
                    MessageBox.Show(this, col.ColumnName + "对应项未选择");
                    cmb.Focus();
                    cmb.DroppedDown = true;
                    return;
                }
                // Reverses the +1 offset: placeholder 0 becomes −1, and the first header at index
                // 1 becomes 0.
                col.ColIndex = cmb.SelectedIndex - 1;
            }
            columns.SheetName = cmbSheet.Text;
            // Setting DialogResult closes the modal form and makes ShowDialog in SelectColumns
            // return OK.
            DialogResult = DialogResult.OK;
        }

        private void btnSelect_Click(object sender, EventArgs e)
        {
            var dlg = new OpenFileDialog();
            dlg.Filter = "excel 文件|*.xlsx;*.xls";
            if (dlg.ShowDialog() != DialogResult.OK)
            {
                return;
            }
            // On a read error the message is shown, and the current file, sheets and rows stay as
            // they were.
            var retExcel = ExcelFunction.ExcelSheetColumns(dlg.FileName);
            if (retExcel.isError())
            {
                MessageBox.Show(this, retExcel.Message);
                return;
            }
            fileName = dlg.FileName;
            SetExcelColumns(retExcel.Data);

        }

        private void FormExcelSelect_Shown(object sender, EventArgs e)
        {
            // The rows are built before the picker opens. btnSelect_Click does not use its
            // arguments, so null is passed.
            if (fileName == null)
            {
                addColumnRows();
                btnSelect_Click(null, null);
            }
        }
    }
}
