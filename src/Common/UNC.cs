/*
 * Copies one fixed file from a network share into the working directory. It first drops any
 * existing connection to the share and tries the copy. If that throws, it asks for a user name and
 * password on the console, connects to the share through the mpr.dll WNet functions, copies again
 * and then cancels that connection. Return codes from the WNet calls are only written to the
 * console.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace calvaVan.Common
{
    public class UNC
    {
        /// <summary>
        /// 共有フォルダ「\\サーバー名\フォルダーの名前」. コピー元はこの中の同じファイル名.
        /// </summary>
        public static string ShareName { get; set; } = @"\\192.168.11.200\Public";
        /// <summary>
        /// Computed on each read, so a ShareName set before Connection changes both the share and
        /// the source file.
        /// </summary>
        private static string _sourceFilePath => ShareName + @"\新しいテキスト ドキュメント.txt";
        /// <summary>
        /// A relative path, so the copy lands in the process's current directory.
        /// </summary>
        private static readonly string _destFilePath = @"./新しいテキスト ドキュメント.txt";


        private const string _dllName = "mpr.dll";

        /// <summary>
        /// The field order must match the Win32 NETRESOURCE structure, and the strings are
        /// marshaled as wide strings to match the Unicode entry points.
        /// </summary>
        internal struct NETRESOURCE
        {
            public int dwScope;                //リソースのスコープ
            public int dwType;                 //リソースの種類
            public int dwDisplayType;          //ネットワークコンテナの種類リソースの種類
            public int dwUsage;                //リソースの使用法
            [MarshalAs(UnmanagedType.LPWStr)]
            public string lpLocalName;         //マップされたローカルデバイス名
            [MarshalAs(UnmanagedType.LPWStr)]
            public string lpRemoteName;        //マップされた共有フォルダのパス
            [MarshalAs(UnmanagedType.LPWStr)]
            public string lpComment;           //リソースに関する備考
            [MarshalAs(UnmanagedType.LPWStr)]
            public string lpProvider;          //ローカルデバイスにマップを作成したプロバイダ
        }

        //引数：「dllの名前」「この関数に与える名前」「文字コード」
        [DllImport(_dllName,
                    EntryPoint = "WNetAddConnection2",
                    CharSet = CharSet.Unicode)]
        static extern int WNetAddConnection2(ref NETRESOURCE lpNetResource, string lpPassword, string lpUsername, int dwFlags);

        [DllImport(_dllName,
                    EntryPoint = "WNetCancelConnection2",
                    CharSet = CharSet.Unicode)]
        static extern int WNetCancelConnection2(string lpName, int dwFlags, Boolean fForce);
        //string lpName 　接続を解除するデバイスまたは接続を指定

        /// <summary>
        /// PC側⇒共有フォルダ
        /// 共有フォルダ⇒PC
        /// </summary>
        public static void Connection()
        {
            try
            {
                // fForce true drops the connection even when files are open on it; when no
                // connection exists, a nonzero error code is printed.
                var retval1 = WNetCancelConnection2(ShareName, 0, true);
                Console.WriteLine(retval1);

                if (File.Exists(_destFilePath))
                {
                    // File.Copy without overwrite throws when the target exists, so the old copy
                    // is deleted first.
                    File.Delete(_destFilePath);
                }
                File.Copy(_sourceFilePath, _destFilePath);
            }
            catch (Exception)
            {
                Console.WriteLine(@"認証情報で接続します.");
                NETRESOURCE MyNetResource = new NETRESOURCE()
                {
                    dwScope = 0,
                    dwType = 1,
                    dwDisplayType = 0,              //現在使用していない値
                    dwUsage = 0,                    //現在使用していない値
                    lpLocalName = "",
                    lpRemoteName = ShareName,       //「\\サーバー名\フォルダーの名前」共有フォルダのパスを 
                    lpProvider = ""
                };

                try
                {
                    Console.WriteLine(@"ユーザー名");
                    string User = Console.ReadLine();
                    Console.WriteLine(@"パスワード");
                    string Pass = Console.ReadLine();

                    var retval1 = WNetCancelConnection2(ShareName, 0, true);
                    Console.WriteLine(retval1);

                    // ネットワークドライブの接続
                    var retval2 = WNetAddConnection2(ref MyNetResource, Pass, User, 0);//0は何事にもかかわらず常に接続する
                    // WNetAddConnection2 returns 0 on success or a Win32 error code; the code is
                    // only written out here.
                    Console.WriteLine(retval2);

                    Console.WriteLine(@"認証が成功しました.");
                    Console.WriteLine(@"接続しました.");

                }
                catch (Exception)
                {
                }
                // This copy is outside the inner try, so if it throws, the exception leaves
                // Connection and the cancel below does not run.
                File.Copy(_sourceFilePath, _destFilePath);

                //共有フォルダの　『解除』
                var retval3 = WNetCancelConnection2(ShareName, 0, true);
                Console.WriteLine(@"切断しました.");
                Console.WriteLine(retval3);
            }
            Console.WriteLine("終了");
        }
    }
}
