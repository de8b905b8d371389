/*
 * Drives the usable things of the levels: doors, the exit, a no-clip point, the office terminal,
 * items placed at random, chips piles, the item spawner and Level 12's timed locks. Most tests
 * stand the player in front of a named object with Face, press "key use" and check the player, the
 * CommonVars flags and the UI. Level endings are seen as the next level's path and the win panel.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class ItemTests : GameplayTest
    {
        [Fact]
        public void DoorsTeleportRefuseWhenLockedAndTheExitLeadsToTheNextLevel()
        {
            EnterLevel();
            Face("Locked Door");
            host.Run("key use");
            Assert.Equal(LangStrings.notifThisDoorIsLocked, Notification);

            Face("Door");
            Assert.Equal("Door", UIStuff.actionText.text);
            host.Run("key use");
            Engine.Run(0.5f);
            // Half a second after use, the player stands exactly at the "Behind The Door" object.
            Assert.Equal(Find("Behind The Door").transform.position, Me.transform.position);

            Face("Exit Door");
            host.Run("key use");
            // The exit sets the next level, shows the win panel and sets died, which ends the run.
            Assert.Equal("Scenes/Levels/The Manila Room", CommonVars.nextLevel);
            Assert.True(Shown(UIStuff.winPanel));
            Assert.True(CommonVars.died);
        }

        [Fact]
        public void WalkingIntoANoClipPointEndsTheLevel()
        {
            EnterLevel("Level 2");
            var point = Find("No-Clip Point").transform.position;
            Me.TeleportTo(point - new Vector3(0f, 0f, 2f), Quaternion.identity);
            Engine.Step();
            // The player starts 2 units before the Level 2 point and walks in; the next level
            // becomes The Hub.
            host.Run("key forward 45");
            Assert.Equal("Scenes/Levels/The Hub", CommonVars.nextLevel);
            Assert.True(Shown(UIStuff.winPanel));
        }

        [Fact]
        public void TheOfficeTerminalTakesThePlayerOutOfTheirBodyUntilCancel()
        {
            EnterLevel();
            Face("Office Terminal");
            host.Run("key use");
            Assert.True(CommonVars.usingTerminal);
            // While the terminal is used, the player object is inactive, the terminal camera is on
            // and the cursor is shown. Escape reverses all three.
            Assert.False(Me.gameObject.activeSelf);
            Assert.True(Find("Terminal Camera").activeInHierarchy);
            Assert.True(Cursor.visible);

            host.Run("key Escape");
            Assert.False(CommonVars.usingTerminal);
            Assert.True(Me.gameObject.activeSelf);
            Assert.Null(Find("Terminal Camera"));
            Assert.False(Cursor.visible);
        }

        [Fact]
        public void CancelTurnsOffTheTerminalInUseWhicheverItemUpdatesFirst()
        {
            EnterLevel();
            // A copy of the terminal updates after the other items.
            var terminal = Object.Instantiate(Find("Office Terminal"));
            // With the original gone, the copy is the only terminal. Destroy takes effect after
            // the frame, before Face's step ends.
            Object.Destroy(Find("Office Terminal"));
            Face(terminal.transform.position);
            host.Run("key use");
            Assert.True(CommonVars.usingTerminal);

            host.Run("key Escape");
            Assert.False(CommonVars.usingTerminal);
            Assert.Null(Find("Terminal Camera"));
            // Cancel turns the terminal's collider back on, so it can be used again.
            Assert.True(terminal.GetComponent<BoxCollider>().enabled);
        }

        [Fact]
        public void AnItemWithARandomPlaceIsMovedOffItsPoint()
        {
            EnterLevel();
            var prefab = (Item)Serialized.Get(Me.GetComponent<Inventory>(), "almondWaterItemPrefab");
            // randomPos is set on the prefab itself, so this spawn and any later one from it are
            // moved.
            prefab.randomPos = true;
            var item = CommonVars.netRunner.Spawn(prefab);
            // The move is seen on the first child's local position.
            Assert.NotEqual(Vector3.zero, item.transform.GetChild(0).localPosition);
        }

        [Fact]
        public void ChipsShowOneVisualForEachChipAndItemsFallToTheFloor()
        {
            EnterLevel();
            var chips = Find("Chips").GetComponent<Item>();
            var visuals = (GameObject[])Serialized.Get(chips, "chipsVisual");
            // The level's pile of 5 chips turns on the first 5 visuals and no others.
            Assert.Equal(5, visuals.Count(v => v.activeSelf));
            Assert.True(visuals.Take(5).All(v => v.activeSelf));

            var water = Find("Almond Water").transform;
            water.position += Vector3.up;
            Engine.Run(1f);
            // Raised 1 unit, the almond water falls back to the floor within a second.
            Assert.Equal(0f, water.position.y, 1);
        }

        [Fact]
        public void TheSpawnerPlacesItemsOfItsListOnItsPointsWithRandomCharges()
        {
            EnterLevel();
            var spawner = Object.FindObjectOfType<ObjectSpawner>();
            var points = ((Transform[])Serialized.Get(spawner, "itemSpawnPoints")).Concat((Transform[])Serialized.Get(spawner, "itemWallSpawnPoints")).Select(p => p.position).ToList();
            // Only items still exactly on a spawn point are counted; the level has 11.
            var spawned = Object.FindObjectsOfType<Item>().Where(i => points.Contains(i.transform.position)).ToList();
            Assert.Equal(11, spawned.Count);
            Assert.All(spawned.Where(i => i.itemName == Items.Flashlight), i => Assert.InRange(i.charge, 20f, 69f));
            // Flashlights get 20–69 charge and chips 2–9.
            Assert.All(spawned.Where(i => i.itemName == Items.Chips), i => Assert.InRange(i.charge, 2f, 9f));
        }

        [Fact]
        public void Level12sDoorsUnlockAfterAMinute()
        {
            EnterLevel("Level 12");
            var door = Find("Locked Door").GetComponent<Item>();
            Assert.True(door.locked);
            // EnterLevel already ran 1 s, so 56 s in all have passed when the lock is checked.
            Engine.Run(55f);
            Assert.False(door.locked);
        }
    }
}
