using System;
using System.Globalization;
using Microsoft.Xna.Framework;
using Shipwreck.Content;
using Shipwreck.Maps;

namespace Shipwreck.Entities
{
    public static class EntityFactory
    {
        /// <summary>
        /// Builds one entity from a map object record, choosing the entity class by the record's
        /// numeric Type. Every branch reads the "id" property with the indexer, so a record without
        /// "id" throws KeyNotFoundException instead of producing an entity. Properties read with
        /// the indexer are required. Properties read with TryGetValue are optional and fall back to
        /// the default set just before them. Unknown Type values are logged and give null, so
        /// callers must be ready for a null result.
        /// </summary>
        public static Entity Create(ObjectData data)
        {
            // The order of the case labels has no effect. C# matches on the value alone, which is
            // why the default label can sit between two cases further down without hiding the
            // cases after it. Each type number must appear only once; a duplicate label will not
            // compile.
            switch (data.Type)
            {
                // ImpactSwitch. Only "id" is required. initialState is parsed as an int and
                // defaults to 1 when absent. The four trigger names default to the empty string.
                // storeState defaults to false here, while most other objects in this factory
                // default it to true.
                case 13239986:
                    {
                        string name = data.Properties["id"];
                        Rectangle bounds2 = data.Bounds;
                        int num = 1;
                        string text;
                        if (data.Properties.TryGetValue("initialState", out text))
                        {
                            // InvariantCulture keeps number parsing the same on every system
                            // locale. Non-numeric text throws FormatException, and values outside
                            // the int range throw OverflowException.
                            num = int.Parse(text, CultureInfo.InvariantCulture);
                        }
                        string trigger = "";
                        string text2;
                        if (data.Properties.TryGetValue("state1TriggerSent", out text2))
                        {
                            trigger = text2;
                        }
                        string trigger2 = "";
                        string text3;
                        if (data.Properties.TryGetValue("state2TriggerSent", out text3))
                        {
                            trigger2 = text3;
                        }
                        string triggerToggle = "";
                        string text4;
                        if (data.Properties.TryGetValue("triggerToggle", out text4))
                        {
                            triggerToggle = text4;
                        }
                        string triggerToggleVisualOnly = "";
                        string text5;
                        if (data.Properties.TryGetValue("triggerToggleVisualOnly", out text5))
                        {
                            triggerToggleVisualOnly = text5;
                        }
                        bool storeState = false;
                        string text6;
                        if (data.Properties.TryGetValue("storeState", out text6))
                        {
                            // bool.Parse accepts only "True" or "False", ignoring case and
                            // surrounding whitespace. Values such as "1" or "yes" throw
                            // FormatException, and that exception aborts the whole Create call.
                            storeState = bool.Parse(text6);
                        }
                        return new ImpactSwitch(name, bounds2, num, trigger, trigger2, triggerToggle, triggerToggleVisualOnly, storeState);
                    }
                // RemoveEntity requires "trigger" and "targetID"; a missing key throws
                // KeyNotFoundException.
                case 19859012:
                    {
                        string name2 = data.Properties["id"];
                        Rectangle bounds3 = data.Bounds;
                        string trigger3 = data.Properties["trigger"];
                        string targetID = data.Properties["targetID"];
                        return new RemoveEntity(name2, bounds3, trigger3, targetID);
                    }
                // The record's "tileset" property is required, and its value is passed as the
                // third constructor argument.
                case 10288095:
                    {
                        string name3 = data.Properties["id"];
                        Rectangle bounds4 = data.Bounds;
                        string targetMap = data.Properties["tileset"];
                        return new Butterfly(name3, bounds4, targetMap);
                    }
                // ScreenClearTrigger requires "triggerSent", which is passed as the third
                // argument.
                case 1741611:
                    {
                        string name4 = data.Properties["id"];
                        Rectangle bounds5 = data.Bounds;
                        string targetID2 = data.Properties["triggerSent"];
                        return new ScreenClearTrigger(name4, bounds5, targetID2);
                    }
                // Boss objects take only the id and bounds, so any other properties on the record
                // are ignored.
                case 1514404:
                    {
                        string name5 = data.Properties["id"];
                        Rectangle bounds6 = data.Bounds;
                        return new BossSnake(name5, bounds6);
                    }
                // MapStartTrigger requires "triggerSent".
                case 3414504:
                    {
                        string name6 = data.Properties["id"];
                        Rectangle bounds7 = data.Bounds;
                        string text7 = data.Properties["triggerSent"];
                        return new MapStartTrigger(name6, bounds7, text7);
                    }
                // ScriptStart. "script", "sequence" and "trigger" default to the empty string.
                // playOnStart defaults to false, while oneTime and storeState both default to
                // true.
                case 7916593:
                    {
                        string name7 = data.Properties["id"];
                        Rectangle bounds8 = data.Bounds;
                        string text8 = "";
                        string text9;
                        if (data.Properties.TryGetValue("script", out text9))
                        {
                            text8 = text9;
                        }
                        string text10 = "";
                        string text11;
                        if (data.Properties.TryGetValue("sequence", out text11))
                        {
                            text10 = text11;
                        }
                        string triggerSent = "";
                        string text12;
                        if (data.Properties.TryGetValue("trigger", out text12))
                        {
                            triggerSent = text12;
                        }
                        bool playOnStart = false;
                        string text13;
                        if (data.Properties.TryGetValue("playOnStart", out text13))
                        {
                            playOnStart = bool.Parse(text13);
                        }
                        bool oneTime = true;
                        string text14;
                        if (data.Properties.TryGetValue("oneTime", out text14))
                        {
                            oneTime = bool.Parse(text14);
                        }
                        bool storeState = true;
                        string text15;
                        if (data.Properties.TryGetValue("storeState", out text15))
                        {
                            storeState = bool.Parse(text15);
                        }
                        return new ScriptStart(name7, bounds8, text8, text10, triggerSent, playOnStart, oneTime, storeState);
                    }
                // ItemPickup requires "itemName". The pickup trigger is optional and defaults to
                // the empty string.
                case 8495514:
                    {
                        string name8 = data.Properties["id"];
                        Rectangle bounds9 = data.Bounds;
                        string itemName = data.Properties["itemName"];
                        string pickUpTriggerSent = "";
                        string text16;
                        if (data.Properties.TryGetValue("pickUpTriggerSent", out text16))
                        {
                            pickUpTriggerSent = text16;
                        }
                        return new ItemPickup(name8, bounds9, itemName, pickUpTriggerSent);
                    }
                // WallSign requires "text", and the value is passed through unchanged.
                case 12605290:
                    {
                        string name9 = data.Properties["id"];
                        Rectangle bounds10 = data.Bounds;
                        string text17 = data.Properties["text"];
                        return new WallSign(name9, bounds10, text17);
                    }
                // FloorButton requires "tileset" and an integer "tile". oneTime defaults to true
                // and stayDown defaults to false. The pressed, released and release trigger names
                // default to the empty string.
                case 12946318:
                    {
                        string name10 = data.Properties["id"];
                        Rectangle bounds11 = data.Bounds;
                        string tileset = data.Properties["tileset"];
                        // The tile index is required. A missing key throws KeyNotFoundException,
                        // and a non-integer value throws FormatException.
                        int tile = int.Parse(data.Properties["tile"], CultureInfo.InvariantCulture);
                        bool oneTime2 = true;
                        string text18;
                        if (data.Properties.TryGetValue("oneTime", out text18))
                        {
                            oneTime2 = bool.Parse(text18);
                        }
                        string pressedTriggerSent = "";
                        string text19;
                        if (data.Properties.TryGetValue("pressedTriggerSent", out text19))
                        {
                            pressedTriggerSent = text19;
                        }
                        string releasedTriggerSent = "";
                        string text20;
                        if (data.Properties.TryGetValue("releasedTriggerSent", out text20))
                        {
                            releasedTriggerSent = text20;
                        }
                        string triggerRelease = "";
                        string text21;
                        if (data.Properties.TryGetValue("triggerRelease", out text21))
                        {
                            triggerRelease = text21;
                        }
                        bool stayDown = false;
                        string text22;
                        if (data.Properties.TryGetValue("stayDown", out text22))
                        {
                            stayDown = bool.Parse(text22);
                        }
                        return new FloorButton(name10, bounds11, tileset, tile, oneTime2, pressedTriggerSent, releasedTriggerSent, triggerRelease, stayDown);
                    }
                // Switch. The direction comes from "direction" or from the rotation. "tileset" and
                // "tile" are required. oneTime defaults to false, initialState to false, stayDown
                // to true, size to 16 and collide to false. Trigger names default to the empty
                // string.
                case 14185178:
                    {
                        string name11 = data.Properties["id"];
                        Rectangle bounds12 = data.Bounds;
                        Direction direction = Direction.Down;
                        if (data.Properties.ContainsKey("direction"))
                        {
                            // An explicit "direction" property always wins over the object's
                            // rotation. Enum.Parse is called with ignoreCase true, so "left",
                            // "LEFT" and "Left" all work. A name that is not a Direction member
                            // throws ArgumentException. A numeric string is accepted as-is, even
                            // when it matches no defined member.
                            direction = (Direction)Enum.Parse(typeof(Direction), data.Properties["direction"], true);
                        }
                        else if (data.Rotation == 0f)
                        {
                            direction = Direction.Down;
                        }
                        else if (Math.Abs(data.Rotation + 1.57079637f) <= 0.01f)
                        {
                            direction = Direction.Right;
                        }
                        else if (Math.Abs(data.Rotation - 1.57079637f) <= 0.01f)
                        {
                            direction = Direction.Left;
                        }
                        else
                        {
                            direction = Direction.Up;
                        }
                        // The raw rotation is passed on as well as the derived direction, so the
                        // entity gets both the angle and the Direction chosen above.
                        float rotation = data.Rotation;
                        string tileset2 = data.Properties["tileset"];
                        int tile2 = int.Parse(data.Properties["tile"], CultureInfo.InvariantCulture);
                        bool oneTime3 = false;
                        string text23;
                        if (data.Properties.TryGetValue("oneTime", out text23))
                        {
                            oneTime3 = bool.Parse(text23);
                        }
                        // For Switch, initialState is a bool. ImpactSwitch reads the same key as
                        // an int, so one map value cannot suit both object types.
                        bool state = false;
                        string text24;
                        if (data.Properties.TryGetValue("initialState", out text24))
                        {
                            state = bool.Parse(text24);
                        }
                        bool stayDown2 = true;
                        string text25;
                        if (data.Properties.TryGetValue("stayDown", out text25))
                        {
                            stayDown2 = bool.Parse(text25);
                        }
                        string toggleTrigger = "";
                        string text26;
                        if (data.Properties.TryGetValue("toggleTrigger", out text26))
                        {
                            toggleTrigger = text26;
                        }
                        string downTriggerSent = "";
                        string text27;
                        if (data.Properties.TryGetValue("switchDownTriggerSent", out text27))
                        {
                            downTriggerSent = text27;
                        }
                        string upTriggerSent = "";
                        string text28;
                        if (data.Properties.TryGetValue("switchUpTriggerSent", out text28))
                        {
                            upTriggerSent = text28;
                        }
                        string switchUpTrigger = "";
                        string text29;
                        if (data.Properties.TryGetValue("triggerSwitchUp", out text29))
                        {
                            switchUpTrigger = text29;
                        }
                        // When "size" is absent, 16 is passed.
                        int size = 16;
                        string text30;
                        if (data.Properties.TryGetValue("size", out text30))
                        {
                            size = int.Parse(text30, CultureInfo.InvariantCulture);
                        }
                        bool collide = false;
                        string text31;
                        if (data.Properties.TryGetValue("collide", out text31))
                        {
                            collide = bool.Parse(text31);
                        }
                        return new Switch(name11, bounds12, direction, rotation, tileset2, tile2, oneTime3, state, stayDown2, toggleTrigger, downTriggerSent, upTriggerSent, switchUpTrigger, size, collide);
                    }
                // Enemies that carry a drop item use DropItem.None when "item" is absent. Parsing
                // ignores case, and an unknown name throws ArgumentException.
                case 15584072:
                    {
                        string name12 = data.Properties["id"];
                        Rectangle bounds13 = data.Bounds;
                        DropItem item = DropItem.None;
                        string text32;
                        if (data.Properties.TryGetValue("item", out text32))
                        {
                            item = (DropItem)Enum.Parse(typeof(DropItem), text32, true);
                        }
                        return new Crab(name12, bounds13, item);
                    }
                case 15612108:
                    {
                        string name13 = data.Properties["id"];
                        Rectangle bounds14 = data.Bounds;
                        return new Boat(name13, bounds14);
                    }
                // Ghost requires "ghostBounds", which is passed as a string. bounce defaults to
                // false.
                case 17731860:
                    {
                        string name14 = data.Properties["id"];
                        Rectangle bounds15 = data.Bounds;
                        Direction direction2 = Direction.Down;
                        if (data.Properties.ContainsKey("direction"))
                        {
                            // Same direction rule as for the Switch case: an explicit property
                            // wins, otherwise exactly 0 gives Down, about -pi/2 gives Right, about
                            // +pi/2 gives Left, and anything else gives Up. The tolerance is 0.01
                            // rad.
                            direction2 = (Direction)Enum.Parse(typeof(Direction), data.Properties["direction"], true);
                        }
                        else if (data.Rotation == 0f)
                        {
                            direction2 = Direction.Down;
                        }
                        else if (Math.Abs(data.Rotation + 1.57079637f) <= 0.01f)
                        {
                            direction2 = Direction.Right;
                        }
                        else if (Math.Abs(data.Rotation - 1.57079637f) <= 0.01f)
                        {
                            direction2 = Direction.Left;
                        }
                        else
                        {
                            direction2 = Direction.Up;
                        }
                        string ghostBounds = data.Properties["ghostBounds"];
                        bool bounce = false;
                        string text33;
                        if (data.Properties.TryGetValue("bounce", out text33))
                        {
                            bounce = bool.Parse(text33);
                        }
                        DropItem item2 = DropItem.None;
                        string text34;
                        if (data.Properties.TryGetValue("item", out text34))
                        {
                            item2 = (DropItem)Enum.Parse(typeof(DropItem), text34, true);
                        }
                        return new Ghost(name14, bounds15, direction2, ghostBounds, bounce, item2);
                    }
                // WallButton. "tileset" and "tile" are required. oneTime and stayPressed default
                // to false, and the trigger names default to the empty string.
                case 19885738:
                    {
                        string name15 = data.Properties["id"];
                        Rectangle bounds16 = data.Bounds;
                        Direction direction3 = Direction.Down;
                        if (data.Properties.ContainsKey("direction"))
                        {
                            // Same direction rule as the other rotated objects. Changing the
                            // tolerance or the branch order here alone would make this object
                            // disagree with the others for the same map rotation.
                            direction3 = (Direction)Enum.Parse(typeof(Direction), data.Properties["direction"], true);
                        }
                        else if (data.Rotation == 0f)
                        {
                            direction3 = Direction.Down;
                        }
                        else if (Math.Abs(data.Rotation + 1.57079637f) <= 0.01f)
                        {
                            direction3 = Direction.Right;
                        }
                        else if (Math.Abs(data.Rotation - 1.57079637f) <= 0.01f)
                        {
                            direction3 = Direction.Left;
                        }
                        else
                        {
                            direction3 = Direction.Up;
                        }
                        float rotation2 = data.Rotation;
                        string tileset3 = data.Properties["tileset"];
                        int tile3 = int.Parse(data.Properties["tile"], CultureInfo.InvariantCulture);
                        bool oneTime4 = false;
                        string text35;
                        if (data.Properties.TryGetValue("oneTime", out text35))
                        {
                            oneTime4 = bool.Parse(text35);
                        }
                        string pressedTriggerSent2 = "";
                        string text36;
                        if (data.Properties.TryGetValue("pressedTriggerSent", out text36))
                        {
                            pressedTriggerSent2 = text36;
                        }
                        bool stayPressed = false;
                        string text37;
                        if (data.Properties.TryGetValue("stayPressed", out text37))
                        {
                            stayPressed = bool.Parse(text37);
                        }
                        string triggerRelease2 = "";
                        string text38;
                        if (data.Properties.TryGetValue("triggerRelease", out text38))
                        {
                            triggerRelease2 = text38;
                        }
                        return new WallButton(name15, bounds16, direction3, rotation2, tileset3, tile3, oneTime4, pressedTriggerSent2, stayPressed, triggerRelease2);
                    }
                // ArrowTrap requires "tileset", "tile" and "trigger". ignoreCooldown and
                // spawnAtPosition default to false.
                case 20193741:
                    {
                        string name16 = data.Properties["id"];
                        Rectangle bounds17 = data.Bounds;
                        string tileset4 = data.Properties["tileset"];
                        int tile4 = int.Parse(data.Properties["tile"], CultureInfo.InvariantCulture);
                        string trigger4 = data.Properties["trigger"];
                        Direction direction4 = Direction.Down;
                        if (data.Properties.ContainsKey("direction"))
                        {
                            // Same direction rule as the other rotated objects: the "direction"
                            // property first, then the rotation checks with a 0.01 rad tolerance,
                            // and Up as the catch-all.
                            direction4 = (Direction)Enum.Parse(typeof(Direction), data.Properties["direction"], true);
                        }
                        else if (data.Rotation == 0f)
                        {
                            direction4 = Direction.Down;
                        }
                        else if (Math.Abs(data.Rotation + 1.57079637f) <= 0.01f)
                        {
                            direction4 = Direction.Right;
                        }
                        else if (Math.Abs(data.Rotation - 1.57079637f) <= 0.01f)
                        {
                            direction4 = Direction.Left;
                        }
                        else
                        {
                            direction4 = Direction.Up;
                        }
                        bool ignoreCooldown = false;
                        string text39;
                        if (data.Properties.TryGetValue("ignoreCooldown", out text39))
                        {
                            ignoreCooldown = bool.Parse(text39);
                        }
                        bool spawnAtPosition = false;
                        string text40;
                        if (data.Properties.TryGetValue("spawnAtPosition", out text40))
                        {
                            spawnAtPosition = bool.Parse(text40);
                        }
                        return new ArrowTrap(name16, bounds17, tileset4, tile4, trigger4, direction4, ignoreCooldown, spawnAtPosition);
                    }
                // ArrowTarget. oneTime defaults to false and storeState to true, the same defaults
                // SwordDummy uses.
                case 22905949:
                    {
                        string name17 = data.Properties["id"];
                        Rectangle bounds18 = data.Bounds;
                        string hitTriggerSent = "";
                        string text41;
                        if (data.Properties.TryGetValue("hitTriggerSent", out text41))
                        {
                            hitTriggerSent = text41;
                        }
                        string triggerReset = "";
                        string text42;
                        if (data.Properties.TryGetValue("triggerReset", out text42))
                        {
                            triggerReset = text42;
                        }
                        bool oneTime5 = false;
                        string text43;
                        if (data.Properties.TryGetValue("oneTime", out text43))
                        {
                            oneTime5 = bool.Parse(text43);
                        }
                        bool storeState2 = true;
                        string text44;
                        if (data.Properties.TryGetValue("storeState", out text44))
                        {
                            storeState2 = bool.Parse(text44);
                        }
                        return new ArrowTarget(name17, bounds18, hitTriggerSent, triggerReset, oneTime5, storeState2);
                    }
                // BigJelly reads an optional drop item, which defaults to DropItem.None.
                case 22938078:
                    {
                        string name18 = data.Properties["id"];
                        Rectangle bounds19 = data.Bounds;
                        DropItem item3 = DropItem.None;
                        string text45;
                        if (data.Properties.TryGetValue("item", out text45))
                        {
                            item3 = (DropItem)Enum.Parse(typeof(DropItem), text45, true);
                        }
                        return new BigJelly(name18, bounds19, item3);
                    }
                // InteractableItem requires "tileset" and "tile". "text" and "script" are optional
                // and default to the empty string.
                case 22976007:
                    {
                        string name19 = data.Properties["id"];
                        Rectangle bounds20 = data.Bounds;
                        string tileset5 = data.Properties["tileset"];
                        int tile5 = int.Parse(data.Properties["tile"], CultureInfo.InvariantCulture);
                        string text46 = "";
                        string text47;
                        if (data.Properties.TryGetValue("text", out text47))
                        {
                            text46 = text47;
                        }
                        string text48 = "";
                        string text49;
                        if (data.Properties.TryGetValue("script", out text49))
                        {
                            text48 = text49;
                        }
                        return new InteractableItem(name19, bounds20, tileset5, tile5, text46, text48);
                    }
                // BossGhost takes only the id and bounds.
                case 23189766:
                    {
                        string name20 = data.Properties["id"];
                        Rectangle bounds21 = data.Bounds;
                        return new BossGhost(name20, bounds21);
                    }
                // Crow reads an optional drop item, which defaults to DropItem.None.
                case 23554901:
                    {
                        string name21 = data.Properties["id"];
                        Rectangle bounds22 = data.Bounds;
                        DropItem item4 = DropItem.None;
                        string text50;
                        if (data.Properties.TryGetValue("item", out text50))
                        {
                            item4 = (DropItem)Enum.Parse(typeof(DropItem), text50, true);
                        }
                        return new Crow(name21, bounds22, item4);
                    }
                // TileObject requires "tileset" and "tile" and reads nothing else.
                case 24619415:
                    {
                        string name22 = data.Properties["id"];
                        Rectangle bounds23 = data.Bounds;
                        string tileset6 = data.Properties["tileset"];
                        int tile6 = int.Parse(data.Properties["tile"], CultureInfo.InvariantCulture);
                        return new TileObject(name22, bounds23, tileset6, tile6);
                    }
                // ScreenWarp requires "targetMarker".
                case 25922360:
                    {
                        string name23 = data.Properties["id"];
                        Rectangle bounds24 = data.Bounds;
                        string targetMarker = data.Properties["targetMarker"];
                        return new ScreenWarp(name23, bounds24, targetMarker);
                    }
                case 27037247:
                    {
                        string name24 = data.Properties["id"];
                        Rectangle bounds25 = data.Bounds;
                        return new BossRockMan(name24, bounds25);
                    }
                // NPC requires "tileset". "script" and "text" default to the empty string,
                // watchPlayer and talkOverCounter default to false, and facing defaults to Down.
                // Facing is parsed from its own "facing" key, never from the rotation.
                case 28280226:
                    {
                        string name25 = data.Properties["id"];
                        Rectangle bounds26 = data.Bounds;
                        string tileset7 = data.Properties["tileset"];
                        string script = "";
                        string text51;
                        if (data.Properties.TryGetValue("script", out text51))
                        {
                            script = text51;
                        }
                        string text52 = "";
                        string text53;
                        if (data.Properties.TryGetValue("text", out text53))
                        {
                            text52 = text53;
                        }
                        bool watchPlayer = false;
                        string text54;
                        if (data.Properties.TryGetValue("watchPlayer", out text54))
                        {
                            watchPlayer = bool.Parse(text54);
                        }
                        Direction facing = Direction.Down;
                        string text55;
                        if (data.Properties.TryGetValue("facing", out text55))
                        {
                            facing = (Direction)Enum.Parse(typeof(Direction), text55, true);
                        }
                        bool talkOverCounter = false;
                        string text56;
                        if (data.Properties.TryGetValue("talkOverCounter", out text56))
                        {
                            talkOverCounter = bool.Parse(text56);
                        }
                        return new NPC(name25, bounds26, tileset7, script, text52, watchPlayer, facing, talkOverCounter);
                    }
                // EntityRemovedTrigger requires both "target" and "triggerSent".
                case 28967803:
                    {
                        string name26 = data.Properties["id"];
                        Rectangle bounds27 = data.Bounds;
                        string target = data.Properties["target"];
                        string triggerSent = data.Properties["triggerSent"];
                        return new EntityRemovedTrigger(name26, bounds27, target, triggerSent);
                    }
                // Chest requires "item". Unlike the enemies, it has no None fallback. quantity
                // defaults to 1 and genericItem defaults to the empty string.
                case 33237266:
                    {
                        string name27 = data.Properties["id"];
                        Rectangle bounds28 = data.Bounds;
                        // The indexer throws KeyNotFoundException when "item" is missing, so every
                        // chest record has to name its contents.
                        DropItem item5 = (DropItem)Enum.Parse(typeof(DropItem), data.Properties["item"], true);
                        int quantity = 1;
                        string text57;
                        if (data.Properties.TryGetValue("quantity", out text57))
                        {
                            quantity = int.Parse(text57, CultureInfo.InvariantCulture);
                        }
                        string itemGeneric = "";
                        string text58;
                        if (data.Properties.TryGetValue("genericItem", out text58))
                        {
                            itemGeneric = text58;
                        }
                        return new Chest(name27, bounds28, item5, quantity, itemGeneric);
                    }
                // BreakableTile requires "tileset" and "tile". Its trigger names default to the
                // empty string, and isDoor defaults to false.
                case 33363055:
                    {
                        string name28 = data.Properties["id"];
                        Rectangle bounds29 = data.Bounds;
                        string tileset8 = data.Properties["tileset"];
                        int tile7 = int.Parse(data.Properties["tile"], CultureInfo.InvariantCulture);
                        string triggerSent2 = "";
                        string text59;
                        if (data.Properties.TryGetValue("triggerSent", out text59))
                        {
                            triggerSent2 = text59;
                        }
                        string triggerRemove = "";
                        string text60;
                        if (data.Properties.TryGetValue("triggerRemove", out text60))
                        {
                            triggerRemove = text60;
                        }
                        bool isDoor = false;
                        string text61;
                        if (data.Properties.TryGetValue("isDoor", out text61))
                        {
                            isDoor = bool.Parse(text61);
                        }
                        return new BreakableTile(name28, bounds29, tileset8, tile7, triggerSent2, triggerRemove, isDoor);
                    }
                // SmallJelly reads an optional drop item, which defaults to DropItem.None.
                case 34739209:
                    {
                        string name29 = data.Properties["id"];
                        Rectangle bounds30 = data.Bounds;
                        DropItem item6 = DropItem.None;
                        string text62;
                        if (data.Properties.TryGetValue("item", out text62))
                        {
                            item6 = (DropItem)Enum.Parse(typeof(DropItem), text62, true);
                        }
                        return new SmallJelly(name29, bounds30, item6);
                    }
                // GhostBounds carries only the id and bounds. Ghost records refer to it by the
                // string in their "ghostBounds" property.
                case 37344072:
                    {
                        string name30 = data.Properties["id"];
                        Rectangle bounds31 = data.Bounds;
                        return new GhostBounds(name30, bounds31);
                    }
                // SoundEffect requires "sound" and "triggerPlay". oneTime defaults to false.
                case 39614398:
                    {
                        string name31 = data.Properties["id"];
                        Rectangle bounds32 = data.Bounds;
                        string sound = data.Properties["sound"];
                        string triggerPlay = data.Properties["triggerPlay"];
                        bool oneTime6 = false;
                        string text63;
                        if (data.Properties.TryGetValue("oneTime", out text63))
                        {
                            oneTime6 = bool.Parse(text63);
                        }
                        return new SoundEffect(name31, bounds32, sound, triggerPlay, oneTime6);
                    }
                // DeadlyHole. respawnMarker is optional and defaults to the empty string.
                case 40155360:
                    {
                        string name32 = data.Properties["id"];
                        Rectangle bounds33 = data.Bounds;
                        string respawnMarker = "";
                        string text64;
                        if (data.Properties.TryGetValue("respawnMarker", out text64))
                        {
                            respawnMarker = text64;
                        }
                        return new DeadlyHole(name32, bounds33, respawnMarker);
                    }
                // FireplaceFire takes the raw rotation directly, with no Direction derived from
                // it.
                case 41971570:
                    {
                        string name33 = data.Properties["id"];
                        Rectangle bounds34 = data.Bounds;
                        float rotation3 = data.Rotation;
                        return new FireplaceFire(name33, bounds34, rotation3);
                    }
                // Portal requires "targetMap" and "targetMarker". portalType defaults to Normal
                // and is parsed ignoring case.
                case 45362160:
                    {
                        string name34 = data.Properties["id"];
                        Rectangle bounds35 = data.Bounds;
                        string targetMap2 = data.Properties["targetMap"];
                        string targetMarker2 = data.Properties["targetMarker"];
                        PortalType portalType = PortalType.Normal;
                        string text65;
                        if (data.Properties.TryGetValue("portalType", out text65))
                        {
                            portalType = (PortalType)Enum.Parse(typeof(PortalType), text65, true);
                        }
                        return new Portal(name34, bounds35, targetMap2, targetMarker2, portalType);
                    }
                // BossSwampMonster takes only the id and bounds.
                case 46198992:
                    {
                        string name35 = data.Properties["id"];
                        Rectangle bounds36 = data.Bounds;
                        return new BossSwampMonster(name35, bounds36);
                    }
                // DisableCollisions requires "trigger".
                case 46526561:
                    {
                        string name36 = data.Properties["id"];
                        Rectangle bounds37 = data.Bounds;
                        string trigger5 = data.Properties["trigger"];
                        return new DisableCollisions(name36, bounds37, trigger5);
                    }
                // SwordDummy uses the same keys and defaults as ArrowTarget: oneTime false,
                // storeState true.
                case 47551292:
                    {
                        string name37 = data.Properties["id"];
                        Rectangle bounds38 = data.Bounds;
                        string hitTriggerSent2 = "";
                        string text66;
                        if (data.Properties.TryGetValue("hitTriggerSent", out text66))
                        {
                            hitTriggerSent2 = text66;
                        }
                        string triggerReset2 = "";
                        string text67;
                        if (data.Properties.TryGetValue("triggerReset", out text67))
                        {
                            triggerReset2 = text67;
                        }
                        bool oneTime7 = false;
                        string text68;
                        if (data.Properties.TryGetValue("oneTime", out text68))
                        {
                            oneTime7 = bool.Parse(text68);
                        }
                        bool storeState3 = true;
                        string text69;
                        if (data.Properties.TryGetValue("storeState", out text69))
                        {
                            storeState3 = bool.Parse(text69);
                        }
                        return new SwordDummy(name37, bounds38, hitTriggerSent2, triggerReset2, oneTime7, storeState3);
                    }
                // MusicControl requires "trigger" and "music".
                case 48070275:
                    {
                        string name38 = data.Properties["id"];
                        Rectangle bounds39 = data.Bounds;
                        string trigger6 = data.Properties["trigger"];
                        string music = data.Properties["music"];
                        return new MusicControl(name38, bounds39, trigger6, music);
                    }
                // StoreItem requires "item", "itemText" and an integer "price". The shop keeper
                // defaults to "shopkeep". The message texts default to the empty string. oneTime
                // and returnShopKeep default to false.
                case 48384995:
                    {
                        string name39 = data.Properties["id"];
                        Rectangle bounds40 = data.Bounds;
                        string itemDB = data.Properties["item"];
                        string itemName = data.Properties["itemText"];
                        // price is parsed as an int with no range check, so a negative value is
                        // passed through unchanged.
                        int price = int.Parse(data.Properties["price"], CultureInfo.InvariantCulture);
                        string itemNameShort = "";
                        string text70;
                        if (data.Properties.TryGetValue("itemTextShort", out text70))
                        {
                            itemNameShort = text70;
                        }
                        // Note that the property key "shopKeep" differs in case from the default
                        // value "shopkeep". Dictionary key matching follows whatever comparer the
                        // Properties dictionary was built with.
                        string shopKeeper = "shopkeep";
                        string text71;
                        if (data.Properties.TryGetValue("shopKeep", out text71))
                        {
                            shopKeeper = text71;
                        }
                        string soldText = "";
                        string text72;
                        if (data.Properties.TryGetValue("soldText", out text72))
                        {
                            soldText = text72;
                        }
                        string notEnoughMoneyText = "";
                        string text73;
                        if (data.Properties.TryGetValue("notEnoughMoneyText", out text73))
                        {
                            notEnoughMoneyText = text73;
                        }
                        string declinedText = "";
                        string text74;
                        if (data.Properties.TryGetValue("declinedText", out text74))
                        {
                            declinedText = text74;
                        }
                        bool oneTime8 = false;
                        string text75;
                        if (data.Properties.TryGetValue("oneTime", out text75))
                        {
                            oneTime8 = bool.Parse(text75);
                        }
                        bool returnsShopKeeper = false;
                        string text76;
                        if (data.Properties.TryGetValue("returnShopKeep", out text76))
                        {
                            returnsShopKeeper = bool.Parse(text76);
                        }
                        return new StoreItem(name39, bounds40, itemDB, itemName, price, itemNameShort, shopKeeper, soldText, notEnoughMoneyText, declinedText, oneTime8, returnsShopKeeper);
                    }
                // FloorHole. targetMap is optional and defaults to the empty string.
                case 49614865:
                    {
                        string name42 = data.Properties["id"];
                        Rectangle bounds43 = data.Bounds;
                        string targetMap3 = "";
                        string text90;
                        if (data.Properties.TryGetValue("targetMap", out text90))
                        {
                            targetMap3 = text90;
                        }
                        return new FloorHole(name42, bounds43, targetMap3);
                    }
                // ToggleCollisions. triggerOn and triggerOff default to the empty string, and
                // disableOnStart defaults to true.
                case 50450241:
                    {
                        string name43 = data.Properties["id"];
                        Rectangle bounds44 = data.Bounds;
                        string triggerOn = "";
                        string text91;
                        if (data.Properties.TryGetValue("triggerOn", out text91))
                        {
                            triggerOn = text91;
                        }
                        string triggerOff = "";
                        string text92;
                        if (data.Properties.TryGetValue("triggerOff", out text92))
                        {
                            triggerOff = text92;
                        }
                        bool disableOnStart = true;
                        string text93;
                        if (data.Properties.TryGetValue("disableOnStart", out text93))
                        {
                            disableOnStart = bool.Parse(text93);
                        }
                        return new ToggleCollisions(name43, bounds44, triggerOn, triggerOff, disableOnStart);
                    }
                // DustDevil reads an optional drop item, which defaults to DropItem.None.
                case 52041474:
                    {
                        string name44 = data.Properties["id"];
                        Rectangle bounds45 = data.Bounds;
                        DropItem item7 = DropItem.None;
                        string text94;
                        if (data.Properties.TryGetValue("item", out text94))
                        {
                            item7 = (DropItem)Enum.Parse(typeof(DropItem), text94, true);
                        }
                        return new DustDevil(name44, bounds45, item7);
                    }
                // OrderedTriggerSequencer requires trigger1, trigger2, successTriggerSent and
                // failureTriggerSent. trigger3 and trigger4 are optional and default to the empty
                // string, so the sequence has 2 to 4 steps. removeOnSuccess defaults to true.
                case 52496679:
                    {
                        string name45 = data.Properties["id"];
                        Rectangle bounds46 = data.Bounds;
                        string trigger7 = data.Properties["trigger1"];
                        string secondTrigger = data.Properties["trigger2"];
                        string thirdTrigger = "";
                        string text95;
                        if (data.Properties.TryGetValue("trigger3", out text95))
                        {
                            thirdTrigger = text95;
                        }
                        string fourthTrigger = "";
                        string text96;
                        if (data.Properties.TryGetValue("trigger4", out text96))
                        {
                            fourthTrigger = text96;
                        }
                        string text97 = data.Properties["successTriggerSent"];
                        string failureTrigger = data.Properties["failureTriggerSent"];
                        bool removesTriggersOnSuccess = true;
                        string text98;
                        if (data.Properties.TryGetValue("removeOnSuccess", out text98))
                        {
                            removesTriggersOnSuccess = bool.Parse(text98);
                        }
                        return new OrderedTriggerSequencer(name45, bounds46, trigger7, secondTrigger, thirdTrigger, fourthTrigger, text97, failureTrigger, removesTriggersOnSuccess);
                    }
                // SwampMonster takes only the id and bounds.
                case 53466785:
                    {
                        string name46 = data.Properties["id"];
                        Rectangle bounds47 = data.Bounds;
                        return new SwampMonster(name46, bounds47);
                    }
                // SmallKey takes only the id and bounds.
                case 53519411:
                    {
                        string name47 = data.Properties["id"];
                        Rectangle bounds48 = data.Bounds;
                        return new SmallKey(name47, bounds48);
                    }
                // ChestScripted takes no item properties, unlike Chest.
                case 53757435:
                    {
                        string name48 = data.Properties["id"];
                        Rectangle bounds49 = data.Bounds;
                        return new ChestScripted(name48, bounds49);
                    }
                // HuntersTrialLogic is built from the id alone; the record's bounds are never
                // read.
                case 21182772:
                    {
                        string name49 = data.Properties["id"];
                        return new HuntersTrialLogic(name49);
                    }
                // HiddenPathRoom takes only the id and bounds.
                case 57208692:
                    {
                        string name50 = data.Properties["id"];
                        Rectangle bounds51 = data.Bounds;
                        return new HiddenPathRoom(name50, bounds51);
                    }
                // Snake requires "tileset", and its drop item defaults to DropItem.None.
                case 57888243:
                    {
                        string name51 = data.Properties["id"];
                        Rectangle bounds52 = data.Bounds;
                        string tileset10 = data.Properties["tileset"];
                        DropItem item8 = DropItem.None;
                        string text99;
                        if (data.Properties.TryGetValue("item", out text99))
                        {
                            item8 = (DropItem)Enum.Parse(typeof(DropItem), text99, true);
                        }
                        return new Snake(name51, bounds52, tileset10, item8);
                    }
                // ForcedRoomEntrance requires "triggerSent". distance defaults to 16, oneTime
                // defaults to true, and removeTrigger defaults to the empty string.
                case 59057370:
                    {
                        string name52 = data.Properties["id"];
                        Rectangle bounds53 = data.Bounds;
                        Direction direction5 = Direction.Down;
                        if (data.Properties.ContainsKey("direction"))
                        {
                            // Same direction rule as the other rotated objects. With no
                            // "direction" property and a rotation of 0, the entrance faces Down.
                            direction5 = (Direction)Enum.Parse(typeof(Direction), data.Properties["direction"], true);
                        }
                        else if (data.Rotation == 0f)
                        {
                            direction5 = Direction.Down;
                        }
                        else if (Math.Abs(data.Rotation + 1.57079637f) <= 0.01f)
                        {
                            direction5 = Direction.Right;
                        }
                        else if (Math.Abs(data.Rotation - 1.57079637f) <= 0.01f)
                        {
                            direction5 = Direction.Left;
                        }
                        else
                        {
                            direction5 = Direction.Up;
                        }
                        string triggerSent3 = data.Properties["triggerSent"];
                        int distance = 16;
                        string text100;
                        if (data.Properties.TryGetValue("distance", out text100))
                        {
                            distance = int.Parse(text100, CultureInfo.InvariantCulture);
                        }
                        bool oneTime10 = true;
                        string text101;
                        if (data.Properties.TryGetValue("oneTime", out text101))
                        {
                            oneTime10 = bool.Parse(text101);
                        }
                        string removeTrigger = "";
                        string text102;
                        if (data.Properties.TryGetValue("removeTrigger", out text102))
                        {
                            removeTrigger = text102;
                        }
                        return new ForcedRoomEntrance(name52, bounds53, direction5, triggerSent3, distance, oneTime10, removeTrigger);
                    }
                // BossCrab takes only the id and bounds.
                case 59742231:
                    {
                        string name53 = data.Properties["id"];
                        Rectangle bounds54 = data.Bounds;
                        return new BossCrab(name53, bounds54);
                    }
                // Torch. The map key "lit" feeds litByDefault. lit and litForever default to
                // false, and both trigger names default to the empty string.
                case 59977260:
                    {
                        string name54 = data.Properties["id"];
                        Rectangle bounds55 = data.Bounds;
                        bool litByDefault = false;
                        string text103;
                        if (data.Properties.TryGetValue("lit", out text103))
                        {
                            litByDefault = bool.Parse(text103);
                        }
                        bool litForever = false;
                        string text104;
                        if (data.Properties.TryGetValue("litForever", out text104))
                        {
                            litForever = bool.Parse(text104);
                        }
                        string torchTrigger = "";
                        string text105;
                        if (data.Properties.TryGetValue("trigger", out text105))
                        {
                            torchTrigger = text105;
                        }
                        string extinguishTrigger = "";
                        string text106;
                        if (data.Properties.TryGetValue("triggerExtinguish", out text106))
                        {
                            extinguishTrigger = text106;
                        }
                        return new Torch(name54, bounds55, litByDefault, litForever, torchTrigger, extinguishTrigger);
                    }
                // CutableTile requires "tileset" and "tile". Its collision box defaults to x 0, y
                // 0, width 16, height 16. isSolid defaults to false and low defaults to true.
                case 63418217:
                    {
                        string name55 = data.Properties["id"];
                        Rectangle bounds56 = data.Bounds;
                        string tileset11 = data.Properties["tileset"];
                        int tile9 = int.Parse(data.Properties["tile"], CultureInfo.InvariantCulture);
                        bool isSolid2 = false;
                        string text107;
                        if (data.Properties.TryGetValue("isSolid", out text107))
                        {
                            isSolid2 = bool.Parse(text107);
                        }
                        int boundsX2 = 0;
                        string text108;
                        if (data.Properties.TryGetValue("boundsX", out text108))
                        {
                            boundsX2 = int.Parse(text108, CultureInfo.InvariantCulture);
                        }
                        int boundsY2 = 0;
                        string text109;
                        if (data.Properties.TryGetValue("boundsY", out text109))
                        {
                            boundsY2 = int.Parse(text109, CultureInfo.InvariantCulture);
                        }
                        int boundsWidth2 = 16;
                        string text110;
                        if (data.Properties.TryGetValue("boundsWidth", out text110))
                        {
                            boundsWidth2 = int.Parse(text110, CultureInfo.InvariantCulture);
                        }
                        int boundsHeight2 = 16;
                        string text111;
                        if (data.Properties.TryGetValue("boundsHeight", out text111))
                        {
                            boundsHeight2 = int.Parse(text111, CultureInfo.InvariantCulture);
                        }
                        bool low2 = true;
                        string text112;
                        if (data.Properties.TryGetValue("low", out text112))
                        {
                            low2 = bool.Parse(text112);
                        }
                        return new CutableTile(name55, bounds56, tileset11, tile9, isSolid2, boundsX2, boundsY2, boundsWidth2, boundsHeight2, low2);
                    }
                // Pot. Both items default to DropItem.None and both quantities default to 0.
                // Nothing here checks that an item and its quantity are set together.
                case 63856253:
                    {
                        string name56 = data.Properties["id"];
                        Rectangle bounds57 = data.Bounds;
                        DropItem firstItem = DropItem.None;
                        string text113;
                        if (data.Properties.TryGetValue("firstItem", out text113))
                        {
                            firstItem = (DropItem)Enum.Parse(typeof(DropItem), text113, true);
                        }
                        int firstItemQuantity = 0;
                        string text114;
                        if (data.Properties.TryGetValue("firstItemQuantity", out text114))
                        {
                            firstItemQuantity = int.Parse(text114, CultureInfo.InvariantCulture);
                        }
                        DropItem repeatItem = DropItem.None;
                        string text115;
                        if (data.Properties.TryGetValue("repeatItem", out text115))
                        {
                            repeatItem = (DropItem)Enum.Parse(typeof(DropItem), text115, true);
                        }
                        int repeatItemQuantity = 0;
                        string text116;
                        if (data.Properties.TryGetValue("repeatItemQuantity", out text116))
                        {
                            repeatItemQuantity = int.Parse(text116, CultureInfo.InvariantCulture);
                        }
                        return new Pot(name56, bounds57, firstItem, firstItemQuantity, repeatItem, repeatItemQuantity);
                    }
                // RegionTrigger. Every trigger name defaults to the empty string. oneTime defaults
                // to false, contain to true, padding to 0, and triggerMask to Masks.Player.
                case 65625465:
                    {
                        string name57 = data.Properties["id"];
                        Rectangle bounds58 = data.Bounds;
                        string removeTrigger2 = "";
                        string text117;
                        if (data.Properties.TryGetValue("triggerRemove", out text117))
                        {
                            removeTrigger2 = text117;
                        }
                        string enterTriggerSent = "";
                        string text118;
                        if (data.Properties.TryGetValue("enterTriggerSent", out text118))
                        {
                            enterTriggerSent = text118;
                        }
                        string exitTriggerSent = "";
                        string text119;
                        if (data.Properties.TryGetValue("exitTriggerSent", out text119))
                        {
                            exitTriggerSent = text119;
                        }
                        string stayTriggerSent = "";
                        string text120;
                        if (data.Properties.TryGetValue("stayTriggerSent", out text120))
                        {
                            stayTriggerSent = text120;
                        }
                        bool oneTime11 = false;
                        string text121;
                        if (data.Properties.TryGetValue("oneTime", out text121))
                        {
                            oneTime11 = bool.Parse(text121);
                        }
                        bool contain = true;
                        string text122;
                        if (data.Properties.TryGetValue("contain", out text122))
                        {
                            contain = bool.Parse(text122);
                        }
                        int padding = 0;
                        string text123;
                        if (data.Properties.TryGetValue("padding", out text123))
                        {
                            padding = int.Parse(text123, CultureInfo.InvariantCulture);
                        }
                        Masks triggerMask = Masks.Player;
                        string text124;
                        if (data.Properties.TryGetValue("triggerMask", out text124))
                        {
                            // Enum.Parse also accepts a comma-separated list of member names, such
                            // as "Player, Enemy", and combines them into one value. Names are
                            // matched ignoring case here.
                            triggerMask = (Masks)Enum.Parse(typeof(Masks), text124, true);
                        }
                        return new RegionTrigger(name57, bounds58, removeTrigger2, enterTriggerSent, exitTriggerSent, stayTriggerSent, oneTime11, contain, padding, triggerMask);
                    }
                // QuestItemPickup requires "itemName", "targetMap" and "targetMarker".
                case 65949259:
                    {
                        string name58 = data.Properties["id"];
                        Rectangle bounds59 = data.Bounds;
                        string itemName3 = data.Properties["itemName"];
                        string targetMap4 = data.Properties["targetMap"];
                        string targetMarker3 = data.Properties["targetMarker"];
                        return new QuestItemPickup(name58, bounds59, itemName3, targetMap4, targetMarker3);
                    }
                // Bat reads an optional drop item, which defaults to DropItem.None.
                case 68174239:
                    {
                        string name59 = data.Properties["id"];
                        Rectangle bounds60 = data.Bounds;
                        DropItem item9 = DropItem.None;
                        string text125;
                        if (data.Properties.TryGetValue("item", out text125))
                        {
                            item9 = (DropItem)Enum.Parse(typeof(DropItem), text125, true);
                        }
                        return new Bat(name59, bounds60, item9);
                    }
                case 77041364:
                    // HunterSwordChallengeLogic is built from the id alone; the record's bounds
                    // are never read.
                    return new HunterSwordChallengeLogic(data.Properties["id"]);
                // TriggeredDoor requires "tileset" and "tile". startOpen and extendUp default to
                // false. The map key "rememberState" feeds the seventh argument and defaults to
                // true.
                case 78073128:
                    {
                        string name60 = data.Properties["id"];
                        Rectangle bounds61 = data.Bounds;
                        string tileset12 = data.Properties["tileset"];
                        int tile10 = int.Parse(data.Properties["tile"], CultureInfo.InvariantCulture);
                        bool startOpen = false;
                        string text126;
                        if (data.Properties.TryGetValue("startOpen", out text126))
                        {
                            startOpen = bool.Parse(text126);
                        }
                        bool extendUp = false;
                        string text127;
                        if (data.Properties.TryGetValue("extendUp", out text127))
                        {
                            extendUp = bool.Parse(text127);
                        }
                        bool state2 = true;
                        string text128;
                        if (data.Properties.TryGetValue("rememberState", out text128))
                        {
                            state2 = bool.Parse(text128);
                        }
                        string trigger8 = "";
                        string text129;
                        if (data.Properties.TryGetValue("triggerOpen", out text129))
                        {
                            trigger8 = text129;
                        }
                        string trigger9 = "";
                        string text130;
                        if (data.Properties.TryGetValue("triggerClose", out text130))
                        {
                            trigger9 = text130;
                        }
                        return new TriggeredDoor(name60, bounds61, tileset12, tile10, startOpen, extendUp, state2, trigger8, trigger9);
                    }
                // Pedestal takes its arguments in a different order from the other constructors:
                // id, then the "item" property, then bounds. "item" is a required plain string
                // here, not a DropItem.
                case 79547719:
                    {
                        string item10 = data.Properties["id"];
                        string item11 = data.Properties["item"];
                        Rectangle bounds62 = data.Bounds;
                        return new Pedestal(item10, item11, bounds62);
                    }
                // Flame takes the raw rotation directly.
                case 81538291:
                    {
                        string name61 = data.Properties["id"];
                        Rectangle bounds63 = data.Bounds;
                        float rotation4 = data.Rotation;
                        return new Flame(name61, bounds63, rotation4);
                    }
                // MusicRegion requires "musicOnEnter". musicOnExit defaults to the empty string.
                case 83746593:
                    {
                        string name62 = data.Properties["id"];
                        Rectangle bounds64 = data.Bounds;
                        string musicOnEnter = data.Properties["musicOnEnter"];
                        string musicOnExit = "";
                        string text131;
                        if (data.Properties.TryGetValue("musicOnExit", out text131))
                        {
                            musicOnExit = text131;
                        }
                        return new MusicRegion(name62, bounds64, musicOnEnter, musicOnExit);
                    }
                // RockShooter reads an optional drop item, which defaults to DropItem.None.
                case 86725475:
                    {
                        string name63 = data.Properties["id"];
                        Rectangle bounds65 = data.Bounds;
                        DropItem item12 = DropItem.None;
                        string text132;
                        if (data.Properties.TryGetValue("item", out text132))
                        {
                            item12 = (DropItem)Enum.Parse(typeof(DropItem), text132, true);
                        }
                        return new RockShooter(name63, bounds65, item12);
                    }
                // TriggerChainer requires "trigger" and "triggerSent". oneTime defaults to false.
                case 86976893:
                    {
                        string name64 = data.Properties["id"];
                        Rectangle bounds66 = data.Bounds;
                        bool oneTime12 = false;
                        string text133;
                        if (data.Properties.TryGetValue("oneTime", out text133))
                        {
                            oneTime12 = bool.Parse(text133);
                        }
                        string triggerActivate = data.Properties["trigger"];
                        string text134 = data.Properties["triggerSent"];
                        return new TriggerChainer(name64, bounds66, oneTime12, triggerActivate, text134);
                    }
                // RoomReset. triggerRemove is optional and defaults to the empty string.
                case 89755033:
                    {
                        string name65 = data.Properties["id"];
                        Rectangle bounds67 = data.Bounds;
                        string triggerRemove2 = "";
                        string text135;
                        if (data.Properties.TryGetValue("triggerRemove", out text135))
                        {
                            triggerRemove2 = text135;
                        }
                        return new RoomReset(name65, bounds67, triggerRemove2);
                    }
                // MapRegion takes only the id and bounds.
                case 90726288:
                    {
                        string item13 = data.Properties["id"];
                        Rectangle bounds68 = data.Bounds;
                        return new MapRegion(item13, bounds68);
                    }
                // TimeTrigger requires an integer "interval" and "intervalTriggerSent".
                // initialTime defaults to -1 when absent, and triggerRemove defaults to the empty
                // string.
                case 91979143:
                    {
                        string name66 = data.Properties["id"];
                        Rectangle bounds69 = data.Bounds;
                        int interval = int.Parse(data.Properties["interval"], CultureInfo.InvariantCulture);
                        string intervalTriggerSent = data.Properties["intervalTriggerSent"];
                        // -1 is passed when the key is absent, so it marks the unset case. A map
                        // that stores -1 explicitly gives the same result.
                        int initialTime = -1;
                        string text136;
                        if (data.Properties.TryGetValue("initialTime", out text136))
                        {
                            initialTime = int.Parse(text136, CultureInfo.InvariantCulture);
                        }
                        string triggerRemove3 = "";
                        string text137;
                        if (data.Properties.TryGetValue("triggerRemove", out text137))
                        {
                            triggerRemove3 = text137;
                        }
                        return new TimeTrigger(name66, bounds69, interval, intervalTriggerSent, initialTime, triggerRemove3);
                    }
                // TriggerBoolean requires trigger1, trigger2 and triggerSent. The undo triggers
                // and triggerReset default to the empty string.
                case 92948841:
                    {
                        string name67 = data.Properties["id"];
                        Rectangle bounds70 = data.Bounds;
                        string trigger10 = data.Properties["trigger1"];
                        string undoTrigger = "";
                        string text138;
                        if (data.Properties.TryGetValue("undoTrigger1", out text138))
                        {
                            undoTrigger = text138;
                        }
                        string trigger11 = data.Properties["trigger2"];
                        string undoTrigger2 = "";
                        string text139;
                        if (data.Properties.TryGetValue("undoTrigger2", out text139))
                        {
                            undoTrigger2 = text139;
                        }
                        string text140 = data.Properties["triggerSent"];
                        string undoTriggerSent = "";
                        string text141;
                        if (data.Properties.TryGetValue("undoTriggerSent", out text141))
                        {
                            undoTriggerSent = text141;
                        }
                        string triggerReset3 = "";
                        string text142;
                        if (data.Properties.TryGetValue("triggerReset", out text142))
                        {
                            triggerReset3 = text142;
                        }
                        return new TriggerBoolean(name67, bounds70, trigger10, undoTrigger, trigger11, undoTrigger2, text140, undoTriggerSent, triggerReset3);
                    }
                // LockedDoor requires "tileset" and "tile". The direction comes from "direction"
                // or from the rotation. extendUp defaults to false, and unlockedTriggerSent
                // defaults to the empty string.
                case 94411460:
                    {
                        string name68 = data.Properties["id"];
                        Rectangle bounds71 = data.Bounds;
                        string tileset13 = data.Properties["tileset"];
                        int tile11 = int.Parse(data.Properties["tile"], CultureInfo.InvariantCulture);
                        Direction direction6 = Direction.Down;
                        if (data.Properties.ContainsKey("direction"))
                        {
                            // Same direction rule as the other rotated objects. This branch
                            // derives only the Direction; the raw rotation is not passed on.
                            direction6 = (Direction)Enum.Parse(typeof(Direction), data.Properties["direction"], true);
                        }
                        else if (data.Rotation == 0f)
                        {
                            direction6 = Direction.Down;
                        }
                        else if (Math.Abs(data.Rotation + 1.57079637f) <= 0.01f)
                        {
                            direction6 = Direction.Right;
                        }
                        else if (Math.Abs(data.Rotation - 1.57079637f) <= 0.01f)
                        {
                            direction6 = Direction.Left;
                        }
                        else
                        {
                            direction6 = Direction.Up;
                        }
                        bool extendUp2 = false;
                        string text143;
                        if (data.Properties.TryGetValue("extendUp", out text143))
                        {
                            extendUp2 = bool.Parse(text143);
                        }
                        string unlockedTriggerSent = "";
                        string text144;
                        if (data.Properties.TryGetValue("unlockedTriggerSent", out text144))
                        {
                            unlockedTriggerSent = text144;
                        }
                        return new LockedDoor(name68, bounds71, tileset13, tile11, direction6, extendUp2, unlockedTriggerSent);
                    }
                // MovableBlock requires "tileset" and "tile". storePosition defaults to false.
                case 94439675:
                    {
                        string name69 = data.Properties["id"];
                        Rectangle bounds72 = data.Bounds;
                        string tileset14 = data.Properties["tileset"];
                        int tile12 = int.Parse(data.Properties["tile"], CultureInfo.InvariantCulture);
                        bool storePosition = false;
                        string text145;
                        if (data.Properties.TryGetValue("storePosition", out text145))
                        {
                            storePosition = bool.Parse(text145);
                        }
                        return new MovableBlock(name69, bounds72, tileset14, tile12, storePosition);
                    }
                // StaticObject requires its whole collision box and "low", unlike CutableTile,
                // which defaults them. Only drawOrder is optional, defaulting to 0.
                case 95162652:
                    {
                        string name70 = data.Properties["id"];
                        Rectangle bounds73 = data.Bounds;
                        string tileset15 = data.Properties["tileset"];
                        int tile13 = int.Parse(data.Properties["tile"], CultureInfo.InvariantCulture);
                        int boundsX3 = int.Parse(data.Properties["boundsX"], CultureInfo.InvariantCulture);
                        int boundsY3 = int.Parse(data.Properties["boundsY"], CultureInfo.InvariantCulture);
                        int boundsWidth3 = int.Parse(data.Properties["boundsWidth"], CultureInfo.InvariantCulture);
                        int boundsHeight3 = int.Parse(data.Properties["boundsHeight"], CultureInfo.InvariantCulture);
                        bool low3 = bool.Parse(data.Properties["low"]);
                        int drawOrder = 0;
                        string text146;
                        if (data.Properties.TryGetValue("drawOrder", out text146))
                        {
                            drawOrder = int.Parse(text146, CultureInfo.InvariantCulture);
                        }
                        return new StaticObject(name70, bounds73, tileset15, tile13, boundsX3, boundsY3, boundsWidth3, boundsHeight3, low3, drawOrder);
                    }
                // TripWire requires "layer" and "trigger".
                case 95488968:
                    {
                        string name71 = data.Properties["id"];
                        Rectangle bounds74 = data.Bounds;
                        string layer = data.Properties["layer"];
                        string trigger12 = data.Properties["trigger"];
                        return new TripWire(name71, bounds74, layer, trigger12);
                    }
                // SimpleDoor requires "tileset" and "tile". extendUp defaults to false, and both
                // locked flags default to true.
                case 8687134:
                    {
                        string name73 = data.Properties["id"];
                        Rectangle bounds76 = data.Bounds;
                        string tileset16 = data.Properties["tileset"];
                        int tile14 = int.Parse(data.Properties["tile"], CultureInfo.InvariantCulture);
                        bool extendUp3 = false;
                        string text152;
                        if (data.Properties.TryGetValue("extendUp", out text152))
                        {
                            extendUp3 = bool.Parse(text152);
                        }
                        bool lockedDuringStorm = true;
                        string text153;
                        if (data.Properties.TryGetValue("lockedDuringStorm", out text153))
                        {
                            lockedDuringStorm = bool.Parse(text153);
                        }
                        bool lockedDuringLighthouse = true;
                        string text154;
                        if (data.Properties.TryGetValue("lockedDuringLighthouse", out text154))
                        {
                            lockedDuringLighthouse = bool.Parse(text154);
                        }
                        return new SimpleDoor(name73, bounds76, tileset16, tile14, extendUp3, lockedDuringStorm, lockedDuringLighthouse);
                    }
                // Spikes. Trigger names default to the empty string, and startHidden and
                // storeState default to true. triggerHide2 is read last but is still passed as the
                // final argument.
                case 14230532:
                    {
                        string name74 = data.Properties["id"];
                        Rectangle bounds77 = data.Bounds;
                        string triggerShow = "";
                        string text155;
                        if (data.Properties.TryGetValue("triggerShow", out text155))
                        {
                            triggerShow = text155;
                        }
                        string triggerHide = "";
                        string text156;
                        if (data.Properties.TryGetValue("triggerHide", out text156))
                        {
                            triggerHide = text156;
                        }
                        bool startHidden = true;
                        string text157;
                        if (data.Properties.TryGetValue("startHidden", out text157))
                        {
                            startHidden = bool.Parse(text157);
                        }
                        bool storeState4 = true;
                        string text158;
                        if (data.Properties.TryGetValue("storeState", out text158))
                        {
                            storeState4 = bool.Parse(text158);
                        }
                        string triggerHide2 = "";
                        string text159;
                        if (data.Properties.TryGetValue("triggerHide2", out text159))
                        {
                            triggerHide2 = text159;
                        }
                        return new Spikes(name74, bounds77, triggerShow, triggerHide, startHidden, storeState4, triggerHide2);
                    }
                // Pillar takes only the id and bounds.
                case 45582589:
                    {
                        string name75 = data.Properties["id"];
                        Rectangle bounds78 = data.Bounds;
                        return new Pillar(name75, bounds78);
                    }
                // Sign requires "text".
                case 96143445:
                    {
                        string name76 = data.Properties["id"];
                        Rectangle bounds79 = data.Bounds;
                        string text160 = data.Properties["text"];
                        return new Sign(name76, bounds79, text160);
                    }
                // MovingPathRoom takes only the id and bounds.
                case 31025957:
                    {
                        string name77 = data.Properties["id"];
                        Rectangle bounds80 = data.Bounds;
                        return new MovingPathRoom(name77, bounds80);
                    }
                // TriggerCycler requires "trigger", "triggerSent1" and "triggerSent2".
                // triggerSent3 through triggerSent10 default to the empty string, so a cycle has 2
                // to 10 entries. The keys are read separately and are never checked for gaps.
                case 11202721:
                    {
                        string name78 = data.Properties["id"];
                        Rectangle bounds81 = data.Bounds;
                        string trigger13 = data.Properties["trigger"];
                        string triggerSent4 = data.Properties["triggerSent1"];
                        string triggerSent5 = data.Properties["triggerSent2"];
                        string triggerSent6 = "";
                        string text161;
                        if (data.Properties.TryGetValue("triggerSent3", out text161))
                        {
                            triggerSent6 = text161;
                        }
                        string triggerSent7 = "";
                        string text162;
                        if (data.Properties.TryGetValue("triggerSent4", out text162))
                        {
                            triggerSent7 = text162;
                        }
                        string triggerSent8 = "";
                        string text163;
                        if (data.Properties.TryGetValue("triggerSent5", out text163))
                        {
                            triggerSent8 = text163;
                        }
                        string triggerSent9 = "";
                        string text164;
                        if (data.Properties.TryGetValue("triggerSent6", out text164))
                        {
                            triggerSent9 = text164;
                        }
                        string triggerSent10 = "";
                        string text165;
                        if (data.Properties.TryGetValue("triggerSent7", out text165))
                        {
                            triggerSent10 = text165;
                        }
                        string triggerSent11 = "";
                        string text166;
                        if (data.Properties.TryGetValue("triggerSent8", out text166))
                        {
                            triggerSent11 = text166;
                        }
                        string triggerSent12 = "";
                        string text167;
                        if (data.Properties.TryGetValue("triggerSent9", out text167))
                        {
                            triggerSent12 = text167;
                        }
                        string triggerSent13 = "";
                        string text168;
                        if (data.Properties.TryGetValue("triggerSent10", out text168))
                        {
                            triggerSent13 = text168;
                        }
                        return new TriggerCycler(name78, bounds81, trigger13, triggerSent4, triggerSent5, triggerSent6, triggerSent7, triggerSent8, triggerSent9, triggerSent10, triggerSent11, triggerSent12, triggerSent13);
                    }
                // BossBird takes only the id and bounds.
                case 13684206:
                    {
                        string name79 = data.Properties["id"];
                        Rectangle bounds82 = data.Bounds;
                        return new BossBird(name79, bounds82);
                    }
                default:
                    // Unknown type numbers are logged and give null instead of throwing, so one
                    // bad record does not stop the rest of the map from loading. The Type is boxed
                    // into the format arguments.
                    ShipwreckGame.Instance.Logger.Error("!!! INVALID OBJECT ID: {0}", new object[] { data.Type });
                    return null;
                // TileToggle requires "layer". Trigger and marker names default to the empty
                // string, and defaultState defaults to true.
                case 11090248:
                    {
                        string name72 = data.Properties["id"];
                        Rectangle bounds75 = data.Bounds;
                        string layer2 = data.Properties["layer"];
                        string triggerOn2 = "";
                        string text147;
                        if (data.Properties.TryGetValue("triggerOn", out text147))
                        {
                            triggerOn2 = text147;
                        }
                        string triggerOff2 = "";
                        string text148;
                        if (data.Properties.TryGetValue("triggerOff", out text148))
                        {
                            triggerOff2 = text148;
                        }
                        string markerOn = "";
                        string text149;
                        if (data.Properties.TryGetValue("markerOn", out text149))
                        {
                            markerOn = text149;
                        }
                        string markerOff = "";
                        string text150;
                        if (data.Properties.TryGetValue("markerOff", out text150))
                        {
                            markerOff = text150;
                        }
                        bool defaultState = true;
                        string text151;
                        if (data.Properties.TryGetValue("defaultState", out text151))
                        {
                            defaultState = bool.Parse(text151);
                        }
                        return new TileToggle(name72, bounds75, layer2, triggerOn2, triggerOff2, markerOn, markerOff, defaultState);
                    }
            }
        }
    }
}
