/*
 * Declares the native solver's entry points and the status record it fills in. IXS_Create returns
 * a control handle that every other call takes, and IXS_Destroy frees it, so Destroy must come
 * last. IXS_GetStatus fills IXS_Status and also returns one of the five state constants below.
 */
using System;
using System.Runtime.InteropServices;

namespace IXRANEX.IXVATOR
{
	/// <summary>
	/// Sequential layout marshals the fields in declaration order, so their order and types must
	/// match what the native side writes.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct IXS_Status
	{
		public double time;

		public double stepSize;

		public int iteration;

		public int nrFail;

		public int intFail;

		public int step;

		public int totalStep;

		// Percent of end_time reached, 0..100.
		public int progress;
	}

	// The solver's native calls. The strings it returns are its own: read them with
	// Marshal.PtrToStringAnsi.
	public static class IXSolver
	{
		// States returned by IXS_GetStatus.
		public const int Running = 0;

		public const int Paused = 1;

		public const int Finished = 2;

		public const int Stopped = 3;

		public const int Failed = 4;

		/// <summary>
		/// The path is marshalled as an ANSI string, which is the DllImport default.
		/// </summary>
		[DllImport("IXSolver", CallingConvention = CallingConvention.Cdecl)]
		public static extern IntPtr IXS_Create(string solverFile);

		[DllImport("IXSolver", CallingConvention = CallingConvention.Cdecl)]
		public static extern void IXS_Destroy(IntPtr control);

		[DllImport("IXSolver", CallingConvention = CallingConvention.Cdecl)]
		public static extern int IXS_GetStatus(IntPtr control, out IXS_Status status);

		[DllImport("IXSolver", CallingConvention = CallingConvention.Cdecl)]
		public static extern IntPtr IXS_GetMessage(IntPtr control);

		[DllImport("IXSolver", CallingConvention = CallingConvention.Cdecl)]
		public static extern IntPtr IXS_GetResultFile(IntPtr control);

		[DllImport("IXSolver", CallingConvention = CallingConvention.Cdecl)]
		public static extern void IXS_Pause(IntPtr control);

		[DllImport("IXSolver", CallingConvention = CallingConvention.Cdecl)]
		public static extern void IXS_Resume(IntPtr control);

		[DllImport("IXSolver", CallingConvention = CallingConvention.Cdecl)]
		public static extern void IXS_Stop(IntPtr control);
	}
}
