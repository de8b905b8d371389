/*
 * Exercises the Level 0 backpack: picking up, using, dropping, the chips score cap, timed effects
 * and the flashlight battery. Each change of the bag is synced to the game server's account
 * 7341001. The tests read its stored inventory string through Server.Read. Pickups go through Face
 * and "key use", and the item panel through the UIStuffSetter buttons. The capacity bar shows that
 * an almond water takes a tenth of the backpack: 2 fill 0.3 and 3 fill 0.4.
 */
using System.Linq;
using GameServer;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class InventoryTests : GameplayTest
    {
        [Fact]
        public void PickingUpAlmondWaterFillsTheBackpackAndSyncsTheAccount()
        {
            EnterLevel();
            Assert.Equal(2, Bag.items.Get(Items.AlmondWater));
            // The other starting items take 0.1, so 2 almond waters give 0.3.
            Assert.Equal(0.3f, UIStuff.backpackCapacityBar.fillAmount, 3);

            Face("Almond Water");
            host.Run("key use");
            Engine.Run(2f);

            Assert.Equal(3, Bag.items.Get(Items.AlmondWater));
            Assert.Equal("3", UIStuff.almondWaterAmountText.text);
            Assert.Equal(0.4f, UIStuff.backpackCapacityBar.fillAmount, 3);
            Assert.Null(Find("Almond Water"));
            // Among the &-separated fields, the third follows the almond water count in these
            // tests: 3 here, 0 once both are used or dropped.
            Assert.Equal("80&1&3&0&1&100", Server.Read(s => s.ById("7341001").Inventory));
        }

        [Fact]
        public void APickUpTakesWhatFitsAndAFullBackpackTakesNothing()
        {
            EnterLevel();
            // A pile of 9 almond waters, more than the 7 that fit (0.3 + 0.7 = 1.0).
            Find("Almond Water").GetComponent<Item>().charge = 9;
            Face("Almond Water");
            host.Run("key use");
            Engine.Run(2f);
            Assert.Equal(2 + 7, Bag.items.Get(Items.AlmondWater));
            Assert.Equal(1f, UIStuff.backpackCapacityBar.fillAmount, 3);

            Face("Health Kit");
            host.Run("key use");
            // With the bar at 1.0 the health kit is refused with a notification, and it stays in
            // the level.
            Assert.Equal(LangStrings.inventoryCapacityAlert, Notification);
            Assert.Equal(1, Bag.items.Get(Items.HealthKit));
            Assert.NotNull(Find("Health Kit"));
        }

        [Fact]
        public void WhatDoesNotFitOfAPickUpIsLeftAsThatItemWhateverTheBackpackShows()
        {
            EnterLevel();
            // The item panel shows the flashlight, not almond water, during this pickup.
            host.Run("press UIStuffSetter.ShowItemInfo Flashlight");
            Find("Almond Water").GetComponent<Item>().charge = 9;
            Face("Almond Water");
            host.Run("key use");
            Engine.Run(2f);
            var left = Object.FindObjectsOfType<Item>().Where(i => Vector3.Distance(i.transform.position, Me.transform.position) < 2f).ToList();
            // The 2 of the 9 that did not fit are left beside the player, still almond water.
            Assert.Equal((Items.AlmondWater, 2f), (left.Single().itemName, left.Single().charge));
        }

        [Fact]
        public void ASyncThatGaveUpLeavesTheNextOneItsRetries()
        {
            EnterLevel();
            string server = System.Environment.GetEnvironmentVariable("GAME_SERVER_URL");
            // The sync now goes to an address where no game server answers.
            System.Environment.SetEnvironmentVariable("GAME_SERVER_URL", "http://127.0.0.1:9");
            Bag.RemoveItem(Items.AlmondWater, 1);
            // Eight seconds let the sync use up its tries and give the failure notice.
            Engine.Run(8f);
            Assert.Equal(LangStrings.errorFailedNetworkOperationAfterTenTries, Notification);

            // The second removal starts while the server is still unreachable. The address is
            // restored one step later, and this sync still gets its own retries and lands.
            Bag.RemoveItem(Items.AlmondWater, 1);
            Engine.Step();
            System.Environment.SetEnvironmentVariable("GAME_SERVER_URL", server);
            Engine.Run(2f);
            Assert.Equal("80&1&0&0&1&100", Server.Read(s => s.ById("7341001").Inventory));
        }

        [Fact]
        public void ChipsAddToTheScoreOnlyBelow2000()
        {
            EnterLevel();
            Me.score = 1999;
            // A pile spawned at x 30 is told apart by its x from the level's own chips.
            Object.FindObjectOfType<ObjectSpawner>().SpawnEntityChips(new Vector3(30f, 0f, 30f));
            Engine.Run(1.5f);
            var pile = (int)Object.FindObjectsOfType<Item>().Single(i => i.itemName == Items.Chips && i.transform.position.x == 30f).charge;
            Face(new Vector3(30f, 0f, 30f));
            host.Run("key use");
            Engine.Run(2f);
            // At 1999, below 2000, the whole pile is added even though the score goes past 2000.
            Assert.Equal(1999 + pile, Me.score);
            // N0 formats the score with group separators and no decimals.
            Assert.Equal((1999 + pile).ToString("N0"), UIStuff.totalChipsText.text);

            Face("Chips");
            host.Run("key use");
            // Now at or above 2000, the level's chips are refused and the score stays.
            Assert.Equal(LangStrings.errorTooManyChipsCollected, Notification);
            Assert.Equal(1999 + pile, Me.score);
        }

        [Fact]
        public void AlmondWaterAndTheHealthKitHealUpToFullAndAskFirstWhenHealthIsFull()
        {
            EnterLevel();
            Me.hp = 50f;
            host.Run("press UIStuffSetter.ShowItemInfo \"Almond Water\"");
            // The localized amount label is swapped for a fixed one so the text compares the same
            // in any language.
            Assert.Equal("Amount: 2", UIStuff.itemInfoAmount.text.Replace(LangStrings.amount, "Amount: "));
            host.Run("press UIStuffSetter.UseItem");
            // From 50 hp one almond water gives 20.
            Assert.Equal(70f, Me.hp);
            Assert.Equal(1, Bag.items.Get(Items.AlmondWater));

            host.Run("press UIStuffSetter.ShowItemInfo \"Health Kit\"");
            host.Run("press UIStuffSetter.UseItem");
            // The health kit takes 70 to full. A second use finds none left and shows the no-item
            // alert.
            Assert.Equal(100f, Me.hp);
            Assert.Equal(0, Bag.items.Get(Items.HealthKit));
            host.Run("press UIStuffSetter.UseItem");
            Assert.Equal(LangStrings.NoItemAlert, Notification);

            host.Run("press UIStuffSetter.ShowItemInfo \"Almond Water\"");
            host.Run("press UIStuffSetter.UseItem");
            // At full health the almond water asks first and is kept until "yes".
            Assert.True(Shown(UIStuff.yesNoPanel));
            Assert.Equal(1, Bag.items.Get(Items.AlmondWater));
            host.Run("yes");
            Assert.Equal(0, Bag.items.Get(Items.AlmondWater));
        }

        [Fact]
        public void DroppingPutsTheItemInFrontOfThePlayer()
        {
            EnterLevel();
            Me.TeleportTo(new Vector3(-20f, 0f, -20f), Quaternion.identity);
            Engine.Step();
            host.Run("press UIStuffSetter.ShowItemInfo \"Almond Water\"");
            // Asking to drop 3 of the 2 held is refused with the no-item alert.
            host.Run("set UIStuffSetter.dropAmount 3");
            Assert.Equal(LangStrings.NoItemAlert, Notification);
            host.Run("set UIStuffSetter.dropAmount 2");
            host.Run("press UIStuffSetter.DropItem");
            Engine.Run(2f);

            // z < -10 keeps the level's own almond water out; the dropped one lands 1 unit in
            // front of the player, who faces +z.
            var dropped = Object.FindObjectsOfType<Item>().Single(i => i.itemName == Items.AlmondWater && i.transform.position.z < -10f);
            Assert.Equal(2f, dropped.charge);
            Assert.Equal(new Vector3(-20f, 0f, -19f), dropped.transform.position, new VectorClose(0.05f));
            Assert.Equal(0, Bag.items.Get(Items.AlmondWater));
            Assert.Equal("80&1&0&0&1&100", Server.Read(s => s.ById("7341001").Inventory));
        }

        [Fact]
        public void RankLightensRunningAndGreasyMarshmallowsHalveItsCostForHalfAMinute()
        {
            EnterLevel();
            var legs = Me.GetComponent<ControllerKCC>();
            // Rank 4 (4,500 points) runs a little lighter than the prefab's 0.1: rank / 2500 less.
            float usual = legs.energyConsumptionSpeed;
            Assert.Equal(0.1f - 4f / 2500f, usual, 4);
            Face("Greasy Marshmallows");
            host.Run("key use");
            Engine.Run(2f);
            host.Run("press UIStuffSetter.ShowItemInfo \"Greasy Marshmallows\"");
            host.Run("press UIStuffSetter.UseItem");
            // The marshmallows halve the running cost and raise the energy regen to 0.4 for the
            // time they last.
            Assert.Equal(usual / 2f, legs.energyConsumptionSpeed, 4);
            Assert.Equal(0.4f, legs.energyRegenSpeed);
            Assert.Equal(EyeState.Drug, Me.GetComponent<Eye>().currentState);
            Assert.Equal(0, Bag.items.Get(Items.GreasyMarshmallows));

            // 31 s is just past the half minute; every value returns, the regen to 0.2.
            Engine.Run(31f);
            Assert.Equal(usual, legs.energyConsumptionSpeed, 4);
            Assert.Equal(0.2f, legs.energyRegenSpeed);
            Assert.Equal(EyeState.Normal, Me.GetComponent<Eye>().currentState);
        }

        [Fact]
        public void AKnifeHitOnAWallLeavesAnEffectThatFades()
        {
            EnterLevel();
            Me.TeleportTo(new Vector3(0f, 0f, -30f), Quaternion.identity);
            host.Run("press UIStuffSetter.ShowItemInfo Knife");
            host.Run("press UIStuffSetter.UseItem");
            var wall = new GameObject("Wall").AddComponent<BoxCollider>();
            wall.size = new Vector3(4f, 4f, 0.5f);
            // The wall's near face is at -28.5 - 0.25 = -28.75, where the effect appears, 1.25 in
            // front of the player at z -30.
            wall.transform.position = new Vector3(0f, 0f, -28.5f);
            host.Run("key use");
            var effect = Object.FindObjectsOfType<Item>().Single(i => i.itemName == Items.ParticleEffect);
            Assert.Equal(-28.75f, effect.transform.position.z, 2);

            Engine.Run(2f);
            // The effect is destroyed within 2 s.
            Assert.True(effect == null);
        }

        [Fact]
        public void TheFlashlightDrainsWhileItIsOn()
        {
            EnterLevel();
            Me.TeleportTo(new Vector3(-20f, 0f, -20f), Quaternion.identity);
            host.Run("press UIStuffSetter.ShowItemInfo Flashlight");
            host.Run("press UIStuffSetter.UseItem");
            host.Run("key use");
            Assert.True(Me.GetComponent<Inventory>().flashlightLight.activeInHierarchy);

            Engine.Run(10f);
            // Ten seconds on take the battery from 80, its level when never lit, to 75: half a
            // percent a second.
            Assert.Equal(75f, Bag.flashlightBattery, 0);
            Assert.Equal("75%", UIStuff.batteryPercentage.text);
        }

        [Fact]
        public void SwitchingFromTheFlashlightToTheSquirtGunPutsTheFlashlightAway()
        {
            EnterLevel();
            Me.TeleportTo(new Vector3(-20f, 0f, -20f), Quaternion.identity);
            host.Run("press UIStuffSetter.ShowItemInfo Flashlight");
            host.Run("press UIStuffSetter.UseItem");
            host.Run("key use");
            host.Run("key switchWeapons");
            var inventory = Me.GetComponent<Inventory>();
            Assert.Equal(Items.SquirtGun, inventory.equippedWeapon);
            // Switching weapons turns the light off, so the battery holds at 80 through the next
            // 10 s.
            Assert.False(inventory.flashlightLight.activeInHierarchy);

            Engine.Run(10f);
            Assert.Equal(80f, Bag.flashlightBattery, 0);
        }
    }
}
