/*
 * Holds the selected anchor position. Setting PosType notifies bindings, updates the radio buttons
 * through posTypeChangeForView, then calls posTypeChangedDelegate if one is set.
 */
using IxbeZo.CadLib;
using static IxbeZo.CadLib.CadElement;
using IxbeZo.ViewModels;
using Microsoft.Win32;

namespace IxbeZo.Custom
{
  public class PosTypeControllerViewModel : ViewModelBase
  {
    private PosType posType;
    public PosType PosType
    {
      get { return posType; }
      set { posType = value; RaisePropertyChanged("PosType"); posTypeChangeForView(posType); posTypeChangedDelegate?.Invoke(PosType); }
    }

    public delegate void PosTypeChangeForView(PosType pt);
    public PosTypeChangeForView posTypeChangeForView;
    public void SetViewPosType(PosType pt)
    {
      SetViewPosType(pt, false, false);
    }
    /// <summary>
    /// Only updates the buttons and leaves PosType and its listeners untouched. With exactly one
    /// flip flag set, the shown position goes through flipH; with both or neither, it is shown as
    /// is.
    /// </summary>
    public void SetViewPosType(PosType pt, bool isHF, bool isVF)
    {
      if (!(isHF && isVF))
      {
        if (isHF || isVF)
        {
          pt = pt.flipH();
        }
      }
      posTypeChangeForView(pt);
    }
    public delegate void PosTypeChangedDelegate(PosType pt);

    public PosTypeControllerViewModel.PosTypeChangedDelegate posTypeChangedDelegate;
  }
}
