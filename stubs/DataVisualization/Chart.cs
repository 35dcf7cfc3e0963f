// Replacement for System.Windows.Forms.DataVisualization, whose Mono build throws in Chart.BeginInit:
// only the members the project calls. It draws each series scaled to the client area.
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Linq;

namespace System.Windows.Forms.DataVisualization.Charting
{
	public enum SeriesChartType
	{
		Line,
		Point
	}

	public class ChartArea
	{
	}

	public class DataPoint
	{
		public double XValue { get; set; }

		public double[] YValues { get; set; }
	}

	public class DataPointCollection : Collection<DataPoint>
	{
		internal Control Owner;

		public int AddXY(double xValue, double yValue)
		{
			this.Add(new DataPoint { XValue = xValue, YValues = new double[] { yValue } });
			return this.Count - 1;
		}

		protected override void InsertItem(int index, DataPoint item)
		{
			base.InsertItem(index, item);
			this.Owner?.Invalidate();
		}

		protected override void ClearItems()
		{
			base.ClearItems();
			this.Owner?.Invalidate();
		}
	}

	public class Series
	{
		/// <summary>
		/// Defaults to Line in this stub, whereas the library's Series defaults to Column.
		/// </summary>
		public SeriesChartType ChartType { get; set; } = SeriesChartType.Line;

		public DataPointCollection Points { get; } = new DataPointCollection();
	}

	public class SeriesCollection : Collection<Series>
	{
		internal Control Owner;

		protected override void InsertItem(int index, Series item)
		{
			item.Points.Owner = this.Owner;
			base.InsertItem(index, item);
		}
	}

	public class Chart : Control, ISupportInitialize
	{
		public Chart()
		{
			this.DoubleBuffered = true;
			this.ResizeRedraw = true;
			this.Series = new SeriesCollection { Owner = this };
		}

		public Collection<ChartArea> ChartAreas { get; } = new Collection<ChartArea>();

		public SeriesCollection Series { get; }

		public void BeginInit()
		{
		}

		public void EndInit()
		{
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			DataPoint[] points = this.Series.SelectMany(s => s.Points).ToArray();
			if (this.ChartAreas.Count == 0 || points.Length == 0)
			{
				return;
			}
			Rectangle area = Rectangle.Inflate(this.ClientRectangle, -10, -10);
			e.Graphics.DrawRectangle(Pens.Gray, area);
			double minX = points.Min(p => p.XValue), maxX = points.Max(p => p.XValue);
			double minY = points.Min(p => p.YValues[0]), maxY = points.Max(p => p.YValues[0]);
			foreach (Series series in this.Series)
			{
				PointF[] shown = series.Points.Select(p => new PointF(
					area.Left + (float)((p.XValue - minX) / Math.Max(maxX - minX, 1e-300) * area.Width),
					area.Bottom - (float)((p.YValues[0] - minY) / Math.Max(maxY - minY, 1e-300) * area.Height))).ToArray();
				if (series.ChartType == SeriesChartType.Line && shown.Length > 1)
				{
					e.Graphics.DrawLines(Pens.RoyalBlue, shown);
				}
				else if (series.ChartType == SeriesChartType.Point)
				{
					foreach (PointF p in shown)
					{
						e.Graphics.FillEllipse(Brushes.RoyalBlue, p.X - 2, p.Y - 2, 5, 5);
					}
				}
			}
		}
	}
}
