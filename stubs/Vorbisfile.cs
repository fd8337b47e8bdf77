// Stands in for the native Ogg Vorbis binding that src/Audio/MusicStream.cs calls as Vorbisfile:
// each call is handed on to the system's libvorbisfile.so.3 by P/Invoke.
using System;
using System.Runtime.InteropServices;

namespace Shipwreck.Audio
{
	public static class Vorbisfile
	{
		private const string Library = "libvorbisfile.so.3";

		// sizeof(OggVorbis_File) on 64-bit Linux; the caller allocates it for ov_fopen.
		private const int OggVorbisFileSize = 944;

		// The head of the native vorbis_info; C long is 64-bit on 64-bit Linux.
		[StructLayout(LayoutKind.Sequential)]
		public struct vorbis_info
		{
			public int version;
			public int channels;
			public nint rate;
		}

		[DllImport(Library, EntryPoint = "ov_fopen")]
		private static extern int native_ov_fopen(string path, IntPtr vf);

		[DllImport(Library, EntryPoint = "ov_info")]
		private static extern IntPtr native_ov_info(IntPtr vf, int link);

		[DllImport(Library, EntryPoint = "ov_clear")]
		private static extern int native_ov_clear(IntPtr vf);

		[DllImport(Library)]
		public static extern nint ov_read(IntPtr vf, IntPtr buffer, int length, int bigendianp, int word, int sgned, out int current_section);

		[DllImport(Library)]
		public static extern int ov_time_seek(IntPtr vf, double s);

		public static int ov_fopen(string path, out IntPtr vf)
		{
			vf = Marshal.AllocHGlobal(OggVorbisFileSize);
			return native_ov_fopen(path, vf);
		}

		public static vorbis_info ov_info(IntPtr vf, int link)
		{
			return Marshal.PtrToStructure<vorbis_info>(native_ov_info(vf, link));
		}

		public static int ov_clear(ref IntPtr vf)
		{
			int result = native_ov_clear(vf);
			Marshal.FreeHGlobal(vf);
			vf = IntPtr.Zero;
			return result;
		}
	}
}
