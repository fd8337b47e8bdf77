/*
 * Streams an Ogg Vorbis file through libvorbisfile into a DynamicSoundEffectInstance, looping at
 * end of file. Play closes any earlier file and opens the new one. The instance then raises
 * BufferNeeded, and QueueBuffer decodes PCM into one pinned array and submits it. Stop halts
 * playback and rewinds the file.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework.Audio;

namespace Shipwreck.Audio
{
	public static class MusicStream
	{
		#region Public Methods

		public static void Play( string fileName )
		{
			Stop();

			if( _vorbisFile != IntPtr.Zero ) Vorbisfile.ov_clear( ref _vorbisFile );
			Vorbisfile.ov_fopen( fileName, out _vorbisFile );
			var info = Vorbisfile.ov_info( _vorbisFile, 0 );

			if( _soundStream == null ) {
				// Built once, from the first file's rate and channel count; later calls reuse it.
				_soundStream = new DynamicSoundEffectInstance( (int) info.rate, (AudioChannels) info.channels );
				_soundStream.BufferNeeded += QueueBuffer;
			}

			_soundStream.Play();
			Timer.Start();
		}

		public static void Stop()
		{
			Timer.Stop();
			Timer.Reset();

			if( _soundStream != null ) _soundStream.Stop();
			if( _vorbisFile != IntPtr.Zero ) Vorbisfile.ov_time_seek( _vorbisFile, 0 );
		}

		public static void Update( float volume )
		{
			if( _soundStream != null ) _soundStream.Volume = volume;
		}
		#endregion

		#region Private Methods

		private static void QueueBuffer( object sender, EventArgs e )
		{
			int bytes = 0;

			// The last read starts below 187904 (192000 - 4096), so it can never run past the end
			// of the array.
			do {
				int section;
				// Writes up to 4096 bytes of little-endian, signed 16-bit samples at offset bytes;
				// it can return fewer.
				int bytesRead = (int) Vorbisfile.ov_read( _vorbisFile, BufferPtr + bytes, 4096, 0, 2, 1, out section );
				bytes += bytesRead;

				if( bytesRead == 0 ) {
					// if bytesRead is 0, EOF was reached
					Vorbisfile.ov_time_seek( _vorbisFile, 0 );
				}

			} while( bytes < BufferSize - 4096 );

			_soundStream.SubmitBuffer( VorbisBuffer, 0, bytes );
		}

		static MusicStream()
		{
			// Pinning stops the array from moving, so BufferPtr stays valid while native code
			// writes into it.
			BufferHandle = GCHandle.Alloc( VorbisBuffer, GCHandleType.Pinned );
			BufferPtr    = BufferHandle.AddrOfPinnedObject();
		}
		#endregion

		#region Fields
		private const int BufferSize = 192000;
		private static readonly GCHandle BufferHandle;
		private static readonly IntPtr       BufferPtr;
		private static readonly Stopwatch    Timer = new Stopwatch();
		private static readonly byte[]       VorbisBuffer = new byte[ BufferSize ];

		private static DynamicSoundEffectInstance _soundStream;
		private static IntPtr                     _vorbisFile;
		#endregion
	}
}
