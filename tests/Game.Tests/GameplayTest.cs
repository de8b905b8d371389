using System.IO;
using System.Linq;
using Fusion.Addons.SimpleKCC;
using Host;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Game.Tests
{
    /// <summary>
    /// Tests of a level's jobs: they play a public game from the Menu (the level the player goes to is
    /// CommonVars.nextLevel) and wait until the player is unfrozen and the level's entities are out.
    /// </summary>
    public abstract class GameplayTest : GameTest, System.IDisposable
    {
        protected readonly Commands host = new Commands(TextWriter.Null);

        // The level the game goes to and the car slept in start as a fresh run has them, and are left so for the
        // next test (these tests go through exits and sleep in cars).
        protected GameplayTest() => FreshRun();

        public void Dispose() => FreshRun();

        static void FreshRun()
        {
            CommonVars.nextLevel = "Scenes/Levels/Level 0";
            CommonVars.carModelISleptIn = CommonVars.carOwnerISleptIn = null;
            CommonVars.carSeatISleptIn = 0;
            CommonVars.died = CommonVars.paused = CommonVars.usingTerminal = CommonVars.chatOpen = false;
        }

        protected static Player Me => CommonVars.ourPlayer;
        protected static InventoryUtil Bag => Me.GetComponent<InventoryUtil>();

        protected void EnterLevel(string level = "Level 0")
        {
            CommonVars.nextLevel = "Scenes/Levels/" + level;
            host.Run("press UICaller.PlayPublicGame");
            for (int f = 0; f < 1500 && !(Me != null && Me.gameStarted && Object.FindObjectsOfType<Entity>().Length > 0); f++) Engine.Step();
            Engine.Run(1f);
        }

        protected static GameObject Find(string name) => GameObject.Find(name);

        /// <summary>Stands the player 1.2 units in front of a thing, looking straight at it.</summary>
        protected static void Face(string name) => Face(Find(name).transform.position);

        protected static void Face(Vector3 at)
        {
            Me.TeleportTo(at - Vector3.forward * 1.2f, Quaternion.identity);
            Engine.Step();
        }

        protected static bool Shown(GameObject panel) => panel != null && panel.activeInHierarchy;

        protected static string Notification => UIStuff.notification.gameObject.activeInHierarchy ? UIStuff.notificationText.text : "";
    }

    /// <summary>Compares positions to within a distance.</summary>
    public class VectorClose : System.Collections.Generic.IEqualityComparer<Vector3>
    {
        readonly float within;
        public VectorClose(float within) { this.within = within; }
        public bool Equals(Vector3 a, Vector3 b) => Vector3.Distance(a, b) <= within;
        public int GetHashCode(Vector3 v) => 0;
    }
}
