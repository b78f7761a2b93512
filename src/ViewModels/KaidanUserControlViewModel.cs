/*
 * Holds the state of the stairs panel: the dimensions, cut, draw position, fill colour and four
 * option flags, plus which drawn stair or stair part is selected. The dimension and option
 * properties notify bindings only on a real change. The selection members are plain
 * auto-properties that raise no notification, and SelectManualMode is computed from SelectMode and
 * Mode on every read.
 */
using IxbeZo.CadLib;
using IxbeZo.Views.Info;
using System.Windows.Media;

namespace IxbeZo.ViewModels
{
    /// <summary>
    /// 階段パネルの状態（手書き階段の寸法と表示、部品階段の選択）
    /// </summary>
    public class KaidanUserControlViewModel : ViewModelBase
    {
        /// <summary>
        /// 幅
        /// </summary>
        private int width;

        /// <summary>
        /// 一間の段数
        /// </summary>
        private int ikken;

        /// <summary>
        /// 曲がりの段数
        /// </summary>
        private int magari;

        /// <summary>
        /// 選択部分の段数
        /// </summary>
        private int dan;

        /// <summary>
        /// 切れ
        /// </summary>
        private KaidanCutType cut;

        /// <summary>
        /// 手書き・部品
        /// </summary>
        private KaidanMode mode;

        /// <summary>
        /// 幅芯の位置
        /// </summary>
        private KaidanDrawType position;

        /// <summary>
        /// 塗り色
        /// </summary>
        private Color comboBackground;

        private bool isWithVector;
        private bool isReversed;
        /// <summary>
        /// The four flags start false, and each setter returns early on an unchanged value, so
        /// toggling a check box notifies once per real change.
        /// </summary>
        private bool isOffsetedWidth;
        private bool isOffsetedEdge;

        public int Width
        {
            get { return width; }
            set
            {
                // Equal values return early, so setting Width to the number it already holds
                // raises nothing.
                if (width == value) return;
                width = value;
                RaisePropertyChanged();
            }
        }

        public int Ikken
        {
            get { return ikken; }
            set
            {
                // Ikken, Magari and Dan are independent counts with no range check here, so zero
                // or negative values are stored as given.
                if (ikken == value) return;
                ikken = value;
                RaisePropertyChanged();
            }
        }

        public int Magari
        {
            get { return magari; }
            set
            {
                if (magari == value) return;
                magari = value;
                RaisePropertyChanged();
            }
        }

        public int Dan
        {
            get { return dan; }
            set
            {
                if (dan == value) return;
                dan = value;
                RaisePropertyChanged();
            }
        }

        public KaidanCutType Cut
        {
            get { return cut; }
            set
            {
                if (cut == value) return;
                cut = value;
                RaisePropertyChanged();
            }
        }

        public KaidanMode Mode
        {
            get { return mode; }
            set
            {
                // Changing Mode also changes what SelectManualMode returns, but only Mode's own
                // change is announced.
                if (mode == value) return;
                mode = value;
                RaisePropertyChanged();
            }
        }

        public KaidanDrawType Position
        {
            get { return position; }
            set
            {
                if (position == value) return;
                position = value;
                RaisePropertyChanged();
            }
        }

        public Color ComboBackground
        {
            get { return comboBackground; }
            set
            {
                // Color is a value type and == compares colour values rather than instances, so a
                // new Color equal to the current one raises nothing.
                if (comboBackground == value) return;
                comboBackground = value;
                RaisePropertyChanged();
            }
        }

        public bool IsWithVector
        {
            get { return isWithVector; }
            set
            {
                if (isWithVector == value) return;
                isWithVector = value;
                RaisePropertyChanged();
            }
        }

        public bool IsReversed
        {
            get { return isReversed; }
            set
            {
                if (isReversed == value) return;
                isReversed = value;
                RaisePropertyChanged();
            }
        }

        public bool IsOffsetedWidth
        {
            get { return isOffsetedWidth; }
            set
            {
                if (isOffsetedWidth == value) return;
                isOffsetedWidth = value;
                RaisePropertyChanged();
            }
        }

        public bool IsOffsetedEdge
        {
            get { return isOffsetedEdge; }
            set
            {
                if (isOffsetedEdge == value) return;
                isOffsetedEdge = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// 図面の階段・部品を選んで編集しているときtrue
        /// </summary>
        public bool SelectMode { get; set; }

        /// <summary>
        /// 選んだ手書き階段を編集しているときtrue
        /// </summary>
        public bool SelectManualMode
        {
            // Computed on each read: it is true only while SelectMode is set and Mode is Manual,
            // so SelectMode true with Mode on parts gives false. Neither SelectMode nor this
            // property raises a change notification, so a binding reads it again only when
            // something else prompts a refresh.
            get { return SelectMode && Mode == KaidanMode.Manual; }
        }

        /// <summary>
        /// 選ばれている手書き階段
        /// </summary>
        public CadKaidan CadKaidan { get; set; }

        /// <summary>
        /// 選ばれている階段部品
        /// </summary>
        public CadBihin CadBihin { get; set; }

        /// <summary>
        /// 一覧で選んだ階段部品
        /// </summary>
        public BihinViewListModel SelectedViewModel { get; set; }
    }
}
