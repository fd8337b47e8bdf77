using System;
using System.IO;
using Microsoft.Xna.Framework;

namespace Shipwreck.Audio
{
	/// <summary>
	/// 	Helpers for handling music.
	/// </summary>
	public static class Music
	{
		#region Fields

		/// <summary>
		/// Track to start once the current fade-out finishes; empty means none is queued.
		/// </summary>
		private static string nextMusic = string.Empty;

		/// <summary>
		/// 	The volume for the music.
		/// </summary>
		private static float volume = 1.0f;

		/// <summary>
		/// 	If the volume is fading in/out.
		/// </summary>
		private static Fade volumeFade = Fade.None;

		#endregion

		#region Property Definitions

		/// <summary>
		/// 	The name of the current music playing.
		/// </summary>
		public static string Current { get; private set; }

		/// <summary>
		/// 	The volume of the music.
		/// </summary>
		public static float Volume
		{
			get { return volume; }
			// Clamping here is what lets the fade-down reach exactly 0, which Update tests for.
			set { volume = MathHelper.Clamp(value, 0, 1); }
		}

		#endregion

		#region Music Playback

		/// <summary>
		/// 	Starts fading out the current music.
		/// </summary>
		public static void FadeOut()
		{
			volumeFade = Fade.Down;
		}

		public static void Initialize()
		{
		}

		/// <summary>
		/// 	Plays a track with a fadeout if any track is already playing.
		/// </summary>
		/// <param name="name">
		/// 	The name of the track to play.
		/// </param>
		/// <returns>
		/// 	If the track is already playing.
		/// </returns>
		public static bool Play(string name)
		{
			return Play(name, true);
		}

		/// <summary>
		/// 	Plays a track, optionally fading "out" any current music.
		/// </summary>
		/// <param name="name">
		/// 	The name of the track to play.
		/// </param>
		/// <param name="fade">
		/// 	If the current track should fade out if any track is playing.
		/// </param>
		/// <returns>
		/// 	If the track is already playing.
		/// </returns>
		public static bool Play(string name, bool fade)
		{
			// Asking again for the current track does nothing and reports it as playing.
			if (name == Current)
				return true;

			// Halt playback if a song is playing and fade is requested.
			if (fade && Current != null)
			{
				volumeFade = Fade.Down;
				nextMusic = name;
				return false;
			}

			// If we're fading in, ramp the volume up. Without a fade, any fade still running and the
			// track it queued are dropped.
			if (fade)
				volumeFade = Fade.Up;
			else
			{
				volumeFade = Fade.None;
				nextMusic = string.Empty;
				volume = Settings.MusicVolume / 10f;
			}

			if (Current != null)
			{
				MusicStream.Stop();
				Current = null;
			}

			Current = name;
			var path = Path.Combine(Constants.ContentDirectory, "music", name + ".ogg");
			MusicStream.Play(path);
			return true;
		}

		/// <summary>
		///	 Force-stops playing anything.
		/// </summary>
		public static void Stop()
		{
			MusicStream.Stop();
			Current = null;
			nextMusic = null;
		}

		#endregion

		#region Event Handlers

		public static void Update()
		{
			switch (volumeFade)
			{
				case Fade.Down:
					// 0.025 per update gives 40 updates from full volume to silence.
					Volume -= 0.025f;
					if (volume == 0f)
					{
						MusicStream.Stop();
						Current = null;
						volumeFade = Fade.None;

						if (!string.IsNullOrEmpty(nextMusic))
							if (Play(nextMusic, true))
								nextMusic = string.Empty;
					}
					break;

				case Fade.Up:
					// Fade-in climbs by 0.025 and stops at the setting, which runs 0 to 10; e.g. 7
					// gives 0.7.
					volume = Math.Min(volume + 0.025f, (Settings.MusicVolume / 10f));
					if (volume >= Settings.MusicVolume / 10f)
					{
						volume = Settings.MusicVolume / 10f;
						volumeFade = Fade.None;
					}

					Volume = volume;
					break;
			}

			// The stream gets the volume every update, even when no fade is running.
			MusicStream.Update(volume);
		}

		#endregion

		#region Internal Structures

		private enum Fade
		{
			None,
			Down,
			Up
		}

		#endregion
	}
}
