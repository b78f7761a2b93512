namespace IxbeZo.CadLib
{
    using System.Windows.Controls;

    /// <summary>
    /// CadView.xaml の相互作用ロジック
    /// </summary>
    public partial class CadView : UserControl
    {
    }
}
