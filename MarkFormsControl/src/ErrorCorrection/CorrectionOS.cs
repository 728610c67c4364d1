/*
 * Holds the correction panels for different kinds of recognition error. Each panel derives from
 * CorrectionBase, and its Init call binds it to a CorrectionControl container. Init must run
 * before SetValue or the click handlers, because they all reach the container through
 * CorrectionControl. The container passes in the current ReadData, UploadData and Paper. The
 * panels send user actions back through container calls such as correctSubmits, SaveUploadValue,
 * readCurrentPos and batch.
 */
using MarkEntity.Question;
using MarkEntity.Read;
using MarkInterface;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace MarkFormsControl.ErrorCorrection
{
    /// <summary>
    /// Wraps a single CorrectionOmr child and forwards Init, SetValue and SetPaper to it. It also
    /// keeps the "sort by title" choice in the system parameter _OmrCorrectJBT, so the choice
    /// carries over between sessions.
    /// </summary>
    class CorrectionOmrs : CorrectionBase
    {
        private CorrectionOmr omr;
        private Label label1;
        private Button btnSubmit;
        private Button btnSubmitDeal;
        private CheckBox chkSortJustByTitle;

        public CorrectionOmrs()
        {
            InitializeComponent();
        }
        public override void Init(CorrectionControl container)
        {
            base.Init(container);
            // The child is initialised and docked only when the container's tabCheckModel flag is
            // false.
            if (!container.tabCheckModel)
            {
                omr.Init(container);
                omr.Dock = DockStyle.Top;
            }

            // The stored value must be exactly "1" to check the box; any other value, including a
            // missing one, leaves it unchecked. Going from unchecked to checked raises
            // CheckedChanged, which also triggers correctSubmits.
            var value = MarkService.SysParaService.GetValue("_OmrCorrectJBT");
            chkSortJustByTitle.Checked = value == "1";
        }

        public override void SetValue(ReadData value)
        {
            base.SetValue(value);
            omr.SetValue(value);
        }
        public override void SetValue(UploadData value)
        {
            base.SetValue(value);
            omr.SetValue(value);
        }

        public override void SetPaper(MarkEntity.Papers.Paper paper)
        {
            base.SetPaper(paper);
            omr.SetPaper(paper);
        }

        private void btnSubmit_Click(object sender, EventArgs e)
        {
            CorrectionControl.correctSubmits(Correction2Submit.btnSubmit);
        }

        private void btnSubmitDeal_Click(object sender, EventArgs e)
        {
            CorrectionControl.correctSubmits(Correction2Submit.btnSubmitDeal);
        }

        /// <summary>
        /// The key is added only while the box is checked, so a missing key means the option is
        /// off. Dictionary.Add throws on a duplicate key, so the base dictionary must not already
        /// contain "sortJustByTitle".
        /// </summary>
        internal override Dictionary<string, object> getUserPara()
        {
            var userPara = base.getUserPara();
            if (chkSortJustByTitle.Checked)
            {
                userPara.Add("sortJustByTitle", true);
            }

            return userPara;
        }

        private void chkSortJustByTitle_CheckedChanged(object sender, EventArgs e)
        {
            CorrectionControl.correctSubmits(Correction2Submit.cbJustByTitle);
            // The Visible guard keeps changes made while hidden, such as the restore in Init, from
            // being written back.
            if (Visible) MarkService.SysParaService.Save("_OmrCorrectJBT", chkSortJustByTitle.Checked ? 1 : 0);
        }

        private void InitializeComponent()
        {
            this.omr = new CorrectionOmr();
            this.label1 = new Label();
            this.btnSubmit = new Button();
            this.btnSubmitDeal = new Button();
            this.chkSortJustByTitle = new CheckBox();
            this.SuspendLayout();
            // 
            // omr
            // 
            this.omr.CurrentReadData = null;
            this.omr.Font = new System.Drawing.Font("宋体", 12.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            this.omr.Location = new System.Drawing.Point(4, 75);
            this.omr.Name = "omr";
            this.omr.Size = new System.Drawing.Size(1078, 65);
            this.omr.TabIndex = 6;
            this.omr.TestPaperId = 0L;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.ForeColor = System.Drawing.Color.Red;
            this.label1.Location = new System.Drawing.Point(13, 5);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(493, 17);
            this.label1.TabIndex = 7;
            this.label1.Text = "使用方法：在对应的选项上单击切换识别结果,题号红色为多选题;选项右键表示暂时不处理本题，题号右键表示暂时不处理本张答题卡;\r\n";
            // 
            // btnSubmit
            // 
            this.btnSubmit.Location = new System.Drawing.Point(13, 33);
            this.btnSubmit.Name = "btnSubmit";
            this.btnSubmit.Size = new System.Drawing.Size(128, 32);
            this.btnSubmit.TabIndex = 8;
            this.btnSubmit.Text = "提交本页";
            this.btnSubmit.UseVisualStyleBackColor = true;
            this.btnSubmit.Click += new EventHandler(this.btnSubmit_Click);
            // 
            // btnSubmitDeal
            // 
            this.btnSubmitDeal.Location = new System.Drawing.Point(160, 33);
            this.btnSubmitDeal.Name = "btnSubmitDeal";
            this.btnSubmitDeal.Size = new System.Drawing.Size(128, 32);
            this.btnSubmitDeal.TabIndex = 8;
            this.btnSubmitDeal.Text = "提交已确认";
            this.btnSubmitDeal.UseVisualStyleBackColor = true;
            this.btnSubmitDeal.Click += new EventHandler(this.btnSubmitDeal_Click);
            // 
            // chkSortJustByTitle
            // 
            this.chkSortJustByTitle.AutoSize = true;
            this.chkSortJustByTitle.Location = new System.Drawing.Point(376, 40);
            this.chkSortJustByTitle.Name = "chkSortJustByTitle";
            this.chkSortJustByTitle.Size = new System.Drawing.Size(129, 21);
            this.chkSortJustByTitle.TabIndex = 9;
            this.chkSortJustByTitle.Text = "按题号考生排序";
            this.chkSortJustByTitle.UseVisualStyleBackColor = true;
            this.chkSortJustByTitle.CheckedChanged += new EventHandler(this.chkSortJustByTitle_CheckedChanged);
            // 
            // CorrectionOmrs
            // 
            this.Controls.Add(this.chkSortJustByTitle);
            this.Controls.Add(this.btnSubmitDeal);
            this.Controls.Add(this.btnSubmit);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.omr);
            this.Name = "CorrectionOmrs";
            this.Size = new System.Drawing.Size(1078, 183);
            this.Controls.SetChildIndex(this.omr, 0);
            this.Controls.SetChildIndex(this.label1, 0);
            this.Controls.SetChildIndex(this.btnSubmit, 0);
            this.Controls.SetChildIndex(this.btnSubmitDeal, 0);
            this.Controls.SetChildIndex(this.chkSortJustByTitle, 0);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
    /// <summary>
    /// Shows up to seven fixed checkboxes, one for each option of an AreaOmrOptions block. Editing
    /// them saves the upload value, and Enter saves and moves on to the next sheet.
    /// </summary>
    class CorrectionOptional : CorrectionBase
    {
        readonly CheckBox[] checkboxs;
        private CheckBox chk0;
        private CheckBox chk1;
        private CheckBox chk2;
        private CheckBox chk3;
        private CheckBox chk4;
        private CheckBox chk5;
        private CheckBox chk6;
        private Label lblMsg;

        public CorrectionOptional()
        {
            InitializeComponent();
            // The array order ties index i to option i in SetValue, saveValue and chkOption_Click.
            checkboxs = new[] { chk0, chk1, chk2, chk3, chk4, chk5, chk6 };
            // Places the hint label 10 pixels to the right of the inherited error-type label.
            lblMsg.Left = lblErrorType.Left + lblErrorType.Width + 10;
        }

        private void CorrectionOptional_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Enter saves the selection and moves to the next sheet.
            if (e.KeyChar == (char)Keys.Enter)
            {
                saveValue(true);
                e.Handled = true;
            }
        }
        public override void SetValue(UploadData value)
        {
            // If the value is null, the block code is unknown, or the area is not an option area,
            // the method returns and leaves the checkboxes as they were.
            if (value == null) return;
            if (!CorrectionControl.Paper.AreasObject.ContainsKey(value.BlockCode)) return;
            Area area = CorrectionControl.Paper.AreasObject[value.BlockCode];
            if (!(area is AreaOmrOptions)) return;
            AreaOmr aomr = (area as AreaOmrOptions).AreaOmr;
            // OptionString, OptionValue and the checkbox array are read in parallel by index. A
            // box is checked when its option's mask shares a bit with BlockValue[0]; for example,
            // a mask of 4 against a value of 6 gives 6 & 4 = 4, so the box is checked.
            for (byte i = 0; i < aomr.OptionString.Length; i++)
            {
                // The "&" before the letter makes it an access key, so index 0 gets Alt+A and
                // index 2 gets Alt+C.
                checkboxs[i].Text = aomr.OptionString[i] + "(&" + (char)('A' + i) + ")";
                checkboxs[i].Tag = aomr.OptionString[i];
                checkboxs[i].Visible = true;
                checkboxs[i].Checked = (value.BlockValue[0] & aomr.OptionValue[i]) > 0;
                if (i > 0)
                {
                    // Boxes are AutoSize, so each one is placed after the actual width of the box
                    // before it, plus a 10-pixel gap.
                    checkboxs[i].Left = checkboxs[i - 1].Left + checkboxs[i - 1].Width + 10;
                }
            }
            // Boxes beyond this block's option count are hidden, so saveValue ignores them.
            for (byte i = (byte)aomr.OptionValue.Length; i < checkboxs.Length; i++)
            {
                checkboxs[i].Visible = false;
            }
            // Gives focus to the panel so that its KeyPress handler receives Enter.
            Focus();
        }

        /// <summary>
        /// Builds the new value by joining the Tag strings of the visible, checked boxes in index
        /// order, which gives an empty string when none are checked. SaveUploadValue returns a
        /// message, and any non-null message is shown.
        /// </summary>
        private void saveValue(bool gotoNext)
        {
            var newValue = new System.Text.StringBuilder();
            for (var i = 0; i < checkboxs.Length; i++)
            {
                if (checkboxs[i].Visible && checkboxs[i].Checked)
                {
                    newValue.Append(checkboxs[i].Tag);
                }
            }
            string msg = SaveUploadValue(newValue.ToString(), gotoNext);
            if (msg != null)
            {
                CorrectionControl.MsgBox(msg);
            }
        }

        private void chkOption_Click(object sender, EventArgs e)
        {
            if (!CorrectionControl.Paper.AreasObject.ContainsKey(currentUploadData.BlockCode)) return;
            Area area = CorrectionControl.Paper.AreasObject[currentUploadData.BlockCode];
            if (!(area is AreaOmrOptions)) return;
            AreaOmr aomr = (area as AreaOmrOptions).AreaOmr;
            // When the block's first option allows only one choice and Ctrl is not held, checking
            // one box clears all the others. Unchecking a box clears only that box. The value is
            // then saved without moving on to the next sheet.
            if (aomr.Options[0].MaxOptionCount == 1 && (Control.ModifierKeys & Keys.Control) != Keys.Control)
            {
                var chk = sender as CheckBox;
                if (chk != null && chk.Checked)
                {
                    for (var i = 0; i < aomr.OptionString.Length; i++)
                    {
                        if (sender != checkboxs[i])
                        {
                            checkboxs[i].Checked = false;
                        }
                    }
                }
            }
            saveValue(false);
        }

        private void InitializeComponent()
        {
            this.chk0 = new CheckBox();
            this.chk1 = new CheckBox();
            this.chk2 = new CheckBox();
            this.chk3 = new CheckBox();
            this.chk4 = new CheckBox();
            this.chk5 = new CheckBox();
            this.chk6 = new CheckBox();
            this.lblMsg = new Label();
            this.SuspendLayout();
            // 
            // chk0
            // 
            this.chk0.AutoSize = true;
            this.chk0.Location = new System.Drawing.Point(8, 34);
            this.chk0.Name = "chk0";
            this.chk0.Size = new System.Drawing.Size(98, 21);
            this.chk0.TabIndex = 5;
            this.chk0.Text = "11题 (&A)";
            this.chk0.UseVisualStyleBackColor = true;
            this.chk0.Click += new EventHandler(this.chkOption_Click);
            this.chk0.KeyPress += new KeyPressEventHandler(this.CorrectionOptional_KeyPress);
            // 
            // chk1
            // 
            this.chk1.AutoSize = true;
            this.chk1.Location = new System.Drawing.Point(120, 34);
            this.chk1.Name = "chk1";
            this.chk1.Size = new System.Drawing.Size(98, 21);
            this.chk1.TabIndex = 6;
            this.chk1.Text = "12题 (&B)";
            this.chk1.UseVisualStyleBackColor = true;
            this.chk1.Click += new EventHandler(this.chkOption_Click);
            this.chk1.KeyPress += new KeyPressEventHandler(this.CorrectionOptional_KeyPress);
            // 
            // chk2
            // 
            this.chk2.AutoSize = true;
            this.chk2.Location = new System.Drawing.Point(235, 34);
            this.chk2.Name = "chk2";
            this.chk2.Size = new System.Drawing.Size(98, 21);
            this.chk2.TabIndex = 7;
            this.chk2.Text = "13题 (&C)";
            this.chk2.UseVisualStyleBackColor = true;
            this.chk2.Click += new EventHandler(this.chkOption_Click);
            this.chk2.KeyPress += new KeyPressEventHandler(this.CorrectionOptional_KeyPress);
            // 
            // chk3
            // 
            this.chk3.AutoSize = true;
            this.chk3.Location = new System.Drawing.Point(339, 34);
            this.chk3.Name = "chk3";
            this.chk3.Size = new System.Drawing.Size(98, 21);
            this.chk3.TabIndex = 8;
            this.chk3.Text = "13题 (&C)";
            this.chk3.UseVisualStyleBackColor = true;
            this.chk3.Click += new EventHandler(this.chkOption_Click);
            this.chk3.KeyPress += new KeyPressEventHandler(this.CorrectionOptional_KeyPress);
            // 
            // chk4
            // 
            this.chk4.AutoSize = true;
            this.chk4.Location = new System.Drawing.Point(443, 34);
            this.chk4.Name = "chk4";
            this.chk4.Size = new System.Drawing.Size(98, 21);
            this.chk4.TabIndex = 9;
            this.chk4.Text = "13题 (&C)";
            this.chk4.UseVisualStyleBackColor = true;
            this.chk4.Click += new EventHandler(this.chkOption_Click);
            this.chk4.KeyPress += new KeyPressEventHandler(this.CorrectionOptional_KeyPress);
            // 
            // chk5
            // 
            this.chk5.AutoSize = true;
            this.chk5.Location = new System.Drawing.Point(547, 34);
            this.chk5.Name = "chk5";
            this.chk5.Size = new System.Drawing.Size(98, 21);
            this.chk5.TabIndex = 10;
            this.chk5.Text = "13题 (&C)";
            this.chk5.UseVisualStyleBackColor = true;
            this.chk5.Click += new EventHandler(this.chkOption_Click);
            this.chk5.KeyPress += new KeyPressEventHandler(this.CorrectionOptional_KeyPress);
            // 
            // chk6
            // 
            this.chk6.AutoSize = true;
            this.chk6.Location = new System.Drawing.Point(651, 34);
            this.chk6.Name = "chk6";
            this.chk6.Size = new System.Drawing.Size(98, 21);
            this.chk6.TabIndex = 11;
            this.chk6.Text = "13题 (&C)";
            this.chk6.UseVisualStyleBackColor = true;
            this.chk6.Click += new EventHandler(this.chkOption_Click);
            this.chk6.KeyPress += new KeyPressEventHandler(this.CorrectionOptional_KeyPress);
            // 
            // lblMsg
            // 
            this.lblMsg.AutoSize = true;
            this.lblMsg.Location = new System.Drawing.Point(197, 5);
            this.lblMsg.Name = "lblMsg";
            this.lblMsg.Size = new System.Drawing.Size(146, 17);
            this.lblMsg.TabIndex = 12;
            this.lblMsg.Text = "按住Ctrl可以多选";
            // 
            // CorrectionOptional
            // 
            this.Controls.Add(this.lblMsg);
            this.Controls.Add(this.chk6);
            this.Controls.Add(this.chk5);
            this.Controls.Add(this.chk4);
            this.Controls.Add(this.chk3);
            this.Controls.Add(this.chk2);
            this.Controls.Add(this.chk1);
            this.Controls.Add(this.chk0);
            this.Name = "CorrectionOptional";
            this.KeyPress += new KeyPressEventHandler(this.CorrectionOptional_KeyPress);
            this.Controls.SetChildIndex(this.chk0, 0);
            this.Controls.SetChildIndex(this.chk1, 0);
            this.Controls.SetChildIndex(this.chk2, 0);
            this.Controls.SetChildIndex(this.chk3, 0);
            this.Controls.SetChildIndex(this.chk4, 0);
            this.Controls.SetChildIndex(this.chk5, 0);
            this.Controls.SetChildIndex(this.chk6, 0);
            this.Controls.SetChildIndex(this.lblMsg, 0);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }

    /// <summary>
    /// Offers a link that asks the container to run recognition again.
    /// </summary>
    class CorrectionOther : CorrectionBase
    {
        private System.Windows.Forms.LinkLabel lnkReadStart;

        public CorrectionOther()
        {
            InitializeComponent();
        }
        public override void Init(CorrectionControl container)
        {
            base.Init(container);
            // The handler is attached here because the container is only available after
            // base.Init.
            lnkReadStart.Click += CorrectionControl.btnReadStart_Click;
        }

        private void InitializeComponent()
        {
            this.lnkReadStart = new LinkLabel();
            this.SuspendLayout();
            // 
            // lnkReadStart
            // 
            this.lnkReadStart.Location = new System.Drawing.Point(3, 35);
            this.lnkReadStart.Name = "lnkReadStart";
            this.lnkReadStart.Size = new System.Drawing.Size(917, 23);
            this.lnkReadStart.TabIndex = 1;
            this.lnkReadStart.TabStop = true;
            this.lnkReadStart.Text = "出现本错误如果您能看到完整图像，请单击这里再次识别；还是无法识别请请重新扫描解决\r\n";
            // 
            // CorrectionOther
            // 
            this.Controls.Add(this.lnkReadStart);
            this.Name = "CorrectionOther";
            this.Controls.SetChildIndex(this.lnkReadStart, 0);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }

    /// <summary>
    /// Adds a school-assignment button to the CorrectionNoError panel and wires its click handler
    /// in the constructor.
    /// </summary>
    class CorrectionSchoolError : CorrectionNoError
    {
        private Button btnSchoolByCode;

        public CorrectionSchoolError()
        {
            InitializeComponent();
            btnSchoolByCode.Click += btnSchoolByCode_Click;
        }

        private void InitializeComponent()
        {
            this.btnSchoolByCode = new Button();
            this.SuspendLayout();
            // 
            // btnSchoolByCode
            // 
            this.btnSchoolByCode.AutoSize = true;
            this.btnSchoolByCode.Location = new System.Drawing.Point(696, 27);
            this.btnSchoolByCode.Name = "btnSchoolByCode";
            this.btnSchoolByCode.Size = new System.Drawing.Size(192, 32);
            this.btnSchoolByCode.TabIndex = 13;
            this.btnSchoolByCode.Text = "按考号自动归属学校";
            this.btnSchoolByCode.UseVisualStyleBackColor = true;
            // 
            // CorrectionSchoolError
            // 
            this.Controls.Add(this.btnSchoolByCode);
            this.Name = "CorrectionSchoolError";
            this.Controls.SetChildIndex(this.btnSchoolByCode, 0);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }

    /// <summary>
    /// Offers image-level actions; the "manual read" button asks the container to read the current
    /// position again.
    /// </summary>
    class CorrectionSizeError : CorrectionBase
    {
        private Button btnRemoveError;
        private Button btnDelete;
        private Button btnRead;

        public CorrectionSizeError()
        {
            InitializeComponent();
            btnDelete.Click += btnDelete_Click;
        }

        private void btnRead_Click(object sender, EventArgs e)
        {
            CorrectionControl.readCurrentPos();
        }

        private void InitializeComponent()
        {
            this.btnRemoveError = new Button();
            this.btnDelete = new Button();
            this.btnRead = new Button();
            this.SuspendLayout();
            // 
            // btnRemoveError
            // 
            this.btnRemoveError.Image = Resource.ExamOk;
            this.btnRemoveError.Location = new System.Drawing.Point(9, 25);
            this.btnRemoveError.Name = "btnRemoveError";
            this.btnRemoveError.Size = new System.Drawing.Size(150, 32);
            this.btnRemoveError.TabIndex = 21;
            this.btnRemoveError.Text = "图片正确(&A)";
            this.btnRemoveError.TextImageRelation = TextImageRelation.ImageBeforeText;
            this.btnRemoveError.UseVisualStyleBackColor = true;
            this.btnRemoveError.Click += new EventHandler(this.btnRemoveImageError_Click);
            // 
            // btnDelete
            // 
            this.btnDelete.Image = Resource.ExamNo1;
            this.btnDelete.Location = new System.Drawing.Point(574, 25);
            this.btnDelete.Name = "btnDelete";
            this.btnDelete.Size = new System.Drawing.Size(195, 32);
            this.btnDelete.TabIndex = 22;
            this.btnDelete.Text = "删除当前答题卡(&D)";
            this.btnDelete.TextImageRelation = TextImageRelation.ImageBeforeText;
            this.btnDelete.UseVisualStyleBackColor = true;
            // 
            // btnRead
            // 
            this.btnRead.Image = Resource.ExamOk;
            this.btnRead.Location = new System.Drawing.Point(193, 25);
            this.btnRead.Name = "btnRead";
            this.btnRead.Size = new System.Drawing.Size(150, 32);
            this.btnRead.TabIndex = 21;
            this.btnRead.Text = "手动识别";
            this.btnRead.TextImageRelation = TextImageRelation.ImageBeforeText;
            this.btnRead.UseVisualStyleBackColor = true;
            this.btnRead.Click += new EventHandler(this.btnRead_Click);
            // 
            // CorrectionSizeError
            // 
            this.Controls.Add(this.btnRead);
            this.Controls.Add(this.btnRemoveError);
            this.Controls.Add(this.btnDelete);
            this.Name = "CorrectionSizeError";
            this.Controls.SetChildIndex(this.btnDelete, 0);
            this.Controls.SetChildIndex(this.btnRemoveError, 0);
            this.Controls.SetChildIndex(this.btnRead, 0);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }

    /// <summary>
    /// Shows one button for each sheet in the container's currentSheets. A button is labelled with
    /// the sheet's test paper title and tagged with its id, and the current subject is shown in
    /// red. Clicking a button moves the data in the batch to that subject.
    /// </summary>
    class CorrectionSubjectError : CorrectionBase
    {
        private Label label1;

        readonly List<Button> buttons = new List<Button>();

        public CorrectionSubjectError()
        {
            InitializeComponent();
        }

        public override void SetValue(UploadData value)
        {
            var sheets = CorrectionControl.currentSheets;
            // Buttons are only ever added and are reused on later calls; one is created per sheet
            // not yet covered, and those past the current sheets are hidden.
            for (int i = buttons.Count; i < sheets.Count; i++)
            {
                Button button = new Button();
                button.UseVisualStyleBackColor = true;
                button.AutoSize = true;
                button.Size = new System.Drawing.Size(100, 32);
                button.Click += btn_Click;
                Controls.Add(button);
                buttons.Add(button);
            }

            // Layout starts 1 pixel to the right of the label, and each visible button then moves
            // the position on by its width plus 10.
            int left = label1.Left + label1.Width + 1;
            for (int i = 0; i < buttons.Count; i++)
            {
                Button button = buttons[i];
                button.Visible = i < sheets.Count;
                if (i >= sheets.Count)
                {
                    continue;
                }
                button.Location = new System.Drawing.Point(left, 27);
                button.Text = sheets[i].TestPaperTitle;
                button.Tag = sheets[i].TestPaperId;
                button.ForeColor = sheets[i].TestPaperId == CorrectionControl.testPaperId ? System.Drawing.Color.Red : System.Drawing.Color.Black;
                left += button.Width + 10;
            }
            Focus();
        }

        protected void btn_Click(object sender, EventArgs e)
        {
            var btn = sender as Button;
            // The Tag holds the TestPaperId that SetValue assigned to this button.
            long targetTestPaperId = Convert.ToInt64(btn.Tag);

            var rr = MarkService.Constants.Projects.getDefaultPaperByTestPaperId(targetTestPaperId);
            // If the target paper cannot be looked up, nothing changes.
            if (rr.isError()) return;

            // All records in the batch share one transaction. The finally block commits it and
            // pairs FinishLoad with StartLoad even if the batch throws.
            var tran = MarkService.Constants.DataHelper.Transaction;
            try
            {
                CorrectionControl.datas.StartLoad();
                CorrectionControl.batch("转到\"" + btn.Text + "\"科目", (ReadData rd) =>
                {
                    // ChangeSubject reports whether the subject actually changed. One message code
                    // is removed and the errors are rechecked against the target paper. Only
                    // changed records are saved, and readDataChange receives 2 for a changed
                    // record and 3 for an unchanged one.
                    var changed = rd.ChangeSubject(targetTestPaperId, rr.Data.sheetBlock.SheetBlockId);
                    rd.ReadMessage.Remove(131073u);
                    rd.CheckErrorObject(rr.Data.paper);
                    if (changed)
                    {
                        MarkService.DBHelper.SaveReadData(tran, CorrectionControl.datas, rd);
                    }
                    CorrectionControl.readDataChange(tran, rd, changed ? 2 : 3);
                    return true;
                });
                CorrectionControl.batchFinish();
            }
            finally
            {
                tran.Commit();
                CorrectionControl.datas.FinishLoad();
            }
            // The grid is repainted only after loading has finished and the transaction has been
            // committed.
            CorrectionControl.grid.Invalidate();
        }

        private void InitializeComponent()
        {
            this.label1 = new Label();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(13, 38);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(195, 17);
            this.label1.TabIndex = 20;
            this.label1.Text = "该答题卡正确的科目为：";
            // 
            // CorrectionSubjectError
            // 
            this.Controls.Add(this.label1);
            this.Name = "CorrectionSubjectError";
            this.Controls.SetChildIndex(this.label1, 0);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
