using System.Collections.Generic;
using System.Linq;
using MobileClient.Core.Fields;

namespace MobileClient.Core.Controllers.Layout
{
	/// <summary>
	/// Places the views of a tile's fields: one under the other in the fields' order, each the
	/// full width and an equal share of the height.
	/// </summary>
	public class LayoutManager
	{
		readonly Dictionary<Field, LayoutView> views = new Dictionary<Field, LayoutView>();

		/// <summary>The field's view; a view registered again for the field replaces the old one.</summary>
		public void RegisterView(Field field, LayoutView view)
		{
			views[field] = view;
		}

		public void Layout(ViewSize size)
		{
			var ordered = views.OrderBy(v => v.Key.Position).Select(v => v.Value).ToList();
			for (int i = 0; i < ordered.Count; i++)
			{
				var top = size.Height * i / ordered.Count;
				ordered[i].SetFrame(0, top, size.Width, size.Height * (i + 1) / ordered.Count - top);
			}
		}
	}

	/// <summary>
	/// A platform view and the frame the layout gave it.
	/// </summary>
	public class LayoutView
	{
		public LayoutView(object view)
		{
			View = view;
		}

		public object View { get; private set; }
		public int Left { get; private set; }
		public int Top { get; private set; }
		public int Width { get; private set; }
		public int Height { get; private set; }

		internal void SetFrame(int left, int top, int width, int height)
		{
			Left = left;
			Top = top;
			Width = width;
			Height = height;
		}
	}

	public struct ViewSize
	{
		public ViewSize(int width, int height)
		{
			Width = width;
			Height = height;
		}

		public int Width { get; }
		public int Height { get; }
	}
}
