/*
 * Checks the timing and ordering of small game helpers: how many updates a fade takes and when its
 * callback runs, skipping the title intro, where a jelly's hop lands, a crow's take-off, and the
 * exit/enter order of a state machine. Most tests call Update on the object itself, one update per
 * frame, instead of running the game loop. The title test goes through TestGame.MainMenu. Probe
 * states write their calls into one shared list, so the list's order shows the order of the calls.
 */
using System.Collections.Generic;
using System.Reflection;
using Microsoft.Xna.Framework;
using Shipwreck.Entities;
using Shipwreck.Graphics;
using Shipwreck.Layers;
using Shipwreck.State;
using Shipwreck.Utility;
using Xunit;

namespace Shipwreck.Tests
{
	public class UtilityTests
	{
		/// <summary>
		/// A state that logs its own name on entry and exit, and its owner's name on entry; Log
		/// must be set before the state is entered.
		/// </summary>
		private class Probe : State<Crow>
		{
			public string Name;
			public List<string> Log;

			public override void OnEnter() => Log.Add(Name + " enter " + Owner.Name);

			public override void OnExit() => Log.Add(Name + " exit");
		}

		[Fact]
		public void AFadeReachesItsColourAfterExactlyItsDurationAndStops()
		{
			var fade = new FadeThroughColorLayer { FadeTime = 10 };
			fade.FadeOut();
			// Five frames of hold, then the ten of the tween.
			for (var i = 0; i < 14; i++)
				fade.Update(0);
			// Fourteen updates are the five of hold and nine of the tween, so the fade is one
			// update short of its colour.
			Assert.True(fade.IsFading);
			Assert.NotEqual(Color.Black, fade.CurrentColor);

			fade.Update(0);
			Assert.False(fade.IsFading);
			Assert.Equal(Color.Black, fade.CurrentColor);
			// A further update leaves the colour as it is, so a finished fade does not start
			// again.
			fade.Update(0);
			Assert.Equal(Color.Black, fade.CurrentColor);
		}

		[Fact]
		public void AFadesCallbackMayChainTheNextFadeAndANewFadeDropsAPendingOne()
		{
			var fade = new FadeThroughColorLayer { FadeTime = 10 };
			var chained = false;
			// The first fade's callback starts the second; at 17 updates for a fade and its
			// callback, as noted below, 40 updates cover both.
			fade.FadeIn(() => fade.FadeOut(() => chained = true));
			for (var i = 0; i < 40; i++)
				fade.Update(0);
			Assert.True(chained);

			// The tween stops on the 15th update and the callback is due on the 17th; a fade started
			// in between, without a callback, replaces it.
			var called = false;
			fade.FadeIn(() => called = true);
			for (var i = 0; i < 16; i++)
				fade.Update(0);
			// After 16 updates the tween has stopped but the callback is still pending, so this
			// fade replaces it.
			fade.FadeOut();
			for (var i = 0; i < 20; i++)
				fade.Update(0);
			Assert.False(called);
			Assert.Equal(Color.Black, fade.CurrentColor);
		}

		[Fact]
		public void SkippingTheTitleIntroJumpsItsTweensToTheirEnds()
		{
			// MainMenu skips the intro on its first frame, long before the tweens end.
			var menu = TestGame.MainMenu();

			// Reads a private tween of the menu by reflection; a misspelt name makes GetField
			// return null and the test throw.
			Tween<T> Field<T>(string name) where T : struct =>
				(Tween<T>)typeof(MainMenuLayer).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(menu);
			Assert.Equal(Vector2.Zero, Field<Vector2>("_cameraTween").CurrentValue);
			Assert.Equal(Color.Black.ColorWithAlpha(0), Field<Color>("_fadeTween").CurrentValue);
			Assert.Equal(TweenState.Stopped, Field<Color>("_fadeTween").State);
		}

		[Fact]
		public void AJellyHopLandsOnItsTargetWhenTheHopEnds()
		{
			// The height rises and falls back to zero (out and back), so the last frame is on target.
			TestGame.Start();
			var jelly = new BigJelly(Vector2.Zero, Content.DropItem.None);
			new World(1, 1).Add(jelly);
			jelly.JumpFromBossSwampMonster(new Vector2(40, 40), new Vector2(80, 40));

			// 40 pixels at 0.75 frames a pixel.
			for (var i = 0; i < 29; i++)
				jelly.Update();
			// 40 pixels at 0.75 frames a pixel is 30 frames, so after 29 updates the jelly is
			// still short of its target.
			Assert.NotEqual(new Vector2(80, 40), jelly.Position);
			jelly.Update();
			Assert.Equal(new Vector2(80, 40), jelly.Position);
			jelly.Update();
			Assert.Equal(new Vector2(80, 40), jelly.Position);
		}

		[Fact]
		public void ACrowTakesOffWhenThePlayerComesNear()
		{
			TestGame.Start();
			GameStateManager.ResetState();
			var player = new Player { Position = new Vector2(88, 72) };
			var world = new World(1, 1) { Camera = new Camera { Position = new Vector2(0, -20), Player = player } };
			world.Add(player);
			var crow = new Crow("crow", new Rectangle(112, 40, 16, 16), Content.DropItem.None);
			world.Add(crow);
			// Saved so that the climb can be measured from the crow's starting point.
			var start = crow.Position;

			world.Update();
			Assert.Equal("rise", crow.stateMachine.CurrentStateName);
			Assert.Equal("fly", ((AnimatedSprite)crow.Graphic).CurrentAnimationName);

			// It climbs ten pixels, then hovers.
			for (var i = 0; i < 11; i++)
				world.Update();
			Assert.Equal("hover", crow.stateMachine.CurrentStateName);
			Assert.Equal(start - new Vector2(0, 10), crow.Position);
		}

		[Fact]
		public void ChangingStateExitsTheOldStateBeforeEnteringTheNewOne()
		{
			TestGame.Start();
			var log = new List<string>();
			var crow = new Crow();
			crow.stateMachine.AddState("a", new Probe { Name = "a", Log = log });
			crow.stateMachine.AddState("b", new Probe { Name = "b", Log = log });

			// No state is current yet, so only "a" is entered and nothing is exited.
			crow.stateMachine.ChangeState("a");
			crow.stateMachine.ChangeState("b");

			Assert.Equal(new[] { "a enter crow", "a exit", "b enter crow" }, log);
			Assert.Equal("b", crow.stateMachine.CurrentStateName);
		}
	}
}
