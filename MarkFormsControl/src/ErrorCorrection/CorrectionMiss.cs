/*
 * Confirms or rejects an absent or cheating flag on answer sheets, with the wording chosen from
 * the errorType given to the constructor (ReadErrorType.缺考 for absent, anything else for
 * cheating). The yes button either bulk-confirms the selected sheets that have no objective marks
 * inside one database transaction, or clears the flag on the current sheet and saves 1 through
 * SaveUploadValue. The no button runs CorrectionControl.batch to clear the flag and write block
 * string 0. SetValue also shows a cropped preview in the side picture box.
 */
namespace MarkFormsControl.ErrorCorrection
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;

    using MarkBase;
    using MarkEntity.Enums;


    internal class CorrectionMiss : MarkFormsControl.ErrorCorrection.CorrectionBase
    {

        /// <summary>
        /// ReadErrorType.缺考 为缺考标记，其他为舞弊标记
        /// </summary>
        private int errorType;

        /// <summary>
        /// The btn no.
        /// </summary>
        private System.Windows.Forms.Button btnNo;

        /// <summary>
        /// The btn yes.
        /// </summary>
        private System.Windows.Forms.Button btnYes;

        /// <summary>
        /// The pic.
        /// </summary>
        private MarkPictureBox pic;

        /// <summary>
        /// Initializes a new instance of the <see cref= "CorrectionMiss" /> class.
        /// </summary>
        public CorrectionMiss(int errorType)
        {
            // Kept for the click handlers, which compare it with ReadErrorType.缺考 and remove it
            // from each row's ReadMessage.
            this.errorType = errorType;
            this.InitializeComponent();
            // The captions set in InitializeComponent are replaced here, so this must follow it;
            // any value other than 缺考 gets the cheating wording.
            if (errorType == ReadErrorType.缺考)
            {
                this.btnYes.Text = "确认本考生缺考(&A)";
                this.btnNo.Text = "本考生不是缺考(&S)";
            }
            else
            {
                this.btnYes.Text = "确认本考生舞弊(&A)";
                this.btnNo.Text = "本考生不是舞弊(&S)";
            }
        }



        #region Event handler of underlying controls

        /// <summary>
        /// The btn yes_ click.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void btnYes_Click(object sender, EventArgs e)
        {
            var datas = this.CorrectionControl.datas;

            var selectedCount = datas.SelectedCount();

            // The bulk path runs only for the absent type with at least one selected row; the
            // cheating type always goes to the single-sheet path below.
            if (errorType == ReadErrorType.缺考 && selectedCount > 0)
            {
                // With 3 selected the prompt names 3张 and adds that the batch only confirms sheets
                // with no objective marks; with 1 selected both parts are null and drop out.
                if (! this.CorrectionControl.Confirm("确认要把所选择的" + (selectedCount > 1 ? selectedCount + "张" : null) + "答题卡确认缺考吗？" +
                                                    (selectedCount > 1 ? "批量只会确认客观题没有填涂的数据" : null)))
                {
                    return;
                }


                //批量确认
                var blockCode = currentUploadData.BlockCode;

                var tran = MarkService.Constants.DataHelper.Transaction;
                datas.StartLoad();
                try
                {

                    for (int i = datas.ExamListFilter.Count - 1; i > -1; i--)
                    {
                        var rd = datas.ExamListFilter[i];
                        // Unselected rows and rows with any objective answer filled are skipped
                        // and keep their flag.
                        if (rd.Selected != 1 || !rd.IsEmptyObj())
                        {
                            continue;
                        }
                        rd.ReadMessage.Remove((uint)errorType);
                        String error = null;
                        // A row without this block is saved with only the flag removed; a non-null
                        // result from SetBlockString counts as failure and that row is not saved.
                        if (rd.AnswersObj.ContainsKey(blockCode))
                        {
                            error = rd.AnswersObj[blockCode].SetBlockString(1,
                                                                            CorrectionControl.Paper);
                        }
                        if (error == null)
                        {
                            CorrectionControl.SaveReadData(tran, rd, CorrectionControl.Paper);
                        }
                    }

                    // All saves share one transaction, so an exception on any row rolls back every
                    // row written in this loop and shows the message.
                    tran.Commit();
                    CorrectionControl.batchFinish();
                }
                catch (Exception ex)
                {
                    tran.Rollback();
                    this.CorrectionControl.MsgBox(ex.Message);
                }

                datas.FinishLoad();
                return;
            }

            if (errorType == ReadErrorType.缺考 && currentReadData != null &&
                !currentReadData.IsEmptyObj())
            {
                // A sheet with objective marks needs an explicit confirmation, with the second
                // button as the default.
                if (!this.CorrectionControl.Confirm("本答题卡存在客观题填涂，确认是缺考吗？",
                                                   MessageBoxDefaultButton.Button2))
                {
                    return;
                }
            }

            // The null-conditional skips the flag removal when no sheet is current; the upload
            // value 1 is still saved.
            currentReadData?.ReadMessage.Remove((uint)errorType);

            this.SaveUploadValue(1);
        }

        /// <summary>
        /// The set value.
        /// </summary>
        /// <param name="value">
        /// The value.
        /// </param>
        public override void SetValue(MarkEntity.Read.UploadData value)
        {
            base.SetValue(value);
            this.showImage(value);
        }

        /// <summary>
        /// The btn no_ click.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void btnNo_Click(object sender, EventArgs e)
        {
            var tran = MarkService.Constants.DataHelper.Transaction;
            this.CorrectionControl.datas.StartLoad();
            try
            {
                // Every row that batch visits gets the flag removed and block string 0 saved; the
                // lambda returns true for each.
                this.CorrectionControl.batch("设置为非缺考", rd =>
                {
                    rd.ReadMessage.Remove((uint)errorType);
                    var blockCode = currentUploadData.BlockCode;
                    String error = null;
                    if (rd.AnswersObj.ContainsKey(blockCode))
                    {
                        error = rd.AnswersObj[blockCode].SetBlockString(0,
                                                                   CorrectionControl.Paper);
                    }
                    if (error == null)
                    {
                        CorrectionControl.SaveReadData(tran, rd, CorrectionControl.Paper);
                    }
                    return true;
                });
                tran.Commit();
                // batchFinish runs only after a successful commit; on failure the transaction is
                // rolled back and the error shown.
                this.CorrectionControl.batchFinish();
            }
            catch (Exception ex)
            {
                tran.Rollback();
                this.CorrectionControl.MsgBox(ex.Message);
            }
            finally
            {
                // finally ends loading even when the batch fails, and the grid is then repainted
                // to show the changed rows.
                this.CorrectionControl.datas.FinishLoad();
            }
            this.CorrectionControl.grid.Invalidate();
        }

        #endregion


        /// <summary>
        /// The showimage.
        /// </summary>
        /// <param name="value">
        /// The value.
        /// </param>
        private void showImage(MarkEntity.Read.UploadData value)
        {
            // The four offsets are passed to the base getImage unchanged; each SetValue replaces
            // the preview.
            this.pic.DisplayedImage = this.getImage(value, 60, 20, -50, 0);
        }

        #region Component Designer generated code

        /// <summary>
        /// The initialize component.
        /// </summary>
        private void InitializeComponent()
        {
            this.btnNo = new System.Windows.Forms.Button();
            this.btnYes = new System.Windows.Forms.Button();
            this.pic = new MarkFormsControl.MarkPictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.pic)).BeginInit();
            this.SuspendLayout();

            this.btnNo.Image = Resource.ExamNo1;
            this.btnNo.Location = new System.Drawing.Point(231, 31);
            this.btnNo.Name = "btnNo";
            this.btnNo.Size = new System.Drawing.Size(194, 32);
            this.btnNo.TabIndex = 4;
            this.btnNo.Text = "提交(&N)";
            this.btnNo.TextImageRelation = TextImageRelation.ImageBeforeText;
            this.btnNo.UseVisualStyleBackColor = true;
            this.btnNo.Click += new System.EventHandler(this.btnNo_Click);

            this.btnYes.Image = Resource.ExamOk;
            this.btnYes.Location = new System.Drawing.Point(20, 31);
            this.btnYes.Name = "btnYes";
            this.btnYes.Size = new System.Drawing.Size(196, 32);
            this.btnYes.TabIndex = 5;
            this.btnYes.Text = "确认所选(&Y)";
            this.btnYes.TextImageRelation = TextImageRelation.ImageBeforeText;
            this.btnYes.UseVisualStyleBackColor = true;
            this.btnYes.Click += new System.EventHandler(this.btnYes_Click);

            this.pic.ClickToNotDraw = false;
            this.pic.CurrentAction = MarkBase.MouseAction.None;
            this.pic.CurrentArea = null;
            this.pic.EnterActive = false;
            this.pic.Location = new System.Drawing.Point(569, 0);
            this.pic.MaxScale = 4D;
            this.pic.MinScaleAdjust = true;
            this.pic.MinSize = new System.Drawing.Size(0, 0);
            this.pic.Name = "pic";
            this.pic.NotDraw = false;
            this.pic.Size = new System.Drawing.Size(300, 70);
            this.pic.TabIndex = 6;
            this.pic.TabStop = false;

            this.Controls.Add(this.pic);
            this.Controls.Add(this.btnYes);
            this.Controls.Add(this.btnNo);
            this.Name = "CorrectionMiss";
            this.Size = new System.Drawing.Size(1078, 70);
            this.Controls.SetChildIndex(this.btnNo, 0);
            this.Controls.SetChildIndex(this.btnYes, 0);
            this.Controls.SetChildIndex(this.pic, 0);
            ((System.ComponentModel.ISupportInitialize)(this.pic)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
    }
}
