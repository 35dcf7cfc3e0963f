/*
 * A Windows Forms dialog that follows a native solver run through a handle, polling its status and
 * charting its result file. Setting Controller stores the handle and starts two timers. The 200 ms
 * timer fills the text boxes, progress bars and message. The 1 s timer re-reads the tab-separated
 * result file and plots a chosen column against the first. At Finished, both timers stop after one
 * last chart refresh, and the form either closes or offers a Close button.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;

namespace IXRANEX.IXVATOR
{
	public partial class Progress : Form
	{
		public Progress()
		{
			try
			{
				this.InitializeComponent();
			}
			catch
			{
				// If building the controls throws, whatever was already created is released before
				// the exception is rethrown.
				base.Dispose(true);
				throw;
			}
		}

		public int TotalStep
		{
			set
			{
				this.progressBarStep.Maximum = value;
			}
		}

		public int SolverStep
		{
			set
			{
				this.progressBarStep.Value = value;
			}
		}

		public int SolverProgress
		{
			set
			{
				this.progressBar.Value = value;
			}
		}

		/// <summary>
		/// Nothing polls until this is set, so set it once the form exists; both timers read
		/// m_pControl from here on.
		/// </summary>
		public IntPtr Controller
		{
			set
			{
				this.m_pControl = value;
				this.timer.Start();
				this.timer_chart.Start();
			}
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.progressBarStep = new ProgressBar();
			this.progressBar = new ProgressBar();
			this.label_simulation = new Label();
			this.button_stop = new Button();
			this.timer = new System.Windows.Forms.Timer(this.components);
			this.button_pause = new Button();
			this.label_analysis = new Label();
			this.label1 = new Label();
			this.label3 = new Label();
			this.label5 = new Label();
			this.label7 = new Label();
			this.textBox_time = new TextBox();
			this.textBox_nres = new TextBox();
			this.textBox_fail = new TextBox();
			this.textBox_step = new TextBox();
			this.textBox_intfail = new TextBox();
			this.button_resume = new Button();
			this.button_close = new Button();
			this.label2 = new Label();
			this.groupBox1 = new GroupBox();
			this.label_message = new Label();
			this.chart = new Chart();
			this.comboBox_charttype = new ComboBox();
			this.timer_chart = new System.Windows.Forms.Timer(this.components);
			this.contextMenuStrip_form = new ContextMenuStrip(this.components);
			this.openContainingFolderToolStripMenuItem = new ToolStripMenuItem();
			this.comboBox_outcol = new ComboBox();
			this.groupBox1.SuspendLayout();
			((ISupportInitialize)this.chart).BeginInit();
			this.contextMenuStrip_form.SuspendLayout();
			this.SuspendLayout();
			// 
			// progressBarStep
			// 
			this.progressBarStep.Location = new Point(16, 32);
			this.progressBarStep.Margin = new Padding(3, 4, 3, 4);
			this.progressBarStep.Name = "progressBarStep";
			this.progressBarStep.Size = new Size(465, 20);
			this.progressBarStep.TabIndex = 0;
			// 
			// progressBar
			// 
			this.progressBar.Location = new Point(16, 85);
			this.progressBar.Margin = new Padding(3, 4, 3, 4);
			this.progressBar.Maximum = 101;
			this.progressBar.Name = "progressBar";
			this.progressBar.Size = new Size(465, 20);
			this.progressBar.TabIndex = 0;
			// 
			// label_simulation
			// 
			this.label_simulation.AutoSize = true;
			this.label_simulation.Font = new Font("Microsoft Sans Serif", 9f, FontStyle.Bold, GraphicsUnit.Point, 0);
			this.label_simulation.Location = new Point(13, 9);
			this.label_simulation.Name = "label_simulation";
			this.label_simulation.Size = new Size(115, 15);
			this.label_simulation.TabIndex = 1;
			this.label_simulation.Text = "Position Analysis";
			// 
			// button_stop
			// 
			this.button_stop.Font = new Font("Microsoft Sans Serif", 9.75f, FontStyle.Bold, GraphicsUnit.Point, 0);
			this.button_stop.ForeColor = SystemColors.ControlText;
			this.button_stop.Location = new Point(499, 65);
			this.button_stop.Margin = new Padding(3, 4, 3, 4);
			this.button_stop.Name = "button_stop";
			this.button_stop.Size = new Size(100, 47);
			this.button_stop.TabIndex = 4;
			this.button_stop.Text = "&Stop";
			this.button_stop.UseVisualStyleBackColor = true;
			this.button_stop.Click += new EventHandler(this.button_stop_Click);
			// 
			// timer
			// 
			this.timer.Interval = 200;
			this.timer.Tick += new EventHandler(this.timer_Tick);
			// 
			// button_pause
			// 
			this.button_pause.Font = new Font("Microsoft Sans Serif", 9.75f, FontStyle.Bold, GraphicsUnit.Point, 0);
			this.button_pause.ForeColor = SystemColors.ControlText;
			this.button_pause.Location = new Point(499, 13);
			this.button_pause.Margin = new Padding(3, 4, 3, 4);
			this.button_pause.Name = "button_pause";
			this.button_pause.Size = new Size(100, 47);
			this.button_pause.TabIndex = 2;
			this.button_pause.Text = "&Pause";
			this.button_pause.UseVisualStyleBackColor = true;
			this.button_pause.Click += new EventHandler(this.button_pause_Click);
			// 
			// label_analysis
			// 
			this.label_analysis.AutoSize = true;
			this.label_analysis.Font = new Font("Microsoft Sans Serif", 9f, FontStyle.Bold, GraphicsUnit.Point, 0);
			this.label_analysis.Location = new Point(13, 61);
			this.label_analysis.Name = "label_analysis";
			this.label_analysis.Size = new Size(137, 15);
			this.label_analysis.TabIndex = 4;
			this.label_analysis.Text = "Simulation Progress";
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Font = new Font("Microsoft Sans Serif", 9f, FontStyle.Regular, GraphicsUnit.Point, 0);
			this.label1.Location = new Point(60, 23);
			this.label1.Name = "label1";
			this.label1.Size = new Size(35, 15);
			this.label1.TabIndex = 5;
			this.label1.Text = "Time";
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Font = new Font("Microsoft Sans Serif", 9f, FontStyle.Regular, GraphicsUnit.Point, 0);
			this.label3.Location = new Point(153, 23);
			this.label3.Name = "label3";
			this.label3.Size = new Size(54, 15);
			this.label3.TabIndex = 7;
			this.label3.Text = "Stepsize";
			// 
			// label5
			// 
			this.label5.AutoSize = true;
			this.label5.Font = new Font("Microsoft Sans Serif", 9f, FontStyle.Regular, GraphicsUnit.Point, 0);
			this.label5.Location = new Point(265, 23);
			this.label5.Name = "label5";
			this.label5.Size = new Size(51, 15);
			this.label5.TabIndex = 9;
			this.label5.Text = "Iteration";
			// 
			// label7
			// 
			this.label7.AutoSize = true;
			this.label7.Font = new Font("Microsoft Sans Serif", 9f, FontStyle.Regular, GraphicsUnit.Point, 0);
			this.label7.Location = new Point(377, 23);
			this.label7.Name = "label7";
			this.label7.Size = new Size(48, 15);
			this.label7.TabIndex = 9;
			this.label7.Text = "NR Fail";
			// 
			// textBox_time
			// 
			this.textBox_time.BorderStyle = BorderStyle.None;
			this.textBox_time.Font = new Font("Microsoft Sans Serif", 9f, FontStyle.Regular, GraphicsUnit.Point, 0);
			this.textBox_time.Location = new Point(14, 49);
			this.textBox_time.Margin = new Padding(3, 4, 3, 4);
			this.textBox_time.Name = "textBox_time";
			this.textBox_time.ReadOnly = true;
			this.textBox_time.Size = new Size(80, 14);
			this.textBox_time.TabIndex = 10;
			this.textBox_time.TabStop = false;
			this.textBox_time.TextAlign = HorizontalAlignment.Right;
			// 
			// textBox_nres
			// 
			this.textBox_nres.BorderStyle = BorderStyle.None;
			this.textBox_nres.Font = new Font("Microsoft Sans Serif", 9f, FontStyle.Regular, GraphicsUnit.Point, 0);
			this.textBox_nres.Location = new Point(235, 49);
			this.textBox_nres.Margin = new Padding(3, 4, 3, 4);
			this.textBox_nres.Name = "textBox_nres";
			this.textBox_nres.ReadOnly = true;
			this.textBox_nres.Size = new Size(80, 14);
			this.textBox_nres.TabIndex = 10;
			this.textBox_nres.TabStop = false;
			this.textBox_nres.TextAlign = HorizontalAlignment.Right;
			// 
			// textBox_fail
			// 
			this.textBox_fail.BorderStyle = BorderStyle.None;
			this.textBox_fail.Font = new Font("Microsoft Sans Serif", 9f, FontStyle.Regular, GraphicsUnit.Point, 0);
			this.textBox_fail.Location = new Point(344, 49);
			this.textBox_fail.Margin = new Padding(3, 4, 3, 4);
			this.textBox_fail.Name = "textBox_fail";
			this.textBox_fail.ReadOnly = true;
			this.textBox_fail.Size = new Size(80, 14);
			this.textBox_fail.TabIndex = 10;
			this.textBox_fail.TabStop = false;
			this.textBox_fail.TextAlign = HorizontalAlignment.Right;
			// 
			// textBox_step
			// 
			this.textBox_step.BorderStyle = BorderStyle.None;
			this.textBox_step.Font = new Font("Microsoft Sans Serif", 9f, FontStyle.Regular, GraphicsUnit.Point, 0);
			this.textBox_step.Location = new Point(126, 49);
			this.textBox_step.Margin = new Padding(3, 4, 3, 4);
			this.textBox_step.Name = "textBox_step";
			this.textBox_step.ReadOnly = true;
			this.textBox_step.Size = new Size(80, 14);
			this.textBox_step.TabIndex = 10;
			this.textBox_step.TabStop = false;
			this.textBox_step.TextAlign = HorizontalAlignment.Right;
			// 
			// textBox_intfail
			// 
			this.textBox_intfail.BorderStyle = BorderStyle.None;
			this.textBox_intfail.Font = new Font("Microsoft Sans Serif", 9f, FontStyle.Regular, GraphicsUnit.Point, 0);
			this.textBox_intfail.Location = new Point(453, 49);
			this.textBox_intfail.Margin = new Padding(3, 4, 3, 4);
			this.textBox_intfail.Name = "textBox_intfail";
			this.textBox_intfail.ReadOnly = true;
			this.textBox_intfail.Size = new Size(80, 14);
			this.textBox_intfail.TabIndex = 10;
			this.textBox_intfail.TabStop = false;
			this.textBox_intfail.TextAlign = HorizontalAlignment.Right;
			// 
			// button_resume
			// 
			this.button_resume.Font = new Font("Microsoft Sans Serif", 9.75f, FontStyle.Bold, GraphicsUnit.Point, 0);
			this.button_resume.ForeColor = SystemColors.ControlText;
			this.button_resume.Location = new Point(499, 13);
			this.button_resume.Margin = new Padding(3, 4, 3, 4);
			this.button_resume.Name = "button_resume";
			this.button_resume.Size = new Size(100, 47);
			this.button_resume.TabIndex = 3;
			this.button_resume.Text = "&Resume";
			this.button_resume.UseVisualStyleBackColor = true;
			this.button_resume.Click += new EventHandler(this.button_resume_Click);
			// 
			// button_close
			// 
			this.button_close.Enabled = false;
			this.button_close.Font = new Font("Microsoft Sans Serif", 9.75f, FontStyle.Bold, GraphicsUnit.Point, 0);
			this.button_close.ForeColor = SystemColors.ControlText;
			this.button_close.Location = new Point(499, 32);
			this.button_close.Margin = new Padding(3, 4, 3, 4);
			this.button_close.Name = "button_close";
			this.button_close.Size = new Size(100, 80);
			this.button_close.TabIndex = 3;
			this.button_close.Text = "&Close";
			this.button_close.UseVisualStyleBackColor = true;
			this.button_close.Visible = false;
			this.button_close.Click += new EventHandler(this.button_close_Click);
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Font = new Font("Microsoft Sans Serif", 9f, FontStyle.Regular, GraphicsUnit.Point, 0);
			this.label2.Location = new Point(485, 23);
			this.label2.Name = "label2";
			this.label2.Size = new Size(49, 15);
			this.label2.TabIndex = 9;
			this.label2.Text = "INT Fail";
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.label2);
			this.groupBox1.Controls.Add(this.label7);
			this.groupBox1.Controls.Add(this.label3);
			this.groupBox1.Controls.Add(this.label5);
			this.groupBox1.Controls.Add(this.label1);
			this.groupBox1.Controls.Add(this.textBox_intfail);
			this.groupBox1.Controls.Add(this.textBox_fail);
			this.groupBox1.Controls.Add(this.textBox_nres);
			this.groupBox1.Controls.Add(this.textBox_step);
			this.groupBox1.Controls.Add(this.textBox_time);
			this.groupBox1.Location = new Point(20, 119);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new Size(579, 78);
			this.groupBox1.TabIndex = 11;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Solver Information";
			// 
			// label_message
			// 
			this.label_message.AutoSize = true;
			this.label_message.Font = new Font("Microsoft Sans Serif", 9f, FontStyle.Bold, GraphicsUnit.Point, 0);
			this.label_message.ForeColor = SystemColors.GradientActiveCaption;
			this.label_message.Location = new Point(13, 208);
			this.label_message.Name = "label_message";
			this.label_message.Size = new Size(11, 15);
			this.label_message.TabIndex = 4;
			this.label_message.Text = " ";
			// 
			// chart
			// 
			this.chart.BackColor = SystemColors.Control;
			this.chart.Location = new Point(12, 226);
			this.chart.Name = "chart";
			this.chart.Size = new Size(594, 382);
			this.chart.TabIndex = 12;
			this.chart.TabStop = false;
			this.chart.Text = "chart1";
			this.chart.MouseDoubleClick += new MouseEventHandler(this.chart_MouseDoubleClick);
			// 
			// comboBox_charttype
			// 
			this.comboBox_charttype.DropDownStyle = ComboBoxStyle.DropDownList;
			this.comboBox_charttype.Location = new Point(464, 206);
			this.comboBox_charttype.Name = "comboBox_charttype";
			this.comboBox_charttype.Size = new Size(141, 23);
			this.comboBox_charttype.TabIndex = 13;
			this.comboBox_charttype.Visible = false;
			// 
			// timer_chart
			// 
			this.timer_chart.Interval = 1000;
			this.timer_chart.Tick += new EventHandler(this.timer_chart_Tick);
			// 
			// contextMenuStrip_form
			// 
			this.contextMenuStrip_form.Items.AddRange(new ToolStripItem[] {
				this.openContainingFolderToolStripMenuItem});
			this.contextMenuStrip_form.Name = "contextMenuStrip_form";
			this.contextMenuStrip_form.Size = new Size(211, 26);
			// 
			// openContainingFolderToolStripMenuItem
			// 
			this.openContainingFolderToolStripMenuItem.Name = "openContainingFolderToolStripMenuItem";
			this.openContainingFolderToolStripMenuItem.Size = new Size(210, 22);
			this.openContainingFolderToolStripMenuItem.Text = "Open Solver File Directory";
			this.openContainingFolderToolStripMenuItem.Click += new EventHandler(this.openContainingFolderToolStripMenuItem_Click);
			// 
			// comboBox_outcol
			// 
			this.comboBox_outcol.DropDownStyle = ComboBoxStyle.DropDownList;
			this.comboBox_outcol.Location = new Point(16, 206);
			this.comboBox_outcol.Name = "comboBox_outcol";
			this.comboBox_outcol.Size = new Size(428, 23);
			this.comboBox_outcol.TabIndex = 14;
			this.comboBox_outcol.Visible = false;
			// 
			// Progress
			// 
			this.AutoScaleDimensions = new SizeF(7f, 15f);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.ClientSize = new Size(618, 237);
			this.ContextMenuStrip = this.contextMenuStrip_form;
			this.Controls.Add(this.comboBox_outcol);
			this.Controls.Add(this.comboBox_charttype);
			this.Controls.Add(this.button_pause);
			this.Controls.Add(this.label_message);
			this.Controls.Add(this.label_analysis);
			this.Controls.Add(this.button_resume);
			this.Controls.Add(this.label_simulation);
			this.Controls.Add(this.progressBar);
			this.Controls.Add(this.progressBarStep);
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this.button_stop);
			this.Controls.Add(this.button_close);
			this.Controls.Add(this.chart);
			this.Font = new Font("Microsoft Sans Serif", 9f, FontStyle.Regular, GraphicsUnit.Point, 0);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.Margin = new Padding(3, 4, 3, 4);
			this.MaximizeBox = false;
			this.Name = "Progress";
			this.StartPosition = FormStartPosition.CenterScreen;
			this.Text = "Solver Progress";
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			((ISupportInitialize)this.chart).EndInit();
			this.contextMenuStrip_form.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		/// <summary>
		/// With disposing true, the designer container is released first, which covers both timers
		/// and the context menu, and then the base form.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				try
				{
					if (this.components != null)
					{
						this.components.Dispose();
					}
				}
				finally
				{
					base.Dispose(true);
				}
				return;
			}
			base.Dispose(false);
		}

		private Button button_pause;

		private Label label_analysis;

		private Label label1;

		private Label label3;

		private Label label5;

		private Label label7;

		private TextBox textBox_time;

		private TextBox textBox_nres;

		private TextBox textBox_fail;

		private TextBox textBox_step;

		private TextBox textBox_intfail;

		private Button button_resume;

		private Button button_close;

		private Label label2;

		private GroupBox groupBox1;

		private Label label_message;

		/// <summary>
		/// When true, the form closes itself as soon as the solver finishes; otherwise it shows
		/// Close instead of the run buttons.
		/// </summary>
		public bool AutoClose = true;

		private Chart chart;

		private ComboBox comboBox_charttype;

		private System.Windows.Forms.Timer timer_chart;

		private ContextMenuStrip contextMenuStrip_form;

		private ToolStripMenuItem openContainingFolderToolStripMenuItem;

		private ComboBox comboBox_outcol;

		private IntPtr m_pControl = IntPtr.Zero;

		private ProgressBar progressBarStep;

		private ProgressBar progressBar;

		private Label label_simulation;

		private Button button_stop;

		private System.Windows.Forms.Timer timer;

		private System.ComponentModel.IContainer components;

		private void timer_Tick(object sender, EventArgs e)
		{
			IXS_Status status;
			int state = IXSolver.IXS_GetStatus(this.m_pControl, out status);
			this.textBox_time.Text = status.time.ToString();
			this.textBox_step.Text = status.stepSize.ToString();
			this.textBox_nres.Text = status.iteration.ToString();
			this.textBox_fail.Text = status.nrFail.ToString();
			this.textBox_intfail.Text = status.intFail.ToString();
			this.label_message.Text = Marshal.PtrToStringAnsi(IXSolver.IXS_GetMessage(this.m_pControl));
			// Maximum is assigned before Value, because ProgressBar throws when Value falls
			// outside 0..Maximum.
			this.TotalStep = status.totalStep;
			this.SolverStep = status.step;
			this.SolverProgress = status.progress;
			// States below Finished mean the run is still going, so the timers keep ticking.
			if (state < IXSolver.Finished)
			{
				return;
			}
			// The chart is refreshed one last time so that rows written since the last chart tick
			// are shown.
			this.timer_chart_Tick(sender, e);
			this.timer.Stop();
			this.timer_chart.Stop();
			if (this.AutoClose)
			{
				this.Close();
				return;
			}
			this.button_pause.Visible = false;
			this.button_resume.Visible = false;
			this.button_stop.Visible = false;
			this.button_close.Visible = true;
			this.button_close.Enabled = true;
		}

		private void button_pause_Click(object sender, EventArgs e)
		{
			IXSolver.IXS_Pause(this.m_pControl);
			// Resume sits at the same spot behind Pause, so hiding Pause reveals it.
			this.button_pause.Visible = false;
		}

		private void button_resume_Click(object sender, EventArgs e)
		{
			IXSolver.IXS_Resume(this.m_pControl);
			this.button_pause.Visible = true;
		}

		private void button_stop_Click(object sender, EventArgs e)
		{
			IXSolver.IXS_Stop(this.m_pControl);
		}

		private void button_close_Click(object sender, EventArgs e)
		{
			this.Close();
		}

		private void timer_chart_Tick(object sender, EventArgs e)
		{
			string file = Marshal.PtrToStringAnsi(IXSolver.IXS_GetResultFile(this.m_pControl));
			if (!File.Exists(file))
			{
				return;
			}
			string text;
			// Read sharing lets the file open while the solver still holds it for writing.
			using (StreamReader reader = new StreamReader(new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
			{
				text = reader.ReadToEnd();
			}
			// Only whole rows: the solver may be writing the last one.
			string[] rows = text.Substring(0, text.LastIndexOf('\n') + 1).Split(new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
			// A file with no newline yet gives LastIndexOf -1 and an empty substring, so there are
			// no rows.
			if (rows.Length == 0)
			{
				return;
			}
			// Runs once: the header columns after the first become the choices, and the chart area
			// and series are created.
			if (this.comboBox_outcol.Items.Count == 0)
			{
				this.comboBox_outcol.Items.AddRange(rows[0].Split('\t').Skip(1).ToArray());
				this.comboBox_charttype.Items.AddRange(new object[] { SeriesChartType.Line, SeriesChartType.Point });
				this.comboBox_outcol.SelectedIndex = 0;
				this.comboBox_charttype.SelectedIndex = 0;
				this.chart.ChartAreas.Add(new ChartArea());
				this.chart.Series.Add(new Series());
			}
			Series series = this.chart.Series[0];
			series.ChartType = (SeriesChartType)this.comboBox_charttype.SelectedItem;
			series.Points.Clear();
			foreach (string row in rows.Skip(1))
			{
				string[] values = row.Split('\t');
				// The offset is +1 because the combo skips the x column, so index 0 plots column
				// 1.
				series.Points.AddXY(double.Parse(values[0], CultureInfo.InvariantCulture), double.Parse(values[this.comboBox_outcol.SelectedIndex + 1], CultureInfo.InvariantCulture));
			}
		}

		private void chart_MouseDoubleClick(object sender, MouseEventArgs e)
		{
			bool show = !this.comboBox_outcol.Visible;
			this.comboBox_outcol.Visible = show;
			this.comboBox_charttype.Visible = show;
			// 237 is the designer height, which hides everything from the combos down, including
			// the chart.
			this.ClientSize = new Size(this.ClientSize.Width, show ? this.chart.Bottom + 12 : 237);
		}

		private void openContainingFolderToolStripMenuItem_Click(object sender, EventArgs e)
		{
			string file = Marshal.PtrToStringAnsi(IXSolver.IXS_GetResultFile(this.m_pControl));
			// The quotes keep a directory path with spaces as a single argument.
			Process.Start("explorer.exe", "\"" + Path.GetDirectoryName(file) + "\"");
		}
	}
}
