/*
 * Turns one map object record into a game entity. Create switches on the record's integer Type
 * code, and each case reads the string Properties that one entity kind needs. Within a case,
 * numbers are converted with int.Parse under the invariant culture, flags with bool.Parse and enum
 * values with case-insensitive Enum.Parse. Any optional key that is absent takes a default fixed
 * in that case, and the values then go to one entity constructor. No fields exist, so nothing is
 * stored between calls and each record is handled on its own. A code with no case is logged
 * through ShipwreckGame.Instance.Logger and yields null, while a malformed value makes its parse
 * call throw out of Create uncaught.
 */
using System;
using System.Globalization;
using Microsoft.Xna.Framework;
using Shipwreck.Content;
using Shipwreck.Maps;

namespace Shipwreck.Entities
{
    /// <summary>
    /// Static and without fields, so Create depends only on its argument. Two calls with equal
    /// ObjectData build equal sets of constructor arguments, though each call builds a new entity.
    /// </summary>
    public static class EntityFactory
    {
        /// <summary>
        /// Reads data.Type before anything else, so data must not be null. The result is the
        /// constructed entity typed as Entity, or null when the code matches no case. Exceptions
        /// from int.Parse, bool.Parse or Enum.Parse are not caught here and reach the caller, so
        /// one bad property value stops this object from being built at all.
        /// </summary>
        public static Entity Create(ObjectData data)
        {
            // The switch uses integer type codes as labels. C# rejects two identical case labels
            // at compile time, so each code maps to exactly one constructor. The order of the
            // labels has no effect on which case runs. A new entity kind needs its own unused code
            // and a block that ends in a return.
            switch (data.Type)
            {
                // Builds an ImpactSwitch. Only id is required here. Its initialState is an integer
                // defaulting to 1, whereas the Switch case further down reads a key of the same
                // name as a bool defaulting to false. Code that moves properties between these
                // kinds must respect the differing parse.
                case 13239986:
                    {
                        // Every case in this switch reads "id" through the indexer with no
                        // fallback. The map data must therefore carry an id on each object of a
                        // known type.
                        string id = data.Properties["id"];
                        // Bounds comes straight from the record and not from Properties, so it
                        // never needs parsing and has no default.
                        Rectangle bounds = data.Bounds;
                        int initialState = 1;
                        string initialStateValue;
                        // This is the pattern for optional keys used throughout. The local is
                        // first set to its default, and TryGetValue overwrites it only when the
                        // key exists. A present key with an empty string value still replaces the
                        // default, which for string settings whose default is "" gives the same
                        // result as a missing key.
                        if (data.Properties.TryGetValue("initialState", out initialStateValue))
                        {
                            // int.Parse with NumberStyles.Integer accepts an optional sign and
                            // surrounding spaces. " 2 " gives 2 and "-1" gives -1, while "2.0" or
                            // "two" throws FormatException and "3000000000" throws
                            // OverflowException.
                            initialState = int.Parse(initialStateValue, CultureInfo.InvariantCulture);
                        }
                        // The three trigger-name settings that follow all default to "". An object
                        // that sets none of them reaches the constructor with three empty strings.
                        string state1TriggerSent = "";
                        string state1TriggerSentValue;
                        if (data.Properties.TryGetValue("state1TriggerSent", out state1TriggerSentValue))
                        {
                            state1TriggerSent = state1TriggerSentValue;
                        }
                        string state2TriggerSent = "";
                        string state2TriggerSentValue;
                        if (data.Properties.TryGetValue("state2TriggerSent", out state2TriggerSentValue))
                        {
                            state2TriggerSent = state2TriggerSentValue;
                        }
                        string triggerToggle = "";
                        string triggerToggleValue;
                        if (data.Properties.TryGetValue("triggerToggle", out triggerToggleValue))
                        {
                            triggerToggle = triggerToggleValue;
                        }
                        string triggerToggleVisualOnly = "";
                        string triggerToggleVisualOnlyValue;
                        if (data.Properties.TryGetValue("triggerToggleVisualOnly", out triggerToggleVisualOnlyValue))
                        {
                            triggerToggleVisualOnly = triggerToggleVisualOnlyValue;
                        }
                        bool storeState = false;
                        string storeStateValue;
                        if (data.Properties.TryGetValue("storeState", out storeStateValue))
                        {
                            // bool.Parse ignores case and surrounding white space, so "true",
                            // "True" and " FALSE " parse. "1", "yes" or an empty string throw
                            // FormatException. The same rules apply to every bool.Parse below.
                            storeState = bool.Parse(storeStateValue);
                        }
                        // Constructor arguments are positional, and several adjacent parameters
                        // are strings. Swapping two of them still compiles, so the order must
                        // match the ImpactSwitch constructor exactly.
                        return new ImpactSwitch(id, bounds, initialState, state1TriggerSent, state2TriggerSent, triggerToggle, triggerToggleVisualOnly, storeState);
                    }
                // Builds a RemoveEntity. All of its settings, trigger and targetID, are read
                // through the indexer with no defaults, so none of them is optional.
                case 19859012:
                    {
                        string id = data.Properties["id"];
                        Rectangle bounds = data.Bounds;
                        string trigger = data.Properties["trigger"];
                        string targetID = data.Properties["targetID"];
                        return new RemoveEntity(id, bounds, trigger, targetID);
                    }
                // Builds a Butterfly from id, bounds and a required tileset name. No tile index is
                // read for this kind.
                case 10288095:
                    {
                        string id = data.Properties["id"];
                        Rectangle bounds = data.Bounds;
                        string tileset = data.Properties["tileset"];
                        return new Butterfly(id, bounds, tileset);
                    }
                // Builds a ScreenClearTrigger. Its triggerSent is required, unlike most
                // trigger-sent names in this switch, which default to "".
                case 1741611:
                    {
                        string id = data.Properties["id"];
                        Rectangle bounds = data.Bounds;
                        string triggerSent = data.Properties["triggerSent"];
                        return new ScreenClearTrigger(id, bounds, triggerSent);
                    }
                // Builds a BossSnake from id and bounds alone. Any other properties on the record
                // are ignored.
                case 1514404:
                    {
                        string id = data.Properties["id"];
                        Rectangle bounds = data.Bounds;
                        return new BossSnake(id, bounds);
                    }
                // Builds a MapStartTrigger with the same required keys as ScreenClearTrigger
                // above: id and triggerSent.
                case 3414504:
                    {
                        string id = data.Properties["id"];
                        Rectangle bounds = data.Bounds;
                        string triggerSent = data.Properties["triggerSent"];
                        return new MapStartTrigger(id, bounds, triggerSent);
                    }
                // Builds a ScriptStart. Apart from id, every setting is optional. A bare object
                // gets empty script, sequence and trigger strings, with playOnStart false and
                // oneTime and storeState both true.
                case 7916593:
                    {
                        string id = data.Properties["id"];
                        Rectangle bounds = data.Bounds;
                        string script = "";
                        string scriptValue;
                        if (data.Properties.TryGetValue("script", out scriptValue))
                        {
                            script = scriptValue;
                        }
                        string sequence = "";
                        string sequenceValue;
                        if (data.Properties.TryGetValue("sequence", out sequenceValue))
                        {
                            sequence = sequenceValue;
                        }
                        string trigger = "";
                        string triggerValue;
                        if (data.Properties.TryGetValue("trigger", out triggerValue))
                        {
                            trigger = triggerValue;
                        }
                        bool playOnStart = false;
                        string playOnStartValue;
                        if (data.Properties.TryGetValue("playOnStart", out playOnStartValue))
                        {
                            playOnStart = bool.Parse(playOnStartValue);
                        }
                        // The default here is true, while several other kinds, such as Switch,
                        // WallButton and SoundEffect, default oneTime to false. The value depends
                        // on the case and is not shared across kinds.
                        bool oneTime = true;
                        string oneTimeValue;
                        if (data.Properties.TryGetValue("oneTime", out oneTimeValue))
                        {
                            oneTime = bool.Parse(oneTimeValue);
                        }
                        bool storeState = true;
                        string storeStateValue;
                        if (data.Properties.TryGetValue("storeState", out storeStateValue))
                        {
                            storeState = bool.Parse(storeStateValue);
                        }
                        // Six settings are passed in the order script, sequence, trigger,
                        // playOnStart, oneTime, storeState. The three adjacent strings and three
                        // adjacent bools make silent swaps possible when editing.
                        return new ScriptStart(id, bounds, script, sequence, trigger, playOnStart, oneTime, storeState);
                    }
                // Builds an ItemPickup. itemName is required. The trigger sent on pick-up is
                // optional and stays "" when absent.
                case 8495514:
                    {
                        string id = data.Properties["id"];
                        Rectangle bounds = data.Bounds;
                        string itemName = data.Properties["itemName"];
                        string pickUpTriggerSent = "";
                        string pickUpTriggerSentValue;
                        if (data.Properties.TryGetValue("pickUpTriggerSent", out pickUpTriggerSentValue))
                        {
                            pickUpTriggerSent = pickUpTriggerSentValue;
                        }
                        return new ItemPickup(id, bounds, itemName, pickUpTriggerSent);
                    }
                // Builds a WallSign whose text is required. The Sign case further down reads the
                // same keys under a different type code.
                case 12605290:
                    {
                        string id = data.Properties["id"];
                        Rectangle bounds = data.Bounds;
                        string text = data.Properties["text"];
                        return new WallSign(id, bounds, text);
                    }
                // Builds a FloorButton. tileset and a numeric tile index are required. oneTime
                // defaults to true and stayDown to false, which differs from the Switch case,
                // where oneTime is false and stayDown is true.
                case 12946318:
                    {
                        string id = data.Properties["id"];
                        Rectangle bounds = data.Bounds;
                        string tileset = data.Properties["tileset"];
                        // Read with the indexer and parsed in one step. A missing key and a
                        // non-numeric value both stop construction, and there is no default tile.
                        int tile = int.Parse(data.Properties["tile"], CultureInfo.InvariantCulture);
                        bool oneTime = true;
                        string oneTimeValue;
                        if (data.Properties.TryGetValue("oneTime", out oneTimeValue))
                        {
                            oneTime = bool.Parse(oneTimeValue);
                        }
                        // Three independent trigger names follow, for pressed, released and the
                        // incoming release. Each is "" unless its own key is present.
                        string pressedTriggerSent = "";
                        string pressedTriggerSentValue;
                        if (data.Properties.TryGetValue("pressedTriggerSent", out pressedTriggerSentValue))
                        {
                            pressedTriggerSent = pressedTriggerSentValue;
                        }
                        string releasedTriggerSent = "";
                        string releasedTriggerSentValue;
                        if (data.Properties.TryGetValue("releasedTriggerSent", out releasedTriggerSentValue))
                        {
                            releasedTriggerSent = releasedTriggerSentValue;
                        }
                        string triggerRelease = "";
                        string triggerReleaseValue;
                        if (data.Properties.TryGetValue("triggerRelease", out triggerReleaseValue))
                        {
                            triggerRelease = triggerReleaseValue;
                        }
                        bool stayDown = false;
                        string stayDownValue;
                        if (data.Properties.TryGetValue("stayDown", out stayDownValue))
                        {
                            stayDown = bool.Parse(stayDownValue);
                        }
                        // Nine arguments in the FloorButton constructor's order. tile is the only
                        // int, and the four strings after oneTime are pressedTriggerSent,
                        // releasedTriggerSent and triggerRelease, then stayDown as a bool.
                        return new FloorButton(id, bounds, tileset, tile, oneTime, pressedTriggerSent, releasedTriggerSent, triggerRelease, stayDown);
                    }
                // Builds a Switch, the largest case. It derives a Direction, keeps the raw
                // rotation as well, and reads eleven optional settings, several of which use key
                // names that differ from the variable they fill.
                case 14185178:
                    {
                        string id = data.Properties["id"];
                        Rectangle bounds = data.Bounds;
                        Direction direction = Direction.Down;
                        // An explicit "direction" property always wins. If it is present, the
                        // rotation is not consulted for the direction at all. The same block
                        // appears in six cases: Switch, Ghost, WallButton, ArrowTrap,
                        // ForcedRoomEntrance and LockedDoor.
                        if (data.Properties.ContainsKey("direction"))
                        {
                            // Enum.Parse with ignoreCase true turns "left", "Left" or "LEFT" into
                            // Direction.Left. A name that is not a member throws
                            // ArgumentException. A numeric string parses to that underlying value
                            // even when no member has it.
                            direction = (Direction)Enum.Parse(typeof(Direction), data.Properties["direction"], true);
                        }
                        else if (data.Rotation == 0f)
                        {
                            // This branch needs rotation to equal 0f exactly. A near-zero value
                            // such as 0.005 passes none of the tests below and ends in the final
                            // else, giving Up.
                            direction = Direction.Down;
                        }
                        else if (Math.Abs(data.Rotation + MathHelper.PiOver2) <= 0.01f)
                        {
                            // The tolerance is 0.01 radians around -PiOver2. For a rotation of
                            // -1.5708 the gap is about 0.000004, which is within 0.01, so the
                            // result is Right.
                            direction = Direction.Right;
                        }
                        else if (Math.Abs(data.Rotation - MathHelper.PiOver2) <= 0.01f)
                        {
                            // The mirror test around +PiOver2. A rotation of 1.565 differs by
                            // about 0.0058, which is within 0.01, so the result is Left.
                            direction = Direction.Left;
                        }
                        else
                        {
                            // Every rotation not matched above ends here. That covers pi and -pi
                            // as well as any other angle, such as 0.8, so Up is the catch-all and
                            // not just the half-turn case.
                            direction = Direction.Up;
                        }
                        // The raw rotation is passed along as well as the derived direction. When
                        // an explicit direction property is present, the two can disagree, and
                        // each reaches the constructor unchanged.
                        float rotation = data.Rotation;
                        string tileset = data.Properties["tileset"];
                        int tile = int.Parse(data.Properties["tile"], CultureInfo.InvariantCulture);
                        bool oneTime = false;
                        string oneTimeValue;
                        if (data.Properties.TryGetValue("oneTime", out oneTimeValue))
                        {
                            oneTime = bool.Parse(oneTimeValue);
                        }
                        // The Switch reads initialState as a bool, unlike the ImpactSwitch case,
                        // where the same key is an integer.
                        bool initialState = false;
                        string initialStateValue;
                        if (data.Properties.TryGetValue("initialState", out initialStateValue))
                        {
                            initialState = bool.Parse(initialStateValue);
                        }
                        bool stayDown = true;
                        string stayDownValue;
                        if (data.Properties.TryGetValue("stayDown", out stayDownValue))
                        {
                            stayDown = bool.Parse(stayDownValue);
                        }
                        string toggleTrigger = "";
                        string toggleTriggerValue;
                        if (data.Properties.TryGetValue("toggleTrigger", out toggleTriggerValue))
                        {
                            toggleTrigger = toggleTriggerValue;
                        }
                        // The key is "switchDownTriggerSent" but the variable is downTriggerSent.
                        // Renaming either side needs the matching change in the map data or the
                        // other name.
                        string downTriggerSent = "";
                        string switchDownTriggerSentValue;
                        if (data.Properties.TryGetValue("switchDownTriggerSent", out switchDownTriggerSentValue))
                        {
                            downTriggerSent = switchDownTriggerSentValue;
                        }
                        string upTriggerSent = "";
                        string switchUpTriggerSentValue;
                        if (data.Properties.TryGetValue("switchUpTriggerSent", out switchUpTriggerSentValue))
                        {
                            upTriggerSent = switchUpTriggerSentValue;
                        }
                        // The key "triggerSwitchUp" fills switchUpTrigger, an incoming trigger, as
                        // distinct from upTriggerSent just above, which comes from
                        // "switchUpTriggerSent".
                        string switchUpTrigger = "";
                        string triggerSwitchUpValue;
                        if (data.Properties.TryGetValue("triggerSwitchUp", out triggerSwitchUpValue))
                        {
                            switchUpTrigger = triggerSwitchUpValue;
                        }
                        // size defaults to 16 when absent. An authored value such as "32" replaces
                        // it after an invariant-culture parse.
                        int size = 16;
                        string sizeValue;
                        if (data.Properties.TryGetValue("size", out sizeValue))
                        {
                            size = int.Parse(sizeValue, CultureInfo.InvariantCulture);
                        }
                        bool collide = false;
                        string collideValue;
                        if (data.Properties.TryGetValue("collide", out collideValue))
                        {
                            collide = bool.Parse(collideValue);
                        }
                        // Fifteen positional arguments. Besides the tileset, five string settings
                        // sit between stayDown and size: toggleTrigger, downTriggerSent,
                        // upTriggerSent, switchUpTrigger. Their order must match the Switch
                        // constructor, because a swap still compiles.
                        return new Switch(id, bounds, direction, rotation, tileset, tile, oneTime, initialState, stayDown, toggleTrigger, downTriggerSent, upTriggerSent, switchUpTrigger, size, collide);
                    }
                // Builds a Crab. The optional "item" is parsed case-insensitively into DropItem
                // and is DropItem.None when absent.
                case 15584072:
                    {
                        string id = data.Properties["id"];
                        Rectangle bounds = data.Bounds;
                        DropItem item = DropItem.None;
                        string itemValue;
                        if (data.Properties.TryGetValue("item", out itemValue))
                        {
                            // An unknown item name throws ArgumentException out of Create, so one
                            // misspelt drop stops the whole object from being built.
                            item = (DropItem)Enum.Parse(typeof(DropItem), itemValue, true);
                        }
                        return new Crab(id, bounds, item);
                    }
                // Builds a Boat from id and bounds only.
                case 15612108:
                    {
                        string id = data.Properties["id"];
                        Rectangle bounds = data.Bounds;
                        return new Boat(id, bounds);
                    }
                // Builds a Ghost. The direction is derived as in the Switch case, but the rotation
                // itself is not passed on, so only the resolved Direction reaches the constructor.
                case 17731860:
                    {
                        string id = data.Properties["id"];
                        Rectangle bounds = data.Bounds;
                        Direction direction = Direction.Down;
                        if (data.Properties.ContainsKey("direction"))
                        {
                            direction = (Direction)Enum.Parse(typeof(Direction), data.Properties["direction"], true);
                        }
                        else if (data.Rotation == 0f)
                        {
                            direction = Direction.Down;
                        }
                        else if (Math.Abs(data.Rotation + MathHelper.PiOver2) <= 0.01f)
                        {
                            direction = Direction.Right;
                        }
                        else if (Math.Abs(data.Rotation - MathHelper.PiOver2) <= 0.01f)
                        {
                            direction = Direction.Left;
                        }
                        else
                        {
                            direction = Direction.Up;
                        }
                        // ghostBounds is required and is kept as a raw string. No lookup or
                        // parsing of it happens here.
                        string ghostBounds = data.Properties["ghostBounds"];
                        // bounce defaults to false and the optional drop item to DropItem.None, so
                        // a minimal Ghost needs only id, ghostBounds and either a direction or a
                        // rotation.
                        bool bounce = false;
                        string bounceValue;
                        if (data.Properties.TryGetValue("bounce", out bounceValue))
                        {
                            bounce = bool.Parse(bounceValue);
                        }
                        DropItem item = DropItem.None;
                        string itemValue;
                        if (data.Properties.TryGetValue("item", out itemValue))
                        {
                            item = (DropItem)Enum.Parse(typeof(DropItem), itemValue, true);
                        }
                        return new Ghost(id, bounds, direction, ghostBounds, bounce, item);
                    }
                // Builds a WallButton. Like Switch, it passes both the derived direction and the
                // raw rotation. oneTime and stayPressed default to false.
                case 19885738:
                    {
                        string id = data.Properties["id"];
                        Rectangle bounds = data.Bounds;
                        Direction direction = Direction.Down;
                        if (data.Properties.ContainsKey("direction"))
                        {
                            direction = (Direction)Enum.Parse(typeof(Direction), data.Properties["direction"], true);
                        }
                        else if (data.Rotation == 0f)
                        {
                            direction = Direction.Down;
                        }
                        else if (Math.Abs(data.Rotation + MathHelper.PiOver2) <= 0.01f)
                        {
                            direction = Direction.Right;
                        }
                        else if (Math.Abs(data.Rotation - MathHelper.PiOver2) <= 0.01f)
                        {
                            direction = Direction.Left;
                        }
                        else
                        {
                            direction = Direction.Up;
                        }
                        float rotation = data.Rotation;
                        string tileset = data.Properties["tileset"];
                        // tile is required and must be an integer in the invariant format. There
                        // is no fallback when it is missing or malformed.
                        int tile = int.Parse(data.Properties["tile"], CultureInfo.InvariantCulture);
                        bool oneTime = false;
                        string oneTimeValue;
                        if (data.Properties.TryGetValue("oneTime", out oneTimeValue))
                        {
                            oneTime = bool.Parse(oneTimeValue);
                        }
                        string pressedTriggerSent = "";
                        string pressedTriggerSentValue;
                        if (data.Properties.TryGetValue("pressedTriggerSent", out pressedTriggerSentValue))
                        {
                            pressedTriggerSent = pressedTriggerSentValue;
                        }
                        bool stayPressed = false;
                        string stayPressedValue;
                        if (data.Properties.TryGetValue("stayPressed", out stayPressedValue))
                        {
                            stayPressed = bool.Parse(stayPressedValue);
                        }
                        string triggerRelease = "";
                        string triggerReleaseValue;
                        if (data.Properties.TryGetValue("triggerRelease", out triggerReleaseValue))
                        {
                            triggerRelease = triggerReleaseValue;
                        }
                        // Ten arguments. The bool oneTime sits between tile and
                        // pressedTriggerSent, and stayPressed sits between the two strings
                        // pressedTriggerSent and triggerRelease.
                        return new WallButton(id, bounds, direction, rotation, tileset, tile, oneTime, pressedTriggerSent, stayPressed, triggerRelease);
                    }
                // Builds an ArrowTrap. tileset, tile and the incoming trigger are required and are
                // read before the direction is resolved. The rotation is not passed on.
                case 20193741:
                    {
                        string id = data.Properties["id"];
                        Rectangle bounds = data.Bounds;
                        string tileset = data.Properties["tileset"];
                        int tile = int.Parse(data.Properties["tile"], CultureInfo.InvariantCulture);
                        string trigger = data.Properties["trigger"];
                        Direction direction = Direction.Down;
                        if (data.Properties.ContainsKey("direction"))
                        {
                            direction = (Direction)Enum.Parse(typeof(Direction), data.Properties["direction"], true);
                        }
                        else if (data.Rotation == 0f)
                        {
                            direction = Direction.Down;
                        }
                        else if (Math.Abs(data.Rotation + MathHelper.PiOver2) <= 0.01f)
                        {
                            direction = Direction.Right;
                        }
                        else if (Math.Abs(data.Rotation - MathHelper.PiOver2) <= 0.01f)
                        {
                            direction = Direction.Left;
                        }
                        else
                        {
                            direction = Direction.Up;
                        }
                        // Both flags default to false, so a trap fires with its cooldown and spawn
                        // behaviour unchanged unless the map sets ignoreCooldown or
                        // spawnAtPosition to "true".
                        bool ignoreCooldown = false;
                        string ignoreCooldownValue;
                        if (data.Properties.TryGetValue("ignoreCooldown", out ignoreCooldownValue))
                        {
                            ignoreCooldown = bool.Parse(ignoreCooldownValue);
                        }
                        bool spawnAtPosition = false;
                        string spawnAtPositionValue;
                        if (data.Properties.TryGetValue("spawnAtPosition", out spawnAtPositionValue))
                        {
                            spawnAtPosition = bool.Parse(spawnAtPositionValue);
                        }
                        // The argument order here is tileset, tile, trigger, direction. Direction
                        // comes after the strings, unlike WallButton, where it follows bounds.
                        return new ArrowTrap(id, bounds, tileset, tile, trigger, direction, ignoreCooldown, spawnAtPosition);
                    }
                // Builds an ArrowTarget. Its keys and defaults match the SwordDummy case exactly:
                // hitTriggerSent and triggerReset "", oneTime false and storeState true.
                case 22905949:
                    {
                        string id = data.Properties["id"];
                        Rectangle bounds = data.Bounds;
                        string hitTriggerSent = "";
                        string hitTriggerSentValue;
                        if (data.Properties.TryGetValue("hitTriggerSent", out hitTriggerSentValue))
                        {
                            hitTriggerSent = hitTriggerSentValue;
                        }
                        string triggerReset = "";
                        string triggerResetValue;
                        if (data.Properties.TryGetValue("triggerReset", out triggerResetValue))
                        {
                            triggerReset = triggerResetValue;
                        }
                        bool oneTime = false;
                        string oneTimeValue;
                        if (data.Properties.TryGetValue("oneTime", out oneTimeValue))
                        {
                            oneTime = bool.Parse(oneTimeValue);
                        }
                        // storeState defaults to true here and in SwordDummy, ScriptStart and
                        // Spikes, but to false in ImpactSwitch.
                        bool storeState = true;
                        string storeStateValue;
                        if (data.Properties.TryGetValue("storeState", out storeStateValue))
                        {
                            storeState = bool.Parse(storeStateValue);
                        }
                        return new ArrowTarget(id, bounds, hitTriggerSent, triggerReset, oneTime, storeState);
                    }
                // Builds a BigJelly with an optional drop item that defaults to DropItem.None.
                case 22938078:
                    {
                        string id = data.Properties["id"];
                        Rectangle bounds = data.Bounds;
                        DropItem item = DropItem.None;
                        string itemValue;
                        if (data.Properties.TryGetValue("item", out itemValue))
                        {
                            item = (DropItem)Enum.Parse(typeof(DropItem), itemValue, true);
                        }
                        return new BigJelly(id, bounds, item);
                    }
                // Builds an InteractableItem. tileset and tile are required. text and script are
                // optional and stay "" when not set.
                case 22976007:
                    {
                        string id = data.Properties["id"];
                        Rectangle bounds = data.Bounds;
                        string tileset = data.Properties["tileset"];
                        int tile = int.Parse(data.Properties["tile"], CultureInfo.InvariantCulture);
                        string text = "";
                        string textValue;
                        if (data.Properties.TryGetValue("text", out textValue))
                        {
                            text = textValue;
                        }
                        string script = "";
                        string scriptValue;
                        if (data.Properties.TryGetValue("script", out scriptValue))
                        {
                            script = scriptValue;
                        }
                        return new InteractableItem(id, bounds, tileset, tile, text, script);
                    }
                // Builds a BossGhost from id and bounds only.
                case 23189766:
                    {
                        string id = data.Properties["id"];
                        Rectangle bounds = data.Bounds;
                        return new BossGhost(id, bounds);
                    }
                // Builds a Crow with the same optional item handling as the other enemy cases.
                case 23554901:
                    {
                        string id = data.Properties["id"];
                        Rectangle bounds = data.Bounds;
                        DropItem item = DropItem.None;
                        string itemValue;
                        if (data.Properties.TryGetValue("item", out itemValue))
                        {
                            item = (DropItem)Enum.Parse(typeof(DropItem), itemValue, true);
                        }
                        return new Crow(id, bounds, item);
                    }
                // Builds a TileObject. Every setting except bounds comes from required keys: id,
                // tileset and tile.
                case 24619415:
                    {
                        string id = data.Properties["id"];
                        Rectangle bounds = data.Bounds;
                        string tileset = data.Properties["tileset"];
                        int tile = int.Parse(data.Properties["tile"], CultureInfo.InvariantCulture);
                        return new TileObject(id, bounds, tileset, tile);
                    }
                // Builds a ScreenWarp. Only targetMarker is required. Unlike Portal, no target map
                // is read.
                case 25922360:
                    {
                        string id = data.Properties["id"];
                        Rectangle bounds = data.Bounds;
                        string targetMarker = data.Properties["targetMarker"];
                        return new ScreenWarp(id, bounds, targetMarker);
                    }
                // Builds a BossRockMan from id and bounds only.
                case 27037247:
                    {
                        string id = data.Properties["id"];
                        Rectangle bounds = data.Bounds;
                        return new BossRockMan(id, bounds);
                    }
                // Builds an NPC. tileset is required. The four settings after it are optional and
                // default to "", "", false and Direction.Down.
                case 28280226:
                    {
                        string id = data.Properties["id"];
                        Rectangle bounds = data.Bounds;
                        string tileset = data.Properties["tileset"];
                        string script = "";
                        string scriptValue;
                        if (data.Properties.TryGetValue("script", out scriptValue))
                        {
                            script = scriptValue;
                        }
                        string text = "";
                        string textValue;
                        if (data.Properties.TryGetValue("text", out textValue))
                        {
                            text = textValue;
                        }
                        bool watchPlayer = false;
                        string watchPlayerValue;
                        if (data.Properties.TryGetValue("watchPlayer", out watchPlayerValue))
                        {
                            watchPlayer = bool.Parse(watchPlayerValue);
                        }
                        // The NPC reads its direction from "facing" and not "direction", and it
                        // has no rotation fallback. An NPC with neither key faces Down whatever
                        // the object's rotation.
                        Direction facing = Direction.Down;
                        string facingValue;
                        if (data.Properties.TryGetValue("facing", out facingValue))
                        {
                            facing = (Direction)Enum.Parse(typeof(Direction), facingValue, true);
                        }
                        bool talkOverCounter = false;
                        string talkOverCounterValue;
                        if (data.Properties.TryGetValue("talkOverCounter", out talkOverCounterValue))
                        {
                            talkOverCounter = bool.Parse(talkOverCounterValue);
                        }
                        // Argument order is tileset, script, text. This is the reverse of
                        // InteractableItem, which takes text before script, even though both read
                        // the same two keys.
                        return new NPC(id, bounds, tileset, script, text, watchPlayer, facing, talkOverCounter);
                    }
                // Builds an EntityRemovedTrigger. Both target and triggerSent are required.
                case 28967803:
                    {
                        string id = data.Properties["id"];
                        Rectangle bounds = data.Bounds;
                        string target = data.Properties["target"];
                        string triggerSent = data.Properties["triggerSent"];
                        return new EntityRemovedTrigger(id, bounds, target, triggerSent);
                    }
                // Builds a Chest. Unlike the enemy cases, "item" is required here: it is read
                // through the indexer and parsed with no None default.
                case 33237266:
                    {
                        string id = data.Properties["id"];
                        Rectangle bounds = data.Bounds;
                        DropItem item = (DropItem)Enum.Parse(typeof(DropItem), data.Properties["item"], true);
                        // quantity defaults to 1. An authored "0" or a negative number such as
                        // "-3" is passed through unchanged, with no range check.
                        int quantity = 1;
                        string quantityValue;
                        if (data.Properties.TryGetValue("quantity", out quantityValue))
                        {
                            quantity = int.Parse(quantityValue, CultureInfo.InvariantCulture);
                        }
                        // The key is "genericItem" but the variable is itemGeneric. It stays ""
                        // when the key is missing.
                        string itemGeneric = "";
                        string genericItemValue;
                        if (data.Properties.TryGetValue("genericItem", out genericItemValue))
                        {
                            itemGeneric = genericItemValue;
                        }
                        return new Chest(id, bounds, item, quantity, itemGeneric);
                    }
                // Builds a BreakableTile. tileset and tile are required. Both trigger names
                // default to "" and isDoor to false.
                case 33363055:
                    {
                        string id = data.Properties["id"];
                        Rectangle bounds = data.Bounds;
                        string tileset = data.Properties["tileset"];
                        int tile = int.Parse(data.Properties["tile"], CultureInfo.InvariantCulture);
                        string triggerSent = "";
                        string triggerSentValue;
                        if (data.Properties.TryGetValue("triggerSent", out triggerSentValue))
                        {
                            triggerSent = triggerSentValue;
                        }
                        string triggerRemove = "";
                        string triggerRemoveValue;
                        if (data.Properties.TryGetValue("triggerRemove", out triggerRemoveValue))
                        {
                            triggerRemove = triggerRemoveValue;
                        }
                        bool isDoor = false;
                        string isDoorValue;
                        if (data.Properties.TryGetValue("isDoor", out isDoorValue))
                        {
                            isDoor = bool.Parse(isDoorValue);
                        }
                        return new BreakableTile(id, bounds, tileset, tile, triggerSent, triggerRemove, isDoor);
                    }
                // Builds a SmallJelly with the optional item read in the same way as BigJelly.
                case 34739209:
                    {
                        string id = data.Properties["id"];
                        Rectangle bounds = data.Bounds;
                        DropItem item = DropItem.None;
                        string itemValue;
                        if (data.Properties.TryGetValue("item", out itemValue))
                        {
                            item = (DropItem)Enum.Parse(typeof(DropItem), itemValue, true);
                        }
                        return new SmallJelly(id, bounds, item);
                    }
                // Builds a GhostBounds from id and bounds only.
                case 37344072:
                    {
                        string id = data.Properties["id"];
                        Rectangle bounds = data.Bounds;
                        return new GhostBounds(id, bounds);
                    }
                // Builds a SoundEffect. sound and triggerPlay are required and oneTime defaults to
                // false.
                case 39614398:
                    {
                        string id = data.Properties["id"];
                        Rectangle bounds = data.Bounds;
                        string sound = data.Properties["sound"];
                        string triggerPlay = data.Properties["triggerPlay"];
                        bool oneTime = false;
                        string oneTimeValue;
                        if (data.Properties.TryGetValue("oneTime", out oneTimeValue))
                        {
                            oneTime = bool.Parse(oneTimeValue);
                        }
                        return new SoundEffect(id, bounds, sound, triggerPlay, oneTime);
                    }
                // Builds a DeadlyHole. respawnMarker is optional and is "" when absent.
                case 40155360:
                    {
                        string id = data.Properties["id"];
                        Rectangle bounds = data.Bounds;
                        string respawnMarker = "";
                        string respawnMarkerValue;
                        if (data.Properties.TryGetValue("respawnMarker", out respawnMarkerValue))
                        {
                            respawnMarker = respawnMarkerValue;
                        }
                        return new DeadlyHole(id, bounds, respawnMarker);
                    }
                // Builds a FireplaceFire. It takes the raw rotation and derives no Direction, as
                // does the Flame case.
                case 41971570:
                    {
                        string id = data.Properties["id"];
                        Rectangle bounds = data.Bounds;
                        float rotation = data.Rotation;
                        return new FireplaceFire(id, bounds, rotation);
                    }
                // Builds a Portal. targetMap and targetMarker are required. portalType defaults to
                // PortalType.Normal and, when present, is parsed ignoring case.
                case 45362160:
                    {
                        string id = data.Properties["id"];
                        Rectangle bounds = data.Bounds;
                        string targetMap = data.Properties["targetMap"];
                        string targetMarker = data.Properties["targetMarker"];
                        PortalType portalType = PortalType.Normal;
                        string portalTypeValue;
                        if (data.Properties.TryGetValue("portalType", out portalTypeValue))
                        {
                            portalType = (PortalType)Enum.Parse(typeof(PortalType), portalTypeValue, true);
                        }
                        return new Portal(id, bounds, targetMap, targetMarker, portalType);
                    }
                // Builds a BossSwampMonster from id and bounds only.
                case 46198992:
                    {
                        string id = data.Properties["id"];
                        Rectangle bounds = data.Bounds;
                        return new BossSwampMonster(id, bounds);
                    }
                // Builds a DisableCollisions with a required trigger and nothing optional.
                case 46526561:
                    {
                        string id = data.Properties["id"];
                        Rectangle bounds = data.Bounds;
                        string trigger = data.Properties["trigger"];
                        return new DisableCollisions(id, bounds, trigger);
                    }
                // Builds a SwordDummy. Its keys, defaults and argument order are identical to the
                // ArrowTarget case, so a change to one of them does not carry over to the other
                // automatically.
                case 47551292:
                    {
                        string id = data.Properties["id"];
                        Rectangle bounds = data.Bounds;
                        string hitTriggerSent = "";
                        string hitTriggerSentValue;
                        if (data.Properties.TryGetValue("hitTriggerSent", out hitTriggerSentValue))
                        {
                            hitTriggerSent = hitTriggerSentValue;
                        }
                        string triggerReset = "";
                        string triggerResetValue;
                        if (data.Properties.TryGetValue("triggerReset", out triggerResetValue))
                        {
                            triggerReset = triggerResetValue;
                        }
                        bool oneTime = false;
                        string oneTimeValue;
                        if (data.Properties.TryGetValue("oneTime", out oneTimeValue))
                        {
                            oneTime = bool.Parse(oneTimeValue);
                        }
                        bool storeState = true;
                        string storeStateValue;
                        if (data.Properties.TryGetValue("storeState", out storeStateValue))
                        {
                            storeState = bool.Parse(storeStateValue);
                        }
                        return new SwordDummy(id, bounds, hitTriggerSent, triggerReset, oneTime, storeState);
                    }
                // Builds a MusicControl. Both trigger and music are required.
                case 48070275:
                    {
                        string id = data.Properties["id"];
                        Rectangle bounds = data.Bounds;
                        string trigger = data.Properties["trigger"];
                        string music = data.Properties["music"];
                        return new MusicControl(id, bounds, trigger, music);
                    }
                // Builds a StoreItem. The key "item" fills itemDB, the key "itemText" fills
                // itemName and "itemTextShort" fills itemNameShort. The map keys and the variable
                // names do not line up one to one.
                case 48384995:
                    {
                        string id = data.Properties["id"];
                        Rectangle bounds = data.Bounds;
                        string itemDB = data.Properties["item"];
                        string itemName = data.Properties["itemText"];
                        // price is required and must parse as an int. There is no check that it is
                        // positive.
                        int price = int.Parse(data.Properties["price"], CultureInfo.InvariantCulture);
                        string itemNameShort = "";
                        string itemTextShortValue;
                        if (data.Properties.TryGetValue("itemTextShort", out itemTextShortValue))
                        {
                            itemNameShort = itemTextShortValue;
                        }
                        // Unlike the other string settings, this one falls back to "shopkeep" and
                        // not "". The key is "shopKeep" with a capital K, and an authored empty
                        // string replaces the fallback.
                        string shopKeeper = "shopkeep";
                        string shopKeepValue;
                        if (data.Properties.TryGetValue("shopKeep", out shopKeepValue))
                        {
                            shopKeeper = shopKeepValue;
                        }
                        string soldText = "";
                        string soldTextValue;
                        if (data.Properties.TryGetValue("soldText", out soldTextValue))
                        {
                            soldText = soldTextValue;
                        }
                        string notEnoughMoneyText = "";
                        string notEnoughMoneyTextValue;
                        if (data.Properties.TryGetValue("notEnoughMoneyText", out notEnoughMoneyTextValue))
                        {
                            notEnoughMoneyText = notEnoughMoneyTextValue;
                        }
                        string declinedText = "";
                        string declinedTextValue;
                        if (data.Properties.TryGetValue("declinedText", out declinedTextValue))
                        {
                            declinedText = declinedTextValue;
                        }
                        bool oneTime = false;
                        string oneTimeValue;
                        if (data.Properties.TryGetValue("oneTime", out oneTimeValue))
                        {
                            oneTime = bool.Parse(oneTimeValue);
                        }
                        // The key "returnShopKeep" fills returnsShopKeeper and defaults to false.
                        bool returnsShopKeeper = false;
                        string returnShopKeepValue;
                        if (data.Properties.TryGetValue("returnShopKeep", out returnShopKeepValue))
                        {
                            returnsShopKeeper = bool.Parse(returnShopKeepValue);
                        }
                        // Twelve arguments. Seven strings follow price in this order:
                        // itemNameShort, shopKeeper, soldText, notEnoughMoneyText, declinedText,
                        // then the bools oneTime and returnsShopKeeper.
                        return new StoreItem(id, bounds, itemDB, itemName, price, itemNameShort, shopKeeper, soldText, notEnoughMoneyText, declinedText, oneTime, returnsShopKeeper);
                    }
                // Builds a FloorHole. targetMap is optional here and is "" when absent, unlike
                // Portal, where it is required.
                case 49614865:
                    {
                        string id = data.Properties["id"];
                        Rectangle bounds = data.Bounds;
                        string targetMap = "";
                        string targetMapValue;
                        if (data.Properties.TryGetValue("targetMap", out targetMapValue))
                        {
                            targetMap = targetMapValue;
                        }
                        return new FloorHole(id, bounds, targetMap);
                    }
                // Builds a ToggleCollisions. Both trigger names are optional and disableOnStart
                // defaults to true.
                case 50450241:
                    {
                        string id = data.Properties["id"];
                        Rectangle bounds = data.Bounds;
                        string triggerOn = "";
                        string triggerOnValue;
                        if (data.Properties.TryGetValue("triggerOn", out triggerOnValue))
                        {
                            triggerOn = triggerOnValue;
                        }
                        string triggerOff = "";
                        string triggerOffValue;
                        if (data.Properties.TryGetValue("triggerOff", out triggerOffValue))
                        {
                            triggerOff = triggerOffValue;
                        }
                        bool disableOnStart = true;
                        string disableOnStartValue;
                        if (data.Properties.TryGetValue("disableOnStart", out disableOnStartValue))
                        {
                            disableOnStart = bool.Parse(disableOnStartValue);
                        }
                        return new ToggleCollisions(id, bounds, triggerOn, triggerOff, disableOnStart);
                    }
                // Builds a DustDevil with an optional drop item that defaults to DropItem.None.
                case 52041474:
                    {
                        string id = data.Properties["id"];
                        Rectangle bounds = data.Bounds;
                        DropItem item = DropItem.None;
                        string itemValue;
                        if (data.Properties.TryGetValue("item", out itemValue))
                        {
                            item = (DropItem)Enum.Parse(typeof(DropItem), itemValue, true);
                        }
                        return new DustDevil(id, bounds, item);
                    }
                // Builds an OrderedTriggerSequencer. trigger1, trigger2, successTriggerSent and
                // failureTriggerSent are required, while trigger3 and trigger4 are optional. An
                // object with only the two required triggers passes "" for the third and fourth.
                case 52496679:
                    {
                        string id = data.Properties["id"];
                        Rectangle bounds = data.Bounds;
                        string firstTrigger = data.Properties["trigger1"];
                        string secondTrigger = data.Properties["trigger2"];
                        string thirdTrigger = "";
                        string trigger3Value;
                        if (data.Properties.TryGetValue("trigger3", out trigger3Value))
                        {
                            thirdTrigger = trigger3Value;
                        }
                        string fourthTrigger = "";
                        string trigger4Value;
                        if (data.Properties.TryGetValue("trigger4", out trigger4Value))
                        {
                            fourthTrigger = trigger4Value;
                        }
                        string successTrigger = data.Properties["successTriggerSent"];
                        string failureTrigger = data.Properties["failureTriggerSent"];
                        // The key "removeOnSuccess" fills removesTriggersOnSuccess and defaults to
                        // true.
                        bool removesTriggersOnSuccess = true;
                        string removeOnSuccessValue;
                        if (data.Properties.TryGetValue("removeOnSuccess", out removeOnSuccessValue))
                        {
                            removesTriggersOnSuccess = bool.Parse(removeOnSuccessValue);
                        }
                        return new OrderedTriggerSequencer(id, bounds, firstTrigger, secondTrigger, thirdTrigger, fourthTrigger, successTrigger, failureTrigger, removesTriggersOnSuccess);
                    }
                // Builds a SwampMonster from id and bounds only.
                case 53466785:
                    {
                        string id = data.Properties["id"];
                        Rectangle bounds = data.Bounds;
                        return new SwampMonster(id, bounds);
                    }
                // Builds a SmallKey from id and bounds only.
                case 53519411:
                    {
                        string id = data.Properties["id"];
                        Rectangle bounds = data.Bounds;
                        return new SmallKey(id, bounds);
                    }
                // Builds a ChestScripted from id and bounds only. None of the Chest keys are read
                // for it.
                case 53757435:
                    {
                        string id = data.Properties["id"];
                        Rectangle bounds = data.Bounds;
                        return new ChestScripted(id, bounds);
                    }
                // Builds a HuntersTrialLogic from the id alone. Bounds is not read, so this
                // constructor receives no position.
                case 21182772:
                    {
                        string id = data.Properties["id"];
                        return new HuntersTrialLogic(id);
                    }
                // Builds a HiddenPathRoom from id and bounds only.
                case 57208692:
                    {
                        string id = data.Properties["id"];
                        Rectangle bounds = data.Bounds;
                        return new HiddenPathRoom(id, bounds);
                    }
                // Builds a Snake. tileset is required and the drop item is optional with a None
                // default.
                case 57888243:
                    {
                        string id = data.Properties["id"];
                        Rectangle bounds = data.Bounds;
                        string tileset = data.Properties["tileset"];
                        DropItem item = DropItem.None;
                        string itemValue;
                        if (data.Properties.TryGetValue("item", out itemValue))
                        {
                            item = (DropItem)Enum.Parse(typeof(DropItem), itemValue, true);
                        }
                        return new Snake(id, bounds, tileset, item);
                    }
                // Builds a ForcedRoomEntrance. The direction comes from the shared
                // property-or-rotation block, and triggerSent is required.
                case 59057370:
                    {
                        string id = data.Properties["id"];
                        Rectangle bounds = data.Bounds;
                        Direction direction = Direction.Down;
                        if (data.Properties.ContainsKey("direction"))
                        {
                            direction = (Direction)Enum.Parse(typeof(Direction), data.Properties["direction"], true);
                        }
                        else if (data.Rotation == 0f)
                        {
                            direction = Direction.Down;
                        }
                        else if (Math.Abs(data.Rotation + MathHelper.PiOver2) <= 0.01f)
                        {
                            direction = Direction.Right;
                        }
                        else if (Math.Abs(data.Rotation - MathHelper.PiOver2) <= 0.01f)
                        {
                            direction = Direction.Left;
                        }
                        else
                        {
                            direction = Direction.Up;
                        }
                        string triggerSent = data.Properties["triggerSent"];
                        // distance defaults to 16. An authored value is parsed with the invariant
                        // culture and passed on unchanged.
                        int distance = 16;
                        string distanceValue;
                        if (data.Properties.TryGetValue("distance", out distanceValue))
                        {
                            distance = int.Parse(distanceValue, CultureInfo.InvariantCulture);
                        }
                        // oneTime defaults to true here. removeTrigger is optional and stays ""
                        // when absent.
                        bool oneTime = true;
                        string oneTimeValue;
                        if (data.Properties.TryGetValue("oneTime", out oneTimeValue))
                        {
                            oneTime = bool.Parse(oneTimeValue);
                        }
                        string removeTrigger = "";
                        string removeTriggerValue;
                        if (data.Properties.TryGetValue("removeTrigger", out removeTriggerValue))
                        {
                            removeTrigger = removeTriggerValue;
                        }
                        return new ForcedRoomEntrance(id, bounds, direction, triggerSent, distance, oneTime, removeTrigger);
                    }
                // Builds a BossCrab from id and bounds only.
                case 59742231:
                    {
                        string id = data.Properties["id"];
                        Rectangle bounds = data.Bounds;
                        return new BossCrab(id, bounds);
                    }
                // Builds a Torch. Each key maps to a differently named variable: "lit" to
                // litByDefault, "trigger" to torchTrigger and "triggerExtinguish" to
                // extinguishTrigger. All four settings are optional.
                case 59977260:
                    {
                        string id = data.Properties["id"];
                        Rectangle bounds = data.Bounds;
                        bool litByDefault = false;
                        string litValue;
                        if (data.Properties.TryGetValue("lit", out litValue))
                        {
                            litByDefault = bool.Parse(litValue);
                        }
                        bool litForever = false;
                        string litForeverValue;
                        if (data.Properties.TryGetValue("litForever", out litForeverValue))
                        {
                            litForever = bool.Parse(litForeverValue);
                        }
                        string torchTrigger = "";
                        string triggerValue;
                        if (data.Properties.TryGetValue("trigger", out triggerValue))
                        {
                            torchTrigger = triggerValue;
                        }
                        string extinguishTrigger = "";
                        string triggerExtinguishValue;
                        if (data.Properties.TryGetValue("triggerExtinguish", out triggerExtinguishValue))
                        {
                            extinguishTrigger = triggerExtinguishValue;
                        }
                        return new Torch(id, bounds, litByDefault, litForever, torchTrigger, extinguishTrigger);
                    }
                // Builds a CutableTile. tileset and tile are required. The other settings are
                // optional, unlike StaticObject, where the four bounds values and low must all be
                // present.
                case 63418217:
                    {
                        string id = data.Properties["id"];
                        Rectangle bounds = data.Bounds;
                        string tileset = data.Properties["tileset"];
                        int tile = int.Parse(data.Properties["tile"], CultureInfo.InvariantCulture);
                        bool isSolid = false;
                        string isSolidValue;
                        if (data.Properties.TryGetValue("isSolid", out isSolidValue))
                        {
                            isSolid = bool.Parse(isSolidValue);
                        }
                        // The four bounds values default to 0, 0, 16 and 16. An object that sets
                        // only boundsWidth to "8" passes 0, 0, 8 and 16. These are separate ints
                        // taken from Properties and are not derived from the record's Bounds.
                        int boundsX = 0;
                        string boundsXValue;
                        if (data.Properties.TryGetValue("boundsX", out boundsXValue))
                        {
                            boundsX = int.Parse(boundsXValue, CultureInfo.InvariantCulture);
                        }
                        int boundsY = 0;
                        string boundsYValue;
                        if (data.Properties.TryGetValue("boundsY", out boundsYValue))
                        {
                            boundsY = int.Parse(boundsYValue, CultureInfo.InvariantCulture);
                        }
                        int boundsWidth = 16;
                        string boundsWidthValue;
                        if (data.Properties.TryGetValue("boundsWidth", out boundsWidthValue))
                        {
                            boundsWidth = int.Parse(boundsWidthValue, CultureInfo.InvariantCulture);
                        }
                        int boundsHeight = 16;
                        string boundsHeightValue;
                        if (data.Properties.TryGetValue("boundsHeight", out boundsHeightValue))
                        {
                            boundsHeight = int.Parse(boundsHeightValue, CultureInfo.InvariantCulture);
                        }
                        // low defaults to true and is passed last.
                        bool low = true;
                        string lowValue;
                        if (data.Properties.TryGetValue("low", out lowValue))
                        {
                            low = bool.Parse(lowValue);
                        }
                        return new CutableTile(id, bounds, tileset, tile, isSolid, boundsX, boundsY, boundsWidth, boundsHeight, low);
                    }
                // Builds a Pot. firstItem and repeatItem both default to DropItem.None and both
                // quantities to 0. Each of the four is read independently, so an item may be set
                // with no quantity, which leaves its quantity at 0.
                case 63856253:
                    {
                        string id = data.Properties["id"];
                        Rectangle bounds = data.Bounds;
                        DropItem firstItem = DropItem.None;
                        string firstItemValue;
                        if (data.Properties.TryGetValue("firstItem", out firstItemValue))
                        {
                            firstItem = (DropItem)Enum.Parse(typeof(DropItem), firstItemValue, true);
                        }
                        int firstItemQuantity = 0;
                        string firstItemQuantityValue;
                        if (data.Properties.TryGetValue("firstItemQuantity", out firstItemQuantityValue))
                        {
                            firstItemQuantity = int.Parse(firstItemQuantityValue, CultureInfo.InvariantCulture);
                        }
                        DropItem repeatItem = DropItem.None;
                        string repeatItemValue;
                        if (data.Properties.TryGetValue("repeatItem", out repeatItemValue))
                        {
                            repeatItem = (DropItem)Enum.Parse(typeof(DropItem), repeatItemValue, true);
                        }
                        int repeatItemQuantity = 0;
                        string repeatItemQuantityValue;
                        if (data.Properties.TryGetValue("repeatItemQuantity", out repeatItemQuantityValue))
                        {
                            repeatItemQuantity = int.Parse(repeatItemQuantityValue, CultureInfo.InvariantCulture);
                        }
                        return new Pot(id, bounds, firstItem, firstItemQuantity, repeatItem, repeatItemQuantity);
                    }
                // Builds a RegionTrigger. All of its settings are optional: four trigger names
                // that default to "", oneTime false, contain true, padding 0 and triggerMask
                // Masks.Player.
                case 65625465:
                    {
                        string id = data.Properties["id"];
                        Rectangle bounds = data.Bounds;
                        string triggerRemove = "";
                        string triggerRemoveValue;
                        if (data.Properties.TryGetValue("triggerRemove", out triggerRemoveValue))
                        {
                            triggerRemove = triggerRemoveValue;
                        }
                        string enterTriggerSent = "";
                        string enterTriggerSentValue;
                        if (data.Properties.TryGetValue("enterTriggerSent", out enterTriggerSentValue))
                        {
                            enterTriggerSent = enterTriggerSentValue;
                        }
                        string exitTriggerSent = "";
                        string exitTriggerSentValue;
                        if (data.Properties.TryGetValue("exitTriggerSent", out exitTriggerSentValue))
                        {
                            exitTriggerSent = exitTriggerSentValue;
                        }
                        string stayTriggerSent = "";
                        string stayTriggerSentValue;
                        if (data.Properties.TryGetValue("stayTriggerSent", out stayTriggerSentValue))
                        {
                            stayTriggerSent = stayTriggerSentValue;
                        }
                        bool oneTime = false;
                        string oneTimeValue;
                        if (data.Properties.TryGetValue("oneTime", out oneTimeValue))
                        {
                            oneTime = bool.Parse(oneTimeValue);
                        }
                        bool contain = true;
                        string containValue;
                        if (data.Properties.TryGetValue("contain", out containValue))
                        {
                            contain = bool.Parse(containValue);
                        }
                        // padding is parsed as an int with no range check, so negative values pass
                        // through unchanged.
                        int padding = 0;
                        string paddingValue;
                        if (data.Properties.TryGetValue("padding", out paddingValue))
                        {
                            padding = int.Parse(paddingValue, CultureInfo.InvariantCulture);
                        }
                        Masks triggerMask = Masks.Player;
                        string triggerMaskValue;
                        if (data.Properties.TryGetValue("triggerMask", out triggerMaskValue))
                        {
                            // Enum.Parse also accepts a comma-separated list of names and combines
                            // their values, so "Player, Enemy" would parse if both names are
                            // members of Masks. An unknown name throws ArgumentException.
                            triggerMask = (Masks)Enum.Parse(typeof(Masks), triggerMaskValue, true);
                        }
                        return new RegionTrigger(id, bounds, triggerRemove, enterTriggerSent, exitTriggerSent, stayTriggerSent, oneTime, contain, padding, triggerMask);
                    }
                // Builds a QuestItemPickup. itemName, targetMap and targetMarker are all required.
                case 65949259:
                    {
                        string id = data.Properties["id"];
                        Rectangle bounds = data.Bounds;
                        string itemName = data.Properties["itemName"];
                        string targetMap = data.Properties["targetMap"];
                        string targetMarker = data.Properties["targetMarker"];
                        return new QuestItemPickup(id, bounds, itemName, targetMap, targetMarker);
                    }
                // Builds a Bat with an optional drop item that defaults to DropItem.None.
                case 68174239:
                    {
                        string id = data.Properties["id"];
                        Rectangle bounds = data.Bounds;
                        DropItem item = DropItem.None;
                        string itemValue;
                        if (data.Properties.TryGetValue("item", out itemValue))
                        {
                            item = (DropItem)Enum.Parse(typeof(DropItem), itemValue, true);
                        }
                        return new Bat(id, bounds, item);
                    }
                // A single return with no braces, since no locals are declared. Only the id is
                // passed, and Bounds is not read, as in the HuntersTrialLogic case.
                case 77041364:
                    return new HunterSwordChallengeLogic(data.Properties["id"]);
                // Builds a TriggeredDoor. tileset and tile are required. startOpen and extendUp
                // default to false, rememberState to true, and both trigger names to "".
                case 78073128:
                    {
                        string id = data.Properties["id"];
                        Rectangle bounds = data.Bounds;
                        string tileset = data.Properties["tileset"];
                        int tile = int.Parse(data.Properties["tile"], CultureInfo.InvariantCulture);
                        bool startOpen = false;
                        string startOpenValue;
                        if (data.Properties.TryGetValue("startOpen", out startOpenValue))
                        {
                            startOpen = bool.Parse(startOpenValue);
                        }
                        bool extendUp = false;
                        string extendUpValue;
                        if (data.Properties.TryGetValue("extendUp", out extendUpValue))
                        {
                            extendUp = bool.Parse(extendUpValue);
                        }
                        bool rememberState = true;
                        string rememberStateValue;
                        if (data.Properties.TryGetValue("rememberState", out rememberStateValue))
                        {
                            rememberState = bool.Parse(rememberStateValue);
                        }
                        string triggerOpen = "";
                        string triggerOpenValue;
                        if (data.Properties.TryGetValue("triggerOpen", out triggerOpenValue))
                        {
                            triggerOpen = triggerOpenValue;
                        }
                        string triggerClose = "";
                        string triggerCloseValue;
                        if (data.Properties.TryGetValue("triggerClose", out triggerCloseValue))
                        {
                            triggerClose = triggerCloseValue;
                        }
                        return new TriggeredDoor(id, bounds, tileset, tile, startOpen, extendUp, rememberState, triggerOpen, triggerClose);
                    }
                // Builds a Pedestal. "item" is required and kept as a raw string, with no DropItem
                // parse. The constructor takes item before bounds, unlike the other cases, where
                // bounds comes second.
                case 79547719:
                    {
                        string id = data.Properties["id"];
                        string item = data.Properties["item"];
                        Rectangle bounds = data.Bounds;
                        return new Pedestal(id, item, bounds);
                    }
                // Builds a Flame from id, bounds and the raw rotation, the same shape as
                // FireplaceFire.
                case 81538291:
                    {
                        string id = data.Properties["id"];
                        Rectangle bounds = data.Bounds;
                        float rotation = data.Rotation;
                        return new Flame(id, bounds, rotation);
                    }
                // Builds a MusicRegion. musicOnEnter is required. musicOnExit is optional and
                // stays "" when absent.
                case 83746593:
                    {
                        string id = data.Properties["id"];
                        Rectangle bounds = data.Bounds;
                        string musicOnEnter = data.Properties["musicOnEnter"];
                        string musicOnExit = "";
                        string musicOnExitValue;
                        if (data.Properties.TryGetValue("musicOnExit", out musicOnExitValue))
                        {
                            musicOnExit = musicOnExitValue;
                        }
                        return new MusicRegion(id, bounds, musicOnEnter, musicOnExit);
                    }
                // Builds a RockShooter with an optional drop item that defaults to DropItem.None.
                case 86725475:
                    {
                        string id = data.Properties["id"];
                        Rectangle bounds = data.Bounds;
                        DropItem item = DropItem.None;
                        string itemValue;
                        if (data.Properties.TryGetValue("item", out itemValue))
                        {
                            item = (DropItem)Enum.Parse(typeof(DropItem), itemValue, true);
                        }
                        return new RockShooter(id, bounds, item);
                    }
                // Builds a TriggerChainer. oneTime is parsed before the two required keys are
                // read, so a bad oneTime value surfaces before a missing trigger would.
                case 86976893:
                    {
                        string id = data.Properties["id"];
                        Rectangle bounds = data.Bounds;
                        bool oneTime = false;
                        string oneTimeValue;
                        if (data.Properties.TryGetValue("oneTime", out oneTimeValue))
                        {
                            oneTime = bool.Parse(oneTimeValue);
                        }
                        // The key "trigger" fills triggerActivate. The constructor takes oneTime
                        // before the two trigger strings.
                        string triggerActivate = data.Properties["trigger"];
                        string triggerSent = data.Properties["triggerSent"];
                        return new TriggerChainer(id, bounds, oneTime, triggerActivate, triggerSent);
                    }
                // Builds a RoomReset with an optional triggerRemove that defaults to "".
                case 89755033:
                    {
                        string id = data.Properties["id"];
                        Rectangle bounds = data.Bounds;
                        string triggerRemove = "";
                        string triggerRemoveValue;
                        if (data.Properties.TryGetValue("triggerRemove", out triggerRemoveValue))
                        {
                            triggerRemove = triggerRemoveValue;
                        }
                        return new RoomReset(id, bounds, triggerRemove);
                    }
                // Builds a MapRegion from id and bounds only.
                case 90726288:
                    {
                        string id = data.Properties["id"];
                        Rectangle bounds = data.Bounds;
                        return new MapRegion(id, bounds);
                    }
                // Builds a TimeTrigger. interval and intervalTriggerSent are required.
                case 91979143:
                    {
                        string id = data.Properties["id"];
                        Rectangle bounds = data.Bounds;
                        int interval = int.Parse(data.Properties["interval"], CultureInfo.InvariantCulture);
                        string intervalTriggerSent = data.Properties["intervalTriggerSent"];
                        // initialTime is -1 when the key is absent. An authored "-1" gives the
                        // same value, so the constructor cannot tell the two cases apart.
                        int initialTime = -1;
                        string initialTimeValue;
                        if (data.Properties.TryGetValue("initialTime", out initialTimeValue))
                        {
                            initialTime = int.Parse(initialTimeValue, CultureInfo.InvariantCulture);
                        }
                        string triggerRemove = "";
                        string triggerRemoveValue;
                        if (data.Properties.TryGetValue("triggerRemove", out triggerRemoveValue))
                        {
                            triggerRemove = triggerRemoveValue;
                        }
                        return new TimeTrigger(id, bounds, interval, intervalTriggerSent, initialTime, triggerRemove);
                    }
                // Builds a TriggerBoolean. trigger1, trigger2 and triggerSent are required. The
                // undo triggers, undoTriggerSent and triggerReset are optional and default to "".
                case 92948841:
                    {
                        string id = data.Properties["id"];
                        Rectangle bounds = data.Bounds;
                        string trigger1 = data.Properties["trigger1"];
                        string undoTrigger1 = "";
                        string undoTrigger1Value;
                        if (data.Properties.TryGetValue("undoTrigger1", out undoTrigger1Value))
                        {
                            undoTrigger1 = undoTrigger1Value;
                        }
                        string trigger2 = data.Properties["trigger2"];
                        string undoTrigger2 = "";
                        string undoTrigger2Value;
                        if (data.Properties.TryGetValue("undoTrigger2", out undoTrigger2Value))
                        {
                            undoTrigger2 = undoTrigger2Value;
                        }
                        string triggerSent = data.Properties["triggerSent"];
                        string undoTriggerSent = "";
                        string undoTriggerSentValue;
                        if (data.Properties.TryGetValue("undoTriggerSent", out undoTriggerSentValue))
                        {
                            undoTriggerSent = undoTriggerSentValue;
                        }
                        string triggerReset = "";
                        string triggerResetValue;
                        if (data.Properties.TryGetValue("triggerReset", out triggerResetValue))
                        {
                            triggerReset = triggerResetValue;
                        }
                        // Seven strings in a row after bounds: each trigger is followed by its
                        // undo trigger, then triggerSent, undoTriggerSent and triggerReset. A swap
                        // among them still compiles.
                        return new TriggerBoolean(id, bounds, trigger1, undoTrigger1, trigger2, undoTrigger2, triggerSent, undoTriggerSent, triggerReset);
                    }
                // Builds a LockedDoor. tileset and tile are read first. The direction comes from
                // the shared property-or-rotation block and is passed without the rotation.
                case 94411460:
                    {
                        string id = data.Properties["id"];
                        Rectangle bounds = data.Bounds;
                        string tileset = data.Properties["tileset"];
                        int tile = int.Parse(data.Properties["tile"], CultureInfo.InvariantCulture);
                        Direction direction = Direction.Down;
                        if (data.Properties.ContainsKey("direction"))
                        {
                            direction = (Direction)Enum.Parse(typeof(Direction), data.Properties["direction"], true);
                        }
                        else if (data.Rotation == 0f)
                        {
                            direction = Direction.Down;
                        }
                        else if (Math.Abs(data.Rotation + MathHelper.PiOver2) <= 0.01f)
                        {
                            direction = Direction.Right;
                        }
                        else if (Math.Abs(data.Rotation - MathHelper.PiOver2) <= 0.01f)
                        {
                            direction = Direction.Left;
                        }
                        else
                        {
                            direction = Direction.Up;
                        }
                        // extendUp defaults to false and unlockedTriggerSent to "".
                        bool extendUp = false;
                        string extendUpValue;
                        if (data.Properties.TryGetValue("extendUp", out extendUpValue))
                        {
                            extendUp = bool.Parse(extendUpValue);
                        }
                        string unlockedTriggerSent = "";
                        string unlockedTriggerSentValue;
                        if (data.Properties.TryGetValue("unlockedTriggerSent", out unlockedTriggerSentValue))
                        {
                            unlockedTriggerSent = unlockedTriggerSentValue;
                        }
                        return new LockedDoor(id, bounds, tileset, tile, direction, extendUp, unlockedTriggerSent);
                    }
                // Builds a MovableBlock. tileset and tile are required and storePosition defaults
                // to false.
                case 94439675:
                    {
                        string id = data.Properties["id"];
                        Rectangle bounds = data.Bounds;
                        string tileset = data.Properties["tileset"];
                        int tile = int.Parse(data.Properties["tile"], CultureInfo.InvariantCulture);
                        bool storePosition = false;
                        string storePositionValue;
                        if (data.Properties.TryGetValue("storePosition", out storePositionValue))
                        {
                            storePosition = bool.Parse(storePositionValue);
                        }
                        return new MovableBlock(id, bounds, tileset, tile, storePosition);
                    }
                // Builds a StaticObject. The four bounds values and low are all required here,
                // with no defaults, unlike CutableTile. Only drawOrder is optional, defaulting to
                // 0.
                case 95162652:
                    {
                        string id = data.Properties["id"];
                        Rectangle bounds = data.Bounds;
                        string tileset = data.Properties["tileset"];
                        int tile = int.Parse(data.Properties["tile"], CultureInfo.InvariantCulture);
                        int boundsX = int.Parse(data.Properties["boundsX"], CultureInfo.InvariantCulture);
                        int boundsY = int.Parse(data.Properties["boundsY"], CultureInfo.InvariantCulture);
                        int boundsWidth = int.Parse(data.Properties["boundsWidth"], CultureInfo.InvariantCulture);
                        int boundsHeight = int.Parse(data.Properties["boundsHeight"], CultureInfo.InvariantCulture);
                        // low is read through the indexer and parsed directly. A missing key or a
                        // value such as "1" stops construction.
                        bool low = bool.Parse(data.Properties["low"]);
                        int drawOrder = 0;
                        string drawOrderValue;
                        if (data.Properties.TryGetValue("drawOrder", out drawOrderValue))
                        {
                            drawOrder = int.Parse(drawOrderValue, CultureInfo.InvariantCulture);
                        }
                        return new StaticObject(id, bounds, tileset, tile, boundsX, boundsY, boundsWidth, boundsHeight, low, drawOrder);
                    }
                // Builds a TripWire. Both layer and trigger are required.
                case 95488968:
                    {
                        string id = data.Properties["id"];
                        Rectangle bounds = data.Bounds;
                        string layer = data.Properties["layer"];
                        string trigger = data.Properties["trigger"];
                        return new TripWire(id, bounds, layer, trigger);
                    }
                // Builds a SimpleDoor. tileset and tile are required. extendUp defaults to false,
                // while lockedDuringStorm and lockedDuringLighthouse both default to true.
                case 8687134:
                    {
                        string id = data.Properties["id"];
                        Rectangle bounds = data.Bounds;
                        string tileset = data.Properties["tileset"];
                        int tile = int.Parse(data.Properties["tile"], CultureInfo.InvariantCulture);
                        bool extendUp = false;
                        string extendUpValue;
                        if (data.Properties.TryGetValue("extendUp", out extendUpValue))
                        {
                            extendUp = bool.Parse(extendUpValue);
                        }
                        bool lockedDuringStorm = true;
                        string lockedDuringStormValue;
                        if (data.Properties.TryGetValue("lockedDuringStorm", out lockedDuringStormValue))
                        {
                            lockedDuringStorm = bool.Parse(lockedDuringStormValue);
                        }
                        bool lockedDuringLighthouse = true;
                        string lockedDuringLighthouseValue;
                        if (data.Properties.TryGetValue("lockedDuringLighthouse", out lockedDuringLighthouseValue))
                        {
                            lockedDuringLighthouse = bool.Parse(lockedDuringLighthouseValue);
                        }
                        return new SimpleDoor(id, bounds, tileset, tile, extendUp, lockedDuringStorm, lockedDuringLighthouse);
                    }
                // Builds Spikes. triggerShow, triggerHide and triggerHide2 default to "", and
                // startHidden and storeState to true.
                case 14230532:
                    {
                        string id = data.Properties["id"];
                        Rectangle bounds = data.Bounds;
                        string triggerShow = "";
                        string triggerShowValue;
                        if (data.Properties.TryGetValue("triggerShow", out triggerShowValue))
                        {
                            triggerShow = triggerShowValue;
                        }
                        string triggerHide = "";
                        string triggerHideValue;
                        if (data.Properties.TryGetValue("triggerHide", out triggerHideValue))
                        {
                            triggerHide = triggerHideValue;
                        }
                        bool startHidden = true;
                        string startHiddenValue;
                        if (data.Properties.TryGetValue("startHidden", out startHiddenValue))
                        {
                            startHidden = bool.Parse(startHiddenValue);
                        }
                        bool storeState = true;
                        string storeStateValue;
                        if (data.Properties.TryGetValue("storeState", out storeStateValue))
                        {
                            storeState = bool.Parse(storeStateValue);
                        }
                        string triggerHide2 = "";
                        string triggerHide2Value;
                        if (data.Properties.TryGetValue("triggerHide2", out triggerHide2Value))
                        {
                            triggerHide2 = triggerHide2Value;
                        }
                        // triggerHide2 is read last and passed last, after the two bools, and not
                        // next to triggerHide.
                        return new Spikes(id, bounds, triggerShow, triggerHide, startHidden, storeState, triggerHide2);
                    }
                // Builds a Pillar from id and bounds only.
                case 45582589:
                    {
                        string id = data.Properties["id"];
                        Rectangle bounds = data.Bounds;
                        return new Pillar(id, bounds);
                    }
                // Builds a Sign. Its keys are the same as in the WallSign case, and its required
                // text has no default.
                case 96143445:
                    {
                        string id = data.Properties["id"];
                        Rectangle bounds = data.Bounds;
                        string text = data.Properties["text"];
                        return new Sign(id, bounds, text);
                    }
                // Builds a MovingPathRoom from id and bounds only.
                case 31025957:
                    {
                        string id = data.Properties["id"];
                        Rectangle bounds = data.Bounds;
                        return new MovingPathRoom(id, bounds);
                    }
                // Builds a TriggerCycler. trigger, triggerSent1 and triggerSent2 are required, and
                // triggerSent3 through triggerSent10 are optional. An object that sets sent names
                // up to triggerSent4 passes "" for slots five to ten.
                case 11202721:
                    {
                        string id = data.Properties["id"];
                        Rectangle bounds = data.Bounds;
                        string trigger = data.Properties["trigger"];
                        string triggerSent1 = data.Properties["triggerSent1"];
                        string triggerSent2 = data.Properties["triggerSent2"];
                        string triggerSent3 = "";
                        string triggerSent3Value;
                        if (data.Properties.TryGetValue("triggerSent3", out triggerSent3Value))
                        {
                            triggerSent3 = triggerSent3Value;
                        }
                        string triggerSent4 = "";
                        string triggerSent4Value;
                        if (data.Properties.TryGetValue("triggerSent4", out triggerSent4Value))
                        {
                            triggerSent4 = triggerSent4Value;
                        }
                        string triggerSent5 = "";
                        string triggerSent5Value;
                        if (data.Properties.TryGetValue("triggerSent5", out triggerSent5Value))
                        {
                            triggerSent5 = triggerSent5Value;
                        }
                        string triggerSent6 = "";
                        string triggerSent6Value;
                        if (data.Properties.TryGetValue("triggerSent6", out triggerSent6Value))
                        {
                            triggerSent6 = triggerSent6Value;
                        }
                        string triggerSent7 = "";
                        string triggerSent7Value;
                        if (data.Properties.TryGetValue("triggerSent7", out triggerSent7Value))
                        {
                            triggerSent7 = triggerSent7Value;
                        }
                        string triggerSent8 = "";
                        string triggerSent8Value;
                        if (data.Properties.TryGetValue("triggerSent8", out triggerSent8Value))
                        {
                            triggerSent8 = triggerSent8Value;
                        }
                        string triggerSent9 = "";
                        string triggerSent9Value;
                        if (data.Properties.TryGetValue("triggerSent9", out triggerSent9Value))
                        {
                            triggerSent9 = triggerSent9Value;
                        }
                        string triggerSent10 = "";
                        string triggerSent10Value;
                        if (data.Properties.TryGetValue("triggerSent10", out triggerSent10Value))
                        {
                            triggerSent10 = triggerSent10Value;
                        }
                        // Thirteen arguments: id, bounds, the incoming trigger, then the ten sent
                        // names in numeric order.
                        return new TriggerCycler(id, bounds, trigger, triggerSent1, triggerSent2, triggerSent3, triggerSent4, triggerSent5, triggerSent6, triggerSent7, triggerSent8, triggerSent9, triggerSent10);
                    }
                // Builds a BossBird from id and bounds only.
                case 13684206:
                    {
                        string id = data.Properties["id"];
                        Rectangle bounds = data.Bounds;
                        return new BossBird(id, bounds);
                    }
                // default sits between cases but is still chosen only when no case label matches,
                // since label position does not affect matching in a C# switch.
                default:
                    // The unmatched code is passed as the single argument for the {0} placeholder.
                    // Nothing is thrown.
                    ShipwreckGame.Instance.Logger.Error("!!! INVALID OBJECT ID: {0}", new object[] { data.Type });
                    // A null return is the only signal of an unknown type code, so every caller
                    // has to test for null before using the result.
                    return null;
                // Builds a TileToggle, the case after default. It is reached normally for its
                // code. layer is required, the two triggers and two markers default to "", and
                // defaultState defaults to true.
                case 11090248:
                    {
                        string id = data.Properties["id"];
                        Rectangle bounds = data.Bounds;
                        string layer = data.Properties["layer"];
                        string triggerOn = "";
                        string triggerOnValue;
                        if (data.Properties.TryGetValue("triggerOn", out triggerOnValue))
                        {
                            triggerOn = triggerOnValue;
                        }
                        string triggerOff = "";
                        string triggerOffValue;
                        if (data.Properties.TryGetValue("triggerOff", out triggerOffValue))
                        {
                            triggerOff = triggerOffValue;
                        }
                        string markerOn = "";
                        string markerOnValue;
                        if (data.Properties.TryGetValue("markerOn", out markerOnValue))
                        {
                            markerOn = markerOnValue;
                        }
                        string markerOff = "";
                        string markerOffValue;
                        if (data.Properties.TryGetValue("markerOff", out markerOffValue))
                        {
                            markerOff = markerOffValue;
                        }
                        bool defaultState = true;
                        string defaultStateValue;
                        if (data.Properties.TryGetValue("defaultState", out defaultStateValue))
                        {
                            defaultState = bool.Parse(defaultStateValue);
                        }
                        return new TileToggle(id, bounds, layer, triggerOn, triggerOff, markerOn, markerOff, defaultState);
                    }
            }
        }
    }
}
