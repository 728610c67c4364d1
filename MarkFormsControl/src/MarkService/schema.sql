-- The local data file of one project (data/<name>_data.db).
create table mk_test_paper (test_paper_id integer primary key, test_paper_title text not null default '');
create table mk_sheet_block (sheet_block_id integer primary key, test_paper_id integer not null, sheet_block_title text not null default '',
  is_default integer not null default 0, per_read_count integer not null default 1, pixel_depth_scan integer not null default 8, scan_solution integer not null default 150);
create table mk_paper_part (sheet_block_id integer not null, part_index integer not null, is_horizontal integer not null default 0, primary key (sheet_block_id, part_index));
-- area_type: omr (a group of option rows, or an exam number), option (a row of an omr: parent_code), barcode, ocr, handmark.
create table mk_paper_area (sheet_block_id integer not null, block_code integer not null, part_index integer not null, area_type text not null,
  parent_code integer, x integer not null default 0, y integer not null default 0, width integer not null default 0, height integer not null default 0,
  value_type integer not null default 0, option_string text not null default '', option_value text, max_option_count integer not null default 0,
  paper_sets text, is_user_code integer not null default 0, title text, primary key (sheet_block_id, block_code));
create table mk_paper_subject (paper_subject_id integer primary key, test_paper_id integer not null, paper_subject_title text not null default '');
create table bc_school (school_id integer primary key, school_title text not null default '');
create table mk_test_paper_roster (test_paper_id integer not null, exam_number text not null, student_id integer not null default 0,
  student_title text not null default '', school_id integer not null default 0, exam_room text not null default '', seat_number text not null default '',
  spellcode text not null default '', WbCode text not null default '');
create table mk_user_sheet_pages (user_sheet_pages_id integer primary key autoincrement, test_paper_id integer not null, sheet_block_id integer not null default 0,
  school_id integer not null default 0, exam_number text not null default '', page_index integer not null default 0, read_state_id integer not null default 0,
  read_message text not null default '', is_upload integer not null default 0, readed_exam_number integer not null default 0,
  readed_folding integer not null default 0, no_template_scanning integer not null default 0);
create table mk_user_sheet_answer (user_sheet_pages_id integer not null, block_code integer not null, value_type integer not null default 0,
  block_value integer not null default 0, block_string text not null default '', read_error_number integer not null default 0,
  is_identity integer not null default 0, is_proof integer not null default 0, is_proof_batch integer not null default 0,
  different_value integer not null default 0, pos_x real not null default 0, pos_y real not null default 0, primary key (user_sheet_pages_id, block_code));
-- The students that have sheets.
create table mk_user_sheet (test_paper_id integer not null, exam_number text not null, student_id integer not null default 0, primary key (test_paper_id, exam_number));
-- Per student: pages = the bits 1 << page_index of the sheets read.
create view v_mk_user_sheet as select test_paper_id, exam_number, sum(p) as pages, max(id) as user_sheet_pages_id from
  (select test_paper_id, exam_number, 1 << page_index as p, max(user_sheet_pages_id) as id from mk_user_sheet_pages where exam_number <> ''
   group by test_paper_id, exam_number, page_index) group by test_paper_id, exam_number;
create table sys_para (para_key text primary key, para_value text);
