/*
 * Holds entities to be added to the world when a named trigger message arrives, each with an
 * optional sound. AddEntitySpawn files an entity under its trigger unless the map state says that
 * trigger already fired. On a matching Trigger message, all queued entities are added and their
 * sounds played. The trigger's list is then dropped, the trigger is recorded as fired, and
 * game-layer active states are refreshed.
 */
using System;
using System.Collections.Generic;
using Shipwreck.Audio;
using Shipwreck.Content;
using Shipwreck.Graphics;
using Shipwreck.Layers;
using Shipwreck.Physics;
using Shipwreck.State;
using Shipwreck.Utility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Shipwreck.Entities
{
	class EntitySpawner : Entity
	{
		private readonly Dictionary<string, List<Tuple<Entity,string>>> entities = new Dictionary<string, List<Tuple<Entity,string>>>();

		public EntitySpawner()
		{
			Name = "Entity Spawner";
			IsVisible = false;
			Mask = 0;
		}

		public void AddEntitySpawn( string trigger, Entity entity, string sound )
		{
			// Once a trigger is recorded as fired in the map state, later registrations under it
			// are ignored.
			if( GameStateManager.CurrentState.MapState.IsSpawnTriggered( trigger ) )
				return;

			List<Tuple<Entity, string>> spawnList;

			if (!entities.TryGetValue(trigger, out spawnList))
			{
				spawnList = new List<Tuple<Entity, string>>();
				entities[trigger] = spawnList;
			}

			spawnList.Add( new Tuple<Entity, string>( entity, sound ) );
		}

		public override void OnMessageReceived( Entity sender, int messageId, object messageData )
		{
			if( messageId == Messages.Trigger )
			{
				var message = (string) messageData;

				List<Tuple<Entity, string>> spawnList;

				if( entities.TryGetValue( message, out spawnList ) )
				{
					foreach( var spawn in spawnList )
					{
						World.Add(spawn.Item1);

						if( !string.IsNullOrEmpty( spawn.Item2 ) )
							Sfx.Play( spawn.Item2 );
					}

					// Dropping the list makes a repeated message with the same trigger name do
					// nothing.
					entities.Remove( message );

					GameStateManager.CurrentState.MapState.SpawnTriggered( message );
					GameLayer.Instance.UpdateEntityActiveStates( false );
				}
			}
		}
	}
}
