/*
 * Holds the module length, its division count and the active display filter layer for binding;
 * each setter stores a new value and raises PropertyChanged with the property's name, skipping
 * unchanged values.
 */
using IxbeZo.Utils;
using IxbeZo.ViewModels;
using IxbeZo.Views.Info;
using System.Windows.Input;

namespace IxbeZo.CadLib
{
	/// <summary>
	/// ViewModelの実装.
	/// </summary>
	class CadViewModel : ViewModelBase
	{
		public bool IsDupVisible { get; set; }

		/// <summary>
		/// 表示フィルター変更コマンド.
		/// </summary>
		public ICommand LayerCommand { get; private set; }

		public CadViewModel()
			: base()
		{
			IsDupVisible = false;
		}

		private double _Module;
		/// <summary>
		/// モジュール.
		/// </summary>
		public double Module
		{
			get { return _Module; }
			set
			{
				// Exact == comparison on a double; an identical value returns without notifying.
				if (_Module == value)
					return;

				_Module = value;
				RaisePropertyChanged("Module");
			}
		}

		private int _ModuleDiv;
		/// <summary>
		/// モジュールの分割数.
		/// </summary>
		public int ModuleDiv
		{
			get { return _ModuleDiv; }
			set
			{
				if (_ModuleDiv == value)
					return;

				_ModuleDiv = value;
				RaisePropertyChanged("ModuleDiv");
			}
		}

		private FilterType _Layer;
		/// <summary>
		/// 表示フィルター(層）.
		/// </summary>
		public FilterType Layer
		{
			get { return _Layer; }
			set
			{
				if (_Layer == value)
					return;

				_Layer = value;
				// Changing Layer also asks LayerCommand to recheck CanExecute; this is skipped
				// when LayerCommand is null or not a DelegateCommand.
				RaisePropertyChanged("Layer");
				(LayerCommand as ViewModelBase.DelegateCommand)?.RaiseCanExecuteChanged();
			}
		}
	}
}
