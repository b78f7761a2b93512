/*
 * Implements the trial plan. It counts launches in a file in the data folder, and treats the trial
 * as over once the count passes a limit or 90 days pass from that file's creation. After that,
 * CheckPlan refuses printing, image output, saving, transparency and the bihin operations. It also
 * supplies a semi-transparent message text with mixed font sizes, and a dialog for the refusal
 * notice.
 */
using IxbeZo.CadLib;
using IxbeZo.Constants;
using IxbeZo.Utils;
using IxbeZo.Views.Info;
using System;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Media;

namespace IxbeZo.Data {
	public class Trial : Plan {
		private static readonly string IMAGE_URI = "gradation200a_0423.png";
		private static readonly string NAME = "トライアル";
		private static readonly string skbn = "";
		private static int cntTrialRun = 0;
		private static SolidColorBrush mb = new SolidColorBrush(Colors.Crimson);
		private static readonly Point messagePoint = new Point(5, 0);

		private static readonly string tmsg1 = "トライアル（体験版）で起動中！\n" +
		"ファイルの保存、出力ができません！\n";
		private static readonly string tmsg2 = "■無料体験中の方： " +
		"体験の上限回数に達しました。\n" +
		"■購入済みの方： " +
		"ソフト起動時の「ライセンスメニュー」より認証を行ってください。\n\nご購入・お問い合わせは  TEL:";
		private static readonly string tmsg3 = "00-0000-0000";
		private static readonly string tmsg4 = "まで";
		private static readonly FormattedText trialMessageText =
			new FormattedText(tmsg1 + tmsg2 + tmsg3 + tmsg4,
							  CultureInfo.GetCultureInfo("ja-JP"),
							  FlowDirection.LeftToRight,
							  new Typeface("Verdana"),
																	18, mb);

		protected override string ImageUri { get { return IMAGE_URI; } }
		protected override string Name { get { return NAME; } }
		public override string SKBN { get { return skbn; } }
		public override PlanType Type { get { return PlanType.Trial; } }
		public override Plan GetPlan { get; }
		/// <summary>
		/// almevikMode bypasses every check. Print, image output, save and bihin import show the
		/// dialog before refusing; bihin file in/out and transparency refuse silently; any other
		/// CheckType is allowed.
		/// </summary>
		public override bool CheckPlan(CheckType type, object obj) {
			if (App.almevikMode) {
				return true;
			}
			switch (type) {
				case CheckType.print:                   //印刷
				case CheckType.imageOut:                //画像出力
				case CheckType.save:                    //保存
				case CheckType.bihin:                   //備品取込
					if (IsExpired) {
						ShowMessage();
						return false;
					}
					break;
				case CheckType.bihinFileInOut:          //備品ファイル入力、出力
					if (IsExpired) {
						return false;
					}
					break;
				case CheckType.imageTransparency:       //透明化
					if (IsExpired) {
						return false;
					}
					break;
			}
			return true;
		}

		public override object GetPlanValue(CheckType tyep) { return null; }
		public override void SetPlanValue(CadView cadView) { }
		public override void SetPlanView(MainWindow mw) { SetView(mw.ViewModel); }

		public static int CntTrialRun {
			get { return Trial.cntTrialRun; }
			set {
				// The count saturates instead of overflowing: a stored 2147483646 plus one gives
				// 2147483647, which is set back to 2147483646.
				if (value == int.MaxValue) {
					cntTrialRun = value - 1;
				} else {
					cntTrialRun = value;
				}
			}
		}

		/// <summary>
		/// 起動回数を数える。データフォルダのParam.dicに回数を保存し、その作成日を体験開始日(Plan.FistDate)とする。
		/// トライアルの起動ごとに一度呼ぶ。
		/// </summary>
		public static void CountTrialRun() {
			string path = Path.Combine(CommonUtils.GetDataDirectoryPath(), "Param.dic");
			int cnt = 0;
			if (File.Exists(path)) {
				// A missing or unparsable file counts as zero launches, since TryParse leaves cnt
				// at 0 on failure.
				int.TryParse(File.ReadAllText(path), out cnt);
			}
			CntTrialRun = cnt;
			CntTrialRun = CntTrialRun + 1;
			File.WriteAllText(path, CntTrialRun.ToString());
			// The file's creation time is used, not its write time, so rewriting the count on each
			// launch keeps the start date fixed.
			Data.Plan.FistDate = File.GetCreationTime(path);
		}

		public static bool IsExpired {
			get {
				// For a start at 10:00 on day 0, the limit is day 90 at 10:00; Today is midnight,
				// so day 90 still passes and day 91 is expired.
				return
					(cntTrialRun > CommonConst.LIMIT_FULL_TRIAL_RUN) ||
					(DateTime.Today > Data.Plan.FistDate + new TimeSpan(90, 0, 0, 0));
			}
		}

		public static FormattedText TrialMessageText {
			get {
				// Each read changes the shared brush and text, and every caller receives that same
				// object. tmsg1 is set to size 48 and tmsg3 to size 32, while the rest keeps size
				// 18.
				mb.Opacity = 0.5;
				trialMessageText.TextAlignment = TextAlignment.Center;
				int from = 0;
				int textLength = tmsg1.Length;
				trialMessageText.SetFontSize(48, from, textLength);
				// tmsg3 starts after tmsg1 and tmsg2 because the text was built in the order
				// tmsg1, tmsg2, tmsg3, tmsg4.
				from = tmsg1.Length + tmsg2.Length;
				textLength = tmsg3.Length;
				trialMessageText.SetFontSize(32, from, textLength);
				return trialMessageText;
			}
		}

		public static Point MessagePoint {
			get {
				return messagePoint;
			}
		}

		public override void ShowMessage() {
			TrialPlanMessage tpm = new TrialPlanMessage();
			tpm.ShowDialog();
		}
	}
}
