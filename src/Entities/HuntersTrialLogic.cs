/*
 * Runs a timed bow challenge. It counts ArrowTarget entities at start and lowers the count on each
 * lakeside_target_hit trigger. On reaching zero it stores the frame count as the last time, and as
 * the best time if it is the first or a lower one, in the bow gallery state before reloading the
 * lodge map. Each frame it also ends the challenge early when the arrow stock is zero, no Arrow
 * entity is in the world and targets still exist, setting an out-of-arrows marker.
 */
using System.Collections.Generic;
using Shipwreck.Audio;
using Shipwreck.Layers;
using Shipwreck.State;
using Shipwreck.Utility;

namespace Shipwreck.Entities
{
	class HuntersTrialLogic : Entity, IAlwaysUpdate
	{
		private readonly HunterGalleryState galleryState;
		private readonly List<Entity> tempList;

		private int targetCount;
		private int timeToComplete;

		[MapConstructor]
		public HuntersTrialLogic(string id)
		{
			galleryState = GameStateManager.CurrentState.HunterBowGallery;
			Name = id;

			tempList = new List<Entity>();
		}

		public override void OnMessageReceived(Entity sender, int messageId, object messageData)
		{
			// target is hit
			// triggered from the ArrowTarget entities
			if (messageId == Messages.Trigger && (string) messageData == "lakeside_target_hit")
			{
				targetCount--;
				GameLayer.Instance.HunterChallengeTargetsRemaining = targetCount;

				// all targets taken care-o
				if (targetCount == 0)
				{
					galleryState.LastComplete = true;
					galleryState.LastTime = timeToComplete;

					if (galleryState.BestTime == 0)
						galleryState.BestTime = timeToComplete;
					else
						galleryState.BestTime = System.Math.Min(galleryState.BestTime, timeToComplete);

					Sfx.Play("item_appeared");
					GameLayer.Instance.LoadMap("hunting_lodge_1", "challenge_respawn");
				}
			}
		}

		public override void OnStart()
		{
			galleryState.LastComplete = false;
			galleryState.LastTime = 0;

			var targets = new List<Entity>();
			World.FindEntities(typeof(ArrowTarget), targets);
			targetCount = targets.Count;

			GameLayer.Instance.HunterChallengeTargetsRemaining = targetCount;
			GameLayer.Instance.HunterChallengeTime = 0;
		}

		public override void Update()
		{
			timeToComplete++;
			GameLayer.Instance.HunterChallengeTime = timeToComplete;
			// The Arrow check means an arrow still in the world can hit the last target before the
			// challenge is ended as failed.
			if (GameStateManager.CurrentState.Arrows == 0)
			{
				tempList.Clear();
				World.FindEntities(typeof(Arrow), tempList);

				if (tempList.Count == 0)
				{
					// tempList is reused; it is empty at this point, so a nonzero count means
					// targets remain.
					World.FindEntities(typeof(ArrowTarget), tempList);

					if (tempList.Count > 0)
					{
						GameStateManager.CurrentState.SetMarker("hunter_bow_out_of_arrows");
						Sfx.Play("item_appeared_bad");
						GameLayer.Instance.LoadMap("hunting_lodge_1", "challenge_respawn");
					}
				}
			}

			base.Update();
		}
	}
}
