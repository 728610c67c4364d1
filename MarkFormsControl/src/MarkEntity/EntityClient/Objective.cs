/*
 * Scores an objective question. It turns option text into a bit mask and back, both by position in
 * ObjectiveOption.
 */
using System;
using System.Text;

namespace MarkEntity.EntityClient
{
    /// <summary>
    /// 客观题：选项按 ObjectiveOption 中的顺序各占一位（第 i 个选项为 1 &lt;&lt; i）
    /// </summary>
    public class Objective
    {
        public long TestPaperId { get; set; }
        public long PaperSubjectId { get; set; }
        public string ObjectiveNo { get; set; }
        /// <summary>逗号分隔的选项，如 A,B,C,D</summary>
        public string ObjectiveOption { get; set; } = "";
        /// <summary>1 为单选，0 为多选</summary>
        public int MaxOptionCount { get; set; }
        public int ObjectiveAnswer { get; set; }
        public string AnswerString { get; set; } = "";
        public decimal Score { get; set; }
        public decimal PartScore { get; set; }
        /// <summary>1 全对得分，2 有部分分</summary>
        public int ScoreType { get; set; } = 1;

        public int getValueByOptions(string options)
        {
            int value = 0;
            if (string.IsNullOrEmpty(options)) return value;
            string[] all = ObjectiveOption.Split(',');
            for (int i = 0; i < all.Length; i++)
            {
                // An option counts if its text occurs anywhere in options: with A,B,C,D, input
                // "AC" gives 1 | 4 = 5; empty entries never match.
                if (all[i].Length > 0 && options.IndexOf(all[i], StringComparison.Ordinal) > -1) value |= 1 << i;
            }
            return value;
        }

        /// <summary>
        /// Reverse of getValueByOptions: with A,B,C,D, value 5 gives "AC". Letters follow
        /// ObjectiveOption order, and bits past the last option are ignored.
        /// </summary>
        public string getOptionByValue(int value)
        {
            StringBuilder sb = new StringBuilder();
            string[] all = ObjectiveOption.Split(',');
            for (int i = 0; i < all.Length; i++)
            {
                if ((value & (1 << i)) != 0) sb.Append(all[i]);
            }
            return sb.ToString();
        }
    }
}
