using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using Shipwreck.Audio;
using Shipwreck.State;
using Shipwreck.Text;
using Xunit;

namespace Shipwreck.Tests
{
	public class DataTests
	{
		/// <summary>
		/// Saves the state into slot 1 and reads every slot back from its file, as a restart does.
		/// </summary>
		private static GameState SaveAndLoad(Action<GameState> change)
		{
			TestGame.Start();
			GameStateManager.Delete(1);
			GameStateManager.SetCurrentState(1);
			try
			{
				change(GameStateManager.NewState());
				GameStateManager.SaveCurrentState();
				GameStateManager.Reload();
				return GameStateManager.GetState(1);
			}
			finally
			{
				GameStateManager.Delete(1);
			}
		}

		private static void Run(string program, string arguments)
		{
			using (var process = Process.Start(program, arguments))
			{
				process.WaitForExit();
				Assert.Equal(0, process.ExitCode);
			}
		}

		[Fact]
		public void ADungeonsKeysAndMapAreKeptInTheSave()
		{
			var state = SaveAndLoad(s =>
			{
				s.Map = "crystalmine_1";
				s.MapEntrance = "stairs";
				s.DungeonState.SmallKeys = 2;
				s.DungeonState.HasMap = true;
			});

			Assert.Equal("crystalmine_1", state.Map);
			Assert.Equal(2, state.DungeonState.SmallKeys);
			Assert.True(state.DungeonState.HasMap);
			// A dungeon is resumed from its first floor's own entrance.
			Assert.Equal("", state.MapEntrance);
		}

		[Fact]
		public void ASaveFromTheStartOrAtDeathResumesOnTheBeachAlive()
		{
			var state = SaveAndLoad(s =>
			{
				s.Map = "overworld";
				s.MapEntrance = "game_start";
				s.Health = 0;
			});

			Assert.Equal("beach", state.Map);
			Assert.Equal(6, state.Health);
		}

		[Fact]
		public void TextIsFoundByItsIdAndAnUnknownIdFails()
		{
			TestGame.Start();
			Assert.Equal("Start", TextDB.GetText("start").PlainText);
			Assert.Throws<KeyNotFoundException>(() => TextDB.GetText("no_such_text"));
		}

		[Fact]
		public void MusicDecodesAnOggTrackIntoSoundAndLoopsIt()
		{
			TestGame.MainMenu();
			var wav = Path.Combine(Path.GetTempPath(), "shipwreck-tone-" + Environment.ProcessId + ".wav");
			var ogg = Path.Combine(Constants.ContentDirectory, "music", "test_tone.ogg");
			Run("sox", "-n -b 16 -e signed-integer -r 44100 -c 2 " + wav + " synth 0.3 sine 440");
			Run("oggenc", "-Q " + wav + " -o " + ogg);
			try
			{
				// The menu's music fades out first, over at most 40 frames.
				Music.Play("test_tone");
				TestGame.Frames(45);
				Assert.Equal("test_tone", Music.Current);

				// 0.3 s of 16-bit stereo is 52920 bytes: the end of the buffer comes from the track
				// started again.
				var buffer = (byte[])typeof(MusicStream).GetField("VorbisBuffer", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
				int Loudest(int from) => Enumerable.Range(from / 2, 2048).Max(i => Math.Abs((int)BitConverter.ToInt16(buffer, i * 2)));
				Assert.True(Loudest(0) > 8000);
				Assert.True(Loudest(180000) > 8000);

				// A track played without a fade while another fade-out runs stays, and the track
				// queued by that fade does not start.
				Music.Play("storm");
				TestGame.Frames(5);
				Music.Play("credits", false);
				TestGame.Frames(45);
				Assert.Equal("credits", Music.Current);
			}
			finally
			{
				Music.Stop();
				File.Delete(ogg);
				File.Delete(wav);
			}
		}
	}
}
