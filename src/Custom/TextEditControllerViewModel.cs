/*
 * Holds the label's base name, font view model and serialised rich text for TextEditController.
 * Each RoomNameRichText assignment, even of an unchanged value, raises change notification and
 * then calls changeTextDelegate if one is set. HeyaDisplay asks the control through
 * getHeyaNameType.
 */
using IxbeZo.Data.Storage;
using IxbeZo.Properties;
using IxbeZo.ViewModels;
using IxbeZo.Views.Info;
using IxbeZo.Views;

namespace IxbeZo.Custom
{
  public class TextEditControllerViewModel : ViewModelBase
  {
    private string roomNameRichText;

    public string BaseName { get; set; }
    public FontControllerViewModel FontVm;        

    public HeyaNameType HeyaDisplay
    {
      get
      {
        return getHeyaNameType();
      }
    }

    public delegate void ChangeTextDelegate(TextEditControllerViewModel vm, FontControllerViewModel fvm);
    public ChangeTextDelegate changeTextDelegate;

    public string RoomNameRichText
    {
      get { return roomNameRichText; }
      set
      {
        roomNameRichText = value;
        RaisePropertyChanged("RoomNameRichText");
        changeTextDelegate?.Invoke(this, FontVm);
      }
    }

    public delegate HeyaNameType GetHeyaNameType();

    public GetHeyaNameType getHeyaNameType;
  }
}
