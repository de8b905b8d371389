/*
 * Walks our player into level triggers and checks what they do. The dark area sets and then clears
 * both the eye state and the inventory's inDarkArea flag, a notification trigger posts its text,
 * and a skin changer swaps the material. Looking at an item or an entity fills the action hint and
 * sets the eye state. Each test enters a level with EnterLevel and acts on Me, the local player.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class LevelTriggerTests : GameplayTest
    {
        static EyeState Eye => Me.GetComponent<Eye>().currentState;

        static bool EyeShows(string state) => UIStuff.eyeAnimator.GetCurrentAnimatorStateInfo(0).IsName(state);

        // Walks the player forward from 2 units before a trigger into it.
        void WalkInto(string trigger)
        {
            // The single step lets the teleport settle before 45 steps of forward input carry the
            // player into the trigger.
            Me.TeleportTo(Find(trigger).transform.position - new Vector3(0f, 0f, 2f), Quaternion.identity);
            Engine.Step();
            host.Run("key forward 45");
        }

        [Fact]
        public void TheDarkAreaDarkensTheEyeAndTheNotificationTriggerSpeaks()
        {
            EnterLevel();
            WalkInto("Dark Area");
            Assert.Equal(EyeState.DarkArea, Eye);
            Assert.True(EyeShows("DarkArea"));
            Assert.True(Me.GetComponent<Inventory>().inDarkArea);
            // Another 150 forward steps carry the player out the far side, which puts the eye
            // state back to Normal.
            host.Run("key forward 150");
            Assert.Equal(EyeState.Normal, Eye);
            Assert.False(Me.GetComponent<Inventory>().inDarkArea);

            WalkInto("Notification Trigger");
            Assert.Equal("Something is watching you here.", Notification);

            WalkInto("Skin Changer");
            // The " (Instance)" suffix is what Unity gives a material that has been copied for a
            // single renderer.
            Assert.Equal("Golden Suit (Instance)", Me.GetComponent<MeshRenderer>().sharedMaterial.name);
        }

        [Fact]
        public void LookingAtThingsShowsTheirHintAndTheEyeState()
        {
            EnterLevel();
            // The entities out of the line of sight first (nothing walls them off here).
            foreach (var e in Object.FindObjectsOfType<Entity>())
            {
                e.GetComponent<UnityEngine.AI.NavMeshAgent>().isStopped = true;
                e.transform.position = new Vector3(40f, 0f, 40f);
            }
            var entity = Object.FindObjectsOfType<Entity>().First(e => e.entityName != EntityType.Smiler);
            Face("Almond Water");
            Engine.Step();
            Assert.Equal(LangStrings.hintPick + " Almond Water", UIStuff.actionText.text);
            Assert.Equal(EyeState.Item, Eye);
            Assert.True(EyeShows("Item"));

            // Moving far away from the item clears the hint text and returns the eye to Normal.
            Me.TeleportTo(new Vector3(-20f, 0f, -20f), Quaternion.identity);
            Engine.Run(0.2f);
            Assert.Equal("", UIStuff.actionText.text);
            Assert.Equal(EyeState.Normal, Eye);

            // The player faces +z at (-20, 0, -20), so this puts the entity 10 units straight
            // ahead, which brings up the hostile hint with the name on a second line.
            entity.transform.position = new Vector3(-20f, 0f, -10f);
            Engine.Run(0.2f);
            Assert.Equal(LangStrings.hintHostileEntity + "\nEntity", UIStuff.actionText.text);
        }
    }
}
