/*
 * Holds the data file for the whole process and a cache of answer-sheet papers loaded from it.
 * getPaperBySheetBlockId serves from the cache and drops it whenever DataHelper has been replaced.
 * load builds a SheetPaper from the block, part and area tables in two passes: first every area is
 * created and keyed by block code, then option rows are linked to their parent groups. Subject
 * lists are read anew on each call.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using MarkBase.Entity;
using MarkBase.Result;
using MarkEntity.EntityClient;
using MarkEntity.Papers;
using MarkEntity.Question;
using MarkEntity.Enums;

namespace MarkService;

public static class Constants
{
	// The open project's data file; the client sets it when a project opens.
	public static SqliteHelper DataHelper { get; set; } = new SqliteHelper("mark");

	// Papers (answer-sheet templates) as stored in the data file, read once per sheet block.
	public static class Projects
	{
		static readonly Dictionary<long, ReturnRet<SheetPaper>> papers = new Dictionary<long, ReturnRet<SheetPaper>>();
		/// <summary>
		/// The helper the cache was filled from. When DataHelper is set to another helper, the next
		/// lookup clears the cache first.
		/// </summary>
		static SqliteHelper papersOf;

		public static ReturnRet<SheetPaper> getPaperBySheetBlockId(long sheetBlockId)
		{
			if (papersOf != DataHelper)
			{
				papers.Clear();
				papersOf = DataHelper;
			}
			if (!papers.TryGetValue(sheetBlockId, out var ret))
			{
				ret = load(sheetBlockId);
				// Only successful loads are cached, so a missing block is queried again on the
				// next call.
				if (!ret.isError()) papers[sheetBlockId] = ret;
			}
			return ret;
		}

		// The test paper's default sheet block, else its first.
		public static ReturnRet<SheetPaper> getDefaultPaperByTestPaperId(long testPaperId)
		{
			// is_default desc puts the default block first, then the lowest id. With blocks 5 and
			// 7 and only 7 the default, 7 is chosen; with neither the default, 5.
			var id = DataHelper.ExecuteScalar("select sheet_block_id from mk_sheet_block where test_paper_id=@id order by is_default desc, sheet_block_id limit 1",
				new DataPara("@id", testPaperId));
			// A null scalar is taken to mean the test paper has no block, and it becomes an error
			// result.
			return id == null ? new ReturnRet<SheetPaper>("没有找到试卷的答题卡") : getPaperBySheetBlockId(Convert.ToInt64(id));
		}

		static ReturnRet<SheetPaper> load(long sheetBlockId)
		{
			var id = new DataPara("@id", sheetBlockId);
			// Three result sets in one batch: the block with its test paper title, its parts in
			// part_index order, and its areas in block_code order.
			var ds = DataHelper.ExecuteDataset("select b.*, t.test_paper_title from mk_sheet_block b left join mk_test_paper t on b.test_paper_id=t.test_paper_id where b.sheet_block_id=@id;"
				+ "select * from mk_paper_part where sheet_block_id=@id order by part_index;"
				+ "select * from mk_paper_area where sheet_block_id=@id order by block_code", id);
			if (ds.Tables[0].Rows.Count == 0) return new ReturnRet<SheetPaper>("没有找到答题卡：" + sheetBlockId);
			var block = ds.Tables[0].Rows[0];
			var sp = new SheetPaper
			{
				sheetBlock = new SheetBlock { SheetBlockId = sheetBlockId },
				testPaper = new TestPaper { TestPaperId = ToLong(block["test_paper_id"]), TestPaperTitle = block["test_paper_title"].ToString() },
			};
			// PerReadCount is kept at 1 or more because Paper.PaperSheet steps by it; a NULL
			// column reads as 0 through ToLong and becomes 1.
			var paper = sp.paper = new Paper
			{
				PerReadCount = Math.Max(1, (int)ToLong(block["per_read_count"])),
				ScanPara = new ScanPara { PixelDepthScan = (int)ToLong(block["pixel_depth_scan"]), ScanSolution = (int)ToLong(block["scan_solution"]) },
			};
			foreach (DataRow r in ds.Tables[1].Rows)
				paper.Add(new Part { PartIndex = (int)ToLong(r["part_index"]), IsHorizontal = ToLong(r["is_horizontal"]) != 0 });
			var rows = ds.Tables[2].Rows.Cast<DataRow>().ToList();
			foreach (var r in rows)
			{
				// Parts are matched by PartIndex, not by position; if no part has the area's
				// part_index, Part is null.
				var part = paper.FirstOrDefault(p => p.PartIndex == ToLong(r["part_index"]));
				// area_type picks the subclass, and an unknown type becomes a plain AreaRead.
				// option_value is a comma list; empty or NULL leaves the default bits 1 << i.
				// paper_sets holds value:block pairs, so "1:10,2:11" maps mark 1 to block 10.
				AreaRead area = r["area_type"].ToString() switch
				{
					"omr" => new AreaOmr
					{
						RectValueType = (RectValueType)ToLong(r["value_type"]), OptionString = r["option_string"].ToString(),
						OptionValue = r["option_value"] is string ov && ov.Length > 0 ? ov.Split(',').Select(int.Parse).ToArray() : null,
						PaperSets = r["paper_sets"] is string ps && ps.Length > 0 ? ps.Split(',').Select(x => x.Split(':')).ToDictionary(x => int.Parse(x[0]), x => int.Parse(x[1])) : null,
					},
					"option" => new AreaOmrOptions { MaxOptionCount = (int)ToLong(r["max_option_count"]) },
					"barcode" => new AreaBarcode(),
					"ocr" => new AreaOcr(),
					"handmark" => new AreaHandMark(),
					_ => new AreaRead(),
				};
				area.Part = part;
				area.BlockCode = (short)ToLong(r["block_code"]);
				area.Rect = new System.Drawing.Rectangle((int)ToLong(r["x"]), (int)ToLong(r["y"]), (int)ToLong(r["width"]), (int)ToLong(r["height"]));
				// A repeated block code replaces the earlier area.
				paper.AreasObject[area.BlockCode] = area;
				// A NULL title is DBNull rather than a string, so such an area falls back to its
				// block code in GetOmrTitle.
				if (r["title"] is string t) paper.Titles[area.BlockCode] = t;
				if (ToLong(r["is_user_code"]) != 0) (part.AreasUserCode ??= new List<AreaRead>()).Add(area);
			}
			// Linking waits until every area exists, because a parent may have a higher block code
			// than its rows. A row with parent_code set must be an option area whose parent is an
			// omr area, or the casts throw.
			foreach (var r in rows.Where(r => r["parent_code"] is not DBNull))
			{
				var row = (AreaOmrOptions)paper.AreasObject[(short)ToLong(r["block_code"])];
				var omr = (AreaOmr)paper.AreasObject[(short)ToLong(r["parent_code"])];
				row.AreaOmr = omr;
				omr.Options.Add(row);
			}
			return new ReturnRet<SheetPaper>(sp);
		}

		/// <summary>
		/// DBNull reads as 0, so missing numbers default to zero.
		/// </summary>
		static long ToLong(object o) => o is DBNull ? 0 : Convert.ToInt64(o);
	}

	public static class Client
	{
		public static class PaperSubjectService
		{
			public static ReturnRet<List<PaperSubject>> getList(long testPaperId)
			{
				try
				{
					var t = DataHelper.ExecuteDataset("select paper_subject_id, paper_subject_title from mk_paper_subject where test_paper_id=@id order by paper_subject_id",
						new DataPara("@id", testPaperId)).Tables[0];
					// Each subject is built from its id and title, in id order.
					return new ReturnRet<List<PaperSubject>>(t.Rows.Cast<DataRow>().Select(r => new PaperSubject(Convert.ToInt64(r[0]), r[1].ToString())).ToList());
				}
				catch (Exception e)
				{
					return new ReturnRet<List<PaperSubject>>(e.Message);
				}
			}
		}
	}
}
