/*
 * Opens the scripted heartChest entity and ends after one yielded frame.
 */
using System.Collections;
using Shipwreck.Entities;
using Shipwreck.Layers;

namespace Shipwreck.Script.Sequences {
  class OpenHunterChestPrize : IScriptedSequence {

    public IEnumerator Step() {
      (GameLayer.Instance.World.FindEntity("heartChest") as ChestScripted).Open();
      yield return null;
    }

  }
}
