using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
    /// <summary>The level's ObjectSpawner: start points, entities and items.</summary>
    public class SpawnerTests : GameplayTest
    {
        static ObjectSpawner Spawner => Object.FindObjectOfType<ObjectSpawner>();

        static Transform[] Points(string field) => (Transform[])Serialized.Get(Spawner, field);

        static int ItemsAt(Transform point) => Object.FindObjectsOfType<Item>().Count(i => Vector3.Distance(i.transform.position, point.position) < 0.01f);

        [Fact]
        public void AStartingPlayerTakesAStartPointEvenWhenEveryOneIsTaken()
        {
            EnterLevel();
            Host("join Warden", "join Overseer", "join Patron");
            var points = GameObject.FindWithTag("Respawn").transform;
            Assert.All(points.Cast<Transform>(), p => Assert.Contains(Object.FindObjectsOfType<Player>(), x => Vector3.Distance(x.transform.position, p.position) < 2f));

            // A fifth player's game spawns its player as ours did.
            Spawner.SpawnAPlayer(CommonVars.netRunner.JoinRemotePlayer());
            Assert.Equal(5, Object.FindObjectsOfType<Player>().Length);
            Assert.Contains(points.Cast<Transform>(), p => Object.FindObjectsOfType<Player>().Count(x => Vector3.Distance(x.transform.position, p.position) < 2f) == 2);
        }

        [Fact]
        public void TheSpawnerTopsEntitiesUpToItsMaximumAndStopsWhenEveryKindIsAtItsCap()
        {
            EnterLevel();
            Assert.Equal(2, Object.FindObjectsOfType<Entity>().Length);

            // Each kind may be out once: a third is never spawned.
            Serialized.Set(Spawner, "maximumNumberOfEntities", 3);
            host.Run("press UICaller.PrivateGameStart");
            Engine.Run(1f);
            Assert.Equal(2, Object.FindObjectsOfType<Entity>().Length);

            // With room for five of each, only the one missing to the maximum joins the two.
            foreach (var kind in (Entity[])Serialized.Get(Spawner, "entities")) kind.maximumNumber = 5;
            host.Run("press UICaller.PrivateGameStart");
            Engine.Run(1f);
            Assert.Equal(3, Object.FindObjectsOfType<Entity>().Length);
        }

        [Fact]
        public void ASecondSpawnAddsOnlyTheItemsMissingToItsMaximum()
        {
            EnterLevel();
            int items = Object.FindObjectsOfType<Item>().Count(i => !i.transform.parent);
            Object.Destroy(Object.FindObjectsOfType<Item>().First(i => Points("itemSpawnPoints").Any(p => p.position == i.transform.position)).gameObject);
            Engine.Step();
            host.Run("press UICaller.PrivateGameStart");
            Engine.Run(1f);
            Assert.Equal(items, Object.FindObjectsOfType<Item>().Count(i => !i.transform.parent));
        }

        [Fact]
        public void TheSpawnerStopsWhenItsPointsAreFull()
        {
            EnterLevel();
            // More items than the floor points hold: each point gets one, and the rest are not spawned.
            Serialized.Set(Spawner, "maximumNumberOfItems", 60);
            host.Run("press UICaller.PrivateGameStart");
            Engine.Run(1f);
            Assert.All(Points("itemSpawnPoints"), p => Assert.Equal(1, ItemsAt(p)));

            // Only wall items left to spawn: once the wall points are used up, the spawning ends.
            var wallItem = ((List<Item>)Serialized.Get(Spawner, "items"))[0];
            wallItem.onWall = true;
            wallItem.maximumNumber = 60;
            Serialized.Set(Spawner, "items", new List<Item> { wallItem });
            host.Run("press UICaller.PrivateGameStart");
            Engine.Run(1f);
            Assert.All(Points("itemWallSpawnPoints"), p => Assert.Equal(1, ItemsAt(p)));
        }

        [Fact]
        public void WithNoExitAndTheWallPointsTakenTheSpawnersExitStillGoesOnTheWall()
        {
            CommonVars.nextLevel = "Scenes/Levels/Level 0";
            host.Run("press UICaller.PlayPublicGame");
            for (int f = 0; f < 600 && !(SceneManager.GetActiveScene().name == "Level 0" && Spawner != null && Me != null); f++) Engine.Step();
            // Before the countdown ends: the level's own exit is gone, and two doors hang on the wall points.
            Object.Destroy(Find("Exit Door"));
            var doors = new[] { Find("Locked Door"), Find("Door") };
            var wall = Points("itemWallSpawnPoints");
            for (int i = 0; i < 2; i++)
            {
                doors[i].GetComponent<Item>().onWall = true;
                doors[i].transform.SetPositionAndRotation(wall[i].position, wall[i].rotation);
            }
            for (int f = 0; f < 1500 && !(Me.gameStarted && Object.FindObjectsOfType<Entity>().Length > 0); f++) Engine.Step();
            Engine.Run(1f);

            var exit = Object.FindObjectsOfType<Item>().Single(i => i.isExit);
            Assert.Contains(wall, p => p.position == exit.transform.position);
        }
    }
}
