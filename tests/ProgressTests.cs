/*
 * Drives Program.Main end to end through xUnit. Each test writes a solver file and calls Main,
 * which blocks in Application.Run. All interaction therefore happens in Run's timer ticks, which
 * read and press the dialog's private controls by reflection through Get. The dialog stays in the
 * form field after Main returns, so the assertions can read its final state.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using Xunit;

namespace IXRANEX.IXVATOR.Tests
{
	public class ProgressTests
	{
		/// <summary>
		/// Set on the first tick that finds an open Progress and kept after the dialog is disposed,
		/// so its controls can still be read.
		/// </summary>
		private Progress form;

		// Writes a solver file of its own folder; each run lasts about as many seconds as end_time.
		private static string SolverFile(string endTime)
		{
			string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			string file = Path.Combine(folder, "spring.ixs");
			// With end_time 1 and step_size 0.005 this makes 200 steps, the figure the finishing
			// test expects in textBox_nres.
			File.WriteAllText(file, "end_time " + endTime + "\nstep_size 0.005\nposition_steps 20\nstiffness 4\nx0 1\n");
			return file;
		}

		// Runs the program as it is started. Every 250 ms, on the dialog's thread, the next step runs,
		// again until it returns true. A dialog still open 20 s after the last step is closed, and
		// then -1 is returned.
		private int Run(string[] args, params Func<bool>[] steps)
		{
			int step = 0, idle = 0;
			// A Windows Forms timer ticks on the thread that pumps messages. Main's
			// Application.Run pumps this same thread, so steps run beside the dialog with no
			// cross-thread calls.
			using (System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 250 })
			{
				timer.Tick += (sender, e) =>
				{
					this.form = this.form ?? Application.OpenForms.OfType<Progress>().FirstOrDefault();
					// A step that returns false is not advanced past, so it runs again on the next
					// tick.
					if (this.form != null && step < steps.Length && steps[step]())
					{
						step++;
					}
					else if (step == steps.Length && ++idle > 80)
					{
						this.form.Close();
					}
				};
				timer.Start();
				int code = Program.Main(args);
				// The idle count is checked after Main returns, so a forced close replaces Main's
				// code with -1.
				return idle > 80 ? -1 : code;
			}
		}

		private T Get<T>(string name)
		{
			// GetField returns null for an unknown name, which then fails with a
			// NullReferenceException inside the tick.
			return (T)typeof(Progress).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(this.form);
		}

		private string Text(string name)
		{
			return this.Get<Control>(name).Text;
		}

		private bool Click(string button)
		{
			this.Get<Button>(button).PerformClick();
			// Always true, so a click can end a step on its own.
			return true;
		}

		[Fact]
		public void WithoutASolverFileItExitsWithUsage()
		{
			Assert.Equal(2, Program.Main(new string[0]));
		}

		[Fact]
		public void RunToItsEndShowsTheFiguresAndClosesItself()
		{
			// With no steps, the dialog has to close itself before the idle limit, or Run returns
			// -1.
			Assert.Equal(0, this.Run(new string[] { SolverFile("1") }));
			Assert.True(this.form.IsDisposed);
			Assert.Equal(new string[] { "1", "0.005", "200", "0", "0", "Finished at t=1" },
				new string[] { "textBox_time", "textBox_step", "textBox_nres", "textBox_fail", "textBox_intfail", "label_message" }.Select(this.Text));
			// 20 is the same number as position_steps in SolverFile.
			Assert.Equal(20, this.Get<ProgressBar>("progressBarStep").Value);
			Assert.Equal(100, this.Get<ProgressBar>("progressBar").Value);
		}

		[Fact]
		public void WithAutoCloseOffItShowsCloseWhichCloses()
		{
			bool[] shown = null;
			Assert.Equal(0, this.Run(new string[] { SolverFile("1"), "--keep-open" }, () =>
			{
				// Returning false retries this step on every tick until button_close is enabled.
				if (!this.Get<Button>("button_close").Enabled)
				{
					return false;
				}
				shown = new string[] { "button_close", "button_pause", "button_resume", "button_stop" }.Select(b => this.Get<Button>(b).Visible).ToArray();
				return this.Click("button_close");
			}));
			Assert.Equal(new bool[] { true, false, false, false }, shown);
			Assert.True(this.form.IsDisposed);
		}

		[Fact]
		public void PauseHoldsTheTimeUntilResume()
		{
			string paused = null, held = null;
			bool pauseShown = true;
			// The second step always succeeds, so the third reads the time one tick after it was
			// first recorded. The third step also requires pause to reappear after resume; if it
			// does not, the step repeats.
			Assert.Equal(0, this.Run(new string[] { SolverFile("2") },
				() => this.Click("button_pause"),
				() => (paused = this.Text("textBox_time")) != null,
				() =>
				{
					held = this.Text("textBox_time");
					pauseShown = this.Get<Button>("button_pause").Visible;
					return this.Click("button_resume") && this.Get<Button>("button_pause").Visible;
				}));
			Assert.False(pauseShown);
			Assert.Equal(paused, held);
			// A paused time below 2 shows the pause landed mid-run, and the final 2 shows the run
			// finished after the resume.
			Assert.NotEqual("2", paused);
			Assert.Equal("2", this.Text("textBox_time"));
		}

		[Fact]
		public void StopEndsTheRunBeforeEndTime()
		{
			// A stopped run is not Finished, so Main returns 1.
			Assert.Equal(1, this.Run(new string[] { SolverFile("2") }, () => this.Click("button_stop")));
			Assert.StartsWith("Stopped at t=", this.Text("label_message"));
			Assert.True(double.Parse(this.Text("textBox_time")) < 2);
		}

		[Fact]
		public void AnUnreadableSolverFileShowsTheReason()
		{
			// No test writes this path, so IXS_Create gets a file it cannot read, and the reason
			// surfaces only through the message label.
			string file = Path.Combine(Path.GetTempPath(), "missing.ixs");
			Assert.Equal(1, this.Run(new string[] { file }));
			Assert.Equal("Cannot read " + file, this.Text("label_message"));
		}

		[Fact]
		public void TheChartPlotsTheChosenColumnOfEveryResultRow()
		{
			string file = SolverFile("2");
			Assert.Equal(0, this.Run(new string[] { file }, () =>
			{
				ComboBox columns = this.Get<ComboBox>("comboBox_outcol");
				// While Items is empty this sets SelectedIndex to -1 and the step returns false,
				// so it repeats until the columns are filled.
				columns.SelectedIndex = columns.Items.Count - 1;
				return columns.Items.Count > 0;
			}));
			Assert.Equal(new object[] { "Displacement", "Velocity" }, this.Get<ComboBox>("comboBox_outcol").Items.Cast<object>());
			// Reads the .out file next to the solver file, skipping its header and splitting on
			// tabs. Column 0 is the x value, so Velocity, the last of the two items, is column 2.
			double[][] rows = File.ReadAllLines(Path.ChangeExtension(file, ".out")).Skip(1).Select(r => r.Split('\t').Select(double.Parse).ToArray()).ToArray();
			DataPoint[] points = this.Get<Chart>("chart").Series[0].Points.ToArray();
			Assert.Equal(rows.Select(r => r[0]), points.Select(p => p.XValue));
			Assert.Equal(rows.Select(r => r[2]), points.Select(p => p.YValues[0]));
		}

		[Fact]
		public void DoubleClickOnTheChartShowsAndHidesIt()
		{
			int[] heights = new int[2];
			bool[] boxes = new bool[2];
			// OnMouseDoubleClick is protected, so it is invoked by reflection.
			MethodInfo doubleClick = typeof(Control).GetMethod("OnMouseDoubleClick", BindingFlags.NonPublic | BindingFlags.Instance);
			this.Run(new string[] { SolverFile("1") }, () =>
			{
				for (int i = 0; i < 2; i++)
				{
					doubleClick.Invoke(this.Get<Chart>("chart"), new object[] { new MouseEventArgs(MouseButtons.Left, 2, 5, 5, 0) });
					heights[i] = this.form.ClientSize.Height;
					boxes[i] = this.Get<ComboBox>("comboBox_outcol").Visible && this.Get<ComboBox>("comboBox_charttype").Visible;
				}
				return true;
			});
			// The first double-click grows the client area to the chart's bottom plus 12 and shows
			// both boxes. The second shrinks it to 237 and hides them.
			Assert.Equal(new int[] { this.Get<Chart>("chart").Bottom + 12, 237 }, heights);
			Assert.Equal(new bool[] { true, false }, boxes);
		}

		[Fact]
		public void TheMenuItemHandsTheResultFolderToTheFileManager()
		{
			string file = SolverFile("1"), log = Path.Combine(Path.GetDirectoryName(file), "explorer.log");
			// The variable is set for the whole process and names a log file inside the solver's
			// own folder.
			Environment.SetEnvironmentVariable("EXPLORER_LOG", log);
			this.Run(new string[] { file }, () =>
			{
				this.Get<ToolStripMenuItem>("openContainingFolderToolStripMenuItem").PerformClick();
				return true;
			});
			// Polls for the log for up to 50 × 100 ms = 5 s after Main returns.
			for (int i = 0; i < 50 && !File.Exists(log); i++)
			{
				Thread.Sleep(100);
			}
			Assert.Equal(Path.GetDirectoryName(file) + "\n", File.ReadAllText(log));
		}
	}
}
