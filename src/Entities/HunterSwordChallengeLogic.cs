/*
 * Runs a timed sword challenge. Each frame adds one to a frame counter shown on the game layer.
 * Each hunter_challenge_dummy trigger removes one of the SwordDummy targets counted at start, and
 * each Damage message spends one of four allowed hits. Clearing every target records the time and
 * best time in the sword gallery state, while running out of hits records a time of -1. Either way
 * the hunting lodge map is reloaded at the challenge respawn point.
 */
using System.Collections.Generic;
using System.Linq;
using Shipwreck.Audio;
using Shipwreck.Layers;
using Shipwreck.State;

namespace Shipwreck.Entities
{
	class HunterSwordChallengeLogic : Entity, IAlwaysUpdate
	{
		private readonly HunterGalleryState galleryState;

		private bool hitThisFrame;
		private int hitCount = 4;
		private int targetCount;
		private int timeToComplete;

		[MapConstructor]
		public HunterSwordChallengeLogic(string id)
		{
			galleryState = GameStateManager.CurrentState.HunterSwordGallery;
			Name = id;
		}

		public override void OnMessageReceived(Entity sender, int messageId, object messageData)
		{
			// target is hit
			if (messageId == Messages.Trigger && (string) messageData == "hunter_challenge_dummy")
			{
				targetCount--;
				GameLayer.Instance.HunterChallengeTargetsRemaining = targetCount;

				// all targets taken care-o
				if (targetCount == 0)
				{
					galleryState.LastComplete = true;
					galleryState.LastTime = timeToComplete;

					// A best time of 0 means none is recorded yet, so the first clear sets it
					// outright; a best of 600 and this run of 540 gives 540.
					if (galleryState.BestTime == 0)
						galleryState.BestTime = timeToComplete;
					else
						galleryState.BestTime = System.Math.Min(galleryState.BestTime, timeToComplete);

					Sfx.Play("item_appeared");
					GameLayer.Instance.LoadMap("hunting_lodge_1", "challenge_2_respawn");
				}
			}

			else if (messageId == Messages.Damage && !hitThisFrame)
			{
				// shouldn't be able to hit multiple dummies per frame
				hitThisFrame = true;

				hitCount--;
				GameLayer.Instance.HunterChallengeHitsRemaining = hitCount;

				if (hitCount == 0)
				{
					galleryState.LastComplete = true;
					galleryState.LastTime = -1;

					GameLayer.Instance.LoadMap("hunting_lodge_1", "challenge_2_respawn");
				}
			}
		}

		public override void OnStart()
		{
			galleryState.LastComplete = false;
			galleryState.LastTime = 0;

			var targets = new List<Entity>();
			World.FindEntities(typeof(SwordDummy), targets);
			targetCount = targets.Count;

			GameLayer.Instance.HunterChallengeHitsRemaining = hitCount;
			GameLayer.Instance.HunterChallengeTargetsRemaining = targetCount;
			GameLayer.Instance.HunterChallengeTime = 0;
		}

		public override void Update()
		{
			timeToComplete++;
			GameLayer.Instance.HunterChallengeTime = timeToComplete;
			// Clearing the flag each frame lets only one Damage message per frame spend a hit.
			hitThisFrame = false;
			base.Update();
		}
	}
}
