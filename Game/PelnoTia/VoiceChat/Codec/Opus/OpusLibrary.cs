using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace PelnoTia.VoiceChat.Codec.Opus
{
	/// <summary>
	/// The imports name "opus.dll"; where no such file exists (Linux), the name is resolved to the
	/// system's libopus.so.0 when the library is loaded, before the first Opus call.
	/// </summary>
	internal static class OpusLibrary
	{
		[ModuleInitializer]
		internal static void Register()
		{
			NativeLibrary.SetDllImportResolver(typeof(OpusLibrary).Assembly, Resolve);
		}

		private static IntPtr Resolve(string libraryName, Assembly assembly, DllImportSearchPath? searchPath)
		{
			IntPtr handle;
			if (libraryName == "opus.dll" && (NativeLibrary.TryLoad(libraryName, assembly, searchPath, out handle)
				|| NativeLibrary.TryLoad("libopus.so.0", out handle)))
			{
				return handle;
			}
			return IntPtr.Zero;
		}
	}
}
