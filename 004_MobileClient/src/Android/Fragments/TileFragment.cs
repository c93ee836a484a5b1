/*
 * Builds a tile screen from the controller's TilesDatasource: each text or image model becomes a
 * view that is added to a TileLayoutContainer and registered with the controller's LayoutManager
 * against its field. The container positions nothing itself; when Android lays it out, it hands
 * its size to LayoutManager.Layout, which places the registered views. Reload rebuilds everything
 * from scratch and runs when the view is created, when the configuration changes and when a new
 * data source arrives.
 */
using System;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Views;
using Android.Widget;
using MobileClient.Android.Fragments.Primitives;
using MobileClient.Core;
using MobileClient.Core.Controllers;
using MobileClient.Core.Controllers.Layout;
using MobileClient.Core.Fields;
using MobileClient.Core.ViewModels;

namespace MobileClient.Android.Fragments
{
  public class TileFragment : MControllerFragment<TileController>
  {
    private TileLayoutContainer layoutContainer;

    public override void OnCreate(Bundle savedInstanceState)
    {
      base.OnCreate(savedInstanceState);
    }

    public override View OnCreateViewOverride(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
    {
      layoutContainer = new TileLayoutContainer(Activity, Controller.LayoutManager);

      // BackColor is optional; without it the container keeps its default background.
      if (Controller.BackColor != null)
        layoutContainer.SetBackgroundColor((Color)Controller.BackColor);

      layoutContainer.Click += delegate { Controller.ClickedCommand.ExecuteIfPossible(); };
      // Only a new tiles data source rebuilds the tiles, on the main thread: a synchronization
      // sets it from a worker thread.
      Controller.PropertyChanged += Controller_PropertyChanged;

      Reload();
      return layoutContainer;
    }

    public override void OnDestroyView()
    {
      base.OnDestroyView();

      Controller.PropertyChanged -= Controller_PropertyChanged;
    }

    void Controller_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
      if (e.PropertyName == "TilesDatasource")
        ApplicationManager.OSManager.RunOnMainThread(this.Reload);
    }

    private void Reload()
    {
      // All old views are removed first, so a null data source leaves an empty container.
      layoutContainer.RemoveAllViews();

      if (Controller.TilesDatasource == null)
        return;

      foreach (var model in Controller.TilesDatasource)
      {
        if (model.ModelType == TileGridViewModelType.Text)
        {
          var textView = (TextView)LayoutInflater.From(Activity).Inflate(Resource.Layout.cardtext, null);
          textView.Text = model.Text;

          if (model.TextColor != null)
            textView.SetTextColor((Color)model.TextColor);

          // Font sizes are scaled down by a fifth: a model size of 20 gives a text size of 16.
          textView.TextSize = model.FontSize * 0.8f;

          if (model.FontType == FieldFontType.Bold)
            textView.Typeface = Typeface.Create("sans-serif", TypefaceStyle.Bold);
          else
            textView.Typeface = Typeface.Create("sans-serif-light", TypefaceStyle.Normal);

					this.Controller.LayoutManager.RegisterView((Field)model.Field, new LayoutView(textView));
          layoutContainer.AddView(textView);
        }

        // Model types other than Text and Image produce no view.
        if (model.ModelType == TileGridViewModelType.Image)
        {
          var image = LayoutInflater.From(Activity).Inflate(Resource.Layout.cardimage, null);
          ((ImageView)image).SetImageDrawable(model.Image as Drawable);

					this.Controller.LayoutManager.RegisterView((Field)model.Field, new LayoutView(image));
					layoutContainer.AddView(image);
        }
      }
    }

    public override void OnConfigurationChanged(Configuration newConfig)
    {
      base.OnConfigurationChanged(newConfig);

      // Rebuilds the tiles so they are created again under the new configuration.
      Reload();
    }
  }

  class TileLayoutContainer : ViewGroup
  {
    private LayoutManager layoutManager;

    public TileLayoutContainer(Context context, LayoutManager layoutManager)
      : base(context)
    {
      if (layoutManager == null)
        throw new ArgumentNullException("layoutManager");

      this.layoutManager = layoutManager;
    }

    protected override void OnLayout(bool changed, int l, int t, int r, int b)
    {
      // Hands over the container's own width and height: bounds from 0 to 720 across and 0 to 1280
      // down become a 720 by 1280 size.
      layoutManager.Layout(new ViewSize(r - l, b - t));
    }
  }
}
