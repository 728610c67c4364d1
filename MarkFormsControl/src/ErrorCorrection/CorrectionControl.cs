/*
 * Hosts the correction views for scanned answer sheets and decides which one to show for the grid
 * row or cell the user is on. Init builds one view per error code into a lookup and adds the views
 * as child controls; SetPaper then gives each view the paper layout and test paper id, and show
 * and hide switch the grid between cell and row selection. SetCurrentData turns a row, or a row
 * plus a clicked cell, into an error code and a cell, brings the matching view forward, feeds it
 * the record and resizes this control to the view's height. A save runs in a transaction, pushes
 * the cell onto a go-back stack and, in batch mode, searches on for the next cell to correct; the
 * Ctrl+arrow keys drive the same search. The toolbar applies a batch confirm or answer clearing to
 * the selected sheets, or to the current one, through the readDataChange callback.
 */
using MarkBase.Entity;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using MarkEntity.Read;
using static MarkService.Constants;
using MarkEntity.Enums;
using MarkInterface;
using MarkBase.Component;
using MarkBase.Result;
using MarkEntity.Keys;
using MarkService;
using MarkEntity.Constant;
using MarkEntity.Question;

namespace MarkFormsControl.ErrorCorrection
{
    public partial class CorrectionControl : UserControl
    {
        /// <summary>
        /// Lookup from error code to its correction view. Several codes share one instance
        /// (图片尺寸错误/图片方向错误, 定位点错误/标记错误, and 条码错误/无条码信息/信息和学校错误/条码为空),
        /// so a view can be registered more than once. The 11 is only an initial capacity; the
        /// dictionary grows past it.
        /// </summary>
        private Dictionary<int, CorrectionBase> corrects = new Dictionary<int, CorrectionBase>(11);
        /// <summary>
        /// Written only by showUserExist, which stores the exam number in its BlockString.
        /// </summary>
        private UploadData uploadOther = new UploadData(null, 0);
        /// <summary>
        /// First grid column that holds block cells. It is the left bound for one-cell moves and
        /// backward scans, and the column a forward scan restarts at on each new row.
        /// </summary>
        int colIndexOmrFrom = 0;
        internal MarkPictureBox pic;
        public MarkEntity.Papers.Paper Paper;
        internal IPaperReadOne ipro;
        /// <summary>
        /// Record and sheet of the view now open. SetCurrentData, getEditByCell, the error search
        /// and go-back all overwrite currentUploadData. Batch actions use currentReadData when no
        /// rows are selected, and deletion always acts on it.
        /// </summary>
        public UploadData currentUploadData;
        public ReadData currentReadData;
        internal long testPaperId;
        /// <summary>
        /// Single error code used for row-level lookups. With 0, the two-argument search swaps in
        /// the first match from ReadErrorType.Strings, while the one-argument search finds nothing.
        /// </summary>
        int currentErrorType = 0;
        /// <summary>
        /// Set by show and hide and copied into Paper.IsCheckModel. The public SetCurrentData
        /// returns null while it is false.
        /// </summary>
        public bool IsCheckModel = false;

        /// <summary>
        /// View currently brought to the front. It is null after a lookup found no error;
        /// getUserPara and showNoneCorrectionType act on it.
        /// </summary>
        private CorrectionBase currentCorrect;
        internal MarkEntity.Events.ReadDataChange readDataChange;
        internal DataGridView grid;
        internal IDatas datas;
        /// <summary>
        /// True for single-sheet checking. The toolbar is hidden, SetCurrentData takes the row-only
        /// path, the error search does nothing and a save does not move on.
        /// </summary>
        internal bool tabCheckModel;
        internal Action startRead;
        internal Action batchFinish;
        internal Action<MarkBase.Entity.Transaction> autoSchool;
        /// <summary>
        /// Saved cells, created with a capacity argument of 5. Ctrl+Right asks it for the next cell
        /// before scanning the grid.
        /// </summary>
        FixedQueue<DataGridViewCell> checkQueue = new FixedQueue<DataGridViewCell>(5);
        internal List<MarkEntity.EntityClient.TestPaper> currentSheets;
        /// <summary>
        /// Mask of error bits that the cell-level search and the bit-1 rule in canJumpTo accept.
        /// Unlike currentErrorType it can hold several codes at once.
        /// </summary>
        int currentErrorTypes = 1048575;
        /// <summary>
        /// Cells whose save committed, created with a limit argument of 5. Ctrl+Left and the 回退
        /// button pop from it.
        /// </summary>
        StackLimit<DataGridViewCell> lastCells = new StackLimit<DataGridViewCell>(5);
        internal Action<int> correctSubmits;
        /// <summary>
        /// Mask applied to an answer's readErrorNumber when 批量确认 runs. 1015804 &amp; 32771 is 0, so
        /// every bit the confirm looks for is cleared, while the other bits inside the mask are
        /// kept.
        /// </summary>
        const int omrErrorMessage = 1015804;
        /// <summary>
        /// Raised with the grid as sender whenever this control moves the current cell itself, so
        /// the host can react as it would to a user click.
        /// </summary>
        public event EventHandler<DataGridViewCellEventArgs> CellClick;
        /// <summary>
        /// Raised after a save has committed and before any move to the next error.
        /// </summary>
        public event EventHandler<ReadData> SaveFinish;
        public CorrectionControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Must run once, before any member that touches the grid, the picture box or the views. A
        /// second call throws, because Dictionary.Add rejects keys that are already present. It
        /// keeps the host's callbacks and grid, creates each view, passes this control to the
        /// view's Init and registers the view under one or more error codes.
        /// </summary>
        public void Init(MarkEntity.Events.ReadDataChange readDataChange, DataGridView grid, IDatas datas, int colIndexOmrFrom, MarkPictureBox pic,bool tabCheckModel, Action startRead, Action batchFinish,
            Action<MarkBase.Entity.Transaction> autoSchool, List<MarkEntity.EntityClient.TestPaper> currentSheets, Action<int> correctSubmits)
        {
            this.colIndexOmrFrom = colIndexOmrFrom;
            this.readDataChange = readDataChange;
            this.grid = grid;
            this.datas = datas;
            this.pic = pic;
            this.startRead = startRead;
            this.tabCheckModel = tabCheckModel;
            this.currentSheets = currentSheets;
            this.batchFinish = batchFinish;
            this.autoSchool = autoSchool;
            this.correctSubmits = correctSubmits;
            CorrectionBase corr = new CorrectionOmr();
            corr.Init(this);
            corrects.Add(ReadErrorType.选择题错误, corr);

            corr = new CorrectionOmrs();
            corr.Init(this);
            corrects.Add(ReadErrorType.客观题批量, corr);

            corr = new CorrectionHandwrites();
            corr.Init(this);
            corrects.Add(ReadErrorType.主观题批量, corr);

            var miss = new CorrectionMiss(ReadErrorType.缺考);
            miss.Init(this);
            corrects.Add(ReadErrorType.缺考, miss);

            miss = new CorrectionMiss(ReadErrorType.舞弊);
            miss.Init(this);
            corrects.Add(ReadErrorType.舞弊, miss);

            corr = new CorrectionOptional();
            corr.Init(this);
            corrects.Add(ReadErrorType.选做题错误, corr);


            corr = new CorrectionSubjectError();
            corr.Init(this);
            corrects.Add(ReadErrorType.科目错误, corr);


            corr = new CorrectionNoError();
            corr.Init(this);
            corrects.Add(ReadErrorType.考号不存在, corr);

            // Outside single-sheet mode, corr still holds the CorrectionNoError view, so 考号重复 then
            // shares the view registered for 考号不存在.
            if (tabCheckModel)
            {
                corr = new CorrectionNoDuplicate();
                corr.Init(this);
            }
            corrects.Add(ReadErrorType.考号重复, corr);

            corr = new CorrectionSchoolError();
            corr.Init(this);
            corrects.Add(ReadErrorType.学校错误, corr);


            // One view serves both 图片尺寸错误 and 图片方向错误. SetError later passes the actual code
            // so it can tell them apart.
            corr = new CorrectionSizeError();
            corr.Init(this);
            corrects.Add(ReadErrorType.图片尺寸错误, corr);
            corrects.Add(ReadErrorType.图片方向错误, corr);



            corr = new CorrectionMarkError();
            corr.Init(this);
            corrects.Add(ReadErrorType.定位点错误, corr);
            corrects.Add(ReadErrorType.标记错误, corr);


            corr = new CorrectionFolding();
            corr.Init(this);
            corrects.Add(ReadErrorType.试卷折角, corr);

            corr = new CorrectionOther();
            corr.Init(this);
            corrects.Add(ReadErrorType.其他错误, corr);

            // The barcode view is shared by four codes (条码错误, 无条码信息, 信息和学校错误, 条码为空).
            // Only 条码错误 and 无条码信息 can come from getEditByCell.
            corr = new CorrectionBarcode();
            corr.Init(this);
            corrects.Add(ReadErrorType.条码错误, corr);
            corrects.Add(ReadErrorType.无条码信息, corr);

            corrects.Add(ReadErrorType.信息和学校错误, corr);

            corrects.Add(ReadErrorType.条码为空, corr);
            corr = new CorrectionNotIden();
            corr.Init(this);
            corrects.Add(ReadErrorType.未识别, corr);

            // Each dictionary entry is added, so a shared view goes through Controls.Add once for
            // every code it serves.
            foreach (var item in corrects)
            {
                Controls.Add(item.Value);
            }

            // The toolbar is shown only in batch mode.
            this.tsCorrectTop.Visible = !tabCheckModel;
        }

        /// <summary>
        /// Walks Controls rather than the dictionary, so a view registered under several codes is
        /// reached once. The type test skips the toolbar and the splitter. Call it after Init;
        /// before Init there are no views to update.
        /// </summary>
        public void SetPaper(long testPaperId, MarkEntity.Papers.Paper paper)
        {
            this.Paper = paper;
            this.testPaperId = testPaperId;
            foreach (var item in Controls)
            {
                var corr = item as CorrectionBase;
                if (corr != null)
                {
                    corr.SetPaper(paper);
                    corr.TestPaperId = testPaperId;
                }
            }
        }

        /// <summary>
        /// Toggles: a visible control is hidden and a hidden one is shown.
        /// </summary>
        public void ShowHide()
        {
            ShowHide(this.Visible);
        }

        /// <summary>
        /// The argument is the current visibility, not the wanted one. True leads to hide and false
        /// leads to show.
        /// </summary>
        public void ShowHide(bool visible)
        {
            if (visible)
            {
                hide();
            }
            else
            {
                show();
            }
        }
        /// <summary>
        /// Pushes the stored test paper id to each view again and leaves the paper layout alone.
        /// </summary>
        public void SetProtocolPara()
        {
            foreach (Control item in Controls)
            {
                if (item is CorrectionBase)
                {
                    (item as CorrectionBase).TestPaperId = this.testPaperId;
                }
            }
        }
        /// <summary>
        /// Enters check mode and switches the grid to cell selection, so a single block cell can be
        /// current. grid must already be set by Init.
        /// </summary>
        public void show()
        {
            Visible = IsCheckModel = true;
            if (this.Paper != null)
            {
                this.Paper.IsCheckModel = true;
            }
            grid.SelectionMode = DataGridViewSelectionMode.CellSelect;
        }

        /// <summary>
        /// Leaves check mode and returns the grid to whole-row selection. It also turns off the
        /// horizontal action, which sets the picture box back to PictureAction.None.
        /// </summary>
        public void hide()
        {
            Visible = IsCheckModel = false;
            if (this.Paper != null)
            {
                this.Paper.IsCheckModel = false;
            }
            grid.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            HorizontalAction = false;
        }

        private int currentPageIndex;
        /// <summary>
        /// Page index 2 hides the 水平图片 button and switches the horizontal action off. Any other
        /// page shows the button and leaves its checked state as it was.
        /// </summary>
        public void PageChange(int pageIndex)
        {
            currentPageIndex = pageIndex;
            if (pageIndex == 2)
            {
                HorizontalAction = false;
            }
            tsbHorizontal.Visible = pageIndex != 2;
        }
        public CorrectionBase CurrentCorrect { get => currentCorrect; set => currentCorrect = value; }
        public int CurrentErrorTypes { get => currentErrorTypes; set => currentErrorTypes = value; }
        /// <summary>
        /// A new value affects only the next lookup; a view that is already open is not refreshed.
        /// </summary>
        public int CurrentErrorType { get => currentErrorType; set => currentErrorType = value; }

        /// <summary>
        /// Single-sheet path. The code comes only from currentErrorType, so the view depends on the
        /// selected type and not on the clicked cell. An unregistered code shows a message and
        /// returns the previous currentUploadData unchanged. When there is no error, every view is
        /// hidden and null is returned.
        /// </summary>
        private UploadData SetCurrentData(DataGridViewRow readDataRow)
        {
            var error = getErrorByRowAndCel(readDataRow);
            if (error != null)
            {
                if (!corrects.ContainsKey(error.Code))
                {
                    MsgBox("未找到纠错类型:" + error.Code.ToString());
                    return this.currentUploadData;
                }
                // error.Code is the selected type taken whole, so this lookup succeeds only when
                // currentErrorType is exactly one registered code.
                this.currentCorrect = corrects[error.Code];
                this.currentCorrect.Visible = true;
                this.currentCorrect.BringToFront();

                // The as cast gives null when the chosen cell holds no UploadData, and that null
                // is what the view receives.
                this.currentUploadData = error.Data.Value as UploadData;
                this.currentReadData = readDataRow.DataBoundItem as ReadData;
                this.currentCorrect.CurrentReadData = currentReadData;
                this.currentCorrect.CurrentUploadData = currentUploadData;
                this.currentCorrect.SetValue(currentUploadData);
                // CurrentUploadData is set again after SetValue, so the view holds this record
                // whatever SetValue left there. SetError then receives the actual code.
                this.currentCorrect.CurrentUploadData = currentUploadData;
                this.currentCorrect.SetError(error.Code);
                // Only the height follows the view's controlHeight; the width is kept.
                Size size = this.Size;
                size.Height = this.currentCorrect.controlHeight;
                this.Size = size;
                return this.currentUploadData;
            }


            foreach (var item in corrects)
            {
                item.Value.Visible = false;
            }
            currentCorrect = null;
            return null;
        }
        /// <summary>
        /// Returns a result only when the sheet's ReadState, the selected type and
        /// Global.RunPara.DealAllType share at least one bit. Example: currentErrorType = 0 makes
        /// the AND 0, so null comes back even for a sheet with many errors.
        /// </summary>
        private ReturnRet<DataGridViewCell> getErrorByRowAndCel(DataGridViewRow readDataRow)
        {
            var readData = readDataRow.DataBoundItem as ReadData;
            DataGridViewCell cell = null;
            if (readData == null)
            {
                return null;
            }

            int errorType = currentErrorType;
            if (0 < (readData.ReadState & errorType & Global.RunPara.DealAllType))
            {
                ReturnRet<DataGridViewCell> ret = new ReturnRet<DataGridViewCell>() { Code = errorType };

                // A type that overlaps 8288 is located through the sheet's user-code areas. Any
                // other type is located through the first answer flagged with it.
                if (0 < (errorType & 8288))
                {
                    cell = getUserBlockByRow(readDataRow);

                }
                else
                {
                    cell = getBlockByRow(readDataRow);
                }


                // Column 1 is the fallback, so the result always carries a cell, and callers can
                // read error.Data.Value from it.
                if (cell == null)
                {
                    cell = readDataRow.Cells[1];
                }
                ret.Data = cell;
                return ret;
            }
            return null;
        }

        /// <summary>
        /// Hides the active view but keeps currentCorrect set, so getUserPara still answers from
        /// that view.
        /// </summary>
        public void showNoneCorrectionType()
        {
            if (currentCorrect == null)
            {
                return;
            }
            currentCorrect.Visible = false;
        }

        /// <summary>
        /// Always uses the view registered under 考号重复. The cast assumes that entry is a
        /// CorrectionNoDuplicate.
        /// </summary>
        public void showUserExist(string examNumber, List<ReadData> list)
        {
            this.currentCorrect = corrects[ReadErrorType.考号重复];
            this.currentCorrect.Visible = true;
            this.currentCorrect.BringToFront();
            // The exam number is stored on uploadOther and is not passed to the view.
            uploadOther.BlockString = examNumber;
            Size size = this.Size;
            size.Height = this.currentCorrect.controlHeight;
            this.Size = size;
            (currentCorrect as CorrectionNoDuplicate).SetUsers(list);
        }

        /// <summary>
        /// Brings the 客观题批量 view forward and sizes this control to it. It does not change
        /// currentUploadData; other views keep their Visible state and sit behind this one.
        /// </summary>
        public void showOmr()
        {
            this.currentCorrect = corrects[ReadErrorType.客观题批量];
            this.currentCorrect.Visible = true;
            this.currentCorrect.BringToFront();
            Size size = this.Size;
            size.Height = this.currentCorrect.controlHeight;
            this.Size = size;
        }

        /// <summary>
        /// Same as showOmr for the 主观题批量 view.
        /// </summary>
        public void showHand()
        {
            this.currentCorrect = corrects[ReadErrorType.主观题批量];
            this.currentCorrect.Visible = true;
            this.currentCorrect.BringToFront();
            Size size = this.Size;
            size.Height = this.currentCorrect.controlHeight;
            this.Size = size;
        }

        /// <summary>
        /// Entry point from the grid. It returns null outside check mode, and single-sheet mode
        /// ignores the cell. In batch mode, a cell with a matching error opens that error's view. A
        /// clicked cell without one opens the view getEditByCell picks for its block kind, so the
        /// value can still be edited. In every other case all views are hidden and null is
        /// returned.
        /// </summary>
        public UploadData SetCurrentData(DataGridViewRow readDataRow, DataGridViewCell uploadDataCell)
        {
            if (!IsCheckModel)
            {
                return null;
            }
            //单张模式处理办法
            if (tabCheckModel)
            {
                return SetCurrentData(readDataRow);
            }

            //批量模式处理
            var error = getErrorByRowAndCel(readDataRow, uploadDataCell);
            if (uploadDataCell != null)//点击某一个单元格
            {
                if (error == null || error.Code == 0)
                {
                    // getEditByCell has already stored the record in currentUploadData. It returns
                    // 0 for a cell that cannot be edited.
                    int ty = getEditByCell(uploadDataCell);
                    if (ty > 0)
                    {
                        this.currentUploadData = uploadDataCell.Value as UploadData;
                        this.currentReadData = uploadDataCell.OwningRow.DataBoundItem as ReadData;
                        if (!corrects.ContainsKey(ty))
                        {
                            MsgBox("未找到纠错类型:" + ty.ToString());
                            return this.currentUploadData;
                        }
                        // The edit path skips SetError, so the view opens without an error code.
                        this.currentCorrect = corrects[ty];
                        this.currentCorrect.Visible = true;
                        this.currentCorrect.BringToFront();
                        this.currentCorrect.CurrentReadData = currentReadData;
                        this.currentCorrect.CurrentUploadData = currentUploadData;
                        this.currentCorrect.SetValue(currentUploadData);
                        Size size2 = this.Size;
                        size2.Height = this.currentCorrect.controlHeight;
                        this.Size = size2;
                        return this.currentUploadData;
                    }
                    // Setting error to null sends a clicked cell that is neither in error nor
                    // editable to the hide-all branch below.
                    error = null;
                }               
            }

            if (error == null)
            {
                foreach (var item in corrects)
                {
                    item.Value.Visible = false;
                }
                currentCorrect = null;
                return null;
            }

            // An error code without a registered view shows its number and keeps the previous
            // state.
            if (!corrects.ContainsKey(error.Code))
            {
                MsgBox("未找到纠错类型:" + error.Code.ToString());
                return this.currentUploadData;
            }
            this.currentUploadData = error.Data.Value as UploadData;
            this.currentReadData = readDataRow.DataBoundItem as ReadData;
            this.currentCorrect = corrects[error.Code];
            this.currentCorrect.Visible = true;
            this.currentCorrect.BringToFront();
            this.currentCorrect.CurrentReadData = currentReadData;
            this.currentCorrect.CurrentUploadData = currentUploadData;
            this.currentCorrect.SetValue(currentUploadData);
            this.currentCorrect.SetError(error.Code);
            this.currentCorrect.CurrentUploadData = currentUploadData;
            Size size = this.Size;
            size.Height = this.currentCorrect.controlHeight;
            this.Size = size;
            return this.currentUploadData;
        }


        /// <summary>
        /// Has three cases. A cell whose UploadData has an error bit in currentErrorTypes and
        /// DealAllType returns a code and that cell. A handwriting cell without such a bit falls
        /// back to the sheet's 8288 bits. A missing cell, or one without UploadData, uses the row
        /// path with currentErrorType. A non-handwriting cell with no matching error returns null.
        /// </summary>
        private ReturnRet<DataGridViewCell> getErrorByRowAndCel(DataGridViewRow readDataRow, DataGridViewCell uploadDataCell)
        {
            var readData = readDataRow.DataBoundItem as ReadData;
            UploadData ud = null;
            if (uploadDataCell != null)
            {
                ud = uploadDataCell.Value as UploadData;
            }
            if (ud != null)
            {
                // Example: a SingleSelect block whose readErrorNumber is 选择题错误, with that bit in
                // both masks, returns 选择题错误 together with this cell.
                if (ud.readErrorNumber != 0 && 0 != (ud.readErrorNumber & currentErrorTypes & Global.RunPara.DealAllType))
                {
                    var ret = new ReturnRet<DataGridViewCell>();
                    // Handwriting blocks flagged 选择题错误 or 标记错误 open the view registered under
                    // 考号不存在, not the OMR or mark views.
                    if (ud.blockValueType == RectValueType.HandWrite
                        && (ud.readErrorNumber == ReadErrorType.选择题错误 || ud.readErrorNumber == ReadErrorType.标记错误))
                    {
                        ret.Code = ReadErrorType.考号不存在;
                    }
                    else
                    {
                        ret.Code = ud.readErrorNumber;
                    }
                    ret.Data = uploadDataCell;
                    return ret;
                }
                else if (ud.blockValueType == RectValueType.HandWrite)
                {
                    // Only the sheet-wide bits that are also in currentErrorTypes, 8288 and
                    // DealAllType count.
                    int userErrors = ud.ReadData.ReadState & currentErrorTypes
                        & 8288 & Global.RunPara.DealAllType;

                    // When all three bits are present the result becomes 考号不存在 outright.
                    // Otherwise the chain below picks one in the order 考号重复, 考号不存在, 学校错误.
                    // Example: userErrors = 考号重复 + 学校错误 (8224) gives 考号重复.
                    if (userErrors == 8288)
                    {
                        userErrors = ReadErrorType.考号不存在;
                    }
                    if (userErrors > 0)
                    {
                        ReturnRet<DataGridViewCell> ret = new ReturnRet<DataGridViewCell>();
                        if (0 != (userErrors & ReadErrorType.考号重复))
                        {
                            userErrors = ReadErrorType.考号重复;
                        }
                        else if (0 != (userErrors & ReadErrorType.考号不存在))
                        {
                            userErrors = ReadErrorType.考号不存在;
                        }
                        else if (0 != (userErrors & ReadErrorType.学校错误))
                        {
                            userErrors = ReadErrorType.学校错误;
                        }
                        ret.Code = userErrors;
                        ret.Data = uploadDataCell;
                        return ret;
                    }
                }
            }
            else
            {
                if (readData == null)
                {
                    return null;
                }
                // ty is a local copy, so the scan below never changes currentErrorType. After the
                // scan, a result is built only from bits that ty shares with 26592 and
                // DealAllType. Example: if the scan leaves ty at 0, the AND is 0 and null is
                // returned.
                int ty = currentErrorType;
                // With no type selected, the first key in ReadErrorType.Strings is used that has
                // no bit in AnswerErrors and is set in ReadState. Dictionary order decides which one
                // wins.
                if (ty <= 0)
                {
                    ty = 0;
                    foreach (var item in ReadErrorType.Strings)
                    {
                        if (item.Key > 0 &&
                            (item.Key & ReadErrorType.AnswerErrors) <= 0
                            && 0 < (readData.ReadState & item.Key))
                        {
                            ty = item.Key;
                            break;
                        }
                    }
                }
                //选中某一行

                if (0 < (readData.ReadState & 26592 & ty
                    & Global.RunPara.DealAllType))
                {
                    ReturnRet<DataGridViewCell> ret = new ReturnRet<DataGridViewCell>() { Code = ty };

                    // A clicked cell without UploadData stays the result unless ty overlaps 8288,
                    // in which case the user-code cell replaces it. Cells[1] is used only when no
                    // cell is left.
                    if ((ty & 8288) > 0)
                    {
                        uploadDataCell = getUserBlockByRow(readDataRow);
                    }
                    if (uploadDataCell == null)
                    {
                        uploadDataCell = readDataRow.Cells[1];
                    }
                    ret.Data = uploadDataCell;
                    return ret;
                }
            }
            return null;
        }

        /// <summary>
        /// Maps a block's area kind to a view code for editing without an active error. Handwriting
        /// always maps to 考号不存在. As a side effect it sets currentUploadData, or clears it when the
        /// result is 0.
        /// </summary>
        private int getEditByCell(DataGridViewCell uploadDataCell)
        {
            UploadData ud = uploadDataCell.Value as UploadData;
            if (ud == null)
            {
                return 0;
            }

            if (ud.blockValueType == RectValueType.HandWrite)
            {
                return ReadErrorType.考号不存在;
            }

            int ty = 0;
            // A block code missing from the paper's areas, or an area kind not listed below, gives
            // 0, and 0 clears currentUploadData.
            if (Paper.AreasObject.ContainsKey(ud.BlockCode))
            {
                var baseArea = Paper.AreasObject[ud.BlockCode];
                // AreaOmrOptions is tested before AreaOmr, so an options area is decided by its
                // inner AreaOmr's RectValueType and never reaches the later AreaOmr branch.
                // FillBlank and OmrLocate both map to 科目错误, and AreaOcr and AreaHandMark both map
                // to 无条码信息.
                if (baseArea is AreaOmrOptions)
                {
                    var omr = (baseArea as AreaOmrOptions).AreaOmr;

                    if (omr.RectValueType == RectValueType.Char)
                    {
                        ty = ReadErrorType.缺考;
                    }
                    else if (omr.RectValueType == RectValueType.Digit)
                    {
                        ty = ReadErrorType.舞弊;
                    }
                    else if (omr.RectValueType == RectValueType.MultiSelect)
                    {
                        ty = ReadErrorType.选做题错误;
                    }
                    else if (omr.RectValueType == RectValueType.FillBlank)
                    {
                        ty = ReadErrorType.科目错误;
                    }
                    else if (omr.RectValueType == RectValueType.OmrLocate)
                    {
                        ty = ReadErrorType.科目错误;
                    }
                    else if (omr.RectValueType == RectValueType.SingleSelect)
                    {
                        ty = ReadErrorType.选择题错误;
                    }
                    else
                    {
                        ty = 0;
                    }
                }
                else if (baseArea is AreaBarcode)
                {
                    ty = ReadErrorType.条码错误;
                }
                else if (baseArea is AreaOcr)
                {
                    ty = ReadErrorType.无条码信息;
                }
                else if (baseArea is AreaHandMark)
                {
                    ty = ReadErrorType.无条码信息;
                }
                else if (baseArea is AreaOmr)
                {
                    ty = ReadErrorType.选择题错误;
                }
                else
                {
                    ty = 0;
                }
            }
            else
            {
                ty = 0;
            }
            if (ty > 0)
            {
                this.currentUploadData = ud;
            }
            else
            {
                this.currentUploadData = null;
            }
            return ty;
        }
        /// <summary>
        /// Finds the grid cell of the sheet's user-code block. Among the user-code areas of the
        /// sheet's page, the first whose answer is isIdentity wins; if none is, the first user-code
        /// area is used. Returns null for a paper with Count 0, for a page without user-code areas,
        /// or when no column carries the block code. Example: areas 12 and 15 with only 15
        /// identified give the cell in column "15".
        /// </summary>
        private DataGridViewCell getUserBlockByRow(DataGridViewRow row)
        {
            if (Paper.Count == 0)
            {
                return null;
            }
            var readData = row.DataBoundItem as ReadData;
            var parts = Paper.PaperSheet[readData.PageIndex];

            AreaRead userArea = null;
            AreaRead firstUserArea = null;
            foreach (var part in parts)
            {
                if (part.AreasUserCode != null)
                {
                    foreach (AreaRead area in part.AreasUserCode)
                    {
                        if (firstUserArea == null)
                        {
                            firstUserArea = area;
                        }
                        if (readData.AnswersObj.ContainsKey(area.BlockCode)
                            && readData.AnswersObj[area.BlockCode].isIdentity)
                        {
                            userArea = area;
                            break;
                        }
                    }
                    // Both loops stop at the first identified area, so later parts are not
                    // examined.
                    if (userArea != null)
                    {
                        break;
                    }
                }
            }
            if (userArea == null)
            {
                userArea = firstUserArea;
            }
            if (userArea == null)
            {
                return null;
            }

            // Columns are named by the block code's string form, so a block without its own column
            // yields null.
            if (!row.DataGridView.Columns.Contains(userArea.BlockCode.ToString()))
            {
                return null;
            }
            return row.Cells[userArea.BlockCode.ToString()];
        }
        /// <summary>
        /// Returns the cell of the first answer, in AnswersObj enumeration order, that has a bit of
        /// currentErrorType, is isIdentity and has a column named by its block code. A paper with
        /// Count 0, or no such answer, gives null.
        /// </summary>
        private DataGridViewCell getBlockByRow(DataGridViewRow row)
        {
            if (Paper.Count == 0)
            {
                return null;
            }
            var readData = row.DataBoundItem as ReadData;
            var ps = Paper.PaperSheet[readData.PageIndex];

            foreach (var item in readData.AnswersObj)
            {
                var ud = item.Value;
                if ((ud.readErrorNumber & currentErrorType) != 0 && ud.isIdentity)
                {
                    if (row.DataGridView.Columns.Contains(ud.BlockCode.ToString()))
                    {
                        return row.Cells[ud.BlockCode.ToString()];
                    }
                }
            }
            return null;
        }


        private void chkRocateAll_Click(object sender, EventArgs e)
        {
            this.tsCorrectTop.Focus();
        }

        /// <summary>
        /// A single string is shown as it is. With more strings, the first is a string.Format
        /// pattern and the rest fill its placeholders. Example: MsgBox("{0} of {1}", "2", "5")
        /// shows "2 of 5". A lone message is not formatted, so braces in it need no escaping.
        /// </summary>
        internal void MsgBox(params string[] msg)
        {
            Form form = FindForm();
            if (msg.Length == 1)
            {
                MessageBox.Show(form, msg[0], "信息提示");
                return;
            }
            string[] args = new string[msg.Length - 1];
            for (int i = 1, il = msg.Length; i < il; i++)
            {
                args[i - 1] = msg[i];
            }
            MessageBox.Show(form, string.Format(msg[0], args), "信息提示");
        }

        /// <summary>
        /// True only when the user presses OK; Cancel or closing the box gives false.
        /// </summary>
        internal bool Confirm(string msg)
        {
            return Confirm(msg, MessageBoxDefaultButton.Button1);
        }

        /// <summary>
        /// button chooses whether OK or Cancel is preselected when the box opens.
        /// </summary>
        internal bool Confirm(string msg, MessageBoxDefaultButton button)
        {
            return MessageBox.Show(FindForm(), msg, "请确认操作", MessageBoxButtons.OKCancel, MessageBoxIcon.Question, button) == DialogResult.OK;

        }

        /// <summary>
        /// format goes through string.Format, so literal braces in it must be doubled.
        /// </summary>
        internal bool Confirm(string format, params string[] args)
        {
            return MessageBox.Show(FindForm(), string.Format(format, args), "请确认操作", MessageBoxButtons.OKCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.OK;
        }

        /// <summary>
        /// Searches for the next cell to correct in batch mode. A cell from the queue is tried
        /// first. Otherwise the grid is scanned from rowIndex in the given direction,
        /// which is +1 or -1.
        /// </summary>
        internal void moveNextErrorCol(int rowIndex, int fromColIndex, int direction, FixedQueue<DataGridViewCell> que)
        {
            // Single-sheet mode never searches and shows no message either.
            if (tabCheckModel)
            {
                return;
            }
            if (rowIndex < 0)
            {
                rowIndex = 0;
            }
            DataGridViewCell targetCell = null;
            // The scan starts one cell past fromColIndex in the search direction. Example:
            // Ctrl+Right on row 3, column 7 scans row 3 from column 8. Ctrl+Down passes column 6,
            // which becomes 7 again on row 4.
            fromColIndex = fromColIndex + direction;
            bool finded = false;
            UploadData ud = null;
            // A cell from the queue counts only while it still holds an UploadData; otherwise the
            // grid scan runs.
            if (que != null)
            {
                if (direction > 0)
                {
                    targetCell = que.Next();
                }
                else
                {
                    targetCell = que.Previous();
                }
            }

            if (targetCell != null && targetCell.Value is UploadData)
            {
                ud = (UploadData)targetCell.Value;
                currentUploadData = ud;
                finded = true;
            }
            if (!finded)
            {
                var columns = grid.Columns;
                DataGridViewRowCollection rows = grid.Rows;
                if (direction > 0)
                {

                    // Forward search: each row's row-level error is checked first, with no cell,
                    // so it uses currentErrorType. A sheet-wide error therefore wins over the
                    // cells that follow in that row.
                    for (int ri = rowIndex; ri < rows.Count; ri++)
                    {
                        //选中某一行
                        var ret = getErrorByRowAndCel(rows[ri], null);
                        if (ret != null && ret.Code != 0)
                        {
                            targetCell = ret.Data;
                            currentUploadData = targetCell.Value as UploadData;
                            finded = true;
                            break;
                        }
                        // Each cell is offered to canJumpTo, which reads
                        // Global.ParaSys.CorrectJump to decide whether the search stops there.
                        for (int ci = fromColIndex; ci < columns.Count; ci++)
                        {
                            targetCell = rows[ri].Cells[ci];
                            if (targetCell.Value is UploadData)
                            {
                                ud = (UploadData)targetCell.Value;
                            }
                            if (canJumpTo(ud))
                            {
                                // A handwriting cell is taken only if its sheet has no exam number
                                // or has one of the 8288 bits set.
                                if (ud.blockValueType != RectValueType.HandWrite
                                    || string.IsNullOrEmpty(ud.ReadData.ExamNumber)
                                    || 0 != (ud.ReadData.ReadState & 8288))
                                {
                                    currentUploadData = targetCell.Value as UploadData;
                                    finded = true;
                                    break;
                                }

                            }
                        }

                        if (finded)
                        {
                            break;
                        }
                        // Every row after the first starts again at the first block column.
                        fromColIndex = colIndexOmrFrom;
                    }
                }
                else
                {
                    // Backward search: the cells are checked right to left first and the row-level
                    // error afterwards. When the row-level check returns a result, its cell
                    // replaces any cell the column loop found.
                    for (int ri = rowIndex; ri > -1; ri--)
                    {
                        for (int ci = fromColIndex; ci >= colIndexOmrFrom; ci--)
                        {
                            targetCell = rows[ri].Cells[ci];
                            if (targetCell.Value is UploadData)
                            {
                                ud = (UploadData)targetCell.Value;
                            }
                            if (canJumpTo(ud))
                            {
                                currentUploadData = targetCell.Value as UploadData;
                                finded = true;
                                break;
                            }
                        }
                        var ret = getErrorByRowAndCel(rows[ri], null);
                        if (ret != null && ret.Code != 0)
                        {
                            targetCell = ret.Data;
                            currentUploadData = targetCell.Value as UploadData;
                            finded = true;
                            break;
                        }
                        if (finded)
                        {
                            break;
                        }
                        // Earlier rows are scanned from the last column.
                        fromColIndex = columns.Count - 1;
                    }
                }
            }
            // Setting CurrentCell moves the grid, and CellClick lets the host open the matching
            // view for the new cell.
            if (finded)
            {
                grid.CurrentCell = targetCell;
                CellClick?.Invoke(grid, new DataGridViewCellEventArgs(targetCell.ColumnIndex, targetCell.RowIndex));
            }
            else
            {
                // Reaching either end without a match leaves the current cell where it was.
                MsgBox(direction < 0 ? "已经到达第一个" : "已经到达最后一个");
            }
        }

        /// <summary>
        /// Returning true marks the key as handled, so the grid's own arrow navigation does not
        /// also run.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            if (keyDown(keyData))
            {
                return true;
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }

        /// <summary>
        /// Arrow keys are left alone while the autocomplete menu is open, so the menu can use them,
        /// and also when the grid has no current cell. Ctrl+Left goes back to the last saved cell,
        /// not to the previous error. Ctrl+Right consults the saved-cells queue, while Ctrl+Up and
        /// Ctrl+Down scan only the grid.
        /// </summary>
        private bool keyDown(Keys keyData)
        {
            if (autoMenu.Visible)
            {
                return false;
            }
            var cell = grid.CurrentCell;
            if (cell == null)
            {
                return false;
            }
            // The cast to ushort keeps only the key code and drops the modifier bits. With
            // Keys.Control held, Ctrl+arrow jumps between errors and a plain arrow moves one cell.
            Keys key = (Keys)((ushort)keyData);
            bool withCtrl = (keyData & Keys.Control) == Keys.Control;

            switch (key)
            {
                case Keys.Left:
                    if (withCtrl)
                    {
                        tsbGoBack_Click(null, null);
                    }
                    else
                    {
                        moveNextCol(-1, true);
                    }
                    return true;
                case Keys.Right:
                    if (withCtrl)
                    {
                        moveNextErrorCol(cell.RowIndex, cell.ColumnIndex, 1, checkQueue);
                    }
                    else
                    {
                        moveNextCol(1, true);
                    }
                    return true;
                case Keys.Up:
                    if (withCtrl)
                    {
                        // Example: Ctrl+Up on row 3, column 7 passes row 2 and column 8, so the
                        // backward scan starts at column 7 of row 2. On row 0 the row -1 is
                        // clamped to 0, so the current row is searched leftward from the current
                        // column.
                        moveNextErrorCol(cell.RowIndex - 1, cell.ColumnIndex + 1, -1, null);
                    }
                    else
                    {
                        moveNextCol(-1, false);
                    }
                    return true;
                case Keys.Down:
                    if (withCtrl)
                    {
                        moveNextErrorCol(cell.RowIndex + 1, cell.ColumnIndex - 1, 1, null);
                    }
                    else
                    {
                        moveNextCol(1, false);
                    }

                    return true;
                default:
                    return false;
            }
        }
        /// <summary>
        /// Moves exactly one cell. A move past the first block column, the last column, the first
        /// row or the last row is dropped without a message. It relies on keyDown having checked
        /// that a current cell exists.
        /// </summary>
        private void moveNextCol(int direction, bool isHor)
        {
            var cell = grid.CurrentCell;
            DataGridViewCell next = null;
            if (isHor)
            {
                if (direction == -1)
                {
                    if (cell.ColumnIndex <= colIndexOmrFrom)
                    {
                        return;
                    }
                    next = grid.Rows[cell.RowIndex].Cells[cell.ColumnIndex - 1];
                }
                else
                {
                    if (cell.ColumnIndex >= grid.Columns.Count - 1)
                    {
                        return;
                    }
                    next = grid.Rows[cell.RowIndex].Cells[cell.ColumnIndex + 1];
                }
            }
            else
            {
                if (direction == -1)
                {
                    if (cell.RowIndex <= 0)
                    {
                        return;
                    }
                    next = grid.Rows[cell.RowIndex - 1].Cells[cell.ColumnIndex];
                }
                else
                {
                    if (cell.RowIndex >= grid.Rows.Count - 1)
                    {
                        return;
                    }
                    next = grid.Rows[cell.RowIndex + 1].Cells[cell.ColumnIndex];
                }
            }
            if (next != null)
            {
                grid.CurrentCell = next;
                CellClick?.Invoke(grid, new DataGridViewCellEventArgs(next.ColumnIndex, next.RowIndex));
            }
        }
        /// <summary>
        /// Scans the block columns left to right. It returns the first handwriting cell that is
        /// isProof or isIdentity, otherwise the last handwriting cell seen, or null when there is
        /// none.
        /// </summary>
        private DataGridViewCell getUserCell(DataGridViewRow row)
        {
            DataGridViewCell lastHandWrite = null;
            UploadData ud = null;
            for (int i = colIndexOmrFrom, il = row.Cells.Count; i < il; i++)
            {
                var cell = row.Cells[i];
                if (cell.Value is UploadData)
                {
                    ud = (UploadData)cell.Value;
                }
                if (ud != null && ud.blockValueType == RectValueType.HandWrite)
                {
                    if (ud.isProof || ud.isIdentity)
                    {
                        return cell;
                    }
                    lastHandWrite = cell;
                }
            }
            return lastHandWrite;
        }

        /// <summary>
        /// Decides whether the batch search stops at a cell. The CorrectJump bits are tested in a
        /// fixed order and the first match returns: 2 or 4 for proofed cells, 8 for empty values,
        /// 16 for all options marked, 64 for DifferentValue. After those, bit 1 can reject the cell
        /// before bit 32 accepts error cells. A null record never qualifies.
        /// </summary>
        private bool canJumpTo(UploadData ud)
        {
            if (ud == null)
            {
                return false;
            }
            //状态跳转模式
            int jump = Global.ParaSys.CorrectJump;
            //已验证
            if (ud.isProof)
            {
                //批量验证
                if (!ud.isProofBatch)
                {
                    //单独验证
                    if ((jump & 2) == 2)
                    {
                        return true;
                    }
                }
                else if ((jump & 4) == 4)
                {
                    return true;
                }
            }

            // Bit 8 accepts a barcode with an empty string. It also accepts an options block whose
            // first value is 0, unless its value type is Char or Digit.
            if ((jump & 8) == 8)
            {
                var baseArea = Paper.AreasObject[ud.BlockCode];
                //准考证为空的也需要
                if (baseArea is AreaBarcode)
                {
                    if (string.IsNullOrEmpty(ud.BlockString))
                    {
                        return true;
                    }
                }
                else if (baseArea is AreaOmrOptions && ud.BlockValue[0] == 0
                       && (ud.blockValueType != RectValueType.Char && ud.blockValueType != RectValueType.Digit))
                {
                    return true;
                }
            }


            if ((jump & 16) == 16)
            {
                var baseArea = Paper.AreasObject[ud.BlockCode];
                if (baseArea is AreaOmrOptions)
                {
                    var omr = (baseArea as AreaOmrOptions).AreaOmr;
                    // All options marked means every one of the OptionCount low bits is set.
                    // Example: OptionCount 4 gives Math.Pow(2, 4) - 1 = 15, so BlockValue[0] = 15
                    // qualifies and 7 does not.
                    int allMarked = (int)Math.Pow(2, omr.OptionCount) - 1;
                    if (ud.BlockValue[0] == allMarked)
                    {
                        return true;
                    }
                }
            }

            if ((jump & 64) == 64 && ud.DifferentValue)
            {
                return true;
            }

            // Bit 1 rejects a cell whose error bits are outside currentErrorTypes and DealAllType,
            // but only after the earlier rules have run; a cell they already accepted stays
            // accepted. Example: jump = 33, with an error in DealAllType but not in
            // currentErrorTypes, returns false here and never reaches bit 32.
            if ((jump & 1) != 0 && 0 == (ud.readErrorNumber & currentErrorTypes & Global.RunPara.DealAllType))
            {
                return false;
            }

            if ((jump & 32) == 32
                && 0 != (ud.readErrorNumber & Global.RunPara.DealAllType))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Finds the record of the area's first option block and hands it on. Returns null when
        /// there is nothing to do: no area, no PaperSets, or no answer for that block.
        /// </summary>
        public string ChangeSubject(AreaOmr omr, ReadData rd, int queIndex, int optIndex)
        {

            if (omr == null)
            {
                return null;
            }
            if (omr.PaperSets == null || omr.PaperSets.Count == 0)
            {
                return null;
            }
            if (rd.AnswersObj == null)
            {
                return null;
            }
            if (!rd.AnswersObj.ContainsKey(omr.Options[0].BlockCode))
            {
                return null;
            }
            return ChangeSubject(rd.AnswersObj[omr.Options[0].BlockCode]);
        }

        /// <summary>
        /// Moves a sheet to the paper chosen by its subject block. The block's first value is a key
        /// into the area's PaperSets, and the value found is the target sheet block id. Returns
        /// null on success or when nothing changes, otherwise a message. Example: BlockValue[0] = 2
        /// with PaperSets {2: 105} on a sheet at 101 loads 105 and moves the sheet there; a sheet
        /// already at 105 is left as it is.
        /// </summary>
        public string ChangeSubject(UploadData u)
        {
            if (u == null)
            {
                return null;
            }

            int blockValue = u.BlockValue[0];

            // The area is looked up in the paper of the sheet's current block, not in this
            // control's Paper.
            var ret = Projects.getPaperBySheetBlockId(u.ReadData.SheetBlockId);
            if (ret.isError())
            {
                return ret.Message;
            }
            AreaOmrOptions row = ret.Data.paper.AreasObject[u.BlockCode] as AreaOmrOptions;
            if (row == null)
            {
                return null;
            }
            var omr = row.AreaOmr;
            if (omr == null || omr.PaperSets == null || !omr.PaperSets.ContainsKey(blockValue))
            {
                return "没有找到科目";
            }
            blockValue = omr.PaperSets[blockValue];
            if (u.ReadData.SheetBlockId == blockValue)
            {
                //没有变化
                return null;
            }

            ret = Projects.getPaperBySheetBlockId(blockValue);
            if (ret.isError())
            {
                return ret.Message;
            }
            if (ret.Data.paper == null)
            {
                return "没有找到科目";
            }
            // After a move, message 科目错误 is replaced by 未识别 and TestPaperId is set to the new
            // sheet block id.
            u.ReadData.SetExamPaperID(ret.Data.testPaper.TestPaperId, blockValue);
            u.ReadData.ReadMessage.Remove(ReadErrorType.科目错误);
            u.ReadData.ReadMessage.Add(ReadErrorType.未识别);
            u.ReadData.TestPaperId = blockValue;
            return null;
        }

        /// <summary>
        /// Saves and then moves on to the next error.
        /// </summary>
        public string SaveReadData(ReadData rd)
        {
            return SaveReadData(rd, true);
        }
        /// <summary>
        /// Returns null on success, otherwise an error text. The inner save runs in one
        /// transaction, which is rolled back when an error text comes back or an exception is
        /// thrown. Only a committed save is pushed onto lastCells and raises SaveFinish.
        /// </summary>
        public string SaveReadData(ReadData rd, bool gotoNext)
        {
            if (rd == null)
            {
                return "rd为空";
            }

            ReturnRet<MarkEntity.EntityClient.SheetPaper> ret = Projects.getPaperBySheetBlockId(rd.SheetBlockId);
            if (ret.isError())
            {
                return ret.Message;
            }
            MarkBase.Entity.Transaction tran = DataHelper.Transaction;
            try
            {
                string err = SaveReadData(tran, rd, ret.Data.paper);
                if (err != null)
                {
                    tran.Rollback();
                    return err;
                }
                tran.Commit();
                lastCells.Push(grid.CurrentCell);
                SaveFinish?.Invoke(this, rd);
            }
            catch (Exception e)
            {
                tran.Rollback();
                return e.Message;
            }
            // With gotoNext, the row is redrawn, the cell is queued for Ctrl+Right and, in batch
            // mode, the search continues from the saved cell. Without gotoNext, only the row and
            // the picture are redrawn.
            if (gotoNext)
            {
                int rowIndex = -1;
                var cell = grid.CurrentCell;
                if (cell != null)
                {
                    rowIndex = cell.RowIndex;
                    checkQueue.AddQueue(cell);
                }
                else if (grid.CurrentRow != null)
                {
                    rowIndex = grid.CurrentRow.Index;
                }
                if (rowIndex != -1)
                {
                    grid.InvalidateRow(rowIndex);
                }
                if (!tabCheckModel)
                {
                    moveNextErrorCol(rowIndex, cell.ColumnIndex, 1, null);
                }
            }
            else
            {
                if (grid.CurrentCell != null)
                {
                    grid.InvalidateRow(grid.CurrentCell.OwningRow.Index);
                }
                pic.Invalidate();
            }
            return null;
        }
        /// <summary>
        /// Returns null for a null sheet, unlike the overload above. Before the sheet goes to
        /// readDataChange, it records whether the paper has Count 0, drops message 131073u and
        /// calls CheckErrorObject with paper. The callback's return value is the result.
        /// </summary>
        public string SaveReadData(MarkBase.Entity.Transaction tran, ReadData rd, MarkEntity.Papers.Paper paper)
        {
            if (rd == null)
            {
                return null;
            }
            rd.NoTemplateScanning = paper.Count == 0;
            rd.ReadMessage.Remove(131073u);
            rd.CheckErrorObject(paper);
            return readDataChange(tran, rd, EntityHandler.HandlerRefresh);
        }

        /// <summary>
        /// After one confirmation, applies deal to every selected sheet, or to currentReadData when
        /// nothing is selected. Selected sheets are those with Selected == 1, found while walking
        /// ExamListFilter from the end, and the value deal returns is ignored. Example: 3 selected
        /// sheets with action 批量确认 ask 确认要把所选择的 3 张答题卡批量确认吗; with one selected sheet the count is
        /// left out.
        /// </summary>
        internal void batch(string action, Func<ReadData, bool> deal)
        {
            int cnt = datas.SelectedCount();
            if (cnt > 0)
            {
                if (!Confirm("确认要把所选择的" + (cnt > 1 ? " " + cnt + " 张" : "") + "答题卡" + action + "吗"))
                {
                    return;
                }
                for (int i = datas.ExamListFilter.Count - 1; i > -1; i--)
                {
                    var rd = datas.ExamListFilter[i];
                    if (rd.Selected == 1)
                    {
                        deal(rd);
                    }
                }
            }
            else
            {
                if (!Confirm("确认要把所选择的答题卡" + action + "吗"))
                {
                    return;
                }
                var rd = currentReadData;
                if (rd != null)
                {
                    deal(rd);
                }
            }
        }
        /// <summary>
        /// One transaction covers every sheet. A sheet with none of the 32771 bits is left
        /// untouched. Otherwise its 32771 message is removed, each answer carrying those bits is
        /// masked with omrErrorMessage and marked identified and batch-proofed, and isUpload is
        /// cleared before readDataChange. A cancelled confirmation still commits the empty
        /// transaction and calls batchFinish.
        /// </summary>
        private void tsbForcePass_Click(object sender, EventArgs e)
        {
            MarkBase.Entity.Transaction tran = DataHelper.Transaction;
            try
            {
                datas.StartLoad();
                batch("批量确认", (rd) =>
                {
                    if ((rd.ReadState & 32771) == 0)
                    {
                        return true;
                    }
                    rd.ReadMessage.Remove(32771u);
                    foreach (var item in rd.AnswersObj.Values)
                    {
                        if ((item.readErrorNumber & 32771) != 0)
                        {

                            item.readErrorNumber = item.readErrorNumber & omrErrorMessage;
                            item.isIdentity = true;
                            item.isProof = true;
                            item.isProofBatch = true;
                        }
                    }
                    rd.isUpload = false;
                    readDataChange(tran, rd, EntityHandler.HandlerRefresh);
                    return true;
                });
                tran.Commit();
                batchFinish();
            }
            catch (Exception ex)
            {
                // On failure the whole batch is rolled back and batchFinish is not called. The
                // load bracket is closed and the grid redrawn in either case.
                tran.Rollback();
                MsgBox(ex.Message);
            }
            datas.FinishLoad();
            this.grid.Invalidate();
        }
        /// <summary>
        /// Runs the startRead callback given to Init.
        /// </summary>
        internal void btnReadStart_Click(object sender, EventArgs e)
        {
            this.startRead();

        }

        /// <summary>
        /// With the grid visible, the current row must still be bound to currentReadData. With the
        /// grid hidden, currentReadData is looked up in ExamListFilter instead. After confirmation
        /// the row is removed, the delete is reported for currentReadData, and each sheet returned
        /// by RemoveRow is refreshed when the removal succeeded.
        /// </summary>
        internal void btnDelete_Click(object sender, EventArgs e)
        {
            int rowIndex;
            if (grid.Visible)
            {
                var cell = grid.CurrentCell;

                if (cell == null)
                {
                    return;
                }
                var rd = cell.OwningRow.DataBoundItem as ReadData;
                if (rd == null)
                {
                    return;
                }
                if (rd != currentReadData)
                {
                    MsgBox("当前表格对象已经改动，无法删除");
                    return;
                }
                rowIndex = cell.RowIndex;
            }
            else
            {
                rowIndex = datas.ExamListFilter.IndexOf(currentReadData);
                if (rowIndex == -1)
                {
                    MsgBox("未找到数据，无法删除");
                    return;
                }
            }

            string msg = null;
            if (string.IsNullOrEmpty(currentReadData.ExamNumber))
            {
                msg = "确定要删除当前所选答题卡吗？";
            }
            else
            {
                msg = $"确定要删除当前考号为{currentReadData.ExamNumber}答题卡吗？";
            }
            if (!Confirm(msg))
            {
                return;
            }

            // The delete notification goes out whatever RemoveRow returned.
            ReturnRet<List<ReadData>> ret = datas.RemoveRow(null, rowIndex, true);
            readDataChange(null, currentReadData, EntityHandler.HandlerDelete);
            if (ret != null && !ret.isError())
            {
                foreach (var item in ret.Data)
                {
                    readDataChange(null, item, EntityHandler.HandlerRefresh);
                }
            }
        }

        /// <summary>
        /// CheckOnClick flips Checked before Click is raised, so Checked already holds the new
        /// state here.
        /// </summary>
        private void tsbHorizontal_Click(object sender, EventArgs e)
        {
            this.HorizontalAction = tsbHorizontal.Checked;
        }

        private void tsbGoRule_Click(object sender, EventArgs e)
        {
            new FormJump().ShowDialog();
        }

        /// <summary>
        /// The state lives in the button's Checked. Setting it also switches the picture box
        /// between PictureAction.GotoPoint and PictureAction.None, so pic must be set by Init
        /// first.
        /// </summary>
        public bool HorizontalAction
        {
            get
            {
                return tsbHorizontal.Checked;
            }
            set
            {

                this.tsbHorizontal.Checked = value;
                this.pic.CurrentAction = value ? PictureAction.GotoPoint : PictureAction.None;
            }
        }

        /// <summary>
        /// Returns to the most recently saved cell. A cell whose DataGridView is null has left its
        /// grid and is skipped; in both early returns the popped cell is not pushed back.
        /// </summary>
        private void tsbGoBack_Click(object sender, EventArgs e)
        {
            var cell = lastCells.Pop();
            if (cell == null)
            {
                return;
            }
            if (cell.DataGridView == null)
            {
                return;
            }
            currentUploadData = cell.Value as UploadData;
            grid.CurrentCell = cell;
            CellClick?.Invoke(grid, new DataGridViewCellEventArgs(cell.ColumnIndex, cell.RowIndex));
        }

        /// <summary>
        /// Clears the answers of the selected sheets, or of the current one, with SetEmptyObj
        /// against this control's Paper, all in one transaction. Unlike 批量确认, batchFinish runs
        /// after FinishLoad even when the batch failed or was cancelled.
        /// </summary>
        private void tsmSetEmpty_Click(object sender, EventArgs e)
        {
            MarkBase.Entity.Transaction tran = DataHelper.Transaction;
            try
            {
                datas.StartLoad();
                batch("答案清空", (rd) =>
                {

                    rd.SetEmptyObj(Paper);
                    readDataChange(tran, rd, EntityHandler.HandlerRefresh);
                    return true;
                });
                tran.Commit();
            }
            catch (Exception ex)
            {
                tran.Rollback();
                MsgBox(ex.Message);
            }
            datas.FinishLoad();
            grid.Invalidate();
            batchFinish();
        }

        /// <summary>
        /// Raises the Click event of the public tsbReadCurPos button, so whatever handler is
        /// attached to it runs.
        /// </summary>
        internal void readCurrentPos()
        {
            this.tsbReadCurPos.PerformClick();
        }

        /// <summary>
        /// Returns null while no view is active; otherwise returns the active view's parameters.
        /// </summary>
        public Dictionary<string, object> getUserPara()
        {
            if (currentCorrect == null)
            {
                return null;
            }
            return currentCorrect.getUserPara();
        }
    }
}
