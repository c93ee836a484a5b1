using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using MobileClient.Core.Displays;

namespace MobileClient.Core.Controllers.Abstract
{
	/// <summary>
	/// The logic behind one screen. The screen sets ActionHandler to itself; the controller shows
	/// the controllers it opens through it (through the global one until a screen sets it).
	/// A controller made for a configured view takes (ApplicationManager, MobileView).
	/// </summary>
	public abstract class Controller : INotifyPropertyChanged
	{
		IActionHandler actionHandler;
		string captionRow1;
		string captionRow2;
		object icon;

		public event PropertyChangedEventHandler PropertyChanged;

		protected Controller(ApplicationManager appManager, MobileView view = null)
		{
			AppManager = appManager;
			View = view;
			if (view != null)
			{
				captionRow1 = view.Caption;
				captionRow2 = view.Description;
			}
			GoBackCommand = new Command(async () =>
			{
				if (await CanCloseAsync())
					ActionHandler.GoBack();
			});
		}

		public ApplicationManager AppManager { get; private set; }

		/// <summary>The configured view this controller shows, or null.</summary>
		public MobileView View { get; private set; }

		public IActionHandler ActionHandler
		{
			get { return actionHandler ?? ApplicationManager.GlobalActionHandler; }
			set { actionHandler = value; }
		}

		public string CaptionRow1
		{
			get { return captionRow1; }
			set { SetProperty(ref captionRow1, value); }
		}

		public string CaptionRow2
		{
			get { return captionRow2; }
			set { SetProperty(ref captionRow2, value); }
		}

		public object Icon
		{
			get { return icon; }
			set { SetProperty(ref icon, value); }
		}

		/// <summary>Goes back when CanCloseAsync allows it.</summary>
		public Command GoBackCommand { get; private set; }

		public virtual Task<bool> CanCloseAsync()
		{
			return Task.FromResult(true);
		}

		/// <summary>The screen became visible.</summary>
		public virtual void OnShow()
		{
		}

		/// <summary>The screen was hidden.</summary>
		public virtual void OnHide()
		{
		}

		protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
		{
			if (EqualityComparer<T>.Default.Equals(field, value))
				return false;
			field = value;
			OnPropertyChanged(propertyName);
			return true;
		}
	}
}
