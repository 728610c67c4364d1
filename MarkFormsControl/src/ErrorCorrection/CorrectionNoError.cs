/*
 * Lets an operator type or confirm the exam number of an answer-sheet page, showing the roster
 * student, room and seat for whatever is typed. SetValue fills the box either with a guess built
 * from the neighbouring scanned pages (matchMarkNoSmart) or with the uploaded block text. getInfo
 * then looks the number up and re-flows the info labels. Enter or the submit button passes the
 * text to SaveUploadValue, and both the checkbox and the TestPaperId setter re-run SetSql on the
 * text box.
 */
using System;
using System.Windows.Forms;
using MarkBase.Entity;
using MarkEntity.Read;

namespace MarkFormsControl.ErrorCorrection
{
    internal class CorrectionNoError : CorrectionBase
    {
        private Label label2;
        private TextBoxValue edtValue;
        private Button btnSubmit;
        private CheckBox chkDisError;
        private Label lblUserCodeTitle;
        private Label lblUserCode;
        private Label lblExamTitle;
        private Label lblExam;
        private Label lblSeatTitle;
        private Label lblSeat;
        private Label lblSmart;
        private Button btnImport;

        public CorrectionNoError()
        {
            InitializeComponent();
            // InitializeComponent leaves chkDisError checked, so the box starts out with
            // SetSql(edtValue, true).
            SetSql(edtValue, chkDisError.Checked);
        }

        public override void Init(CorrectionControl container)
        {
            base.Init(container);
            // SetValue, getInfo and the button handlers all read CorrectionControl; the
            // autocomplete menu is attached only when the container has one.
            CorrectionControl = container;
            var autoMenu = CorrectionControl.autoMenu;
            if(autoMenu!=null)autoMenu.SetAutocompleteMenu(edtValue, autoMenu);
        }

        public override long TestPaperId
        {
            set
            {
                // The base value is stored first, so SetSql runs with the new id already in place
                // and the current checkbox state.
                base.TestPaperId = value;
                SetSql(edtValue, chkDisError.Checked);
            }
            get
            {
                return base.TestPaperId;
            }
        }

        public override void SetValue(UploadData value)
        {
            if (value == null) return;
            MarkEntity.EntityClient.TestPaperRoster testpaperRoster=null;
            // The roster guess is only tried when the current page's read state shares a bit with
            // the 8288 mask; otherwise, or when no guess comes back, the raw recognised text is
            // shown.
            if (CorrectionControl.currentReadData!=null && (CorrectionControl.currentReadData.ReadMessage.ReadState & 8288) > 0)
            {
                testpaperRoster=matchMarkNoSmart(CorrectionControl.currentReadData);
            }
            if(testpaperRoster!=null)
            {
                edtValue.Text = testpaperRoster.ExamNumber;
                lblSmart.Text = $"已智能匹配：{testpaperRoster.StudentTitle}({testpaperRoster.ExamNumber})";
            }
            else
            {
                lblSmart.Text = "";
                edtValue.Text = value.BlockString;
            }
            // lblSmart auto-sizes, so the import button is moved 10 px past its new right edge.
            btnImport.Left = lblSmart.Left + lblSmart.Width + 10;
            edtValue.Focus();
            edtValue.SelectAll();
            // Assigning Text raises TextChanged only when the text differs; this call refreshes
            // the labels even when it does not.
            getInfo(edtValue.Text);
        }

        /// <summary>
        /// Looks the number up in the paper's roster, matching it either as typed or in the
        /// configured ExamNumberFormat, and fills the name, room and seat labels, writing 无 in them
        /// when nothing matches.
        /// </summary>
        private void getInfo(string value)
        {
            if (CorrectionControl.currentReadData == null) return;
            string formattedValue = null;
            if (MarkEntity.Constant.Global.ParaSys.ExamNumberFormat != null && MarkEntity.Constant.Global.ParaSys.ExamNumberFormat.Length > 0)
                formattedValue = examNumberFormater.FormatUserCode(value,
                    MarkEntity.Constant.Global.ParaSys.ExamNumberFormat);
            var sql =
                "SELECT  el.student_title, el.exam_number,el.exam_room, el.seat_number, s.school_title FROM mk_test_paper_roster AS el left JOIN bc_school AS s ON el.school_id = s.school_id where el.test_paper_id=" +
                testPaperId + " and (exam_number=@exam_number or exam_number=@exam_number1) limit 1";
            var dt = MarkService.Constants.DataHelper.ExecuteDataset(sql,
                new DataPara("@exam_number", value),
                new DataPara("@exam_number1", formattedValue)).Tables[0];
            if(dt.Rows.Count==1)
            {
                this.lblUserCode.Text = dt.Rows[0]["student_title"].ToString();
                this.lblExam.Text = dt.Rows[0]["exam_room"].ToString();
                this.lblSeat.Text = dt.Rows[0]["seat_number"].ToString();

            }
            else
            {
                this.lblUserCode.Text = "无";
                this.lblExam.Text = "无";
                this.lblSeat.Text = "无";
                // Fallback when ExamNumberRightLen is non-zero: within this paper and school, the
                // typed text is compared with the last four characters of each exam number, so
                // 0512 matches 20230512. limit 2 lets a suffix shared by two students show up, and
                // only a single hit fills the labels.
                if(MarkEntity.Constant.Global.ParaSys.ExamNumberRightLen!=0)
                {
                    dt =
                        MarkService.Constants.DataHelper.ExecuteDataset(
                            "SELECT  el.student_title, el.exam_number,el.exam_room, el.seat_number, s.school_title FROM mk_test_paper_roster AS el left JOIN bc_school AS s ON el.school_id = s.school_id where el.test_paper_id=" +
                            currentReadData.TestPaperId + $" and el.school_id={currentReadData.SchoolId} and substr(exam_number,length(exam_number)-3,4)=@examNumber limit 2", new MarkBase.Entity.DataPara("@examNumber",value)).Tables[0];
                    if (dt.Rows.Count == 1)
                    {
                        this.lblUserCode.Text = dt.Rows[0]["student_title"].ToString();
                        this.lblExam.Text = dt.Rows[0]["exam_room"].ToString();
                        this.lblSeat.Text = dt.Rows[0]["seat_number"].ToString();

                    }

                }
            }
            // The labels auto-size to their text, so each is re-placed 10 px after the one before
            // it, ending with the checkbox.
            lblExamTitle.Left = lblUserCode.Left + lblUserCode.Width + 10;
            lblExam.Left = lblExamTitle.Left + lblExamTitle.Width + 10;
            lblSeatTitle.Left = lblExam.Left + lblExam.Width + 10;
            lblSeat.Left = lblSeatTitle.Left + lblSeatTitle.Width + 10;
            chkDisError.Left = lblSeat.Left + lblSeat.Width + 10;
        }

        public override void SetValue(ReadData readData)
        {
        }

        /// <summary>
        /// Shows any non-empty error text from SaveUploadValue in the container's message box.
        /// </summary>
        protected void saveUploadValue(ReadData rd, string value)
        {
            var sErrMsg = SaveUploadValue(rd, value);
            if (sErrMsg != null && sErrMsg.Length > 0)
            {
                CorrectionControl.MsgBox(sErrMsg);
                return;
            }
        }

        private void edtValue_KeyPress_1(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar == (char)Keys.Enter)
            {
                saveUploadValue(CurrentReadData, edtValue.Text);
                // Marks Enter as handled, so the text box does nothing more with the key after the
                // save.
                e.Handled = true;
            }
        }

        private void btnSubmit_Click(object sender, EventArgs e)
        {
            saveUploadValue(CurrentReadData, edtValue.Text);
        }

        private void chkDisError_CheckedChanged(object sender, EventArgs e)
        {
            SetSql(edtValue, chkDisError.Checked);
        }

        private void edtValue_TextChanged(object sender, EventArgs e)
        {
            getInfo(edtValue.Text); 
        }

        /// <summary>
        /// Guesses the current page's exam number from the nearest earlier and later pages of the
        /// same paper whose read state has none of the 8288 bits, working from the last two digits
        /// of their exam numbers.
        /// </summary>
        private MarkEntity.EntityClient.TestPaperRoster matchMarkNoSmart(ReadData rd)
        {
            //找出之前的1张卡
            var prevSheet =MarkService.Constants.DataHelper.ExecuteDataset(
                "select exam_number,page_index from mk_user_sheet_pages where test_paper_id=" +rd.TestPaperId +
                " and user_sheet_pages_id<" + rd.UserSheetPagesId + " and (read_state_id & " +
                8288.ToString() + ")=0 order by user_sheet_pages_id desc  limit 1").Tables[0];
            if (prevSheet.Rows.Count == 0) return null;
            var prevExamNumber = prevSheet.Rows[0]["exam_number"].ToString();
            if (string.IsNullOrEmpty(prevExamNumber)) return null;
            //找出之后的1张卡 
            var nextSheet =  MarkService.Constants.DataHelper.ExecuteDataset(
                "select exam_number,page_index from mk_user_sheet_pages where test_paper_id=" +
                rd.TestPaperId +
                " and  user_sheet_pages_id>" + rd.UserSheetPagesId + " and (read_state_id & " +
                8288.ToString() +
                ")=0 order by user_sheet_pages_id asc limit 1").Tables[0];
            if (nextSheet.Rows.Count == 0) return null;
            var nextExamNumber = nextSheet.Rows[0]["exam_number"].ToString();
            if (string.IsNullOrEmpty(nextExamNumber)) return null;
            var prevPageIndex = Convert.ToInt32(prevSheet.Rows[0]["page_index"]);
            int tail;
            // Both neighbours must end in two parseable digits, or there is no guess.
            if (prevExamNumber.Length < 2 || !int.TryParse(prevExamNumber.Substring(prevExamNumber.Length - 2), out tail))
                return null;
            int nextTail;
            if (nextExamNumber.Length < 2 || !int.TryParse(nextExamNumber.Substring(nextExamNumber.Length - 2), out nextTail))
                return null;
            // When the earlier page has this page's index, the tails must be exactly 2 apart and
            // the midpoint is taken, so 15 and 17 give 16. Otherwise they must be 1 apart and the
            // earlier tail is kept. Math.Abs accepts either direction.
            if (prevPageIndex == rd.PageIndex)
            {
                if (Math.Abs(nextTail - tail) != 2) return null; //如果是正反面中间卡，则给前后变化2
                tail = (nextTail + tail) / 2;
            }
            else
            {
                if (Math.Abs(nextTail - tail) != 1) return null;
            }
            //拼凑出来的考号，再查询一次是否可以匹配，如果无法匹配，则不显示
            var suggestedExamNumber=prevExamNumber.Substring(0, prevExamNumber.Length - 2) + tail.ToString().PadLeft(2, '0');
            // The guess is dropped if a page with this page index already carries that exam
            // number, or if the roster lacks it; otherwise the first roster row is returned.
            var result = MarkService.Constants.DataHelper.ExecuteScalar("select count(*) from mk_user_sheet_pages where test_paper_id=" +
                rd.TestPaperId +
                " and page_index=" + rd.PageIndex + " and exam_number=@exam_number",
                new DataPara("exam_number", suggestedExamNumber));
            if (result == null) return null;
            if (result.ToString() != "0") return null;
            var tpr=MarkService.Constants.DataHelper.ExecuteDataset(
                    "select el.*,s.school_title from mk_test_paper_roster el left join bc_school s on el.school_id=s.school_id where test_paper_id=" +
                    rd.TestPaperId + " and exam_number=@exam_number", new DataPara("exam_number", suggestedExamNumber)).Tables[0];
            if (tpr.Rows.Count == 0) return null;
            return new MarkEntity.EntityClient.TestPaperRoster(tpr.Rows[0]);
        }

        private void btnImport_Click(object sender, EventArgs e)
        {
            CorrectionControl.correctSubmits(90);
        }

        /// <summary>
        /// The red info labels start with fixed text until getInfo overwrites it, and chkDisError
        /// starts checked.
        /// </summary>
        private void InitializeComponent()
        {
            this.label2 = new Label();
            this.edtValue = new TextBoxValue();
            this.btnSubmit = new Button();
            this.chkDisError = new CheckBox();
            this.lblUserCodeTitle = new Label();
            this.lblUserCode = new Label();
            this.lblExamTitle = new Label();
            this.lblExam = new Label();
            this.lblSeatTitle = new Label();
            this.lblSeat = new Label();
            this.lblSmart = new Label();
            this.btnImport = new Button();
            this.SuspendLayout();
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(3, 35);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(85, 17);
            this.label2.TabIndex = 2;
            this.label2.Text = "填写考号:";
            // 
            // edtValue
            // 
            this.edtValue.ItemType = 0;
            this.edtValue.Location = new System.Drawing.Point(94, 30);
            this.edtValue.Name = "edtValue";
            this.edtValue.Placeolder = null;
            this.edtValue.Size = new System.Drawing.Size(144, 27);
            this.edtValue.Sql = null;
            this.edtValue.SqlEmpty = null;
            this.edtValue.TabIndex = 3;
            this.edtValue.Value = null;
            this.edtValue.ValueBak = null;
            this.edtValue.ValueEnabled = false;
            this.edtValue.TextChanged += new EventHandler(this.edtValue_TextChanged);
            this.edtValue.KeyPress += new KeyPressEventHandler(this.edtValue_KeyPress_1);
            // 
            // btnSubmit
            // 
            this.btnSubmit.Location = new System.Drawing.Point(244, 27);
            this.btnSubmit.Name = "btnSubmit";
            this.btnSubmit.Size = new System.Drawing.Size(73, 32);
            this.btnSubmit.TabIndex = 4;
            this.btnSubmit.Text = "提交";
            this.btnSubmit.UseVisualStyleBackColor = true;
            this.btnSubmit.Click += new EventHandler(this.btnSubmit_Click);
            // 
            // chkDisError
            // 
            this.chkDisError.AutoSize = true;
            this.chkDisError.Checked = true;
            this.chkDisError.CheckState = CheckState.Checked;
            this.chkDisError.Location = new System.Drawing.Point(662, 3);
            this.chkDisError.Name = "chkDisError";
            this.chkDisError.Size = new System.Drawing.Size(163, 21);
            this.chkDisError.TabIndex = 5;
            this.chkDisError.Text = "只显示未匹配学生";
            this.chkDisError.UseVisualStyleBackColor = true;
            this.chkDisError.CheckedChanged += new EventHandler(this.chkDisError_CheckedChanged);
            // 
            // lblUserCodeTitle
            // 
            this.lblUserCodeTitle.AutoSize = true;
            this.lblUserCodeTitle.Location = new System.Drawing.Point(241, 5);
            this.lblUserCodeTitle.Name = "lblUserCodeTitle";
            this.lblUserCodeTitle.Size = new System.Drawing.Size(51, 17);
            this.lblUserCodeTitle.TabIndex = 6;
            this.lblUserCodeTitle.Text = "姓名:";
            // 
            // lblUserCode
            // 
            this.lblUserCode.AutoSize = true;
            this.lblUserCode.ForeColor = System.Drawing.Color.Red;
            this.lblUserCode.Location = new System.Drawing.Point(298, 5);
            this.lblUserCode.Name = "lblUserCode";
            this.lblUserCode.Size = new System.Drawing.Size(51, 17);
            this.lblUserCode.TabIndex = 7;
            this.lblUserCode.Text = "姓名:";
            // 
            // lblExamTitle
            // 
            this.lblExamTitle.AutoSize = true;
            this.lblExamTitle.Location = new System.Drawing.Point(355, 5);
            this.lblExamTitle.Name = "lblExamTitle";
            this.lblExamTitle.Size = new System.Drawing.Size(51, 17);
            this.lblExamTitle.TabIndex = 8;
            this.lblExamTitle.Text = "考场:";
            // 
            // lblExam
            // 
            this.lblExam.AutoSize = true;
            this.lblExam.ForeColor = System.Drawing.Color.Red;
            this.lblExam.Location = new System.Drawing.Point(412, 5);
            this.lblExam.Name = "lblExam";
            this.lblExam.Size = new System.Drawing.Size(51, 17);
            this.lblExam.TabIndex = 9;
            this.lblExam.Text = "姓名:";
            // 
            // lblSeatTitle
            // 
            this.lblSeatTitle.AutoSize = true;
            this.lblSeatTitle.Location = new System.Drawing.Point(469, 5);
            this.lblSeatTitle.Name = "lblSeatTitle";
            this.lblSeatTitle.Size = new System.Drawing.Size(68, 17);
            this.lblSeatTitle.TabIndex = 10;
            this.lblSeatTitle.Text = "座位号:";
            // 
            // lblSeat
            // 
            this.lblSeat.AutoSize = true;
            this.lblSeat.ForeColor = System.Drawing.Color.Red;
            this.lblSeat.Location = new System.Drawing.Point(543, 5);
            this.lblSeat.Name = "lblSeat";
            this.lblSeat.Size = new System.Drawing.Size(51, 17);
            this.lblSeat.TabIndex = 11;
            this.lblSeat.Text = "姓名:";
            // 
            // lblSmart
            // 
            this.lblSmart.AutoSize = true;
            this.lblSmart.ForeColor = System.Drawing.Color.Red;
            this.lblSmart.Location = new System.Drawing.Point(323, 35);
            this.lblSmart.Name = "lblSmart";
            this.lblSmart.Size = new System.Drawing.Size(76, 17);
            this.lblSmart.TabIndex = 12;
            this.lblSmart.Text = "智能推荐";
            // 
            // btnImport
            // 
            this.btnImport.Location = new System.Drawing.Point(810, 27);
            this.btnImport.Name = "btnImport";
            this.btnImport.Size = new System.Drawing.Size(157, 32);
            this.btnImport.TabIndex = 4;
            this.btnImport.Text = "新增/修改学生";
            this.btnImport.UseVisualStyleBackColor = true;
            this.btnImport.Click += new EventHandler(this.btnImport_Click);
            // 
            // CorrectionNoError
            // 
            this.Controls.Add(this.lblSmart);
            this.Controls.Add(this.lblSeat);
            this.Controls.Add(this.lblSeatTitle);
            this.Controls.Add(this.lblExam);
            this.Controls.Add(this.lblExamTitle);
            this.Controls.Add(this.lblUserCode);
            this.Controls.Add(this.lblUserCodeTitle);
            this.Controls.Add(this.chkDisError);
            this.Controls.Add(this.btnImport);
            this.Controls.Add(this.btnSubmit);
            this.Controls.Add(this.edtValue);
            this.Controls.Add(this.label2);
            this.Name = "CorrectionNoError";
            this.Controls.SetChildIndex(this.label2, 0);
            this.Controls.SetChildIndex(this.edtValue, 0);
            this.Controls.SetChildIndex(this.btnSubmit, 0);
            this.Controls.SetChildIndex(this.btnImport, 0);
            this.Controls.SetChildIndex(this.chkDisError, 0);
            this.Controls.SetChildIndex(this.lblUserCodeTitle, 0);
            this.Controls.SetChildIndex(this.lblUserCode, 0);
            this.Controls.SetChildIndex(this.lblExamTitle, 0);
            this.Controls.SetChildIndex(this.lblExam, 0);
            this.Controls.SetChildIndex(this.lblSeatTitle, 0);
            this.Controls.SetChildIndex(this.lblSeat, 0);
            this.Controls.SetChildIndex(this.lblSmart, 0);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
