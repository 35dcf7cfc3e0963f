/*
 * Creates a solver from the first argument and runs the Progress dialog on it until the dialog
 * closes. It then prints the solver's message, frees the handle and returns an exit code.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace IXRANEX.IXVATOR
{
	public static class Program
	{
		[STAThread]
		public static int Main(string[] args)
		{
			if (args.Length == 0)
			{
				Console.Error.WriteLine("usage: IXVATOR.exe SOLVER_FILE [--keep-open]");
				return 2;
			}
			IntPtr control = IXSolver.IXS_Create(args[0]);
			Progress progress = new Progress();
			progress.AutoClose = Array.IndexOf(args, "--keep-open") < 0;
			progress.Controller = control;
			Application.Run(progress);
			IXS_Status status;
			int state = IXSolver.IXS_GetStatus(control, out status);
			Console.WriteLine(Marshal.PtrToStringAnsi(IXSolver.IXS_GetMessage(control)));
			IXSolver.IXS_Destroy(control);
			// Only Finished exits with 0; Stopped, Failed and every other state exit with 1.
			return state == IXSolver.Finished ? 0 : 1;
		}
	}
}
