/*
 * Sword gallery counterpart: on the second challenge's respawn entrance with a finished run, it
 * picks a marker and runs the hunter_sword script. A LastTime of -1 means a loss, and owning the
 * bow switches to time-run markers.
 */
using System.Collections;
using System.Collections.Generic;

namespace Shipwreck.Script.Sequences {
  class HunterSwordCompleteSequence : IScriptedSequence {

    public IEnumerator Step() {
      var state = State.GameStateManager.CurrentState;
      var hunter = state.HunterSwordGallery;
      if (state.MapEntrance == "challenge_2_respawn" && hunter.LastComplete) {
        if (hunter.LastTime == -1) {
          state.SetMarker("hunter_sword_lose");
        }
        else if (state.HasItem("bow")) {
          // A tie with BestTime counts as a best run.
          if (hunter.LastTime <= hunter.BestTime) {
            state.SetMarker("hunter_sword_time_run_best");
          }
          else {
            state.SetMarker("hunter_sword_time_run");
          }
        }
        else  {
          state.SetMarker("hunter_sword_win");
        }
        Layers.ScriptLayer.Instance.RunScript(ScriptDB.GetScript("hunter_sword"));
      }
      // The flag is cleared and the game saved on every call, even when no result was shown.
      hunter.LastComplete = false;
      State.GameStateManager.SaveCurrentState();
      yield return null;
    }

  }

}
