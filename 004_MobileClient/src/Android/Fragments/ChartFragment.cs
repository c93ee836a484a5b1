/*
 * Builds an NChart view from the controller's chart type and rows and rebuilds its series whenever
 * the bound ChartDataSource changes. OnCreateViewOverride sets up the chart once and registers a
 * binding. On each change the binding turns every row into one series whose data source returns a
 * single point. ChartDelegate turns a tap on such a point into a visible tooltip and a
 * RowSelectedCommand call. The private data source classes share ChartSeriesDataSource and differ
 * only in how they place their point.
 */
using System;
using Android.Graphics;
using Android.OS;
using Android.Views;
using MobileClient.Core.Controllers;
using MobileClient.Core.ViewModels;
using MobileClient.Android.Fragments.Primitives;
using Java.Lang;
using NChart3D_Android;

namespace MobileClient.Android.Fragments
{
	public class ChartFragment : MControllerFragment<ChartController>
	{
		/// <summary>
		/// Builds and returns the chart view. Chart-wide settings and per-type series settings are
		/// applied before the binding is added, so each rebuild only adds series.
		/// </summary>
		public override View OnCreateViewOverride(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			try
			{
				var chartView = new NChartView(Activity);
				chartView.Chart.LicenseKey = "YOUR_NCHART_LICENSE_KEY";
				chartView.Chart.Delegate = new ChartDelegate(this);
				chartView.Chart.ShouldAntialias = true;
				chartView.Chart.CartesianSystem.BorderThickness = 1;
				chartView.Chart.Legend.Visible = Controller.ShowLegend;
				chartView.Chart.SizeAxis.DataSource = new ChartSizeAxisDataSource(this);
				chartView.Chart.CartesianSystem.YAxis.MaxLabelLength = 150;
				chartView.Chart.CartesianSystem.ZAxis.Visible = false;
				chartView.Chart.CartesianSystem.XZPlane.Visible = false;
				chartView.Chart.CartesianSystem.YZPlane.Visible = false;
				// Only FunnelChart changes the cartesian system: border and both axes are hidden.
				// The other listed types keep the defaults set above.
				switch (Controller.ChartType)
				{
					case ChartController.ChartTypes.FunnelChart:
						chartView.Chart.CartesianSystem.BorderVisible = false;
						chartView.Chart.CartesianSystem.XAxis.Visible = false;
						chartView.Chart.CartesianSystem.YAxis.Visible = false;
						break;
					case ChartController.ChartTypes.ColumnChart:
						break;
					case ChartController.ChartTypes.PieChart:
						break;
					case ChartController.ChartTypes.DoughnutChart:
						break;
					case ChartController.ChartTypes.BarChart:
						break;
				}
				// Column, pie and funnel settings are all added whatever the chart type. Each
				// series added later picks up the settings for its own kind.
				var columnSettings = new NChartColumnSeriesSettings();
				columnSettings.AnimationType = NChartColumnAnimationType.OneByOne;
				chartView.Chart.AddSeriesSettings(columnSettings);
				var pieSettings = new NChartPieSeriesSettings();
				// A HoleRatio of 0.5 gives the doughnut its hole. Other types get 0, which draws a
				// solid pie.
				if (Controller.ChartType == ChartController.ChartTypes.DoughnutChart)
					pieSettings.HoleRatio = 0.5f;
				else
					pieSettings.HoleRatio = 0;
				chartView.Chart.AddSeriesSettings(pieSettings);
				var funnelSettings = new NChartFunnelSeriesSettings();
				chartView.Chart.AddSeriesSettings(funnelSettings);

				// Runs each time ChartDataSource changes. All existing series are removed first,
				// so rows from the previous list never remain. A null list leaves the chart empty
				// without calling UpdateData.
				BindingManager.AddBinding(s => s.ChartDataSource, v =>
				{
					chartView.Chart.RemoveAllSeries();
					if (v == null)
						return;
					var colors = new[]
					{
						new NChartSolidColorBrush(new global::Android.Graphics.Color(206, 210, 60)),
						new NChartSolidColorBrush(new global::Android.Graphics.Color(203, 55, 37)),
						new NChartSolidColorBrush(new global::Android.Graphics.Color(253, 182, 24)),
						new NChartSolidColorBrush(new global::Android.Graphics.Color(52, 99, 159)),
						new NChartSolidColorBrush(new global::Android.Graphics.Color(175, 107, 164)),
						new NChartSolidColorBrush(new global::Android.Graphics.Color(232, 83, 111)),
						new NChartSolidColorBrush(new global::Android.Graphics.Color(90, 142, 208)),
					};
					// Each row becomes its own series, with the row index as its X value.
					for (int i = 0; i < v.Count; i++)
					{
						var data = v[i];
						// Brushes cycle by index: with seven colors, row 7 reuses the brush of row
						// 0.
						var selectedBrush = colors[i % colors.Length];
						switch (Controller.ChartType)
						{
							case ChartController.ChartTypes.ColumnChart:
							case ChartController.ChartTypes.BarChart:
								var columnSeries = new NChartColumnSeries();
								columnSeries.DataSource = new ColumnChartSeriesDataSource(this, data) { XValue = i };
								columnSeries.Brush = selectedBrush;
								chartView.Chart.AddSeries(columnSeries);
								break;
							case ChartController.ChartTypes.PieChart:
							case ChartController.ChartTypes.DoughnutChart:
							// BubbleChart and MapChart rows are drawn as pie series here, the same
							// as pie and doughnut.
							case ChartController.ChartTypes.BubbleChart:
							case ChartController.ChartTypes.MapChart:
								var pieSeries = new NChartPieSeries();
								pieSeries.DataSource = new PieChartSeriesDataSource(this, data) { XValue = i };
								pieSeries.Brush = selectedBrush;
								chartView.Chart.AddSeries(pieSeries);
								break;
							case ChartController.ChartTypes.FunnelChart:
								var funnelSeries = new NChartFunnelSeries();
								funnelSeries.DataSource = new FunnelChartSeriesDataSource(this, data) { XValue = i };
								funnelSeries.Brush = selectedBrush;
								// Radii scale with the index, so each segment's bottom equals the
								// previous one's top. With three rows, the radii run 0→0.2,
								// 0.2→0.4 and 0.4→0.6.
								funnelSeries.TopRadius = (float)(i + 1) / (float)v.Count * 0.6f;
								funnelSeries.BottomRadius = (float)i / (float)v.Count * 0.6f;
								chartView.Chart.AddSeries(funnelSeries);
								break;
						}
					}
					// Called once after all series are added, so the chart reloads their data in
					// one pass.
					chartView.Chart.UpdateData();
				});
				return chartView;
			}
			catch (System.Exception ex)
			{
				Controller.AppManager.ErrorService.HandleException(ex, true);
			}
			// If building the chart view throws, the error is reported and the fragment falls back
			// to the base view, with no chart.
			return base.OnCreateView(inflater, container, savedInstanceState);
		}

		/// <summary>
		/// A point that carries its source row, so a tap can be mapped back to that row.
		/// </summary>
		private class ChartPoint : NChartPoint
		{
			public ChartRowViewModel Data { get; private set; }
			public ChartPoint(ChartRowViewModel data, NChartPointState state, NChartSeries series)
				: base(state, series)
			{
				Data = data ?? throw new System.ArgumentNullException(nameof(data));
			}
		}
		/// <summary>
		/// Handles chart events. It keeps the last shown tooltip so that only one tooltip is
		/// visible at a time.
		/// </summary>
		private class ChartDelegate : Java.Lang.Object, INChartDelegate
		{
			ChartFragment viewController;
			NChartTooltip currentTooltip;
			public ChartDelegate(ChartFragment viewController)
			{
				this.viewController = viewController ?? throw new ArgumentNullException(nameof(viewController));
			}
			public void DidEndAnimating(NChart chart, Java.Lang.Object @object, NChartAnimationType animation)
			{
			}

			/// <summary>
			/// Hides the previous tooltip, then shows the tapped point's tooltip, with 0.2
			/// animations. A null point just clears the current tooltip. Only points built by
			/// ChartSeriesDataSource are ChartPoints and trigger RowSelectedCommand.
			/// </summary>
			public void PointSelected(NChart chart, NChartPoint point)
			{
				currentTooltip?.SetVisibleAnimated(false, 0.2f);
				currentTooltip = point?.Tooltip;
				currentTooltip?.SetVisibleAnimated(true, 0.2f);
				if (point is ChartPoint chartPoint)
					viewController.Controller.RowSelectedCommand.ExecuteIfPossible(chartPoint.Data.GetRow());
			}

			public void TimeIndexChanged(NChart chart, double timeIndex)
			{
			}
		}

		/// <summary>
		/// Gives marker sizes a range from 20 to 100. MinValue and MaxValue return null rather than
		/// fixed bounds.
		/// </summary>
		private class ChartSizeAxisDataSource : Java.Lang.Object, INChartSizeAxisDataSource
		{
			private ChartFragment viewController;
			public ChartSizeAxisDataSource(ChartFragment viewController)
			{
				this.viewController = viewController ?? throw new ArgumentNullException(nameof(viewController));
			}

			public float MaxSize(NChartSizeAxis sizeAxis) => 100;

			public Number MaxValue(NChartSizeAxis sizeAxis) => null;

			public float MinSize(NChartSizeAxis sizeAxis) => 20;

			public Number MinValue(NChartSizeAxis sizeAxis) => null;
		}

		/// <summary>
		/// Base for the per-type data sources. Every series it serves has exactly one point: X
		/// comes from XValue, which the caller sets to the row index, and Y comes from the row's
		/// Value.
		/// </summary>
		private abstract class ChartSeriesDataSource : Java.Lang.Object, INChartSeriesDataSource
		{
			public int XValue;
			protected abstract NChartPointState PointState(NChartSeries series);
			protected ChartFragment ViewController { get; private set; }
			protected ChartRowViewModel Data { get; private set; }

			protected double X => XValue;
			protected double Y => Data.Value;

			public ChartSeriesDataSource(ChartFragment viewController, ChartRowViewModel data)
			{
				this.ViewController = viewController ?? throw new ArgumentNullException(nameof(viewController));
				this.Data = data ?? throw new ArgumentNullException(nameof(data));
			}
			public Bitmap Image(NChartSeries series) => null;
			public string Name(NChartSeries series) => Data.Label ?? "";
			/// <summary>
			/// A new tooltip is built on every call and starts hidden. It becomes visible only
			/// through ChartDelegate.PointSelected.
			/// </summary>
			public NChartPoint[] Points(NChartSeries series)
			{
				var state = PointState(series);
				var tooltip = new NChartTooltip();
				tooltip.Text = Data.Label ?? "";
				tooltip.Background = new NChartSolidColorBrush(global::Android.Graphics.Color.White);
				tooltip.Background.Opacity = 0.9f;
				tooltip.Padding = new NChartMargin(10, 10, 10, 10);
				tooltip.BorderColor = (int)new global::Android.Graphics.Color(128, 128, 128);
				tooltip.BorderThickness = 1;
				tooltip.Visible = false;
				var point = new ChartPoint(Data, state, series);
				point.Tooltip = tooltip;
				return new[]
				{
					point
				};
			}
			public NChartPoint[] ExtraPoints(NChartSeries series) => null;
		}

		private class ColumnChartSeriesDataSource : ChartSeriesDataSource
		{
			public ColumnChartSeriesDataSource(ChartFragment viewController, ChartRowViewModel data)
				: base(viewController, data)
			{
			}

			protected override NChartPointState PointState(NChartSeries series)
			{
				// The column point sits at the row index on X, with the row value as height.
				return NChartPointState.PointStateWithXYZ(X, Y, 1);
			}
		}

		private class PieChartSeriesDataSource : ChartSeriesDataSource
		{
			public PieChartSeriesDataSource(ChartFragment viewController, ChartRowViewModel data)
				: base(viewController, data)
			{
			}

			protected override NChartPointState PointState(NChartSeries series)
			{
				// Every series uses circle index 0, and each row contributes its value there.
				return NChartPointState.PointStateWithCircleValue(0, Y);
			}
		}

		private class FunnelChartSeriesDataSource : ChartSeriesDataSource
		{
			public FunnelChartSeriesDataSource(ChartFragment viewController, ChartRowViewModel data)
				: base(viewController, data)
			{
			}

			protected override NChartPointState PointState(NChartSeries series)
			{
				// Same X and Y as the column source, but with Z set to 0.
				return NChartPointState.PointStateWithXYZ(X, Y, 0);
			}
		}

		private class BubbleChartSeriesDataSource : ChartSeriesDataSource
		{
			NChartBrush brush;

			public BubbleChartSeriesDataSource(ChartFragment viewController, ChartRowViewModel data, NChartBrush brush)
				: base(viewController, data)
			{
				this.brush = brush;
			}

			/// <summary>
			/// Adds a marker that uses the brush given to the constructor. The marker is a sphere
			/// when the chart draws in 3D and a circle otherwise.
			/// </summary>
			protected override NChartPointState PointState(NChartSeries series)
			{
				var state = NChartPointState.PointStateWithXYZ(X, Y, 1);
				state.Marker = new NChartMarker();
				state.Marker.Brush = brush;
				if (series.Chart.DrawIn3D)
					state.Marker.Shape = NChartMarkerShape.Sphere;
				else
					state.Marker.Shape = NChartMarkerShape.Circle;
				return state;
			}
		}
	}
}
