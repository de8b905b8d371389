/*
 * Plays Level 0 to check how its two entities, the ordinary one and the Smiler, sense, chase, hurt
 * and die, and how the player fares against them. Each test enters the level and picks an entity
 * with The. It pins the entity with Place, moves the player by teleport and advances the engine in
 * fixed stretches of time. It then reads the entity's private state and health through Serialized,
 * by the names of their auto-property backing fields. AttackingMeHarmlessly builds the shared
 * start in which the entity is already attacking but does no damage.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.AI;
using Xunit;

namespace Game.Tests
{
    public class EntityTests : GameplayTest
    {
        /// <summary>
        /// Picks the Smiler when smiler is true and the one non-Smiler otherwise; Single throws if
        /// the level holds no entity of that kind or more than one.
        /// </summary>
        static Entity The(bool smiler) => Object.FindObjectsOfType<Entity>().Single(e => (e.entityName == EntityType.Smiler) == smiler);

        /// <summary>
        /// Reads the auto-property myState by its backing-field name and compares its text, so
        /// renaming the property or a state value breaks every assert on "Attacking", "Pursuiting"
        /// and the rest.
        /// </summary>
        static string State(Entity e) => Serialized.Get(e, "<myState>k__BackingField").ToString();

        /// <summary>
        /// The cast throws unless the backing field of hp holds a float.
        /// </summary>
        static float Hp(Entity e) => (float)Serialized.Get(e, "<hp>k__BackingField");

        // Puts the entity on the floor at a spot (its pivot, the body's middle, 1 up), facing a way, and holds its agent still there.
        static void Place(Entity e, Vector3 at, Vector3 facing)
        {
            e.transform.position = at + Vector3.up;
            e.transform.rotation = Quaternion.LookRotation(facing);
            // Only the agent's movement halts; the entity still changes state, as the tests below
            // rely on.
            e.GetComponent<NavMeshAgent>().isStopped = true;
        }

        // The ordinary entity, doing no damage, set before the player in a level, so it attacks.
        Entity AttackingMeHarmlessly()
        {
            EnterLevel();
            var entity = The(false);
            // With zero damage the player survives the attack, so later steps can watch the states
            // without the death seen in the first test.
            Serialized.Set(entity, "damage", 0f);
            Me.TeleportTo(new Vector3(-20f, 0f, -20f), Quaternion.identity);
            // One step lets the teleport take effect before the entity is placed relative to it.
            Engine.Step();
            // 1.5 units in front of the player, on the z axis, and turned to face it (-z).
            Place(entity, new Vector3(-20f, 0f, -18.5f), -Vector3.forward);
            Engine.Run(0.5f);
            return entity;
        }

        [Fact]
        public void AnEntityThatHearsThePlayerPursuesAndHurtsItUntilThePlayerLoses()
        {
            EnterLevel();
            var entity = The(false);
            // The player stands at z -20 facing -z, away from the entity.
            Me.TeleportTo(new Vector3(-20f, 0f, -20f), Quaternion.Euler(0f, 180f, 0f));
            Engine.Step();
            // The entity is 1.5 units ahead at z -18.5 and faces +z, away from the player. It
            // reacts even though the player is behind it.
            Place(entity, new Vector3(-20f, 0f, -18.5f), Vector3.forward);
            Engine.Run(0.5f);
            Assert.Equal(EyeState.Pursuit, Me.GetComponent<Eye>().currentState);
            Assert.Equal("Attacking", State(entity));
            Assert.True(Me.hp < 100f);

            // With its damage left as it is, ten more seconds of attack bring the player's 100 hp
            // down to nothing.
            Engine.Run(10f);
            Assert.True(CommonVars.died);
            // The player object may be gone after death, so a null player counts as zero hp.
            Assert.Equal(0f, Me == null ? 0f : Me.hp);
            Assert.True(Shown(UIStuff.losePanel));
        }

        [Fact]
        public void AnEntitySeesOnlyWhatIsInFrontOfItAndNothingThroughAWall()
        {
            EnterLevel();
            var entity = The(false);
            Me.TeleportTo(new Vector3(-20f, 0f, -20f), Quaternion.identity);
            Engine.Step();
            // The player is 5 units behind the entity, which faces +z. From behind and at this
            // distance, one second brings no reaction.
            Place(entity, new Vector3(-20f, 0f, -15f), Vector3.forward);
            Engine.Run(1f);
            Assert.Equal("Patrolling", State(entity));

            // A 4 by 4 wall, 0.5 thick, centred at z -17.5, halfway between player (-20) and
            // entity (-15).
            var wall = new GameObject("Wall").AddComponent<BoxCollider>();
            wall.size = new Vector3(4f, 4f, 0.5f);
            wall.transform.position = new Vector3(-20f, 0f, -17.5f);
            // Now it faces the player, but the wall is in the way, so it keeps patrolling.
            Place(entity, new Vector3(-20f, 0f, -15f), -Vector3.forward);
            Engine.Run(1f);
            Assert.Equal("Patrolling", State(entity));

            Object.Destroy(wall.gameObject);
            // Destroy takes effect after the frame, so the 0.2 s covers both the removal and the
            // first sighting.
            Engine.Run(0.2f);
            Assert.Equal("Pursuiting", State(entity));
            Assert.Equal(EyeState.Pursuit, Me.GetComponent<Eye>().currentState);
        }

        [Fact]
        public void AnEntityThatLosesThePlayerCoolsDownThenPatrolsAgain()
        {
            var entity = AttackingMeHarmlessly();
            Assert.Equal("Attacking", State(entity));

            // Far out of sight, so the entity has lost the player.
            Me.TeleportTo(new Vector3(-80f, 0f, -80f), Quaternion.identity);
            Engine.Run(1.5f);
            // It keeps up the pursuit for toCooldownTime (3 s) after losing the player.
            Assert.Equal("Pursuiting", State(entity));
            // 1.5 s plus 2.5 s is 4 s since the player was lost, past the 3 s countdown.
            Engine.Run(2.5f);
            Assert.Equal("Cooldown", State(entity));
            Assert.Equal(EyeState.Cooldown, Me.GetComponent<Eye>().currentState);
            // Six seconds into the cooldown it has gone back to patrolling, and the player's eye
            // state is back to normal with it.
            Engine.Run(6f);
            Assert.Equal("Patrolling", State(entity));
            Assert.Equal(EyeState.Normal, Me.GetComponent<Eye>().currentState);
        }

        [Fact]
        public void KnifeHitsHarmAnEntityUntilItDiesAndDropsChips()
        {
            EnterLevel();
            var entity = The(false);
            // Zero damage keeps the player alive through the four swings and the waits between
            // them.
            Serialized.Set(entity, "damage", 0f);
            Me.TeleportTo(new Vector3(-20f, 0f, -20f), Quaternion.identity);
            // Shows the knife in the item panel and then uses it, which equips it for "key use".
            host.Run("press UIStuffSetter.ShowItemInfo Knife");
            host.Run("press UIStuffSetter.UseItem");
            Place(entity, new Vector3(-20f, 0f, -18.5f), -Vector3.forward);

            // One hit takes 30: it leaves 70, so the next hits leave 40, 10 and then below zero,
            // which is the death on the fourth.
            host.Run("key use");
            Assert.Equal(70f, Hp(entity));
            for (int i = 0; i < 3; i++)
            {
                // Each swing waits 2.1 s and pins the entity again, since after a hit it may have
                // turned or moved off the spot in front of the knife.
                Engine.Run(2.1f);
                Place(entity, new Vector3(-20f, 0f, -18.5f), -Vector3.forward);
                host.Run("key use");
            }
            Assert.Equal("Died", State(entity));
            Assert.True(entity.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("Die"));
            // It dies once: no second death sets the Die trigger again while it lies dead.
            Engine.Run(1f);
            Assert.False(entity.GetComponent<Animator>().GetBool("Die"));

            // After 6 s the entity object is destroyed (Unity's == null is true for it). The z <
            // -15 filter keeps the level's own chips out, so only the dropped pile is found.
            Engine.Run(6f);
            Assert.True(entity == null);
            var chips = Object.FindObjectsOfType<Item>().Single(i => i.itemName == Items.Chips && i.transform.position.z < -15f);
            // The dropped pile's charge falls in 20–99, and it rests on the floor.
            Assert.InRange(chips.charge, 20f, 99f);
            Assert.Equal(0f, chips.transform.position.y);
        }

        [Fact]
        public void APlayerSeenAgainDuringTheCountdownIsPursuedForAWholeCountdownOnceLostAgain()
        {
            var entity = AttackingMeHarmlessly();
            // The player is lost at the start of these 2 s, so the 3 s countdown is still running.
            Me.TeleportTo(new Vector3(-80f, 0f, -80f), Quaternion.identity);
            Engine.Run(2f);
            Assert.Equal("Pursuiting", State(entity));

            // Three units straight in front of the entity, brought down 1 to floor height because
            // Place keeps the entity's pivot 1 up.
            Me.TeleportTo(entity.transform.position + entity.transform.forward * 3f - Vector3.up, Quaternion.identity);
            // 0.3 s lets it see the player again before the player vanishes.
            Engine.Run(0.3f);
            Me.TeleportTo(new Vector3(-80f, 0f, -80f), Quaternion.identity);
            // 2.5 s after the second loss, though 4.8 s after the first, it still pursues: the
            // countdown started over. One more second, 3.5 s in all, ends it.
            Engine.Run(2.5f);
            Assert.Equal("Pursuiting", State(entity));
            Engine.Run(1f);
            Assert.Equal("Cooldown", State(entity));
        }

        [Fact]
        public void AnEntityHitFromBehindByAPlayerItHasNotSeenPursuesWithoutAnError()
        {
            EnterLevel();
            var entity = The(false);
            // At the start it has no player in view, which is the case the hit must handle.
            Assert.True(entity.inViewPlayer == null);
            Me.TeleportTo(new Vector3(-20f, 0f, -20f), Quaternion.identity);
            host.Run("press UIStuffSetter.ShowItemInfo Knife");
            host.Run("press UIStuffSetter.UseItem");
            // Two units ahead, facing +z, away from the player, so the knife strikes its back.
            Place(entity, new Vector3(-20f, 0f, -18f), Vector3.forward);
            var errors = new List<string>();
            // Only exceptions are collected; plain logs and warnings do not fail the test.
            Application.LogCallback log = (message, stack, type) => { if (type == LogType.Exception) errors.Add(message + stack); };
            Application.logMessageReceived += log;
            // The first change of its health is taken as its start value: the second hit is the one it answers.
            host.Run("key use");
            Engine.Run(2.1f);
            host.Run("key use");
            Engine.Run(1.5f);
            Application.logMessageReceived -= log;
            // Two 30-point hits: 100, then 70, then 40.
            Assert.Equal(40f, Hp(entity));
            Assert.Empty(errors);
        }

        [Fact]
        public void LookingFromOneEntityToAnotherShowsTheOthersName()
        {
            EnterLevel();
            // The Smiler is 10 units straight ahead of the player, who faces +z (identity). The
            // other entity is 10 units to the right at x -10.
            Place(The(true), new Vector3(-20f, 0f, -10f), Vector3.forward);
            Place(The(false), new Vector3(-10f, 0f, -20f), Vector3.right);
            Me.TeleportTo(new Vector3(-20f, 0f, -20f), Quaternion.identity);
            Engine.Run(0.2f);
            // The action text is the hostile-entity hint, a newline, then the name of the entity
            // looked at.
            Assert.Equal(LangStrings.hintHostileEntity + "\nSmiler", UIStuff.actionText.text);

            // Turning to +x brings the ordinary entity into view instead.
            Me.TeleportTo(new Vector3(-20f, 0f, -20f), Quaternion.LookRotation(Vector3.right));
            Engine.Run(0.2f);
            Assert.Equal(LangStrings.hintHostileEntity + "\nEntity", UIStuff.actionText.text);
        }

        [Fact]
        public void TheSmilerAttacksWhenTheFlashlightGoesOnInTheDarkAndStopsOutsideIt()
        {
            EnterLevel();
            var smiler = The(true);
            var dark = Find("Dark Area").transform.position;
            // The player stands in the Dark Area facing -z, with the Smiler put 4 units behind at
            // +z.
            Me.TeleportTo(dark, Quaternion.Euler(0f, 180f, 0f));
            Engine.Run(0.5f);
            Assert.Equal(EyeState.DarkArea, Me.GetComponent<Eye>().currentState);
            smiler.transform.position = dark + new Vector3(0f, 0f, 4f);

            // Equips the flashlight and switches it on inside the dark area.
            host.Run("press UIStuffSetter.ShowItemInfo Flashlight");
            host.Run("press UIStuffSetter.UseItem");
            host.Run("key use");
            // The smilerFace object, read by its field name, is active once the light is on, and
            // the eye state turns to pursuit.
            var face = (GameObject)Serialized.Get(smiler, "smilerFace");
            Assert.True(face.activeSelf);
            Assert.Equal(EyeState.Pursuit, Me.GetComponent<Eye>().currentState);
            Engine.Run(3f);
            // Three seconds bring it within 2.1 units, and it has done damage.
            Assert.True(Vector3.Distance(smiler.transform.position, Me.transform.position) < 2.1f);
            Assert.True(Me.hp < 100f);

            // Leaving the dark area hides the face and returns the eye to normal within half a
            // second.
            Me.TeleportTo(new Vector3(-20f, 0f, -20f), Quaternion.identity);
            Engine.Run(0.5f);
            Assert.False(face.activeSelf);
            Assert.Equal(EyeState.Normal, Me.GetComponent<Eye>().currentState);
        }

        [Fact]
        public void AnEnemyTriggerHurtsThePlayerWhoWalksIn()
        {
            EnterLevel();
            var trigger = Find("Enemy Trigger").transform.position;
            // The player starts 2 units in front of the trigger, facing +z toward it.
            Me.TeleportTo(trigger - new Vector3(0f, 0f, 2f), Quaternion.identity);
            Engine.Step();
            host.Run("key forward 60");
            // One walk into the trigger costs 10 of 100 hp, and the health text shows it as a
            // percentage.
            Assert.Equal(90f, Me.hp);
            Assert.Equal("90%", UIStuff.healthPercentage.text);
        }
    }
}
