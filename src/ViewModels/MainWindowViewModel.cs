/*
 * Holds the main window's bindable state: wall and grid options, snap and cursor modes, the part
 * being edited, printers, cloud status, plan and background, room fill and room label font, and
 * recent files. Every property is a field plus a setter that raises a change notification, and all
 * except RecentFiles skip the notification when the new value equals the old one. Only the image
 * transparency and the recent file list get starting values; the list is copied once from the
 * saved user settings.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using IxbeZo.CadLib;
using IxbeZo.Custom;
using IxbeZo.ViewModels;
using IxbeZo.Views.Info;

namespace IxbeZo
{
    /// <summary>
    /// メインウィンドウの表示状態（リボンの設定値、クラウドの状態、プラン）
    /// </summary>
    public class MainWindowViewModel : ViewModelBase
    {
        private CadBihin edittingBihin;
        private Rect beforeEditBihinRect;
        private double kabeSize;
        private Color kabeColor;
        private bool isGridShow;
        private bool isPointCur;
        private bool selectMode;
        private CadView.SnapType snapValue;
        private List<PrintQueueModel> printQueueList;
        private BihinPlaceControllerViewModel _curBPCon;
        private FontController _fontCon;
        private bool switchCloud;
        private bool isAutoUpToCloud;
        private StatusStorage statusCloudStorage;
        private int cloudStorageRatio;
        private string cloudUserName;
        private BitmapImage backgroundImage;
        private PlanType plan;
        private HeyaStyleType styleType;
        private int heyaPitchSize;
        private int imgTransparent = 10;
        /// <summary>
        /// StringCollection is non-generic, hence Cast&lt;string&gt;, and a null saved list becomes
        /// an empty one. The result is a new List, so later edits to it don't change
        /// Settings.Default.RecentFiles, and the copy is taken once, when the view model is
        /// created.
        /// </summary>
        private List<string> recentFiles = (Properties.Settings.Default.RecentFiles ?? new StringCollection()).Cast<string>().ToList();
        private FontFamily heyaFont;
        private double heyaFontSize;
        private Brush heyaFontColor;
        private bool isHeyaFontBold;
        private bool isHeyaFontItalic;

        /// <summary>
        /// 編集中の備品（備品編集をしていなければnull）
        /// </summary>
        public CadBihin EdittingBihin
        {
            get { return edittingBihin; }
            set
            {
                // object.Equals handles null on either side and uses the type's own equality, so
                // clearing a part that is already null raises nothing.
                if (Equals(edittingBihin, value)) return;
                edittingBihin = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// 編集を始める前の備品の図形の範囲
        /// </summary>
        public Rect BeforeEditBihinRect
        {
            get { return beforeEditBihinRect; }
            set
            {
                // Rect is a struct and == compares position and size, so (0,0,10,10) against a new
                // (0,0,10,10) counts as equal and raises nothing.
                if (beforeEditBihinRect == value) return;
                beforeEditBihinRect = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// 壁厚
        /// </summary>
        public double KabeSize
        {
            get { return kabeSize; }
            set
            {
                // With double ==, NaN never equals itself, so assigning NaN notifies every time,
                // while 0.0 and -0.0 compare equal and raise nothing.
                if (kabeSize == value) return;
                kabeSize = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// 壁の色
        /// </summary>
        public Color KabeColor
        {
            get { return kabeColor; }
            set
            {
                // Color compares by value, so only a different colour notifies.
                if (kabeColor == value) return;
                kabeColor = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// グリッドを表示する
        /// </summary>
        public bool IsGridShow
        {
            get { return isGridShow; }
            set
            {
                if (isGridShow == value) return;
                isGridShow = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// 位置を点で指定する（十字カーソルを使わない）
        /// </summary>
        public bool IsPointCur
        {
            get { return isPointCur; }
            set
            {
                if (isPointCur == value) return;
                isPointCur = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// 選択した要素を編集中
        /// </summary>
        public bool SelectMode
        {
            get { return selectMode; }
            set
            {
                if (selectMode == value) return;
                selectMode = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// スナップの種類
        /// </summary>
        public CadView.SnapType SnapValue
        {
            get { return snapValue; }
            set
            {
                // The enum and bool properties compare with ==, so re-selecting the current option
                // raises nothing.
                if (snapValue == value) return;
                snapValue = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// プリンターの一覧
        /// </summary>
        public List<PrintQueueModel> PrintQueueList
        {
            get { return printQueueList; }
            set
            {
                // List doesn't override Equals, so replacing the list with another one notifies
                // even when the contents match, while adding or removing printers in place raises
                // nothing.
                if (Equals(printQueueList, value)) return;
                printQueueList = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// 入力中の備品の反転の設定（備品入力の時だけ）
        /// </summary>
        public BihinPlaceControllerViewModel curBPCon
        {
            get { return _curBPCon; }
            set
            {
                // curBPCon and fontCon compare with object.Equals, so swapping in a different
                // controller notifies and setting the same one again does not.
                if (Equals(_curBPCon, value)) return;
                _curBPCon = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// 文字入力のフォント設定
        /// </summary>
        public FontController fontCon
        {
            get { return _fontCon; }
            set
            {
                if (Equals(_fontCon, value)) return;
                _fontCon = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// クラウドを使う
        /// </summary>
        public bool SwitchCloud
        {
            get { return switchCloud; }
            set
            {
                // SwitchCloud and IsAutoUpToCloud are independent flags, and nothing here ties one
                // to the other.
                if (switchCloud == value) return;
                switchCloud = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// クラウドへ自動でアップロードする
        /// </summary>
        public bool IsAutoUpToCloud
        {
            get { return isAutoUpToCloud; }
            set
            {
                if (isAutoUpToCloud == value) return;
                isAutoUpToCloud = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// クラウドの容量の状態
        /// </summary>
        public StatusStorage StatusCloudStorage
        {
            get { return statusCloudStorage; }
            set
            {
                // StatusStorage compares with ==, so the equality of that type decides when a
                // change is announced.
                if (statusCloudStorage == value) return;
                statusCloudStorage = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// クラウドの使用率
        /// </summary>
        public int CloudStorageRatio
        {
            get { return cloudStorageRatio; }
            set
            {
                // The ratio is stored as given, with no range check.
                if (cloudStorageRatio == value) return;
                cloudStorageRatio = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// クラウドの利用者名
        /// </summary>
        public string CloudUserName
        {
            get { return cloudUserName; }
            set
            {
                // string equality compares text, so a new string with the same characters raises
                // nothing.
                if (Equals(cloudUserName, value)) return;
                cloudUserName = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// プランの背景画像
        /// </summary>
        public BitmapImage BackgroundImage
        {
            get { return backgroundImage; }
            set
            {
                // Assigning null clears the image and notifies once; repeated null assignments are
                // ignored.
                if (Equals(backgroundImage, value)) return;
                backgroundImage = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// プラン
        /// </summary>
        public PlanType Plan
        {
            get { return plan; }
            set
            {
                // Changing Plan leaves BackgroundImage as it is, since each is set separately.
                if (plan == value) return;
                plan = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// 部屋の塗りの種類
        /// </summary>
        public HeyaStyleType StyleType
        {
            get { return styleType; }
            set
            {
                if (styleType == value) return;
                styleType = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// 部屋のピッチ
        /// </summary>
        public int HeyaPitchSize
        {
            get { return heyaPitchSize; }
            set
            {
                if (heyaPitchSize == value) return;
                heyaPitchSize = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// 下絵の透明度
        /// </summary>
        public int ImgTransparent
        {
            get { return imgTransparent; }
            set
            {
                // Starts at 10 from its initializer, and no range is enforced, so any int is
                // stored.
                if (imgTransparent == value) return;
                imgTransparent = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// 最近使ったファイル（新しい順）
        /// </summary>
        public List<string> RecentFiles
        {
            get { return recentFiles; }
            set
            {
                // There is no equality check: assigning the same list again still raises a
                // notification, since in-place edits to a List raise none of their own.
                recentFiles = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// 部屋名のフォント
        /// </summary>
        public FontFamily HeyaFont
        {
            get { return heyaFont; }
            set
            {
                // FontFamily and Brush compare through their own Equals, so setting the same
                // instance again raises nothing.
                if (Equals(heyaFont, value)) return;
                heyaFont = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// 部屋名の文字の大きさ
        /// </summary>
        public double HeyaFontSize
        {
            get { return heyaFontSize; }
            set
            {
                // Follows the same double rule as KabeSize: NaN notifies every time.
                if (heyaFontSize == value) return;
                heyaFontSize = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// 部屋名の文字の色
        /// </summary>
        public Brush HeyaFontColor
        {
            get { return heyaFontColor; }
            set
            {
                if (Equals(heyaFontColor, value)) return;
                heyaFontColor = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// 部屋名を太字にする
        /// </summary>
        public bool IsHeyaFontBold
        {
            get { return isHeyaFontBold; }
            set
            {
                // Bold and italic are separate flags, each notifying only on a real change.
                if (isHeyaFontBold == value) return;
                isHeyaFontBold = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// 部屋名を斜体にする
        /// </summary>
        public bool IsHeyaFontItalic
        {
            get { return isHeyaFontItalic; }
            set
            {
                // Setting italic leaves HeyaFont, its size, its colour and bold untouched, since
                // each property stands alone.
                if (isHeyaFontItalic == value) return;
                isHeyaFontItalic = value;
                RaisePropertyChanged();
            }
        }
    }
}
