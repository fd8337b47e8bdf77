/*
 * Runs the game's dialog box and three kinds of scripted work: one-off text (DisplayText,
 * PresentItem), node-graph scripts (RunScript) and coroutine sequences (RunSequence). A sequence's
 * enumerator advances one step per Update. A script waits until no sequence is running and the
 * dialog has finished, then moves to its next node through a conditional switch, a random goto or
 * the player's chosen option, and otherwise completes. HandleInput turns A, B and Start into
 * "finish animating" or "continue", and Up and Down into choice movement. gameLayer is found in
 * OnAdded, so the methods that reach gameLayer.Player need this layer to have been added after a
 * GameLayer exists.
 */
using Microsoft.Xna.Framework;
using Shipwreck.Audio;
using Shipwreck.Content;
using Shipwreck.Graphics;
using Shipwreck.Input;
using Shipwreck.Script;
using Shipwreck.State;
using Shipwreck.Text;
using Shipwreck.Utility;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using Random = Shipwreck.Utility.Random;

namespace Shipwreck.Layers
{
    class ScriptLayer : Layer
    {
        public DialogDisplay Display { get; }
        public static ScriptLayer Instance { get; private set; }

        /// <summary>
        /// DoneNextFrame and every state other than Done and Empty count as still displaying.
        /// </summary>
        public bool IsDisplayingText
        {
            get
            {
                return Display.State != DialogDisplayState.Done && Display.State != DialogDisplayState.Empty;
            }
        }

        /// <summary>
        /// A script, the current node or a sequence still being set keeps this true even after the
        /// text has closed.
        /// </summary>
        public bool IsRunning
        {
            get
            {
                return IsDisplayingText || script != null || scriptNode != null || nodeSequence != null;
            }
        }

        private GameLayer gameLayer = null;

        /// <summary>
        /// The running sequence and its enumerator are always set together and cleared together in
        /// Update.
        /// </summary>
        private IScriptedSequence nodeSequence = null;
        private Action onScriptComplete = null;

        private Action onTextComplete = null;
        /// <summary>
        /// Set while the player shows an item, and cleared when the player dismisses the final
        /// page.
        /// </summary>
        private bool presentingItem = false;

        private ScriptData script = null;
        private ScriptNode scriptNode = null;

        private IEnumerator sequenceEnumerator = null;
        /// <summary>
        /// The value shown for Numeric text pieces. Only PresentItem sets it, so later texts reuse
        /// the last count.
        /// </summary>
        private int textNumber = 0;

        public ScriptLayer()
        {
            // All blocking is switched off first and only input is re-enabled; HandleInput
            // recomputes BlockInput every frame.
            BlockDraws = BlockInput = BlockUpdates = false;

            Display = new DialogDisplay();
            // The most recently constructed layer becomes the shared instance.
            Instance = this;

            BlockInput = true;
        }

        /// <summary>
        /// Looks up a sequence class by name in the Shipwreck.Script.Sequences namespace by
        /// reflection. The class needs a public parameterless constructor, and the as cast gives
        /// null if the class does not implement IScriptedSequence.
        /// </summary>
        public static IScriptedSequence CreateScriptSequence(string name)
        {
            return Activator.CreateInstance(Type.GetType(string.Format("Shipwreck.Script.Sequences.{0}", name))) as IScriptedSequence;
        }

        public void DisplayText(TextData text)
        {
            DisplayText(text, null);
        }

        /// <summary>
        /// Stops the player's animation and places the box before resetting and queuing the text.
        /// The callback replaces any earlier one and is called from HandleInput when the player
        /// dismisses the last page.
        /// </summary>
        public void DisplayText(TextData text, Action onTextComplete)
        {
            gameLayer.Player.StopAnimating();
            UpdateDialogLocation();

            BlockInput = true;

            Display.Reset();
            QueueText(text);

            this.onTextComplete = onTextComplete;
        }

        public override void Draw(IDrawer drawer)
        {
            Display.Draw(drawer);
        }

        public override void HandleInput(InputState input)
        {
            // Input stays blocked while text is active, a script or node is loaded, or an item is
            // being presented. A running sequence on its own does not block input.
            BlockInput = Display.State != DialogDisplayState.Empty && Display.State != DialogDisplayState.Done || script != null || scriptNode != null || presentingItem;

            // These three states wait for the player; A, B or Start continues, and Up or Down
            // moves the choice.
            if (Display.State == DialogDisplayState.WaitingForNewLine || Display.State == DialogDisplayState.WaitingAtComplete || Display.State == DialogDisplayState.WaitingForChoice)
            {
                if (input.AJustPressed || input.BJustPressed || input.StartJustPressed)
                {
                    // Presenting ends only on the final page, so multi-page pickup text keeps the
                    // pose until the last press.
                    if (presentingItem && Display.State == DialogDisplayState.WaitingAtComplete)
                    {
                        presentingItem = false;
                        gameLayer.Player.StopPresentingItem();
                    }

                    // The callback runs before Display.Continue and is cleared, so it fires once
                    // per DisplayText call.
                    if (Display.State == DialogDisplayState.WaitingAtComplete && onTextComplete != null)
                    {
                        onTextComplete();
                        onTextComplete = null;
                    }

                    Display.Continue();
                }
                else if (input.UpJustPressed)
                {
                    Display.ChoiceUp();
                }
                else if (input.DownJustPressed)
                {
                    Display.ChoiceDown();
                }
            }
            else if (Display.State == DialogDisplayState.Animating)
            {
                // While text is still animating, a press reveals the remaining lines instead of
                // advancing.
                if (input.AJustPressed || input.BJustPressed || input.StartJustPressed)
                {
                    Display.CompleteLines();
                }
            }
        }

        public override void OnAdded()
        {
            gameLayer = LayerManager.FindLayerByType<GameLayer>();
        }

        public void PresentItem(string item)
        {
            PresentItem(item, 1, null);
        }

        public void PresentItem(string item, int count)
        {
            PresentItem(item, count, null);
        }

        /// <summary>
        /// A count above 1 switches to the plural text key, so ("apple", 3) looks up
        /// "apple_multiple_pickup" and its Numeric pieces show 3. The player is given the id before
        /// the suffix is added. customText, when given, replaces the lookup.
        /// </summary>
        public void PresentItem(string item, int count, TextData customText)
        {
            gameLayer.Player.StopAnimating();
            UpdateDialogLocation();

            presentingItem = true;
            gameLayer.Player.StartPresentingItem(item);

            textNumber = count;

            if (textNumber > 1)
            {
                item += "_multiple";
            }

            TextData text = customText ?? TextDB.GetText(item + "_pickup");
            DisplayText(text);

            Sfx.Play("present_item");
        }

        public void RunScript(ScriptData script)
        {
            RunScript(script, null);
        }

        /// <summary>
        /// A script with no nodes calls the callback at once and leaves the layer's state
        /// untouched. Otherwise the starting node is chosen and started right away;
        /// FindStartingNode throws if no node qualifies.
        /// </summary>
        public void RunScript(ScriptData script, Action onScriptComplete)
        {
            if (script.Nodes.Count == 0)
            {
                if (onScriptComplete != null)
                {
                    onScriptComplete();
                }

                return;
            }

            gameLayer.Player.StopAnimating();
            UpdateDialogLocation();

            this.script = script;
            this.onScriptComplete = onScriptComplete;

            FindStartingNode();
            StartNode();
        }

        /// <summary>
        /// Unlike the other entry points, this one tolerates a missing gameLayer. The first step
        /// runs on the next Update, not here.
        /// </summary>
        public void RunSequence(IScriptedSequence sequence)
        {
            if (gameLayer != null)
            {
                gameLayer.Player.StopAnimating();
            }

            UpdateDialogLocation();

            nodeSequence = sequence;
            sequenceEnumerator = nodeSequence.Step();
        }

        /// <summary>
        /// The display updates first, then the sequence steps, then the script advances, so a
        /// sequence that finishes this frame lets the script move on in the same frame.
        /// </summary>
        public override void Update(float dt)
        {
            Display.Update();

            if (nodeSequence != null)
            {
                // A sequence advances one step per frame and is dropped once its enumerator
                // reports no more steps.
                if (!sequenceEnumerator.MoveNext())
                {
                    nodeSequence = null;
                    sequenceEnumerator = null;
                }
            }

            if (script != null && nodeSequence == null)
            {
                // DoneNextFrame also counts as finished, so the next node can start as the box
                // closes.
                if (Display.State == DialogDisplayState.Empty || Display.State == DialogDisplayState.Done || Display.State == DialogDisplayState.DoneNextFrame)
                {
                    // Node exits are tried in priority order: conditional switch, random goto,
                    // chosen option, and otherwise the script ends.
                    if (scriptNode != null && scriptNode.Switch.Count > 0)
                    {
                        ExecuteNodeSwitch();
                    }
                    else if (scriptNode != null && scriptNode.Goto.Count > 0)
                    {
                        // One of the node's Goto targets is picked at random and looked up by key
                        // in the script's nodes.
                        scriptNode = script.Nodes[scriptNode.Goto[Random.Next(0, scriptNode.Goto.Count)]];
                        StartNode();
                    }
                    else if (scriptNode != null && scriptNode.Options.Count > 0)
                    {
                        // The player's current choice indexes the node's options to find the
                        // target.
                        scriptNode = script.Nodes[scriptNode.Options[Display.CurrentChoice].Goto];
                        StartNode();
                    }
                    else
                    {
                        CompleteScript();
                    }
                }
            }
        }

        /// <summary>
        /// The callback and the script fields are cleared before the callback runs, so it may start
        /// another script.
        /// </summary>
        void CompleteScript()
        {
            var callback = onScriptComplete;
            onScriptComplete = null;
            script = null;
            scriptNode = null;

            if (callback != null)
            {
                callback();
            }
        }

        /// <summary>
        /// Combines all conditions with AND after applying each one's Negate flag, and returns true
        /// for an empty list. Every condition is evaluated; none are skipped. For example, [HasItem
        /// "sword", IsStormy negated] with the sword held during a storm gives true &amp;&amp;
        /// !true = false.
        /// </summary>
        bool EvaluateConditions(List<ScriptNodeCondition> conditions)
        {
            GameState state = GameStateManager.CurrentState;
            bool? result = null;

            foreach (ScriptNodeCondition condition in conditions)
            {
                bool conditionResult = false;

                switch (condition.Type)
                {
                    case ScriptNodeConditionType.HasItem:
                        conditionResult = state.HasItem(condition.Argument);
                        break;

                    // Only "apple", "arrow" and "bread" have counters; any other argument counts
                    // as false before negation.
                    case ScriptNodeConditionType.HasItems:
                        if (condition.Argument == "apple")
                        {
                            conditionResult = state.Apples >= condition.Count;
                            break;
                        }

                        if (condition.Argument == "arrow")
                        {
                            conditionResult = state.Arrows >= condition.Count;
                            break;
                        }

                        if (condition.Argument == "bread")
                        {
                            conditionResult = state.Breads >= condition.Count;
                            break;
                        }

                        conditionResult = false;
                        break;

                    case ScriptNodeConditionType.CheckMarker:
                        conditionResult = state.CheckMarker(condition.Argument);
                        break;

                    case ScriptNodeConditionType.EquippedItem:
                        conditionResult = state.IsItemEquipped(condition.Argument);
                        break;

                    case ScriptNodeConditionType.VisitedNode:
                        // Builds the same "scriptName_nodeId" key that StartNode records, so it
                        // only matches nodes of the running script.
                        conditionResult = state.CheckVisitedScriptNode(string.Format("{0}_{1}", script.ScriptName, condition.Argument));
                        break;

                    case ScriptNodeConditionType.HasMoney:
                        // The argument is parsed as an integer with the invariant culture, and
                        // int.Parse throws if it is not one.
                        conditionResult = state.Coins >= int.Parse(condition.Argument, CultureInfo.InvariantCulture);
                        break;

                    case ScriptNodeConditionType.IsStormy:
                        conditionResult = state.IsStormy;
                        break;

                    case ScriptNodeConditionType.HasAllQuestItems:
                        conditionResult = state.HasAllQuestItems;
                        break;
                }

                if (condition.Negate)
                {
                    conditionResult = !conditionResult;
                }

                if (result == null)
                {
                    result = conditionResult;
                }
                else
                {
                    result = result.Value && conditionResult;
                }
            }

            if (result != null)
            {
                return result.Value;
            }

            return true;
        }

        /// <summary>
        /// The first switch option whose conditions pass wins, so the order of the options matters.
        /// If none pass, the node falls back to a random goto and otherwise ends the script.
        /// Options are not considered here.
        /// </summary>
        void ExecuteNodeSwitch()
        {
            foreach (ScriptSwitchOption sw in scriptNode.Switch)
            {
                if (EvaluateConditions(sw.Conditions))
                {
                    scriptNode = script.Nodes[sw.Target];
                    StartNode();

                    return;
                }
            }

            if (scriptNode.Goto.Count > 0)
            {
                scriptNode = script.Nodes[scriptNode.Goto[Random.Next(0, scriptNode.Goto.Count)]];
                StartNode();
            }
            else
            {
                CompleteScript();
            }
        }

        /// <summary>
        /// Picks the first node, in the enumeration order of script.Nodes, that is marked Start and
        /// whose conditions hold. It throws InvalidOperationException if none qualifies.
        /// </summary>
        void FindStartingNode()
        {
            scriptNode = null;

            foreach (var node in script.Nodes)
            {
                if (node.Value.Start && EvaluateConditions(node.Value.Conditions))
                {
                    scriptNode = node.Value;
                    break;
                }
            }

            if (scriptNode == null)
            {
                throw new InvalidOperationException(string.Format("Failed to find a starting node for script {0}", script.ScriptName));
            }
        }

        void QueueText(TextData text)
        {
            for (int i = 0; i < text.Pieces.Length; i++)
            {
                TextPiece piece = text.Pieces[i];
                // The first word of the next piece is passed on, so the display can keep the word
                // with this piece when it wraps: the whole piece when it has no space, and empty
                // when it begins with one.
                string nextWord = string.Empty;

                if (i < text.Pieces.Length - 1)
                {
                    TextPiece nextPiece = text.Pieces[i + 1];

                    if (!string.IsNullOrEmpty(nextPiece.Content))
                    {
                        int spaceIndex = nextPiece.Content.IndexOf(' ');
                        nextWord = spaceIndex < 0 ? nextPiece.Content : nextPiece.Content.Substring(0, spaceIndex);
                    }
                }

                switch (piece.Type)
                {
                    case TextPieceType.Plain:
                        Display.QueueText(piece.Content, Color.White, nextWord);
                        break;

                    case TextPieceType.Special:
                        Display.QueueText(piece.Content, Color.Gold, nextWord);
                        break;

                    case TextPieceType.Numeric:
                        // Numeric pieces ignore their content and show the last count given to
                        // PresentItem.
                        Display.QueueText(textNumber.ToString(), Color.White, nextWord);
                        break;

                    case TextPieceType.LineBreak:
                        Display.AddLineBreak();
                        break;

                    case TextPieceType.InputKey:
                        Display.QueueText(Settings.GetInputName(piece.Content), Color.Gold, nextWord);
                        break;

                    case TextPieceType.HunterGalleryLastTime:
                        // The stored time is divided by 60 and given three decimals, so 150
                        // becomes "2.500". The decimal separator follows the current culture.
                        string lastTime = (GameStateManager.CurrentState.HunterBowGallery.LastTime / 60d).ToString("F3");
                        Display.QueueText(lastTime, new Color(139, 0, 0), nextWord);

                        break;

                    case TextPieceType.HunterGalleryBestTime:
                        string bestTime = (GameStateManager.CurrentState.HunterBowGallery.BestTime / 60d).ToString("F3");
                        Display.QueueText(bestTime, new Color(139, 0, 0), nextWord);

                        break;

                    case TextPieceType.HunterSwordLastTime:
                        string lastTimeSword = (GameStateManager.CurrentState.HunterSwordGallery.LastTime / 60d).ToString("F3");
                        Display.QueueText(lastTimeSword, new Color(139, 0, 0), nextWord);

                        break;

                    case TextPieceType.HunterSwordBestTime:
                        string bestTimeSword = (GameStateManager.CurrentState.HunterSwordGallery.BestTime / 60d).ToString("F3");
                        Display.QueueText(bestTimeSword, new Color(139, 0, 0), nextWord);

                        break;
                }
            }
        }

        /// <summary>
        /// The node's effects are applied in a fixed order: location, visited flag, added and
        /// removed items, set and then cleared markers, coins, triggers and destroyed entities.
        /// Only after all of these does the node load a map, start a sequence, run logic or show
        /// text.
        /// </summary>
        void StartNode()
        {
            if (scriptNode.Location != null)
            {
                Display.Location = scriptNode.Location.Value;
            }

            // The visit is recorded before anything else, so conditions checked later in this same
            // node already see it as visited.
            GameStateManager.CurrentState.SetVisitedScriptNode(string.Format("{0}_{1}", script.ScriptName, scriptNode.ID));

            foreach (string addItem in scriptNode.AddItems)
            {
                GameStateManager.CurrentState.AddItem(addItem, true);
            }

            scriptNode.RemoveItems.ForEach(GameStateManager.CurrentState.RemoveItem);
            // Markers are set before ClearMarkers runs, so a marker named in both lists ends up
            // cleared.
            scriptNode.Markers.ForEach(GameStateManager.CurrentState.SetMarker);
            scriptNode.ClearMarkers.ForEach(GameStateManager.CurrentState.ClearMarker);

            GameStateManager.CurrentState.Coins += scriptNode.MoneyChange;

            foreach (string trigger in scriptNode.Triggers)
            {
                GameLayer.Instance.World.SendMessage(Entities.Messages.Trigger, trigger);
            }

            foreach (string destroyEntity in scriptNode.DestroyObjects)
            {
                var entity = GameLayer.Instance.World.FindEntity(destroyEntity);
                // A destroyed entity is removed from the live world and also recorded in the map
                // state.
                GameLayer.Instance.World.Remove(entity);

                GameStateManager.CurrentState.MapState.EntityRemoved(destroyEntity);
            }

            // Loading a map ends the node here, so its sound, sequence and text are skipped.
            if (!string.IsNullOrEmpty(scriptNode.Map))
            {
                GameLayer.Instance.LoadMap(scriptNode.Map, scriptNode.MapMarker);
                return;
            }

            if (!string.IsNullOrEmpty(scriptNode.SoundEffect))
            {
                Sfx.Play(scriptNode.SoundEffect);
            }

            BlockInput = true;

            if (!string.IsNullOrEmpty(scriptNode.Sequence))
            {
                nodeSequence = CreateScriptSequence(scriptNode.Sequence);
                sequenceEnumerator = nodeSequence.Step();
            }
            else if (scriptNode.LogicOnly && scriptNode.AddItems.Count == 0)
            {
                ExecuteNodeSwitch();
            }
            else if (!string.IsNullOrEmpty(scriptNode.Text))
            {
                Display.Reset();
                QueueText(TextDB.GetText(scriptNode.Text));

                if (scriptNode.Options != null && scriptNode.Options.Count > 0)
                {
                    // Only the first two options are shown, so a node with choices needs at least
                    // two.
                    Display.AddChoices(scriptNode.Options[0].Text, scriptNode.Options[1].Text);
                }
            }
        }

        void UpdateDialogLocation()
        {
            if (scriptNode != null && scriptNode.Location != null)
            {
                Display.Location = scriptNode.Location.Value;
                return;
            }

            if (gameLayer != null)
            {
                float dividingLineY = gameLayer.Camera.Position.Y + 20 + 72;

                if (gameLayer.Player.Position.Y > dividingLineY)
                {
                    Display.Location = DialogDisplayLocation.Top;
                }
                else
                {
                    Display.Location = DialogDisplayLocation.Bottom;
                }
            }
        }
    }
}
