/*
 * Tests the player's car in levels: spawning with the car keys, entering and leaving seats,
 * locking, removal, damage on a fast exit, blocked doors, the timing of the body's layer after a
 * driver change, and carrying the car from Level 3 into Level 69. `SpawnCar` writes the car skin
 * on the server account before the level loads, then presses the car-spawn action. `FaceCar`
 * places the player so that the next "key use" targets the car.
 */
using Host;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
    public class VehicleTests : GameplayTest
    {
        /// <summary>
        /// The `Item` under the car holds its owner, access, seats, doors and driver flag.
        /// </summary>
        static Item Car => CommonVars.ourCar.GetComponentInChildren<Item>();

        // The car the account has equipped (slot 3 of the equipped skins) waits at the start; the car keys spawn it again.
        void SpawnCar(string level, string car = Scenes.CarName)
        {
            // The skin is written before entering the level so the spawned car uses it. The
            // 3.5-second run lets the spawn finish.
            GameServer.Server.Read(s => s.ByName("Wanderer")).EquippedSkins[3] = car;
            EnterLevel(level);
            host.Run("press UICaller.CarSpawn");
            Engine.Run(3.5f);
        }

        // The player stands 3 units behind the car, facing its body.
        static void FaceCar()
        {
            Me.TeleportTo(Car.transform.position - new Vector3(0f, 0f, 3f), Quaternion.identity);
            // One step makes the new position count before the next input.
            Engine.Step();
        }

        [Fact]
        public void TheCarKeysSpawnLockAndRemoveTheCarAndUseGetsInAndOut()
        {
            SpawnCar("The Hub", "Jolt Runner");
            Assert.Equal("Jolt Runner(Clone)", CommonVars.ourCar.name);
            Assert.Equal("Jolt", Find("Car Logo").GetComponent<UnityEngine.UI.Image>().sprite.name);
            Assert.Equal(GameObject.FindWithTag("VehiclesParent").transform, CommonVars.ourCar.transform.parent);
            Assert.Equal("Wanderer", Car.ownerName);
            // Access equal to the owner's name is the locked state; the lock toggle below turns it
            // into "Unlocked".
            Assert.Equal("Wanderer", Car.access);
            Assert.True(CommonVars.ourCar.GetComponentInChildren<Animation>().isPlaying);

            FaceCar();
            // The interaction with the car is given 1.5 seconds to seat the player.
            host.Run("key use");
            Engine.Run(1.5f);
            Assert.Equal("Driver Seat", Me.inAVehicle);
            // The driver is parented to `seats[0]`.
            Assert.Equal(Car.seats[0], Me.transform.parent);
            // The seated avatar wears the driver's suit colour.
            Assert.Equal(Color.yellow, ((Renderer)Serialized.Get(Car.seats[0].Find("Sitting M").GetComponent<CharacterCustomizationHandler>(), "suit")).material.color);
            Assert.True(Car.hasADriver);
            Assert.True(Find("Head Light").GetComponent<Light>().enabled);
            Assert.True(Object.FindObjectOfType<VehicleCamera>().enabled);
            Assert.True(UIStuff.speedometer.gameObject.activeInHierarchy);

            host.Run("key use");
            Engine.Run(0.5f);
            Assert.True(string.IsNullOrEmpty(Me.inAVehicle));
            Assert.False(Car.hasADriver);
            // On leaving, the player is placed at `doors[0]`.
            Assert.Equal(Car.doors[0].position, Me.transform.position);
            Assert.False(Object.FindObjectOfType<VehicleCamera>(true).enabled);

            host.Run("press UICaller.CarLockUnlock");
            Engine.Run(1.5f);
            Assert.Equal("Unlocked", Car.access);
            Assert.Equal(LangStrings.notifVehicleUnlocked, Notification);

            host.Run("press UICaller.CarRemove");
            Engine.Run(0.5f);
            Assert.Equal(LangStrings.notifVehicleRemoved, Notification);
            // Removing the car leaves `VehiclesParent` with no children.
            Assert.Equal(0, GameObject.FindWithTag("VehiclesParent").transform.childCount);
        }

        [Fact]
        public void APassengerGetsTheFirstFreeSeatAndNoneWhenTheCarIsFullOrNotTheirs()
        {
            SpawnCar("The Hub");
            Car.hasADriver = true;
            // A child object under a seat makes that seat count as taken. With the driver flag
            // set, the player gets `seats[2]`, passenger 2.
            new GameObject("Someone").transform.SetParent(Car.seats[1]);
            FaceCar();
            host.Run("key use");
            Engine.Run(1.5f);
            Assert.Equal("Back Seat", Me.inAVehicle);
            Assert.Equal(2, Me.myPassengerNum);
            host.Run("key use");
            Engine.Run(1.5f);

            new GameObject("Someone Else").transform.SetParent(Car.seats[2]);
            FaceCar();
            // No run follows, so the full-car notice is shown at once.
            host.Run("key use");
            Assert.Equal(LangStrings.vehicleFullCapacityMessage, Notification);

            Car.hasADriver = false;
            // Seat 0 is free again, but access names another player, so entry is refused as not
            // the owner.
            Car.access = "Warden";
            host.Run("key use");
            Assert.Equal(LangStrings.youAreNotTheOwnerMessage, Notification);
        }

        [Fact]
        public void GettingOutOfAFastCarHurts()
        {
            SpawnCar("The Hub");
            FaceCar();
            host.Run("key use");
            Engine.Run(1.5f);
            Car.carSpeed = 20f;
            host.Run("key use");
            // Leaving at a speed of 20 costs health, which ends at 80, and shows the slow-down
            // notice.
            Assert.Equal(80f, Me.hp);
            Assert.Equal(LangStrings.errorSlowDownVehicleBeforeExiting, Notification);
        }

        [Fact]
        public void WithEveryDoorBlockedThePlayerStaysInTheSeatAndARemovedCarThrowsNothing()
        {
            SpawnCar("The Hub");
            FaceCar();
            host.Run("key use");
            Engine.Run(1.5f);
            var x = Car.transform.position.x;
            var z = Car.transform.position.z;
            // Two thin walls, 0.2 wide, 4 high and 10 long, stand 1.25 to either side of the car's
            // centre to block both sides. Invariant formatting keeps '.' as the decimal separator
            // in any culture.
            host.Run(System.FormattableString.Invariant($"add BoxCollider center={x - 1.25f},1,{z} size=0.2,4,10"));
            host.Run(System.FormattableString.Invariant($"add BoxCollider center={x + 1.25f},1,{z} size=0.2,4,10"));
            host.Run("key use");
            Assert.Equal(LangStrings.NoDropSpaceAlert, Notification);
            // With no room to leave, the player stays seated and the seated avatar stays visible.
            Assert.Equal("Driver Seat", Me.inAVehicle);
            Assert.Equal(Car.seats[0], Me.transform.parent);
            Assert.True(Car.seats[0].Find("Sitting M").gameObject.activeSelf);

            int exceptions = 0;
            // Exceptions logged while the car is removed with the player inside are counted.
            Application.LogCallback count = (message, stack, type) => { if (type == LogType.Exception) exceptions++; };
            Application.logMessageReceived += count;
            host.Run("press UICaller.CarRemove");
            Engine.Run(1f);
            Application.logMessageReceived -= count;
            Assert.Equal(0, exceptions);
        }

        [Fact]
        public void TheCarBodyStaysUninteractableForASecondAfterTheLatestDriverChange()
        {
            SpawnCar("The Hub");
            var body = (GameObject)Serialized.Get(CommonVars.ourCar.GetComponent<CarStuffSyncer>(), "carBody");
            host.Run("press CarStuffSyncer.RPC_DriverEntered true");
            Engine.Run(0.6f);
            host.Run("press CarStuffSyncer.RPC_DriverEntered false");
            Engine.Run(0.6f);
            // The calls are 0.6 seconds apart. At 1.2 seconds after the first call the layer is
            // still 0, so the one-second wait started again at the second call.
            Assert.Equal(0, body.layer);
            Engine.Run(0.5f);
            // 1.1 seconds after the latest change the body is back on layer 9.
            Assert.Equal(9, body.layer);
        }

        [Fact]
        public void SleepingInACarOnLevel3WakesThePlayerInItOnLevel69()
        {
            SpawnCar("Level 3");
            FaceCar();
            host.Run("key use");
            Engine.Run(1.5f);
            // Getting in on Level 3 points the next level at Level 69 and shows the cinematic
            // camera.
            Assert.Equal("Scenes/Levels/Level 69", CommonVars.nextLevel);
            Assert.True(Car.cinematicCamera.activeInHierarchy);

            host.Run("key horn");
            Engine.Run(2f);
            Assert.True(Shown(UIStuff.winPanel));

            host.Run("press UICaller.PlayPublicGame");
            // Steps at most 1200 frames until Level 69 is active and its game has started.
            for (int f = 0; f < 1200 && !(SceneManager.GetActiveScene().name == "Level 69" && Me != null && Me.gameStarted); f++) Engine.Step();
            Assert.Equal("Level 69", SceneManager.GetActiveScene().name);
            Assert.Equal("Driver Seat", Me.inAVehicle);
            Assert.Equal(Scenes.CarName + "(Clone)", CommonVars.ourCar.name);
            Assert.Equal("Unlocked", Car.access);
            Engine.Run(1f);
            // The carried-over car spawns unlocked with the player as driver, and its driver flag
            // is set after another second.
            Assert.True(Car.hasADriver);
        }
    }
}
