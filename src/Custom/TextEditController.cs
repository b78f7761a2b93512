/*
 * Edits the rich text label of a room. The label is built from its base name, the area format text
 * from user settings and the room unit name, each switched by a check box, or it is free text
 * typed by the user. SetTextData loads the text from an existing CadRoom or builds it from a
 * RoomList template, wires the font controller, and only then installs the change delegate. Every
 * edit is serialised to XAML in the view model's RoomNameRichText, which passes it on to that
 * delegate. getHeyaNameDispForm turns the check boxes back into a HeyaNameType.
 */
using IxbeZo.CadLib;
using IxbeZo.Data;
using IxbeZo.Data.Storage;
using IxbeZo.Properties;
using IxbeZo.Utils;
using IxbeZo.ViewModels;
using IxbeZo.Views.Info;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Xps.Packaging;

namespace IxbeZo.Custom
{
  /// <summary>
  /// TextEditController.xaml の相互作用ロジック
  /// </summary>
  public partial class TextEditController : UserControl
  {
    public TextEditController()
    {
      InitializeComponent();
      // The view model's HeyaDisplay reads the check boxes through this.
      ViewModel.getHeyaNameType = getHeyaNameDispForm;
    }

    public bool isInput { get; set; }
    /// <summary>
    /// Kept so SwitchTextChangeDelegate can put the delegate back after turning it off.
    /// </summary>
    private TextEditControllerViewModel.ChangeTextDelegate textChange;  

    public void SetTextData(FontController fontCon, CadRoom cr, RoomList room, TextEditControllerViewModel.ChangeTextDelegate textDelegate)
    {
      // Cleared first so the RoomNameRichText writes made while loading do not reach the previous
      // or the new delegate.
      ViewModel.changeTextDelegate = null;
      ViewModel.FontVm = fontCon.ViewModel;
      this.fontCon = fontCon;
      if (cr != null)
      {
        ViewModel.BaseName = cr.BaseName ?? "";
        CadText text = cr.getName();
        // 部屋名の文字が無ければ、前に読み込んだ文字を残さない
        richTextBox.Document = new FlowDocument();
        if (text.RichText != null)
        {
          try
          {
            // Stored text that fails to parse, or that is not a FlowDocument, leaves the empty
            // document set above.
            object document = System.Windows.Markup.XamlReader.Parse(text.RichText);
            if (document is FlowDocument)
            {
              richTextBox.Document = document as FlowDocument;
            }
          }
          catch
          {
          }
        }
      }
      else if (room.Room_name != null)
      {
        // Without a CadRoom the text comes from the template's Size_disp layout. When the room has
        // no name either, the method returns before wiring fonts, check boxes or the delegate.
        ViewModel.BaseName = room.Room_name;
        FlowDocument fd = new FlowDocument();
        Paragraph tp = new Paragraph(new Run(getHeyaNameText((HeyaNameType)room.Size_disp)));
        fd.Blocks.Add(tp);
        richTextBox.Document = fd;

        if (isInput)
        {
          fontCon.ViewModel.SetDefaultFonts(room);
          // Removing before adding keeps the handler from being subscribed twice when SetTextData
          // runs again.
          fontCon.ViewModel.fontChangeDelegate -= FontVm_PropertyChanged;
          fontCon.ViewModel.fontChangeDelegate += FontVm_PropertyChanged;
        }
        FontVm_PropertyChanged(null);
        ViewModel.BaseName = room.Room_name;
      }
      else{ return; }
      fontCon.SetTargeRitchTextBox(richTextBox, cr != null ? cr.getName() : null, FontVm_PropertyChanged);

      SetCheckBox();
      CheckBoxHeyaDisplayUnit.Header = AppStorage.Instance.CadSetting.RoomUnit.DisplayName();
      textChange = textDelegate;        
      ViewModel.changeTextDelegate = textDelegate;
    }

    public void setDelegate(TextEditControllerViewModel.ChangeTextDelegate textDelegate)
    {
      textChange = textDelegate;
      ViewModel.changeTextDelegate = textDelegate;
    }

    /// <summary>
    /// Ticks each box whose piece appears anywhere in the current text, so a name embedded in other
    /// text also counts as shown.
    /// </summary>
    private void SetCheckBox()
    {
      TextRange textRange = new TextRange(
          richTextBox.Document.ContentStart,
          richTextBox.Document.ContentEnd
          );

      string dispArea = Settings.Default.User_AreaFormat;
      string dispUnit = AppStorage.Instance.CadSetting.RoomUnit.DisplayName();
      string baseName = ViewModel.BaseName;
      string rText = textRange.Text.TrimEnd('\r', '\n');
      CheckBoxHeyaDisplayHeya.IsChecked = rText.Contains(baseName);
      CheckBoxHeyaDisplaySize.IsChecked = rText.Contains(dispArea);
      CheckBoxHeyaDisplayUnit.IsChecked = rText.Contains(dispUnit);

      CheckEnalbeCheckBoxes();
    }

    /// <summary>
    /// The boxes stay enabled only while the text is empty or exactly equals the ticked pieces
    /// joined together. With name A and area B ticked, text AB keeps them enabled but ABx disables
    /// them, so ReloadHeyaRichTextBox cannot replace hand-edited text.
    /// </summary>
    private void CheckEnalbeCheckBoxes()
    {
      TextRange textRange = new TextRange(
          richTextBox.Document.ContentStart,
          richTextBox.Document.ContentEnd
          );

      string tt = textRange.Text.TrimEnd('\r', '\n');
      string dispArea = Settings.Default.User_AreaFormat;
      string dispUnit = AppStorage.Instance.CadSetting.RoomUnit.DisplayName();
      string baseName = ViewModel.BaseName;
      string txt = "";
      if (CheckBoxHeyaDisplayHeya.IsChecked.Value)
      {
        txt += baseName;
      }
      if (CheckBoxHeyaDisplaySize.IsChecked.Value)
      {
        txt += dispArea;
      }
      if (CheckBoxHeyaDisplayUnit.IsChecked.Value)
      {
        txt += dispUnit;
      }
      if (string.IsNullOrEmpty(tt) || tt == txt)
      {
        CheckBoxHeyaDisplaySize.IsEnabled = true;
        CheckBoxHeyaDisplayUnit.IsEnabled = true;
        CheckBoxHeyaDisplayHeya.IsEnabled = true;
      }
      else
      {
        CheckBoxHeyaDisplaySize.IsEnabled = false;
        CheckBoxHeyaDisplayUnit.IsEnabled = false;
        CheckBoxHeyaDisplayHeya.IsEnabled = false;
      }   
    }

    private void CheckBoxHeyaDisplayHeya_Click(object sender, RoutedEventArgs e)
    {
      if (!(sender is Fluent.CheckBox)) { return; }
      ReloadHeyaRichTextBox();
    }

    private void CheckBoxHeyaDisplaySize_Click(object sender, RoutedEventArgs e)
    {
      Fluent.CheckBox cb = sender as Fluent.CheckBox;
      if (cb == null) { return; }
      // Unit is never shown without size: clearing size also clears unit, and ticking unit below
      // also ticks size.
      if (!cb.IsChecked.Value && CheckBoxHeyaDisplayUnit.IsChecked.Value)
      {
        CheckBoxHeyaDisplayUnit.IsChecked = false;
      }
      ReloadHeyaRichTextBox();
    }

    private void CheckBoxHeyaDisplayUnit_Click(object sender, RoutedEventArgs e)
    {
      Fluent.CheckBox cb = sender as Fluent.CheckBox;
      if (cb == null) { return; }
      if (cb.IsChecked.Value && !CheckBoxHeyaDisplaySize.IsChecked.Value)
      {
        CheckBoxHeyaDisplaySize.IsChecked = true;
      }
      ReloadHeyaRichTextBox();
    }

    private void ReloadHeyaRichTextBox()
    {
      string dispArea = Settings.Default.User_AreaFormat;
      string dispUnit = AppStorage.Instance.CadSetting.RoomUnit.DisplayName();
      string baseName = ViewModel.BaseName;

      // The handler is detached during the rebuild so SetCheckBox does not re-evaluate the boxes
      // from half-built text. It is reattached before the final serialisation.
      richTextBox.TextChanged -= RichTextBox_TextChanged;
      richTextBox.Document.Blocks.Clear();

      if (CheckBoxHeyaDisplayHeya.IsChecked.Value)
      {
        TextUtils.InsertText(richTextBox, baseName, ViewModel, ViewModel.FontVm);
      }
      if (CheckBoxHeyaDisplaySize.IsChecked.Value)
      {
        TextUtils.AddText(richTextBox, dispArea, ViewModel, ViewModel.FontVm);
      }
      if (CheckBoxHeyaDisplayUnit.IsChecked.Value)
      {
        TextUtils.AddText(richTextBox, dispUnit, ViewModel, ViewModel.FontVm);
      }
      richTextBox.TextChanged += RichTextBox_TextChanged;
      CheckEnalbeCheckBoxes();
      // Writing the XAML passes the new text on through changeTextDelegate.
      ViewModel.RoomNameRichText = System.Windows.Markup.XamlWriter.Save(richTextBox.Document);
    }

    private FontController fontCon;
    /// <summary>
    /// type is handed to ApplyFontsToRichText as given; SetTextData calls this with null after
    /// building template text.
    /// </summary>
    private void FontVm_PropertyChanged(string type)
    {
      fontCon.ApplyFontsToRichText(type);
      ViewModel.RoomNameRichText = System.Windows.Markup.XamlWriter.Save(richTextBox.Document);
    }

    private void RichTextBox_TextChanged(object sender, TextChangedEventArgs e)
    {
      // Text typed by hand re-derives which boxes are ticked and enabled before the new XAML is
      // stored.
      SetCheckBox();
      ViewModel.RoomNameRichText = System.Windows.Markup.XamlWriter.Save(richTextBox.Document);
    }

    public HeyaNameType getHeyaNameDispForm()
    {
      TextRange textRange = new TextRange(
          richTextBox.Document.ContentStart,
          richTextBox.Document.ContentEnd
          );

      // Empty text maps to Hidden whatever the boxes say. Combinations with no matching type fall
      // back to ShowAll, such as name with unit but no size, or no box ticked.
      if (textRange.Text.TrimEnd('\r', '\n') == "") { return HeyaNameType.Hidden; }
      bool dispHeya = CheckBoxHeyaDisplayHeya.IsChecked.Value;
      bool dispArea = CheckBoxHeyaDisplaySize.IsChecked.Value;
      bool dispUnit = CheckBoxHeyaDisplayUnit.IsChecked.Value;
      if (dispHeya && !dispArea && !dispUnit)
      {
        return HeyaNameType.NameOnly;
      }
      else if (dispHeya && dispArea && dispUnit)
      { return HeyaNameType.ShowAll; }
      else if (dispHeya && dispArea && !dispUnit)
      {
        return HeyaNameType.NameSizeOnly;
      }
      else if (!dispHeya && dispArea && dispUnit)
      {
        return HeyaNameType.SizeUnitOnly;
      }
      else if (!dispHeya && dispArea && !dispUnit)
      {
        return HeyaNameType.SizeOnly;
      }
      else
      {
        return HeyaNameType.ShowAll;
      }

    }

    /// <summary>
    /// Builds the template text for a display type, the reverse of getHeyaNameDispForm; values not
    /// listed give the base name alone.
    /// </summary>
    private string getHeyaNameText(HeyaNameType type)
    {
      string dispArea = Settings.Default.User_AreaFormat;
      string dispUnit = AppStorage.Instance.CadSetting.RoomUnit.DisplayName();
      switch (type)
      {
        case HeyaNameType.NameOnly:
          return ViewModel.BaseName;
        case HeyaNameType.ShowAll:
          return ViewModel.BaseName + dispArea + dispUnit;
        case HeyaNameType.NameSizeOnly:
          return ViewModel.BaseName + dispArea;
        case HeyaNameType.Hidden:
          return "";
        case HeyaNameType.SizeUnitOnly:
          return dispArea + dispUnit;
        case HeyaNameType.SizeOnly:
          return dispArea;
      }
      return ViewModel.BaseName;
    }

    public delegate void ChangeRitchTextDelegate(string newStRich, TextEditControllerViewModel txtVm,FontControllerViewModel fntVm);
    public ChangeRitchTextDelegate changeRitchTextDelegate;

    /// <summary>
    /// true restores the saved delegate and the text handler, then re-serialises the document so
    /// the delegate receives the current text at once. false detaches both, so edits go unreported.
    /// </summary>
    public void SwitchTextChangeDelegate(bool flg)
    {
      if (flg)
      {
        ViewModel.changeTextDelegate = textChange;
        richTextBox.TextChanged -= RichTextBox_TextChanged;
        richTextBox.TextChanged += RichTextBox_TextChanged;        
        ViewModel.RoomNameRichText = System.Windows.Markup.XamlWriter.Save(richTextBox.Document);
      }
      else
      {        
        ViewModel.changeTextDelegate = null;
        richTextBox.TextChanged -= RichTextBox_TextChanged;        
      }
    }
  }
}
