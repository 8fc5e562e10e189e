using System;
using System.Runtime.InteropServices;

namespace ChatExaminer.Loader
{
	//interface for invoking the plugin functions
	internal class Invoker
	{
		[DllImport("Ldr.dll", EntryPoint = "Invoke", CallingConvention = CallingConvention.StdCall)]
		protected static extern int PlatformInvoke(IntPtr in_par, Int32 in_size, ref IntPtr out_par, ref Int32 out_size);

		[DllImport("Ldr.dll", EntryPoint = "Initialize", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
		protected static extern int PlatformInitialize(string path, ref ProgressDelegate progress, ref ContactDelegate userInfo, ref ContactDelegate contact, ref MessageDelegate message, ref UniversalDelegate universal, ref IntPtr out_par);

		[DllImport("ldr.dll", EntryPoint = "Deinitialize", CallingConvention = CallingConvention.StdCall)]
		public static extern void Deinitialize();

		/// <summary>
		/// Initialize the Chat Examiner Plugin
		/// </summary>
		/// <param name="progress">indicate progress</param>
		/// <param name="userInfo">get the userinfo</param>
		/// <param name="contact">get the contact</param>
		/// <param name="message">get the message</param>
		/// <param name="universal">receive universal event</param>
		/// <param name="out_par">get the result after initialize success</param>
		/// <returns>indicate errors</returns>
		public static int Initialize(string path, ProgressDelegate progress, ContactDelegate userInfo, ContactDelegate contact, 
										MessageDelegate message, UniversalDelegate universal, out Invokees[] out_par)
		{
			// Buffer sized for one Invokees record; the native side may replace the pointer
			// through the ref argument.
			IntPtr par = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof (Invokees)));
			IntPtr par_own = par;
			out_par = null;
			try
			{
				// The delegates are passed by ref from caller-held copies; the callbacks stay
				// reachable only while the caller keeps those delegates alive.
				PlatformInitialize(path, ref progress, ref userInfo, ref contact, ref message, ref universal,ref par);
				if (par != IntPtr.Zero)
				{
					// A null pointer back from the plugin leaves out_par null, which callers must
					// check before indexing.
					out_par = new Invokees[1];
					out_par[0]=(Invokees)Marshal.PtrToStructure(par, typeof (Invokees));
				}
			}
			catch {

			}
			Marshal.FreeCoTaskMem(par_own);
			// Always returns 0, even when the native call throws; success shows only as a non-null
			// out_par.
			return 0;
		}

		/// <summary>
		/// Invokes the specified function with the specified parameters and returns
		/// the specified structures and/or messages.
		/// </summary>
		/// <param name="in_par">the input parameter array, contains in-parameter structures</param>
		/// <param name="out_par">the output parameter array, contains out-parameter structures</param>
		/// <returns>the error code</returns>
		public static int Invoke(Invokees[] in_par, ref Invokees[] out_par)
		{
			int rval = 0;
			int in_size = in_par.Length;
			int out_size = 0; 
			int i;
			// One contiguous block of in_size records, laid out back to back as the native Invoke
			// expects.
			IntPtr par_buff = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof (Invokees)) * in_size);
			IntPtr par_ptr = Marshal.AllocCoTaskMem(1);
			IntPtr par_ptr_own = par_ptr;
			IntPtr par_buff_ptr = par_buff;

			// copy the input parameters into a byte buffer
			for (i = 0; i < in_par.Length; i++) 
			{
				Marshal.StructureToPtr(in_par[i], par_buff, true);
				par_buff = (IntPtr)((long)par_buff + Marshal.SizeOf(in_par[i]));
			}

			try
			{
				rval = PlatformInvoke(par_buff_ptr, in_size, ref par_ptr, ref out_size);
			}
			catch
			{
			}

			// out_size counts records, not bytes; with zero or a failed call, out_par stays null.
			out_par = null;
			// put the result into structures to return them
			if (out_size > 0)
			{
				out_par = new Invokees[out_size];
				IntPtr temp = par_ptr;
				for (i = 0; i < out_size; i++)
				{
					out_par[i] = (Invokees)Marshal.PtrToStructure(temp, typeof(Invokees));
					// Each record is read at a stride of the managed Invokees size, e.g. 3 records
					// of 24 bytes start at offsets 0, 24 and 48.
					temp = (IntPtr)((long)temp + Marshal.SizeOf(out_par[i]));
				}
			}
			// Only the two blocks allocated here are freed; the records returned belong to the
			// native side.
			Marshal.FreeCoTaskMem(par_buff_ptr);
			Marshal.FreeCoTaskMem(par_ptr_own);
			return rval;
		}
	}
}
