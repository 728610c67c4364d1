/*
 * Turns a raw cell value into display text according to the owning DataGridViewTitleColumn's
 * TableName. A few names have fixed mappings: dates, yes/no flags, status flags, project types and
 * arts/sciences streams. Any other name is treated as a lookup table, and TableTitles resolves the
 * value as a numeric id. A null value, or a column without a TableName, passes through unchanged.
 */
using MarkBase;
using MarkService;
using System;
using System.Windows.Forms;

namespace MarkFormsControl.Grid {
    /// <summary>
    /// 把一个int值显示为名称
    /// 示例： 1 - 负责人
    /// </summary>
    public class DataGridViewTitleColumnCell : DataGridViewTextBoxCell {
        public DataGridViewTitleColumnCell() : base() {
        }
        /// <summary>
        /// The conversion happens on read, so sorting and editing still see the formatted text
        /// rather than the stored number.
        /// </summary>
        protected override object GetValue(int rowIndex) {
            object val = base.GetValue(rowIndex);
            if (val == null) {
                return val;
            }

            DataGridViewTitleColumn column = this.OwningColumn as DataGridViewTitleColumn;//获取父列对象；
            if (column == null || column.TableName == null) {
                return val;
            }

            // A stored 0 shows "-". Any other integer goes through SqlFunc.intToDate, and
            // column.Format is applied only when it is non-empty.
            if (column.TableName == "Date") {
                if ((int)val == 0) {
                    return "-";
                }
                if (string.IsNullOrEmpty(column.Format)) {
                    return SqlFunc.intToDate((int)val);
                } else {
                    return SqlFunc.intToDate((int)val).ToString(column.Format);
                }
            }
            if (column.TableName == "YesNo") {
                if (val != null && val.ToString() == "1") {
                    return "是";
                } else {
                    return "否";
                }
            }
            if (column.TableName == "Status") {
                if (val != null && val.ToString() == "1") {
                    return "有效";
                } else {
                    return "无效";
                }
            }
            // Values 2, 3 and 8 have their own labels, and every other value falls through to the
            // last label.
            if (column.TableName == "ProjectType") {
                if (val == null) {
                    return "";
                }
                if (val.ToString() == "2") {
                    return "堂堂清";
                }
                if (val.ToString() == "3") {
                    return "作业";
                }
                if (val.ToString() == "8") {
                    return "校内考试";
                }
                return "联考";
            }
            if(column.TableName == "ArtsSciences") {
                if (val.ToString() == "1") {
                    return "文科";
                }
                if(val.ToString() =="2") {
                    return "理科";
                }
                return "不分科";
            }

            // If the text is not numeric, TryParse leaves id at 0, so a value such as "abc" is
            // looked up as id 0.
            long id = 0;
            long.TryParse(val.ToString(), out id);
            return TableTitles.GetTitleById(column.TableName, id);
        }
    }
}
