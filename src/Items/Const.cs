/*
 * Central store of user-interface text, mostly Japanese captions for tabs, labels, buttons, check
 * boxes and grid columns. It also holds column lists for grids, allowed input extensions, CSV
 * headers, and special folder names and patterns. Everything is static, and the lists are built by
 * field initializers that run in declaration order when Const is first used. UID is computed from
 * PathInfo.GetUID(null) at that same point. The column lists are exposed through read-only
 * properties that hand out the shared list instances.
 */
using System;
using System.Linq;
using System.IO.Compression;
using System.Collections.Generic;
using System.Management;
using System.Net.Http;
using System.Net.Sockets;
using System.Security;
using System.Windows.Forms;
using Microsoft.VisualBasic;
using Microsoft.Win32;
using calvaVan;
using calvaVan.Common;
using calvaVan.Controls;
using calvaVan.Global;

namespace calvaVan.Items {
    public static class Const {
        /// <summary>
        /// Column order for the recorded-file grid; the size caption is a literal equal to
        /// txt_Column_Size but not tied to it, so changing that constant leaves this list
        /// unchanged.
        /// </summary>
        private static readonly List<string> columnsRecFiles = new List<string>() {
            txt_Column_RecDate,
            txt_Column_Name,
            txt_Column_Tag,
            txt_Column_ProgramName,
            txt_Column_Directory,
            "サイズ",
            txt_Column_Duration,
            txt_Column_Id
        };

        /// <summary>
        /// Three columns for the encode result list; the size entry is again a literal matching
        /// txt_RecColumnSize.
        /// </summary>
        private static readonly List<string> columnsRecResult = new List<string>() {
            txt_RecColumnName,
            "サイズ",
            txt_RecColumnTime
        };

        /// <summary>
        /// Source and destination columns for the organize view, the same captions as
        /// txt_Column_Source and txt_Column_Destination.
        /// </summary>
        private static readonly List<string> columnsOrganize = new List<string>() {
            txt_Column_Source,
            txt_Column_Destination
        };
        // 入力として許可する拡張子
        public static readonly List<string> AllowExtentions = new List<string> { extTs, extMp4, ".mpg", ".mpeg", ".mov", ".mp3", ".wav" };

        /// <summary>
        /// Read from the assembly's product name when Const is first touched.
        /// </summary>
        public static string AppName = Application.ProductName;

        /// <summary>
        /// Computed once at type initialization; the private setter keeps outside code from
        /// replacing it.
        /// </summary>
        public static string UID { get; private set; } = PathInfo.GetUID(null);

        public static List<string> CsvHeaderTVDB = new List<string>() { txt_Column_Tag, txt_Column_ProgramName };
        public static List<string> CsvHeaderSTRR = new List<string>() { "置換前", "置換後" };

        /// <summary>
        /// Joined once at initialization into comma-separated header lines. These initializers must
        /// stay after the lists they read, since static fields initialize in order and String.Join
        /// throws on a null list. Later changes to the header lists do not update these strings.
        /// </summary>
        public static string CsvHeadTVDB = String.Join(",", CsvHeaderTVDB);
        public static string CsvHeadSTRR = String.Join(",", CsvHeaderSTRR);

        /// <summary>
        /// Folder name and file suffix for encode logs; the folder name also appears literally in
        /// PattDenyDir.
        /// </summary>
        public const string EncodeLog_SaveDirectory = "encResult";
        public const string EncodeLog_Suffix = "_encinfo.txt";
        public const string Empty = "";
        public const string CRLF = "\r\n";
        public const string TAB = "\t";

        public const string FormName = "MainForm";

        // shiftJISで文字化けが発生することを懸念して内部文字コードを通常と変えておく
        public const string InternalEnc = "shift_jis";

        // ディレクトリに表記された場合に正規化の対象外とするフォルダ名
        public const string DirectoryNameArchive = "ARCHIVES";
        // 重複排除時に別の場所へファイルを移動するフォルダ名
        public const string DuplicateFileMoveDirectory = "_ISFILE";

        /// <summary>
        /// Pipe-separated alternatives of folder names to skip. _ISFILE and encResult are written
        /// out rather than built from DuplicateFileMoveDirectory and EncodeLog_SaveDirectory, so
        /// renaming either constant requires editing this string too.
        /// </summary>
        public const string PattDenyDir = "$|@|GMT|RECYCLE|System|_ISFILE|encResult";
        public const string DefaultGenre = "未分類";
        /// <summary>
        /// Tag form of DefaultGenre with a leading #, written as a separate literal that must be
        /// kept in step with it by hand.
        /// </summary>
        public const string DefaultHushTag = "#未分類";
        public const string extTs = ".ts";
        public const string extMp4 = ".mp4";

        /// <summary>
        /// Wildcard search pattern for the same extension as extMp4.
        /// </summary>
        public const string patternRec = "*.mp4";
        /// <summary> タブ表記 </summary>
        public const string tabNameFileList = "ファイル管理";
        public const string tabNameOrganize = "番組整理";
        public const string tabNameTVDB = "TVDB";
        public const string tabNameReplace = "置換DB";
        public const string tabNameEncode = "エンコード";
        public const string tabNameSettings = "設定";

        /// <summary> LabelとButton </summary>
        public const string txt_lbl_info = "移動結果";
        public const string txt_lbl_result = "結果ログ";
        public const string txt_Reference = "選択";
        public const string txt_btn_exe_start = "開始";
        public const string txt_btn_exe_save = "保存";
        public const string txt_btn_exe_delete = "削除";
        public const string txt_btn_tvdb = "TVDBを生成する";
        public const string txt_btn_cancel = "キャンセル";

        /// <summary> row1:lbl 2:cbx </summary>

        public const string txt_btn_Exe = "実行";

        /// <summary>row 1</summary>
        public const string txt_cbx_target = "ファイル名で検索";          // getTargetList
        public const string txt_cbx_mode_filemove = "ファイル移動";       // getModeType
        public const string txt_cbx_mode_normalize = "ファイル名正規化";  // getModeType
        public const string txt_cbx_mode_both = "正規化と移動";           // getModeType
        public const string txt_cbx_amb = "あいまいに検索";               // getTargetType

        /// <summary>row 2</summary>
        public const string txt_lbl_setting_item0 = "ルートフォルダ";
        public const string txt_lbl_setting_item1 = "番組整理用CSV";
        public const string txt_lbl_setting_item2 = "番組名整形用CSV";
        public const string txt_lbl_setting_item3 = "エンコード作業用フォルダ";
        public const string txt_lbl_setting_item4 = "TSファイル保存フォルダ";
        /// <summary>row 3</summary>
        public const string txt_lbl_setting_item5 = "エンコードオプション";

        /// <summary>row 4</summary>
        public const string txt_cbx_AutoClose = "エンコード処理後に自動で閉じる";
        public const string txt_cbx_ClosingStanBy = "エンコード後に休止へ移行";

        /// <summary>row 5</summary>
        public const string txt_lbl_nonStanbyExe = "指定パスが稼働中は休止しない";

        /// <summary>row 7</summary>
        public const string txt_cbx_Minimized = "コマンドラインエンコードで最小化する";
        public const string txt_cbx_ClosingAction = "エンコード中は閉じない";
        public const string txt_lbl_setting_system = "システム設定";

        /// <summary>row 8</summary>
        public const string txt_cbx_SendToRecycle = "「削除」はゴミ箱へ送る";

        /// <summary>row 9</summary>
        public const string txt_setting_behavior = "エンコード中のアクション";
        public const string txt_setting_notify = "エンコード完了通知";
        public const string txt_lbl_encoder = "使用エンコーダー";
        public const string txt_lbl_encquality = "エンコード品質";
        public const string txt_lbl_setting_path = "パス";

        /// <summary>row 10</summary>
        public const string txt_lbl_usertheme = "カラーテーマ";

        /// <summary>row 1</summary>
        public const string txt_cbx_option = "ファイルパスで検索";     // ManagementRecordingFiles
        /// <summary>row 2</summary>
        public const string txt_tbx_EncResult = "TSファイルをドラッグしてください";
        /// <summary>helper</summary>
        public const string txt_cbx_skip = "すべて検索";

        public const string txt_Column_Source = "現在の場所";
        public const string txt_Column_Destination = "移動先";
        public const string txt_Column_Duplicate = "重複と思われるファイル";

        public const string txt_openRootDirectory = "ルートフォルダを開く";
        public const string txt_foldering = "フォルダリング";
        public const string txt_RandomView = "ランダムビュー";
        public const string txt_EncodeView = "エンコード待機リスト";
        public const string txt_AutoDuration = "再生時間を自動取得";
        public const string txt_RollBack = "ロールバックフォルダを開く";
        public const string txt_generateHtml = "ファイルリストをHTMLで出力";
        public const string txt_GenerateDummyData = "ダミーデータを指定フォルダに出力";
        public const string txt_DirectoryCleanUp = "ディレクトリクリーンアップ";

        public const string txt_Column_Delete = "削除";
        public const string txt_Column_RecDate = "録画日";
        public const string txt_Column_Directory = "フォルダ";
        public const string txt_Column_Name = "名前";
        public const string txt_Column_Size = "サイズ";
        public const string txt_Column_Tag = "タグ";
        public const string txt_Column_ProgramName = "番組名";
        public const string txt_Column_Duration = "再生時間";
        public const string txt_Column_Id = "ID";
        public const string txt_RecColumnName = "ファイル名";
        public const string txt_RecColumnTime = "エンコード時間";
        public const string txt_RecColumnSize = "サイズ";
        /// <summary>
        /// Ends with two CRLF pairs so the appended file list starts after a blank line.
        /// </summary>
        public const string txt_body = "以下のファイルがエンコードされました\r\n\r\n";
        /// <summary>
        /// Zero duration in hh:mm:ss form, used as the placeholder before a duration is known.
        /// </summary>
        public const string txt_defaultDuration = "00:00:00";
        public const string txt_All = "すべて";
        public const string txt_FailGetDuration = "取得できません";
        /// <summary>
        /// Returns the shared list instance, so an entry one caller adds is seen by every later
        /// reader; the same holds for the two properties below.
        /// </summary>
        public static List<string> ColumnsRecFiles { get => columnsRecFiles; }

        public static List<string> ColumnsRecResult { get => columnsRecResult; }
        public static List<string> ColumnsOrganize { get => columnsOrganize; }
    }
}
