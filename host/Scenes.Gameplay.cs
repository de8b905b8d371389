// The level scenes' items, doors, entities, vehicles and panels. They are laid out from the first
// player start point: lanes of objects straight ahead of it (x = 0 items, x = 4 doors, x = -4 the
// terminal and triggers, x = 8 and 12 the car's spawn points), so a player walks or strafes to them;
// the entities wander 40 units ahead, off to the right.
using System.Linq;
using Fusion;
using RTLTMPro;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Localization;
using UnityEngine.Localization.Tables;
using UnityEngine.Rendering;
using UnityEngine.UI;

namespace Host
{
    public static partial class Scenes
    {
        // Layers the level scripts name: 0 walls and floor, 6 players, 9 things to use, 12 safe NPCs, 14 entities.
        // Trigger volumes sit on Ignore Raycast (2), so looks and sight lines pass through them.
        public const int IgnoreRaycastLayer = 2, PlayerLayer = 6, InteractableLayer = 9, HostileLayer = 14;
        const int Walls = 1 << 0;

        static readonly string[] CarLevels = { "The Hub", "Level 3", "Level 69" };
        public const string CarName = "Free Ehsan Motors Citista";
        // Every car an account can equip: the default, the shop's and the seeded accounts'.
        static readonly string[] CarNames = { CarName, "Jolt Runner", "Livethink Coupe" };

        static LocalizedString Text(string key) =>
            new LocalizedString { TableReference = "Gameplay", TableEntryReference = new TableEntryReference { Key = key } };

        static void LevelGameplay(string name)
        {
            var start = GameObject.FindWithTag("Respawn")?.transform;
            var from = start != null && start.childCount > 0 ? start.GetChild(0) : Object("Origin").transform;
            Vector3 At(float x, float z) => from.position + from.rotation * new Vector3(x, 0f, z);

            if (GameObject.Find("Floor") == null) Set(Object<BoxCollider>("Floor"), ("center", new Vector3(0f, -0.5f, 0f)), ("size", new Vector3(400f, 1f, 400f)));

            // UICaller pauses on Cancel unless a terminal is in use, so it updates before the terminal turns that off.
            Panels();

            // The office terminal: Cancel turns it off while it is in use.
            var terminal = Item("Office Terminal", Items.OfficeTerminal, At(-4f, 1.5f), 1f, false);
            Set(terminal, ("cinematicCamera", Object<Camera>("Terminal Camera").gameObject));
            terminal.cinematicCamera.SetActive(false);

            // The items, each a prefab too, so drops, entity chips and the spawner's list clone them.
            string next = NextLevel(name);
            var almondWater = Item("Almond Water", Items.AlmondWater, At(0f, 1.5f));
            var flashlight = Item("Flashlight", Items.Flashlight, At(0f, 4f), 50f);
            var healthKit = Item("Health Kit", Items.HealthKit, At(0f, 6.5f));
            var marshmallows = Item("Greasy Marshmallows", Items.GreasyMarshmallows, At(0f, 9f));
            var chips = Item("Chips", Items.Chips, At(0f, 11.5f), 5f);
            // The knife's hit effect is only a prefab: a one-shot particle system that despawns once it stops.
            var knifeHit = Item("Knife Hit", Items.ParticleEffect, Vector3.zero, 1f, false);
            Engine.Prefab(knifeHit.gameObject);
            Set(knifeHit, ("itemDisplayName", new LocalizedString()));
            Set(knifeHit.gameObject.AddComponent<ParticleSystem>(), ("loop", false), ("duration", 0.5f), ("startLifetime", 0.5f));

            var exit = Item("Exit Door", Items.Door, At(4f, 1.5f), 1f, false);
            Set(exit, ("isExit", true));
            var locked = Item("Locked Door", Items.Door, At(4f, 4f), 1f, false);
            locked.locked = true;
            var door = Item("Door", Items.Door, At(4f, 6.5f), 1f, false);
            Set(door, ("doorTeleportTarget", Object("Behind The Door", null).transform));
            door.doorTeleportTarget.position = At(4f, 20f);
            var noClip = Item("No-Clip Point", Items.NoClipPoint, At(-4f, 30f), 1f, false);
            noClip.GetComponent<BoxCollider>().isTrigger = true;
            foreach (var exitItem in new[] { exit, noClip })
                foreach (var level in new[] { "Minus0", "0", "1", "2", "3", "4", "6", "12", "19", "202", "69", "Fun" })
                    Set(exitItem, ("levelsToLoadWhenInLevel" + level, new[] { next }));
            foreach (var exitItem in new[] { exit, noClip })
                Set(exitItem, ("levelsToLoadWhenInManilaRoom", new[] { next }), ("levelsToLoadWhenInTheHub", new[] { next }));

            // Triggers: a dark area, an enemy trigger and a notification trigger, each 2 units wide.
            Set(Trigger<DarkArea>("Dark Area", At(-4f, 8f)).GetComponent<BoxCollider>(), ("size", new Vector3(4f, 3f, 4f)));
            Set(Trigger<EnemyTrigger>("Enemy Trigger", At(-4f, 14f)), ("damage", 10f));
            Set(Trigger<NotificationOnTrigger>("Notification Trigger", At(-4f, 18f)), ("notification", Text("Notification")));
            var skin = Trigger<ApplySkin>("Skin Changer", At(-4f, 22f)).gameObject.AddComponent<MeshRenderer>();
            skin.sharedMaterial = new Material(Shader.Find("Standard")) { name = "Golden Suit" };

            // The wander points lie 40 units ahead and 20 to 40 to the left, off the lanes, so a fresh player is not hunted at once,
            // nor by an entity walking there from the spawn point by the Dark Area.
            var wander = (GameObject.FindWithTag("WanderPoints") ?? Object("Wander Points", null, "WanderPoints")).transform;
            for (int i = wander.childCount; i < 3; i++) Object("Wander Point " + i, wander);
            for (int i = 0; i < wander.childCount; i++) wander.GetChild(i).position = At(-20f - 20f * i / (wander.childCount - 1), 40f);
            var smiler = EntityPrefab("Smiler", EntityType.Smiler);
            // EntityType names only the Smiler; any other value is an ordinary entity.
            var other = EntityPrefab("Entity", (EntityType)1);
            // Entity spawn points hold an entity's pivot, 1 up: far ahead on the right, and beside the Dark Area, where a Smiler
            // stands within 5 units of a player in the dark.
            var entityPoints = new[] { Point("Entity Spawn Point", At(30f, 45f) + Vector3.up), Point("Dark Area Entity Spawn Point", At(-8f, 8f) + Vector3.up) };

            // The spawner's own items (the exit first, on a wall, then the pick-ups), its floor points and its wall points 1.5 up, at x = 16.
            var wallExit = Prefab(exit);
            wallExit.onWall = true;
            var chipsPrefab = Prefab(chips);
            var spawnerItems = new System.Collections.Generic.List<Item> { wallExit, Prefab(almondWater), Prefab(flashlight), Prefab(healthKit), Prefab(marshmallows), chipsPrefab };
            var floorPoints = Enumerable.Range(0, 12).Select(i => Point("Item Spawn Point " + i, At(16f, 1.5f + 2.5f * i))).ToArray();
            var wallPoints = Enumerable.Range(0, 2).Select(i => Point("Item Wall Spawn Point " + i, At(16f, 32f + 2.5f * i) + Vector3.up * 1.5f)).ToArray();

            var spawner = UnityEngine.Object.FindObjectOfType<ObjectSpawner>(true);
            if (spawner != null)
            {
                Set(spawner, ("maximumNumberOfEntities", 2), ("entities", new[] { smiler, other }), ("entitySpawnPoints", entityPoints),
                    ("entityChips", chipsPrefab), ("knifeHitEffect", knifeHit), ("maximumNumberOfItems", 21), ("items", spawnerItems),
                    ("itemSpawnPoints", floorPoints), ("itemWallSpawnPoints", wallPoints));
                PlayerParts(spawner, almondWater, flashlight, healthKit, marshmallows);
            }
            if (CarLevels.Contains(name)) Cars(spawner, At(8f, 3f), At(12f, 3f));
        }

        static string NextLevel(string name)
        {
            var all = new[] { "Level 0", "The Manila Room" }.Concat(Levels).ToList();
            return "Scenes/Levels/" + all[(all.IndexOf(name) + 1) % all.Count];
        }

        static Transform Point(string name, Vector3 at)
        {
            var point = Object(name).transform;
            point.position = at;
            return point;
        }

        static T Prefab<T>(T component) where T : Component
        {
            var copy = UnityEngine.Object.Instantiate(component);
            copy.name = component.name;
            Engine.Prefab(copy.gameObject);
            return copy;
        }

        static Item Item(string name, Items kind, Vector3 at, float charge = 1f, bool collectible = true)
        {
            var go = Object(name);
            go.layer = InteractableLayer;
            go.transform.position = at;
            go.AddComponent<NetworkObject>();
            var visual = Object("Visual", go.transform);
            var outline = Object("Outline", go.transform);
            outline.SetActive(false);
            // Tall enough for a standing player's look to meet it.
            Set(go.AddComponent<BoxCollider>(), ("center", new Vector3(0f, 1f, 0f)), ("size", new Vector3(0.6f, 2f, 0.6f)));
            var item = Set(go.AddComponent<Item>(), ("itemName", kind), ("itemDisplayName", Text(name)), ("collectible", collectible), ("randomPos", false),
                ("outline", outline), ("possibleGrounds", (LayerMask)Walls), ("maximumNumber", 5));
            if (kind == Items.Chips)
            {
                var visuals = Enumerable.Range(0, 9).Select(i => Object("Chip " + i, visual.transform)).ToArray();
                Set(item, ("chipsVisual", visuals), ("chipsVisualBG", visuals.Select(v => Object("Back", v.transform)).ToArray()));
            }
            item.charge = charge;
            // Chips go to the score, not the backpack.
            item.volumeInInventory = kind == Items.Chips ? 0 : 1;
            Commands.FillPlaceholders(item);
            return item;
        }

        static T Trigger<T>(string name, Vector3 at) where T : Component
        {
            var go = Object(name);
            go.layer = IgnoreRaycastLayer;
            go.transform.position = at;
            Set(go.AddComponent<BoxCollider>(), ("center", new Vector3(0f, 1f, 0f)), ("size", new Vector3(2f, 2f, 2f)), ("isTrigger", true));
            return go.AddComponent<T>();
        }

        static Entity EntityPrefab(string name, EntityType type)
        {
            var go = Engine.Prefab(Object(name));
            go.layer = HostileLayer;
            go.AddComponent<NetworkObject>();
            // The pivot is the body's middle, 1 above the feet (the agent's base offset), so a dead entity's chips drop onto the floor.
            go.AddComponent<CapsuleCollider>();
            go.AddComponent<NavMeshAgent>().baseOffset = 1f;
            go.AddComponent<AudioSource>();
            var animator = go.AddComponent<Animator>();
            animator.AddState("Walking", loop: true);
            animator.AddState("Running", loop: true);
            animator.AddState("Attack", 0.5f);
            animator.AddState("Attack Cooldown", 0.5f);
            animator.AddState("Getting Hit", 0.5f);
            animator.AddState("Die", 1f);
            animator.AddTransition(null, "Die", "Die");
            animator.AddTransition(null, "Getting Hit", "Getting Hit");
            animator.AddTransition("Walking", "Running", "Pursuing", true);
            animator.AddTransition("Running", "Attack", "Attack", true);
            animator.AddTransition("Running", "Walking", "Walking", true);
            animator.AddTransition("Attack", "Attack Cooldown", exitTime: 1f);
            animator.AddTransition("Attack Cooldown", "Running", "Attack", false);
            animator.AddTransition("Getting Hit", "Running", exitTime: 1f);
            var face = type == EntityType.Smiler ? Object("Smiler Face", go.transform) : null;
            var death = Object("Death Effect", go.transform);
            death.SetActive(false);
            var entity = Set(go.AddComponent<Entity>(), ("entityName", type), ("displayName", Text(name)), ("quickHelp", Text(name + " Help")),
                ("smilerFace", face), ("maximumNumber", 1), ("damage", 25f), ("ignoreLinecast", (LayerMask)Walls), ("smilerAttackCooldownTime", 2f),
                ("pursuitEyesightDistance", 12f), ("pursuitEyesightRadius", 90f), ("pursuitHearingRange", 4f),
                ("eyesightDistance", 6f), ("eyesightRadius", 60f), ("hearingRange", 2f),
                ("wanderSpeed", 1.5f), ("pursuitSpeed", 3f), ("toCooldownTime", 3f), ("cooldownTime", 5f),
                ("myAnimator", animator), ("deathEffect", death.transform), ("hitClips", new[] { new AudioClip { name = "Hit", length = 0.5f } }));
            // A [Networked] default, as Fusion's inspector holds it: entities start at full health.
            Serialized.Set(entity, "<hp>k__BackingField", 100f);
            Commands.FillPlaceholders(entity);
            entity.inViewPlayer = null;
            return entity;
        }

        /// <summary>The player prefab's gameplay parts: its layer, the inventory's item prefabs, held visuals and what its looks hit, its renderer, listener and camera shake.</summary>
        static void PlayerParts(ObjectSpawner spawner, Item almondWater, Item flashlight, Item healthKit, Item marshmallows)
        {
            var player = (Player)Serialized.Get(spawner, "_playerPrefab");
            var inventory = player != null ? player.GetComponent<Inventory>() : null;
            if (inventory == null) return;
            player.gameObject.layer = PlayerLayer;
            // ApplySkin paints the player's own renderer; the camera is the Steam Audio listener of the local player.
            if (player.GetComponent<MeshRenderer>() == null) player.gameObject.AddComponent<MeshRenderer>();
            var camera = player.GetComponentInChildren<Camera>(true);
            if (camera != null && camera.GetComponent<NotifySteamListener>() == null) camera.gameObject.AddComponent<NotifySteamListener>();
            // The camera shake: a sway state that hands over to the hand-held sway once the player stands still.
            var shake = (Animator)Serialized.Get(player.GetComponent<ControllerKCC>(), "camShake");
            if (shake != null)
            {
                shake.AddState("Sway", 1f, true);
                shake.AddStateBehaviour("Sway", ScriptableObject.CreateInstance<DisableAnimatorOnEnd>());
            }
            // Each rig plays an emote once when "Emote" is set and dies on "dead"; the first-person rig holds the knife while its
            // "knife" flag is up, the flag cleared as the hold ends (a stab raises it again).
            var skin = player.GetComponent<CharacterCustomizationHandler>();
            foreach (var rig in new[] { "myAnimatorFirstPerson", "myAnimatorM", "myAnimatorF" }.Select(r => (Animator)Serialized.Get(skin, r)))
            {
                rig.AddState("Idle", 1f, true);
                rig.AddState("Emote", 3f);
                rig.AddState("Death", 2f);
                rig.AddStateBehaviour("Emote", ScriptableObject.CreateInstance<ResetEmote>());
                rig.AddStateBehaviour("Death", ScriptableObject.CreateInstance<DisableDeathBoolWhenEntered>());
                rig.AddTransition(null, "Death", "dead", true);
                rig.AddTransition("Idle", "Emote", "Emote", 0f);
                rig.AddTransition("Emote", "Idle", exitTime: 1f);
                rig.AddTransition("Death", "Idle", exitTime: 1f);
            }
            var firstPerson = (Animator)Serialized.Get(skin, "myAnimatorFirstPerson");
            firstPerson.AddState("Knife Hold", 1f, true);
            firstPerson.AddStateBehaviour("Knife Hold", Serialized.Set(ScriptableObject.CreateInstance<ShowItemInHand>(), "whichItem", Items.Knife));
            firstPerson.AddStateBehaviour("Knife Hold", Serialized.Set(ScriptableObject.CreateInstance<DisableBoolOnEnd>(), "boolName", "knife"));
            firstPerson.AddTransition("Idle", "Knife Hold", "knife", true);
            firstPerson.AddTransition("Knife Hold", "Idle", "knife", false);
            foreach (var hints in player.GetComponentsInChildren<InfoShower>(true))
                Set(hints, ("interactables", (LayerMask)(1 << PlayerLayer | 1 << 12 | 1 << HostileLayer)), ("blockables", (LayerMask)Walls));
            var flashlightVisual = Engine.Prefab(Object("Flashlight Visual"));
            Object<Light>("Light", flashlightVisual.transform);
            flashlightVisual.AddComponent<AudioSource>();
            flashlightVisual.AddComponent<MeshRenderer>();
            Set(inventory, ("almondWaterItemPrefab", Prefab(almondWater)), ("flashlightItemPrefab", Prefab(flashlight)),
                ("healthKitItemPrefab", Prefab(healthKit)), ("marshmallowItemPrefab", Prefab(marshmallows)),
                ("flashlightVisualPrefab", flashlightVisual), ("knifeVisualPrefab", Engine.Prefab(Object("Knife Visual"))),
                ("almondWaterVisualPrefab", Engine.Prefab(Object("Almond Water Visual"))), ("marshmallowVisualPrefab", Engine.Prefab(Object("Marshmallow Visual"))),
                ("interactables", (LayerMask)(1 << InteractableLayer)), ("blockables", (LayerMask)(Walls | 1 << PlayerLayer | 1 << 12 | 1 << HostileLayer)),
                ("dropBlockables", (LayerMask)Walls), ("flashlightEmission", Color.white));
            foreach (var item in new[] { "knife", "flashlight", "almondWater", "healthKit", "marshmallow" })
                Set(inventory, (item + "Name", Text(Title(item))), (item + "Description", Text(Title(item) + " Description")));
            Commands.FillPlaceholders(inventory);
        }

        static string Title(string field) => field switch
        {
            "almondWater" => "Almond Water", "healthKit" => "Health Kit", "marshmallow" => "Greasy Marshmallows",
            _ => char.ToUpper(field[0]) + field.Substring(1),
        };

        /// <summary>The cars the spawner hands out, their spawn points and the camera that follows them.</summary>
        static void Cars(ObjectSpawner spawner, params Vector3[] points)
        {
            if (GameObject.FindWithTag("VehiclesParent") == null) Object("Vehicles", null, "VehiclesParent");
            var camera = Object("Vehicle Camera");
            camera.AddComponent<Camera>().enabled = false;
            camera.AddComponent<AudioListener>().enabled = false;
            camera.AddComponent<VehicleCamera>().enabled = false;
            var cars = CarNames.Select(Car).ToArray();
            // The car key shows the logo of the company (a car's name but its last word) the equipped car's name holds.
            var companies = Serialized.Field(typeof(UIStuffSetter), "cars");
            var logos = System.Array.CreateInstance(companies.FieldType.GetElementType(), CarNames.Length);
            for (int i = 0; i < CarNames.Length; i++)
            {
                var company = CarNames[i].Substring(0, CarNames[i].LastIndexOf(' '));
                logos.SetValue(Serialized.Set(Serialized.Set(System.Activator.CreateInstance(logos.GetType().GetElementType()), "carCompany", company),
                    "companyLogo", new Sprite { name = company }), i);
            }
            if (SceneUi() is UIStuffSetter ui) companies.SetValue(ui, logos);
            if (spawner == null) return;
            Set(spawner, ("vehicles", cars), ("vehicleSpawnPoints", points.Select((p, i) => Point("Vehicle Spawn Point " + i, p)).ToArray()));
        }

        /// <summary>One car, by its name: seats, doors, lights, the key's animation; removed when the player holding its state leaves.</summary>
        static NetworkObject Car(string name)
        {
            var car = Engine.Prefab(Object(name));
            car.AddComponent<NetworkObject>();
            car.AddComponent<DummyNetBehaviour>();
            car.AddComponent<Rigidbody>().isKinematic = true;
            var idle = Object<AudioSource>("Idle Engine", car.transform);
            var buggy = car.AddComponent<BuggyControl>();
            buggy.carSounds.IdleEngine = idle;
            buggy.carSetting.cameraSwitchView.Add(Object("Camera View", car.transform).transform);
            var key = Object<Animation>("Key Animation", car.transform);
            key.clip = new AnimationClip { name = "Key", length = 1f };
            key.playAutomatically = false;
            key.gameObject.AddComponent<RPCPlayMyAnimation>();

            var body = Object("Car", car.transform);
            body.AddComponent<NetworkObject>();
            body.AddComponent<AudioSource>();
            var shell = Object<BoxCollider>("Body", body.transform);
            shell.gameObject.layer = InteractableLayer;
            shell.center = new Vector3(0f, 1f, 0f);
            shell.size = new Vector3(2f, 2f, 4f);
            var seats = new[] { "Driver Seat", "Front Seat", "Back Seat" }.Select(s => Seat(s, body.transform)).ToArray();
            var doors = new[] { -1.5f, 1.5f }.Select(x => Object(x < 0 ? "Left Door" : "Right Door", body.transform).transform).ToArray();
            foreach (var d in doors) d.localPosition = new Vector3(d.name == "Left Door" ? -1.5f : 1.5f, 0f, 0f);
            var cinematic = Object<Camera>("Cinematic Camera", body.transform).gameObject;
            cinematic.SetActive(false);
            var item = Set(body.AddComponent<Item>(), ("itemName", Items.Vehicle), ("itemDisplayName", Text("Car")), ("collectible", false), ("randomPos", false),
                ("seats", seats), ("doors", doors), ("cinematicCamera", cinematic), ("outline", Object("Outline", body.transform)));
            Commands.FillPlaceholders(item);

            var lights = Object<MeshRenderer>("Lights", car.transform);
            lights.sharedMaterials = new[] { new Material(Shader.Find("Standard")), new Material(Shader.Find("Standard")), new Material(Shader.Find("Standard")) { name = "Light" } };
            Light[] Lights(string what) => new[] { Object<Light>(what, car.transform) };
            LensFlareComponentSRP[] Flares(string what) => new[] { Object<LensFlareComponentSRP>(what, car.transform) };
            Set(car.AddComponent<CarStuffSyncer>(), ("carBody", shell.gameObject), ("lightMat", lights),
                ("redlights", Lights("Brake Light")), ("redlightFlares", Flares("Brake Flare")), ("revlights", Lights("Reverse Light")), ("revlightFlares", Flares("Reverse Flare")),
                ("driverlights", Lights("Head Light")), ("driverlightFlares", Flares("Head Flare")), ("engineSounds", new[] { idle }));
            return car.GetComponent<NetworkObject>();
        }

        // A seat holds the two sitting avatars (male, female) a passenger shows as, suited like the player's rigs for its colours.
        static Transform Seat(string name, Transform car)
        {
            var seat = Object(name, car).transform;
            foreach (var suffix in new[] { "", "F" })
            {
                var sitting = Object<CharacterCustomizationHandler>(suffix == "" ? "Sitting M" : "Sitting F", seat);
                Suit(sitting, sitting.transform, suffix);
                var hitEffect = Object<ParticleSystem>("Hit Effect", sitting.transform).gameObject;
                hitEffect.AddComponent<AudioSource>();
                Set(sitting, ("logos", new[] { new Material(Shader.Find("Standard")) { name = "livethink" } }),
                    ("hitEffect", Set(hitEffect.AddComponent<RandomSoundPlayer2000>(), ("sounds", new[] { new AudioClip() }), ("playOnAwake", false))));
                sitting.gameObject.SetActive(false);
            }
            return seat;
        }

        static UIStuffSetter SceneUi() =>
            UnityEngine.Object.FindObjectsOfType<UIStuffSetter>(true).LastOrDefault(s => s.gameObject.scene.Equals(UnityEngine.SceneManagement.SceneManager.GetActiveScene()));

        /// <summary>The pause, emote and car-key panels UICaller drives, and the payout on the win panel.</summary>
        static void Panels()
        {
            var setter = SceneUi();
            var canvas = setter != null ? setter.transform : Object("Canvas").transform;
            if (setter != null && Serialized.Get(setter, "winPanel") is GameObject win && win != null && win.GetComponent<AddGemsAndRank>() == null)
            {
                var slider = Object<Slider>("Rank Slider", win.transform);
                slider.maxValue = 1000;
                Set(win.AddComponent<AddGemsAndRank>(), ("payoutText", Object<RTLTextMeshPro>("Payout", win.transform)), ("prevRank", Object<Text>("Rank", win.transform)),
                    ("nextRank", Object<Text>("Next Rank", win.transform)), ("rankSlider", slider));
            }
            if (UnityEngine.Object.FindObjectOfType<UICaller>(true) != null) return;
            var emotes = setter != null ? Serialized.Get(setter, "emotePanel") as GameObject : null;
            if (emotes == null) emotes = Object("Emote Panel", canvas);
            var pause = Object("Pause Panel", canvas);
            pause.SetActive(false);
            var keys = Object("Car Keys", canvas);
            var buttons = new[] { "Lock", "Kick", "Remove" }.Select(b => Object<Button>(b, keys.transform)).ToArray();
            var emoteButtons = new[] { "Wave", "Dance", "Sit" }.Select(e => Object(e, emotes.transform)).ToArray();
            foreach (var e in emoteButtons) e.SetActive(false);
            Set(Object<UICaller>("UI Caller", canvas), ("pausePanel", pause), ("emotePanel", emotes), ("menuButton", Object<Button>("Menu", pause.transform)),
                ("carKeysOtherThanSpawn", buttons), ("emoteButtons", emoteButtons), ("carLock", Object<Image>("Car Lock", keys.transform)),
                ("carLocked", new Sprite { name = "Locked" }), ("carUnlocked", new Sprite { name = "Unlocked" }));
        }
    }
}
