/*
 * Base user control for the error-correction editors. It holds the current UploadData and
 * ReadData, shows the block caption and error text, and sends edited values through
 * UploadData.SetBlockString and then the owning CorrectionControl's SaveReadData. Init must run
 * first, because every save, message and batch path dereferences the container. SetPaper must run
 * before CurrentUploadData is assigned or an exam number is saved. currentErrorType is shared
 * state: the CurrentUploadData setter and SetError write it, and the batch "set correct" handlers
 * read it to decide which error bits to clear. Batch handlers run a per-record callback inside one
 * DataHelper transaction, commit and then call batchFinish, or roll back when an exception
 * escapes.
 */
using ImageEngine.Function;
using MarkBase;
using MarkBase.Entity;
using MarkEntity.Constant;
using MarkEntity.Enums;
using MarkEntity.Keys;
using MarkEntity.Papers;
using MarkEntity.Read;
using MarkFunction;
using MarkService;
using static MarkService.Constants;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace MarkFormsControl.ErrorCorrection
{
    public partial class CorrectionBase : UserControl
    {
        /// <summary>
        /// 置顶Container
        /// </summary>
        internal CorrectionControl CorrectionControl;
        /// <summary>
        /// 当前错误类型
        /// </summary>
        protected int currentErrorType = 0;

        /// <summary>
        /// 控件默认高度
        /// </summary>
        internal int controlHeight = 70;

        /// <summary>
        /// 试卷
        /// </summary>
        Paper paper;

        /// <summary>
        /// 当前UploadData
        /// </summary>
        internal UploadData currentUploadData;

        /// <summary>
        /// 当前ReadData
        /// </summary>
        internal ReadData currentReadData;

        /// <summary>
        /// 试卷ID
        /// </summary>
        protected long testPaperId;

        /// <summary>
        /// 图片检测类错误
        /// </summary>
        private const uint imageErrors = 1792u;

        /// <summary>
        /// 考号格式化
        /// </summary>
        protected ExamNumberFormater examNumberFormater = new ExamNumberFormater();
        /// <summary>
        /// 构造函数
        /// </summary>
        protected CorrectionBase()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 初始化、加载试卷配置信息
        /// 重写函数后，需要传入CorrectionControl对象container 
        /// </summary>
        /// <param name="container"></param>
        public virtual void Init(CorrectionControl container)
        {
            // Stores the container, hides the control and docks it to fill the container, brought
            // to the front. The container shows it when needed.
            CorrectionControl = container;
            this.Visible = false;
            this.BringToFront();
            this.Dock = DockStyle.Fill;
        }

        public virtual void SetPaper(Paper paper)
        {
            // The paper kept here is the one used by the CurrentUploadData setter and the
            // exam-number save. The other save overloads use CorrectionControl.Paper instead.
            this.paper = paper;
        }

        /// <summary>
        /// 设置文本输入框的Sql语句
        /// </summary>
        protected void SetSql(TextBoxValue edtValue, bool justShowError)
        {
            // sqlPy collects optional OR clauses for each input-code flag set in CharacterCoding.
            // A flag counts as set only when all of its bits are present in the mask.
            string sqlPy = "";
            if ((Global.ParaSys.CharacterCoding & (uint)MathExpCharType.汉字拼音) == (uint)MathExpCharType.汉字拼音)
            {
                // The doubled braces in the interpolated string leave a literal {value} token in
                // the SQL text.
                sqlPy += $" or el.spellcode like '{{value}}%' ";
            }
            if ((Global.ParaSys.CharacterCoding & (uint)MathExpCharType.五笔拼音) == (uint)MathExpCharType.五笔拼音)
            {
                sqlPy += $" or el.WbCode like '{{value}}%'";
            }
            if (justShowError)
            {
                // The query chosen depends on the test paper's default paper layout. When
                // justShowError is set, the query lists only roster students who have no sheet
                // yet.
                var rr = Projects.getDefaultPaperByTestPaperId(testPaperId);
                // When the lookup fails, or Count equals PerReadCount, the filter uses the
                // per-page table. Otherwise it matches the sheet view on a combined pages bitmask.
                if (rr.isError() || rr.Data.paper.Count == rr.Data.paper.PerReadCount)
                {
                    edtValue.Sql = $"SELECT student_title,exam_number,school_title from (select el.student_title,el.exam_number, s.school_title,e.user_sheet_pages_id FROM mk_test_paper_roster AS el left join mk_user_sheet_pages e on el.test_paper_id=e.test_paper_id and el.exam_number=e.exam_number left JOIN bc_school AS s ON el.school_id = s.school_id where  el.test_paper_id={testPaperId.ToString()} and (el.exam_number like '{{value}}%' or el.student_title like '%{{value}}%' {sqlPy} )) as t where user_sheet_pages_id is null  LIMIT 50";
                }
                else
                {
                    // pages sets bit i for each read that starts at page i. Example: Count 4 and
                    // PerReadCount 2 give i = 0 and then 2, so pages = 1 + 4 = 5.
                    int pages = 0;
                    int i = 0;
                    while (i < rr.Data.paper.Count)
                    {
                        pages += 1 << i;
                        i += rr.Data.paper.PerReadCount;
                    }
                    edtValue.Sql = $"SELECT student_title,exam_number,school_title from (select el.student_title,el.exam_number, s.school_title,e.user_sheet_pages_id FROM mk_test_paper_roster AS el left join v_mk_user_sheet e on el.test_paper_id=e.test_paper_id and el.exam_number=e.exam_number and e.pages={pages.ToString()} left JOIN bc_school AS s ON el.school_id = s.school_id where  el.test_paper_id={testPaperId.ToString()} and (el.exam_number like '{{value}}%' or el.student_title like '%{{value}}%' {sqlPy} )) as t where user_sheet_pages_id is null  LIMIT 50";
                }
            }
            else
            {
                // Without justShowError, every roster entry of the paper that matches by
                // exam-number prefix, name substring or spell code is listed, whether or not it
                // already has a sheet.
                edtValue.Sql = $"SELECT el.student_title,exam_number,s.school_title FROM mk_test_paper_roster AS el  left JOIN bc_school AS s ON el.school_id = s.school_id where el.test_paper_id = {testPaperId.ToString()} and (el.exam_number like '{{value}}%' or el.student_title like '%{{value}}%'  or el.spellcode like '{{value}}%' {sqlPy}) LIMIT 50";
            }

            // SqlEmpty takes no {value} token. It lists up to 50 roster entries of the paper that
            // have no matching mk_user_sheet row.
            edtValue.SqlEmpty =
                $"SELECT student_title,exam_number,school_title from (select el.student_title,el.exam_number, s.school_title,e.student_id FROM mk_test_paper_roster AS el left join mk_user_sheet e on el.test_paper_id=e.test_paper_id and el.exam_number=e.exam_number left JOIN bc_school AS s ON el.school_id = s.school_id where  el.test_paper_id={testPaperId.ToString()} ) as t where student_id is null  LIMIT 50";
        }

        /// <summary>
        /// 试卷ID
        /// </summary>
        public virtual long TestPaperId
        {
            get { return testPaperId; }
            set { testPaperId = value; }
        }

        /// <summary>
        /// 当前ReadData
        /// </summary>
        public ReadData CurrentReadData { get => currentReadData; set => currentReadData = value; }

        /// <summary>
        /// 当前UploadDate
        /// </summary>
        internal UploadData CurrentUploadData
        {
            get { return currentUploadData; }
            set
            {
                // Assigning null stores null and returns early, so both labels keep their previous
                // text.
                currentUploadData = value;
                if (value == null)
                    return;
                // paper.GetOmrTitle needs SetPaper to have run first. The error label is then
                // placed just right of the caption, whose width changes with its text.
                lblOrField.Text = paper.GetOmrTitle(currentUploadData.BlockCode);
                lblErrorType.Left = lblOrField.Left + this.lblOrField.Width;
                // An error number that overlaps DealAllType is shown and also remembered as
                // currentErrorType for the batch handlers.
                if ((currentUploadData.readErrorNumber & MarkEntity.Constant.Global.RunPara.DealAllType) != 0)
                {
                    lblErrorType.Text = ReadErrorType.Strings[currentUploadData.readErrorNumber];
                    currentErrorType = currentUploadData.readErrorNumber;
                }
                else if (currentUploadData.blockValueType == RectValueType.Exam_number)
                {
                    // For an exam-number block with no such error, the previously remembered error
                    // stays shown while the record's ReadState still carries it. Otherwise the
                    // error label is cleared.
                    if (currentErrorType != 0 && (currentUploadData.ReadData.ReadState & currentErrorType) > 0)
                    {
                        lblErrorType.Text = ReadErrorType.Strings[currentErrorType];
                    }
                    else
                        lblErrorType.Text = "";
                }
                else
                    lblErrorType.Text = "";
            }
        }

        /// <summary>
        /// 获取错误信息
        /// </summary>
        /// <param name="error"></param>
        /// <returns></returns>
        internal virtual string getErrorMessage(int error)
        {
            // The record's own message for this error code is preferred, because it can be more
            // specific. The generic text from ReadErrorType.Strings is the fallback.
            if (currentReadData != null && currentReadData.ReadMessage.MessageDic.ContainsKey(error))
                return currentReadData.ReadMessage.MessageDic[error];
            return ReadErrorType.Strings[error];
        }

        /// <summary>
        /// 设置当前错误类型
        /// </summary>
        /// <param name="error"></param>
        public void SetError(int error)
        {
            // The caption switches back to the error-type prompt, and the error label is placed
            // just after it, as in the CurrentUploadData setter.
            lblOrField.Text = "错误类型:";
            lblErrorType.Left = lblOrField.Left + this.lblOrField.Width;
            lblErrorType.Text = getErrorMessage(error);
            if (currentErrorType != error)
                currentErrorType = error;
        }

        /// <summary>
        /// 设置修改的内容
        /// </summary>
        /// <param name="value"></param>
        public virtual void SetValue(UploadData value)
        {
            // The base implementation only takes focus. Subclasses fill their input controls
            // before or after calling it.
            this.Focus();
        }

        /// <summary>
        /// 设置修改的内容
        /// </summary>
        /// <param name="value"></param>
        public virtual void SetValue(ReadData value)
        {
            this.Focus();
        }

        /// <summary>
        /// 保存修改内容
        /// </summary>
        /// <param name="value"></param>
        protected string SaveUploadValue(string value)
        {
            // Passes gotoNext = true, and the call is virtual, so subclasses that override the
            // two-argument form also receive submit and Enter saves.
            return SaveUploadValue(value, true);
        }

        /// <summary>
        /// 保存考号的修改项
        /// </summary>
        /// <param name="rd"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        protected string SaveUploadValue(ReadData rd, string value)
        {
            // Returns null on success, or an error message otherwise. A null rd falls back to the
            // ReadData of the current UploadData.
            if (currentUploadData == null)
                return "没有要保存的题目";//不可能到这里，但还是要排除

            if (rd == null)
                rd = currentUploadData.ReadData;
            if (rd == null)
            {
                return "没有要保存的答题卡";//此种情况也不可能发生，以免万一空判断下，反正错误也未处理的那些歧议异常
            }

            string rt = null;
            //因为考号的存在形式天生就是可变的，为什么强制条码形式？因为各种问题，同时支持两种修改方式
            if (currentUploadData.blockValueType == RectValueType.Exam_number)
            {
                // val starts as the typed value. It is replaced by the formatted form only when
                // the first check fails with a code other than success, missing exam number or
                // unmatched student.
                var val = value;

                var act = new ReadDataSaveAction().ExamNumber(val);

                // The first check uses the value exactly as typed. A missing exam number and an
                // unmatched student are accepted here and handled further down.
                var exam = DBHelper.ReadDataCheckUser(null, rd, act);

                //如果不存在学生
                if (exam.Code != 0 && exam.Code != ReadErrorType.考号不存在 && exam.Code != ReadErrorType.未匹配学生)
                {
                    // A retry with the configured ExamNumberFormat is made only when a format is
                    // set. If the retry fails with another code too, or no format is set, the
                    // message is stored on rd.ReadMessage and returned without saving.
                    if (!string.IsNullOrEmpty(Global.ParaSys.ExamNumberFormat))
                    {
                        val = examNumberFormater.FormatUserCode(value, Global.ParaSys.ExamNumberFormat);
                        act = new ReadDataSaveAction().ExamNumber(val);
                        exam = DBHelper.ReadDataCheckUser(null, rd, act);
                        if (exam.Code != 0 && exam.Code != ReadErrorType.考号不存在 && exam.Code != ReadErrorType.未匹配学生)
                        {
                            rd.ReadMessage.Add(exam.Code, exam.Message);
                            return exam.Message;
                        }

                    }
                    else
                    {
                        rd.ReadMessage.Add(exam.Code, exam.Message);
                        return exam.Message;
                    }
                }
                // The accepted exam number, possibly formatted, goes onto the ReadData, and the
                // record is flagged as having a read exam number.
                rd.SetExamNumber(val);
                rd.ReadedExamNumber = true;
                // SetBlockString receives the raw typed value. When formatting changed it, the
                // block string is then overwritten with the formatted number.
                rt = currentUploadData.SetBlockString(value, paper);

                if (val != value)
                {
                    //由于自动格式化，导致超范围报错，再重新Set回来
                    currentUploadData.BlockString = val;
                }
                // If setting the block fails, the method returns before saving. The exam-check
                // error is recorded on rd only in this case.
                if (rt != null)
                {
                    if (exam.isError())
                    {
                        rd.ReadMessage.Add(exam.Code, exam.Message);
                    }
                    return rt;
                }
                else if (exam.Code == ReadErrorType.未匹配学生)//新条码模式下，有可能考号是正确的，却不是自己的卡
                {
                    // An unmatched student means the exam number exists but belongs elsewhere, so
                    // the school id is derived from the exam number.
                    rd.SchoolId = ExamNumberHelper.getSchoolIdByExamNumer(rd.TestPaperId, val);
                }

                // The save goes through the container. A non-null result is its error and ends the
                // method before the grid refresh.
                rt = CorrectionControl.SaveReadData(currentUploadData.ReadData);//保存读卡数据
                if (rt != null)
                    return rt;

                // Repaints the grid so anything tied to the new exam number is redrawn.
                CorrectionControl.grid.Invalidate(); //刷新可能的头像
            }
            else
            {
                // Other block types go straight through SetBlockString and the container save, and
                // stop at the first error message.
                rt = currentUploadData.SetBlockString(value, paper);
                if (rt != null)
                    return rt;
                rt = CorrectionControl.SaveReadData(currentUploadData.ReadData);//保存读卡数据
                if (rt != null)
                    return rt;
            }
            return null;
        }

        /// <summary>
        /// 保存修改内容 返回错误信息 参数为int
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        protected string SaveUploadValue(int value)
        {
            if (currentUploadData != null)
            {
                // Integer values are validated against CorrectionControl.Paper. Unlike the string
                // overload, isUpload is not reset here and SaveReadData is called without
                // gotoNext.
                string rt = currentUploadData.SetBlockString(value, CorrectionControl.Paper);
                if (rt == null)
                    rt = CorrectionControl.SaveReadData(currentUploadData.ReadData);
                if (rt != null)
                {
                    // Any error from the set or the save is shown in a message box and also
                    // returned to the caller.
                    CorrectionControl.MsgBox(rt);
                    return rt;
                }
                return null;
            }
            return "没有需要设置的元素";
        }

        /// <summary>
        /// 保存修改内容 返回错误信息
        /// gotoNext，是否允许列跳转到设置不通过的位置，
        /// 非常抱歉这样的写，不然要传一堆东西，比较码农，写着难受的东西，不必留情
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        protected virtual string SaveUploadValue(string value, bool gotoNext)
        {
            if (currentUploadData != null)
            {
                // Clearing isUpload marks the record as changed so that it gets written back. This
                // happens even if the later set or save fails.
                this.currentUploadData.ReadData.isUpload = false;//只要修改过数据，就应该回写

                string rt = currentUploadData.SetBlockString(value, CorrectionControl.Paper);
                // The save runs only when SetBlockString accepted the value. gotoNext is forwarded
                // so the container can decide whether to jump to the failing position.
                if (rt == null)
                    rt = CorrectionControl.SaveReadData(currentUploadData.ReadData, gotoNext);
                if (rt != null)
                {
                    CorrectionControl.MsgBox(rt);
                    return rt;
                }
                return null;
            }
            return "没有需要设置的元素";
        }

        /// <summary>
        /// 回车设置为当前值
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        internal void edtValue_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Enter saves the sender's text through the single-argument overload. Any TextBoxBase
            // can share this handler.
            if (e.KeyChar == (char)Keys.Enter)
            {
                SaveUploadValue(((TextBoxBase)sender).Text);
                // Marking the key as handled stops the text box from processing the Enter
                // character itself.
                e.Handled = true;
            }
        }

        /// <summary>
        /// 移除选择的数据的错误状态
        /// 仅移除当前科目
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        internal void btnRemoveError_Click(object sender, EventArgs e)
        {
            // If the default paper cannot be loaded, the handler returns without any message.
            var rr = Projects.getDefaultPaperByTestPaperId(testPaperId);
            if (rr.isError())
                return;

            // One transaction covers every record the batch visits, so a failure rolls back all of
            // them together.
            Transaction tran = DataHelper.Transaction;
            // StartLoad and FinishLoad bracket the batch. FinishLoad sits in finally, so it runs
            // after a failure too.
            CorrectionControl.datas.StartLoad();
            try
            {
                // The callback returns true for every record, including the ones it skips.
                CorrectionControl.batch("设为正确",
                    (rd) =>
                    {
                        //没有这个错误，跳过
                        if ((rd.ReadMessage.ReadState & currentErrorType) == 0)
                            return true;

                        // Only the bit of the current error type is removed, so other errors on
                        // the record stay.
                        rd.ReadMessage.Remove((uint)currentErrorType);
                        // The record is marked for write-back and saved inside the shared
                        // transaction with the loaded paper.
                        rd.isUpload = false;
                        CorrectionControl.SaveReadData(tran, rd, rr.Data.paper);

                        return true;
                    }
                );

                // batchFinish runs only after a successful commit. On an exception the changes are
                // rolled back and the message is shown.
                tran.Commit();
                CorrectionControl.batchFinish();

            }
            catch (Exception ex)
            {
                tran.Rollback();
                CorrectionControl.MsgBox(ex.Message);
            }
            finally
            {
                CorrectionControl.datas.FinishLoad();

            }
            // The grid is invalidated after both success and failure.
            CorrectionControl.grid.Invalidate();
        }
        /// <summary>
        /// 纠错时忽略选定的错误
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        internal void btnRemoveImageError_Click(object sender, EventArgs e)
        {
            // Same pattern as btnRemoveError_Click, but no paper lookup is made and every visited
            // record is processed, not only those that have the error.
            Transaction tran = DataHelper.Transaction;
            try
            {
                CorrectionControl.datas.StartLoad();
                CorrectionControl.batch("图片设为正确",
                    (rd) =>
                    {
                        // Only the bits that currentErrorType shares with the imageErrors mask are
                        // removed.
                        rd.ReadMessage.Remove(imageErrors & (uint)currentErrorType);
                        // The folding flag is reset before readDataChange refreshes and stores the
                        // record within the transaction.
                        rd.ReadedFolding = false;
                        CorrectionControl.readDataChange(tran, rd, EntityHandler.HandlerRefresh);
                        return true;
                    }
                );
                tran.Commit();
                CorrectionControl.batchFinish();
            }
            catch (Exception ex)
            {
                tran.Rollback();
                // Failures are only logged here, without a message box.
                LogHelper.WriteError("批量处理图片错误失败", ex);
            }
            // The catch does not rethrow, so FinishLoad is reached after both a commit and a
            // rollback.
            CorrectionControl.datas.FinishLoad();
        }
        /// <summary>
        /// 删除选择的数据
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void btnDelete_Click(object sender, EventArgs e)
        {
            // Deletion is delegated to the container's own handler.
            CorrectionControl.btnDelete_Click(sender, e);
        }

        /// <summary>
        /// 设置选择的数据的学校信息 按考号
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void btnSchoolByCode_Click(object sender, EventArgs e)
        {
            // Nothing changes unless the user confirms.
            if (!this.CorrectionControl.Confirm("确认要按考号设置所选答题卡的归属学校吗？"))
            {
                return;
            }
            var tran = DataHelper.Transaction;
            try
            {
                // autoSchool does its work inside this transaction, and a thrown exception rolls
                // it back.
                CorrectionControl.autoSchool(tran);
                tran.Commit();
            }
            catch (Exception ex)
            {
                tran.Rollback();
                CorrectionControl.MsgBox(ex.Message);
            }

            // batchFinish is null-checked and called even after a rollback, so the view refreshes
            // in either case.
            if (CorrectionControl.batchFinish != null)
                CorrectionControl.batchFinish();
        }

        /// <summary>
        /// 获取修复中可用于当前Item的设置项参数
        /// 
        /// Dictionary类型和Method中保持一致，列名以大写开头
        /// 有且仅有当前字段 CurrentValue
        /// </summary>
        /// <returns></returns>
        internal virtual Dictionary<string, object> getUserPara()
        {
            // The base control offers no parameters. Subclasses override this method to expose
            // theirs.
            return new Dictionary<string, object>();
        }

        /// <summary>
        /// 获取图片
        /// </summary>
        /// <param name="value"></param>
        /// <param name="xspan"></param>
        /// <param name="yspan"></param>
        /// <param name="xoffset"></param>
        /// <param name="yoffset"></param>
        /// <returns></returns>
        internal Emgu.CV.Mat getImage(UploadData value, int xspan = 20, int yspan = 20, int xoffset = 0, int yoffset = 0)
        {
            //找到题
            var paper = CorrectionControl.Paper;
            // Returns null when the block code has no area on the container's paper.
            if (!paper.AreasObject.ContainsKey(value.BlockCode))
                return null;
            var area = paper.AreasObject[value.BlockCode];
            var rd = value.ReadData;

            // The side file is chosen by the parity of the part index. Example: PartIndex 3 gives
            // "_1.jpg" and PartIndex 2 gives "_0.jpg".
            string path = ReadFunc.GetLocalPicturePath(DataHelper, rd) + "_" + (area.Part.PartIndex & 1) + ".jpg";
            MarkBase.Entity.MatSelf image = null;

            try
            {
                //加载图片
                image = new MarkBase.Entity.MatSelf(path, paper.ScanPara.PixelDepthScan, paper.ScanPara.ScanSolution);

                //求源坐标和考号
                Rectangle r = area.Rect;
                // The area's size is kept but moved to the block's read position. Inflate grows
                // each side by the span, so a 100x40 area at (50,60) with spans of 20 becomes
                // 140x80 at (30,40). The offset is applied after that.
                r.Location = new Point((int)value.blockPosX, (int)value.blockPosY);
                r.Inflate(xspan, yspan);
                r.Offset(xoffset, yoffset);

                return new MarkBase.Entity.MatSelf(image, r);
            }
            finally
            {
                // The loaded full page is disposed whether or not the crop succeeds. Only the
                // cropped MatSelf is returned.
                image?.Dispose();
            }
        }


    }
}
