-- 設定データベース（既定・ユーザー共通）のテーブルと初期データ.
-- DBAccess がデータフォルダにデータベースが無い時に実行する.

CREATE TABLE setting(
    id INTEGER PRIMARY KEY,
    available INTEGER DEFAULT 0,
    room_list_seq INTEGER DEFAULT 1,
    room_pitch INTEGER DEFAULT 200,
    room_floor_style INTEGER DEFAULT 0,
    room_floor_pattern INTEGER DEFAULT 0,
    room_tatami INTEGER DEFAULT 0,
    room_unit INTEGER DEFAULT 0,
    room_name_size INTEGER DEFAULT 0,
    room_kabe_color TEXT,
    room_font_name TEXT,
    room_font_style INTEGER DEFAULT 0,
    room_font_size INTEGER DEFAULT 12,
    room_font_underline INTEGER DEFAULT 0,
    room_font_forecolor TEXT,
    room_label INTEGER DEFAULT 0,
    room_label_frame INTEGER DEFAULT 0,
    room_label_color TEXT,
    string_font_name TEXT,
    string_font_style INTEGER DEFAULT 0,
    string_font_size INTEGER DEFAULT 12,
    string_font_underline INTEGER DEFAULT 0,
    string_font_forecolor TEXT,
    string_label INTEGER DEFAULT 0,
    string_label_frame INTEGER DEFAULT 0,
    string_label_color TEXT,
    grid_line_color TEXT,
    grid_parting_line_color TEXT,
    grid_background_color TEXT,
    grid_center_color TEXT,
    use_guidline INTEGER DEFAULT 0,
    kaidan_arrow INTEGER DEFAULT 0,
    sunpou_pattern INTEGER DEFAULT 0,
    sunpou_visible INTEGER DEFAULT 0,
    auto_snap_relative INTEGER DEFAULT 0,
    auto_grad_style INTEGER DEFAULT 1,
    aws_access_key TEXT,
    aws_secret_key TEXT,
    aws_cmk_key TEXT,
    aws_use_cloud INTEGER DEFAULT 0,
    aws_auto_update INTEGER DEFAULT 0,
    aws_user_name TEXT,
    aws_path_part TEXT);

CREATE TABLE setting_image(
    id INTEGER PRIMARY KEY,
    size_value INTEGER DEFAULT 0,
    size_width INTEGER DEFAULT 0,
    size_height INTEGER DEFAULT 0,
    file_format INTEGER DEFAULT 0,
    floor_pattern INTEGER DEFAULT 0,
    floor_tatami INTEGER DEFAULT 0,
    floor_style INTEGER DEFAULT 0,
    effect_style INTEGER DEFAULT 0);

CREATE TABLE room_list_name(
    list_seq INTEGER PRIMARY KEY,
    list_name TEXT,
    disp_code INTEGER DEFAULT 0,
    base_seq INTEGER DEFAULT 0);

CREATE TABLE room_group_list(
    group_id INTEGER PRIMARY KEY,
    group_name TEXT,
    disp_code INTEGER DEFAULT 0);

CREATE TABLE room_list(
    seq INTEGER,
    sub_seq INTEGER,
    group_id INTEGER DEFAULT 0,
    room_name TEXT,
    room_disp_name TEXT,
    size_disp INTEGER DEFAULT 0,
    color INTEGER DEFAULT 0,
    floor_color INTEGER DEFAULT 0,
    floor_style INTEGER DEFAULT 0,
    wall INTEGER DEFAULT 0,
    texture INTEGER DEFAULT 0,
    image_path TEXT DEFAULT '',
    favorite INTEGER DEFAULT 0,
    disp_code INTEGER DEFAULT 0,
    PRIMARY KEY(seq, sub_seq));

CREATE TABLE room_type(
    id INTEGER PRIMARY KEY);

CREATE TABLE tategu_group_list(
    group_id INTEGER PRIMARY KEY,
    group_name TEXT);

CREATE TABLE tategu_list(
    seq INTEGER PRIMARY KEY,
    group_id INTEGER DEFAULT 0,
    tategu_name TEXT);

CREATE TABLE bihin_group_list(
    group_id INTEGER PRIMARY KEY AUTOINCREMENT,
    group_name TEXT,
    disp_code INTEGER DEFAULT 0,
    gaikou INTEGER DEFAULT 0,
    tab_code INTEGER DEFAULT 0);

CREATE TABLE bihin_list(
    seq INTEGER PRIMARY KEY AUTOINCREMENT,
    bihin_name TEXT,
    path TEXT,
    group_id INTEGER DEFAULT 0,
    favorite INTEGER DEFAULT 0,
    disp_code INTEGER DEFAULT 0,
    visibility INTEGER DEFAULT 0,
    gaikou INTEGER DEFAULT 0,
    houi INTEGER DEFAULT 0,
    kaidan INTEGER DEFAULT 0,
    init_anchor INTEGER DEFAULT 0,
    class_id INTEGER DEFAULT 0,
    width INTEGER DEFAULT 0,
    height INTEGER DEFAULT 0);

CREATE TABLE floor_list(
    seq INTEGER PRIMARY KEY,
    available INTEGER DEFAULT 0);

CREATE TABLE color_pattern_list(
    id INTEGER PRIMARY KEY);

CREATE TABLE color_pattern(
    id INTEGER PRIMARY KEY);

INSERT INTO setting(id, available, room_list_seq, room_pitch, room_floor_style, room_floor_pattern, room_tatami, room_unit, room_name_size,
    room_kabe_color, room_font_name, room_font_size, room_font_forecolor, room_label_color,
    string_font_name, string_font_size, string_font_forecolor, string_label_color,
    grid_line_color, grid_parting_line_color, grid_background_color, grid_center_color, sunpou_pattern, sunpou_visible, aws_user_name, aws_path_part)
VALUES(1, 1, 1, 200, 1, 1, 1, 0, 1,
    '#FF000000', 'Meiryo UI', 12, '#FF000000', '#FFFFFFFF',
    'Meiryo UI', 12, '#FF000000', '#FFFFFFFF',
    '#FFE0E0E0', '#FFB0B0B0', '#FFFFFFFF', '#FF808080', 1, 1, '', '');

INSERT INTO setting_image(id, size_value, size_width, size_height, file_format, floor_pattern, floor_tatami, floor_style, effect_style)
VALUES(1, 0, 1920, 1080, 0, 1, 1, 1, 0);

INSERT INTO room_list_name(list_seq, list_name, disp_code, base_seq) VALUES(1, '標準', 1, 1);

INSERT INTO room_group_list(group_id, group_name, disp_code) VALUES(1, '居室', 1);
INSERT INTO room_group_list(group_id, group_name, disp_code) VALUES(2, '水まわり', 2);
INSERT INTO room_group_list(group_id, group_name, disp_code) VALUES(3, 'その他', 3);

INSERT INTO room_list(seq, sub_seq, group_id, room_name, room_disp_name, size_disp, color, floor_color, floor_style, wall) VALUES(1, 1, 1, '洋室', '洋室', 1, 4294967295, 4294303411, 6, 1);
INSERT INTO room_list(seq, sub_seq, group_id, room_name, room_disp_name, size_disp, color, floor_color, floor_style, wall) VALUES(1, 2, 1, '和室', '和室', 1, 4294967295, 4293452976, 6, 1);
INSERT INTO room_list(seq, sub_seq, group_id, room_name, room_disp_name, size_disp, color, floor_color, floor_style, wall) VALUES(1, 3, 1, 'LDK', 'LDK', 1, 4294967295, 4294303411, 6, 1);
INSERT INTO room_list(seq, sub_seq, group_id, room_name, room_disp_name, size_disp, color, floor_color, floor_style, wall) VALUES(1, 4, 1, 'リビング', 'リビング', 1, 4294967295, 4294303411, 6, 1);
INSERT INTO room_list(seq, sub_seq, group_id, room_name, room_disp_name, size_disp, color, floor_color, floor_style, wall) VALUES(1, 5, 1, 'ダイニング', 'ダイニング', 1, 4294967295, 4294303411, 6, 1);
INSERT INTO room_list(seq, sub_seq, group_id, room_name, room_disp_name, size_disp, color, floor_color, floor_style, wall) VALUES(1, 6, 2, '台所', '台所', 1, 4294967295, 4294965468, 6, 1);
INSERT INTO room_list(seq, sub_seq, group_id, room_name, room_disp_name, size_disp, color, floor_color, floor_style, wall) VALUES(1, 7, 2, '浴室', '浴室', 1, 4294967295, 4292931839, 6, 1);
INSERT INTO room_list(seq, sub_seq, group_id, room_name, room_disp_name, size_disp, color, floor_color, floor_style, wall) VALUES(1, 8, 2, '洗面所', '洗面所', 1, 4294967295, 4292931839, 6, 1);
INSERT INTO room_list(seq, sub_seq, group_id, room_name, room_disp_name, size_disp, color, floor_color, floor_style, wall) VALUES(1, 9, 2, 'トイレ', 'トイレ', 1, 4294967295, 4292931839, 6, 1);
INSERT INTO room_list(seq, sub_seq, group_id, room_name, room_disp_name, size_disp, color, floor_color, floor_style, wall) VALUES(1, 10, 3, '玄関', '玄関', 1, 4294967295, 4292664540, 6, 1);
INSERT INTO room_list(seq, sub_seq, group_id, room_name, room_disp_name, size_disp, color, floor_color, floor_style, wall) VALUES(1, 11, 3, '廊下', '廊下', 1, 4294967295, 4294303411, 6, 1);
INSERT INTO room_list(seq, sub_seq, group_id, room_name, room_disp_name, size_disp, color, floor_color, floor_style, wall) VALUES(1, 12, 3, '収納', '収納', 1, 4294967295, 4294967295, 6, 1);
INSERT INTO room_list(seq, sub_seq, group_id, room_name, room_disp_name, size_disp, color, floor_color, floor_style, wall) VALUES(1, 13, 3, 'バルコニー', 'バルコニー', 1, 4294967295, 4292664540, 6, 1);

INSERT INTO tategu_group_list(group_id, group_name) VALUES(0, '引き違い');
INSERT INTO tategu_group_list(group_id, group_name) VALUES(1, '開き戸');
INSERT INTO tategu_group_list(group_id, group_name) VALUES(2, '折戸');
INSERT INTO tategu_group_list(group_id, group_name) VALUES(3, 'その他');
INSERT INTO tategu_list(seq, group_id, tategu_name) VALUES(1, 0, '引き違い一枚');
INSERT INTO tategu_list(seq, group_id, tategu_name) VALUES(2, 0, '引き違い二枚');
INSERT INTO tategu_list(seq, group_id, tategu_name) VALUES(3, 0, '引き違い三枚');
INSERT INTO tategu_list(seq, group_id, tategu_name) VALUES(4, 0, '引き違い四枚');
INSERT INTO tategu_list(seq, group_id, tategu_name) VALUES(22, 1, '片開き');
INSERT INTO tategu_list(seq, group_id, tategu_name) VALUES(23, 1, '親子');
INSERT INTO tategu_list(seq, group_id, tategu_name) VALUES(24, 1, '両開き');
INSERT INTO tategu_list(seq, group_id, tategu_name) VALUES(25, 1, '片開き＋フィックス');
INSERT INTO tategu_list(seq, group_id, tategu_name) VALUES(26, 1, '親子袖つき');
INSERT INTO tategu_list(seq, group_id, tategu_name) VALUES(39, 1, '片引き戸');
INSERT INTO tategu_list(seq, group_id, tategu_name) VALUES(47, 2, '折れ戸');
INSERT INTO tategu_list(seq, group_id, tategu_name) VALUES(13, 3, '三角（出幅大）');
INSERT INTO tategu_list(seq, group_id, tategu_name) VALUES(14, 3, '箱（出幅大）');
INSERT INTO tategu_list(seq, group_id, tategu_name) VALUES(15, 3, '台形（出幅大）');
INSERT INTO tategu_list(seq, group_id, tategu_name) VALUES(16, 3, 'ボウ');
INSERT INTO tategu_list(seq, group_id, tategu_name) VALUES(21, 3, 'コーナー出窓');
INSERT INTO tategu_list(seq, group_id, tategu_name) VALUES(28, 3, '半開き');
INSERT INTO tategu_list(seq, group_id, tategu_name) VALUES(31, 3, '壁消去');
INSERT INTO tategu_list(seq, group_id, tategu_name) VALUES(32, 3, '完全開口');
INSERT INTO tategu_list(seq, group_id, tategu_name) VALUES(33, 3, 'くり貫き開口（上框）');
INSERT INTO tategu_list(seq, group_id, tategu_name) VALUES(34, 3, '下がり壁開口');
INSERT INTO tategu_list(seq, group_id, tategu_name) VALUES(63, 3, 'シャッター');
INSERT INTO tategu_list(seq, group_id, tategu_name) VALUES(64, 3, 'FIX窓');
INSERT INTO tategu_list(seq, group_id, tategu_name) VALUES(65, 3, '上げ下げ窓');
INSERT INTO tategu_list(seq, group_id, tategu_name) VALUES(66, 3, 'ジャロジー窓');

-- 備品: 各パネルで試せるだけの仮の図形. 図形ファイル(src/Data/Files の備品・外構・シンボルフォルダ)は DBAccess がデータベースを作る時にデータフォルダに書き出す.
-- グループ1は備品パネルの基本タブ(tab_code 0)、13は階段の部品(備品パネルのタブには出さない)、15は外構(gaikou 1). 方位はグループ無し(0).
INSERT INTO bihin_group_list(group_id, group_name, disp_code, gaikou, tab_code) VALUES(1, '家具', 1, 0, 0);
INSERT INTO bihin_group_list(group_id, group_name, disp_code, gaikou, tab_code) VALUES(13, '階段', 13, 0, 2);
INSERT INTO bihin_group_list(group_id, group_name, disp_code, gaikou, tab_code) VALUES(15, '外構', 15, 1, 0);
INSERT INTO bihin_list(seq, bihin_name, path, group_id, disp_code, visibility, gaikou, houi, kaidan, init_anchor, class_id, width, height) VALUES(1, 'テーブル', '備品\家具\テーブル.fig', 1, 1, 1, 0, 0, 0, 0, 1, 1200, 750);
INSERT INTO bihin_list(seq, bihin_name, path, group_id, disp_code, visibility, gaikou, houi, kaidan, init_anchor, class_id, width, height) VALUES(2, 'ベッド', '備品\家具\ベッド.fig', 1, 2, 1, 0, 0, 0, 0, 1, 1000, 2000);
INSERT INTO bihin_list(seq, bihin_name, path, group_id, disp_code, visibility, gaikou, houi, kaidan, init_anchor, class_id, width, height) VALUES(3, '植栽', '外構\植栽.fig', 15, 1, 1, 1, 0, 0, 0, 1, 1000, 1000);
INSERT INTO bihin_list(seq, bihin_name, path, group_id, disp_code, visibility, gaikou, houi, kaidan, init_anchor, class_id, width, height) VALUES(4, '方位', 'シンボル\方位.fig', 0, 1, 1, 0, 1, 0, 9, 1, 600, 1000);
INSERT INTO bihin_list(seq, bihin_name, path, group_id, disp_code, visibility, gaikou, houi, kaidan, init_anchor, class_id, width, height) VALUES(5, '直階段', '備品\階段\直階段.fig', 13, 1, 1, 0, 0, 1, 0, 1, 910, 1820);

INSERT INTO floor_list(seq, available) VALUES(1, 1);
INSERT INTO floor_list(seq, available) VALUES(2, 1);
INSERT INTO floor_list(seq, available) VALUES(3, 1);
INSERT INTO floor_list(seq, available) VALUES(4, 1);
INSERT INTO floor_list(seq, available) VALUES(5, 1);
INSERT INTO floor_list(seq, available) VALUES(6, 1);
INSERT INTO floor_list(seq, available) VALUES(7, 1);
INSERT INTO floor_list(seq, available) VALUES(8, 1);
INSERT INTO floor_list(seq, available) VALUES(9, 1);
INSERT INTO floor_list(seq, available) VALUES(10, 1);
INSERT INTO floor_list(seq, available) VALUES(11, 1);
INSERT INTO floor_list(seq, available) VALUES(12, 1);
INSERT INTO floor_list(seq, available) VALUES(13, 1);
