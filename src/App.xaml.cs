/*
 * Starts the application. Command-line arguments are parsed into the static flags and IeloveArgs.
 * A per-user data folder under LocalApplicationData is created and registered as DataDirectory.
 * Fixture data is converted before the settings load, a trial run is counted, and the main window
 * is shown with the trial plan stored in AppStorage. The static fields keep what ReadArgs found
 * for the rest of the process.
 */
using IxbeZo.Data;
using IxbeZo.Data.Storage;
using System;
using System.IO;
using System.Windows;

namespace IxbeZo
{
    /// <summary>
    /// App.xaml の相互作用ロジック
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// 提携先モード. プランの制限を外すため、コマンドラインからは設定しない.
        /// </summary>
        public static bool almevikMode;

        /// <summary>
        /// メンテナンスモード(コマンドライン "/mente").
        /// </summary>
        public static bool menteMode;

        /// <summary>
        /// 掲載サイトからの起動(コマンドラインに "名前=値" の引数がある時). 自動保存しない.
        /// </summary>
        public static bool ieloveMode;

        /// <summary>
        /// 掲載サイトへのアップロードに渡す起動引数.
        /// </summary>
        public static IeloveArgs ieloveArgs = new IeloveArgs();

        /// <summary>
        /// 掲載サイトの起動引数.
        /// </summary>
        public class IeloveArgs
        {
            public string AccountId { get; set; }
            public string GroupId { get; set; }
            public string BknType { get; set; }
            public string TemplateId { get; set; }
            public string BknId { get; set; }
            public string ImageNum { get; set; }
            public string Key { get; set; }
            /// <summary>
            /// アップロードに成功した時true.
            /// </summary>
            public bool IsEnableTemplate { get; set; }
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            ReadArgs(e.Args);

            // データフォルダ(|DataDirectory|)
            var dataDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "IxbeZo");
            // CreateDirectory does nothing when the folder already exists, so this step can run on
            // every start.
            Directory.CreateDirectory(dataDirectory);
            // Registers the folder as the AppDomain value DataDirectory, which the |DataDirectory|
            // placeholder resolves to. It is set before the conversion and the settings load below
            // so that both see this folder.
            AppDomain.CurrentDomain.SetData("DataDirectory", dataDirectory);

            // 備品は既定データベースに取り込む. ユーザーデータベースは初回の読み込みで既定データベースから作られるため、その前に行う.
            Conversion.BihinDataConversion();
            SettingsStorage.Instance.Load();

            // ライセンス認証はここに無いため、体験版で起動する.
            Plan plan = PlanFactory.Trial;
            Trial.CountTrialRun();

            var mainWindow = new MainWindow();
            AppStorage.Instance.Plan = plan;
            mainWindow.Show();
        }

        /// <summary>
        /// コマンドライン引数を読む. "/mente" と、掲載サイトの "名前=値" (accountId, groupId, bknType, templateId, bknId, imageNum, key).
        /// </summary>
        private static void ReadArgs(string[] args)
        {
            // Each argument is read on its own, and later arguments overwrite earlier ones, so
            // passing key twice keeps the last value.
            foreach (var arg in args)
            {
                if (arg == "/mente")
                {
                    menteMode = true;
                    continue;
                }
                int index = arg.IndexOf('=');
                // Skips arguments with no '=' (index -1) and arguments that start with '=' (index
                // 0), which would give an empty name.
                if (index <= 0) continue;
                // The argument is split at the first '=', so "key=a=b" gives name key and value
                // "a=b". "key=" gives an empty value but still switches the mode on.
                string value = arg.Substring(index + 1);
                switch (arg.Substring(0, index))
                {
                    case "accountId": ieloveArgs.AccountId = value; break;
                    case "groupId": ieloveArgs.GroupId = value; break;
                    case "bknType": ieloveArgs.BknType = value; break;
                    case "templateId": ieloveArgs.TemplateId = value; break;
                    case "bknId": ieloveArgs.BknId = value; break;
                    case "imageNum": ieloveArgs.ImageNum = value; break;
                    case "key": ieloveArgs.Key = value; break;
                    // Unknown names continue the loop before ieloveMode is set, so only the seven
                    // listed names switch the mode on.
                    default: continue;
                }
                ieloveMode = true;
            }
        }
    }
}
