/*
 * Loads named sound effects from one content file and plays them at a shared clamped volume,
 * without letting the same cue restart too often. Initialize must run before Play or GetCue can
 * find anything. Play arms a per-name countdown, and each Update call lowers it until it is
 * removed.
 */
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Shipwreck.Utility;

namespace Shipwreck.Audio
{
	public static class Sfx
	{
		#region Public Properties and Methods

		public static float Volume
		{
			get { return _volume; }
			set { _volume = MathHelper.Clamp(value, 0, 1); }
		}

		public static SoundEffectInstance GetCue( string name )
		{
			return SoundEffects[ name ].CreateInstance();
		}

		public static void Initialize()
		{
			ContentFileHelper.ReadFile( Path.GetFullPath( Path.Combine( Constants.ContentDirectory, "sfx" ) ), reader =>
			{
				// Layout: an entry count, then for each entry a name, a byte length and that many
				// bytes; a repeated name replaces the earlier effect.
				int count = reader.ReadInt32();
				while( count-- > 0 ) {
					string name   = reader.ReadString();
					int    length = reader.ReadInt32();
					using( var ms = new MemoryStream( reader.ReadBytes( length ) ) ) {
						SoundEffects[ name ] = SoundEffect.FromStream( ms );
					}
				}
			} );
		}

		public static void Play( string name )
		{
			int timer;
			// With CueCooldown 5, a played cue stays blocked until five Update calls bring its
			// timer to 0; menu_item_change skips this check.
			if( name != "menu_item_change" && CueTimers.TryGetValue( name, out timer ) && timer > 0 ) return;

			SoundEffect sfx;
			if( EnablePlaying && SoundEffects.TryGetValue( name, out sfx ) ) sfx.Play( _volume, 0f, 0f );
			CueTimers[ name ] = CueCooldown;
		}

		public static void Update()
		{
			if( CueTimers.Count != 0 ) {
				CueNames.Clear();
				// Keys are copied first because the loop changes the dictionary.
				CueNames.AddRange( CueTimers.Keys );
				foreach( var name in CueNames ) {
					int timer = CueTimers[ name ] - 1;
					if( timer < 0 ) CueTimers.Remove( name );
					else CueTimers[ name ] = timer;
				}
				CueNames.Clear();
			}
		}

		#endregion

		#region Fields
		public static bool EnablePlaying = true;
		private static readonly List<string> CueNames = new List<string>();
		private static readonly Dictionary<string, int> CueTimers = new Dictionary<string, int>();
		private static readonly Dictionary<string, SoundEffect> SoundEffects = new Dictionary<string, SoundEffect>();

		private static float _volume = 1;

		private const int CueCooldown = 5;
		#endregion
	}
}
