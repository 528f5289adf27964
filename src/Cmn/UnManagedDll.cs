/*
 * Wraps a native library loaded through kernel32: the constructor loads it, GetProcDelegate turns
 * a named export into a managed delegate of type T, and Dispose releases it. The module handle is
 * the only shared state, and IntPtr.Zero in it means not loaded or already freed.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;

namespace InsMan.Cmn
{
	public class UnManagedDll : IDisposable
	{
		[DllImport("kernel32")]
		static extern IntPtr LoadLibrary(string lpFileName);

		[DllImport("kernel32")]
		static extern IntPtr GetProcAddress(IntPtr hModule, string lpProcName);

		[DllImport("kernel32")]
		static extern bool FreeLibrary(IntPtr hModule);

		IntPtr moduleHandle = IntPtr.Zero;

		//-------------------------------------------------
		// インスタンス化
		//-------------------------------------------------
		public UnManagedDll(string lpFileName)
		{
			// Failure shows a message box instead of throwing, leaving the handle zero, so
			// GetProcDelegate later returns null.
			moduleHandle = LoadLibrary(lpFileName);
			if (moduleHandle == IntPtr.Zero)
			{
				MessageBox.Show(lpFileName + "読込エラー");
			}
		}
		//-------------------------------------------------
		public IntPtr ModuleHandle
		{
			get { return moduleHandle; }
		}
		//-------------------------------------------------
		public T GetProcDelegate<T>(string method) where T : class
		{
			if (moduleHandle == IntPtr.Zero)
				return null;

			IntPtr functionPtr = GetProcAddress(moduleHandle, method);
			if (functionPtr == IntPtr.Zero)
				return null;
			return Marshal.GetDelegateForFunctionPointer(functionPtr, typeof(T)) as T;
		}
		//-------------------------------------------------
		public void Dispose()
		{
			if (moduleHandle != IntPtr.Zero) {
				FreeLibrary(moduleHandle);
				moduleHandle = IntPtr.Zero;
			}
		}
	}
}
