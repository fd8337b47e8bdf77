/*
 * Runs on return to the bow gallery's respawn entrance and turns the last recorded run into a
 * marker that the hunter script reacts to. Until the victory marker exists, a run is judged
 * against the prize time; after that it is judged against the best time. The run flag is then
 * cleared and the game saved, so the same result is not handled twice.
 */
using System.Collections;
using System.Collections.Generic;

namespace Shipwreck.Script.Sequences {
  class HunterGalleryCompleteSequence : IScriptedSequence {

    /// <summary>
    /// Compared with LastTime using &lt;=, so a run of exactly 2700 still wins.
    /// </summary>
    private const int prizeTime = 2700;

    public IEnumerator Step() {
      var state = State.GameStateManager.CurrentState;
      var hunter = state.HunterBowGallery;
      if (state.MapEntrance == "challenge_respawn") {
        if (hunter.LastComplete) {
          if (!state.CheckMarker("hunter_bow_victory")) {
            if (hunter.LastTime <= prizeTime) {
              state.SetMarker("hunter_bow_win");
            }
            else {
              state.SetMarker("hunter_bow_lose");
            }
          }
          else {
            if (hunter.LastTime <= hunter.BestTime) {
              state.SetMarker("hunter_bow_time_run_best");
            }
            else {
              state.SetMarker("hunter_bow_time_run");
            }
          }
          Layers.ScriptLayer.Instance.RunScript(ScriptDB.GetScript("hunter"));
          hunter.LastComplete = false;
          State.GameStateManager.SaveCurrentState();
        }
        else if (state.CheckMarker("hunter_bow_out_of_arrows")) {
          Layers.ScriptLayer.Instance.RunScript(ScriptDB.GetScript("hunter"));
          State.GameStateManager.SaveCurrentState();
        }
      }
      yield return null;
    }

  }

}
