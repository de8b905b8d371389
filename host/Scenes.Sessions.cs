// The Menu's session controls and the level scenes' players, spawner, HUD and cameras.
using System.Collections.Generic;
using System.Linq;
using Fusion;
using Fusion.Addons.SimpleKCC;
using RTLTMPro;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;
using UnityStandardAssets.Cameras;

namespace Host
{
    public static partial class Scenes
    {
        /// <summary>The level being built's player prefab (the one ObjectSpawner spawns), for the level's other parts.</summary>
        public static Player PlayerPrefab { get; private set; }

        /// <summary>
        /// Builds the Menu's session controls on the given canvas. The UICaller is created and
        /// passed straight to Commands.FillPlaceholders, and its return value is not kept. The
        /// Private Game component gets its Room Name input as a child of its own object.
        /// </summary>
        static void MenuSessions(Transform canvas)
        {
            Commands.FillPlaceholders(Object<UICaller>("UI Caller", canvas));
            var privateGame = Object<PrivateGame>("Private Game", canvas);
            // The input field sits under the Private Game object rather than the canvas, and is
            // bound to its serialized roomName field.
            Set(privateGame, ("roomName", Object<InputField>("Room Name", privateGame.transform)));
        }

        /// <summary>
        /// Every level scene in Register is built by this one method, and the name is only passed
        /// on to LevelGameplay at the end. The tagged parents and points come first, then the HUD,
        /// then the leaderboard row and player prefab, then the spawner. LevelGameplay runs last,
        /// so it can use PlayerPrefab and the spawner.
        /// </summary>
        static void Level(string name)
        {
            // The fallback camera carries the MainCamera tag and a PlayerCamera component with
            // followPower 5.
            var fallback = Object("Fallback Camera", null, "MainCamera");
            fallback.AddComponent<Camera>();
            Set(fallback.AddComponent<PlayerCamera>(), ("followPower", 5f));
            // The floor collider is 1 unit high with its centre at y = -0.5, so its top face lies
            // at y = 0. It covers 200 × 200 units centred on the origin.
            Set(Object<BoxCollider>("Floor"), ("center", new Vector3(0, -0.5f, 0)), ("size", new Vector3(200, 1, 200)));
            // These empty parents are created at the root and tagged (PlayersParent, Respawn,
            // WanderPoints, VehiclesParent).
            Object("Players", null, "PlayersParent");
            var respawn = Object("Spawn Points", null, "Respawn").transform;
            // Four spawn points sit in a row along x under the Respawn parent: i = 0..3 gives x =
            // 0, 3, 6, 9, with y = 0 and z = 0.
            for (int i = 0; i < 4; i++) Object("Spawn Point " + i, respawn).transform.position = new Vector3(i * 3, 0, 0);
            var wander = Object("Wander Points", null, "WanderPoints").transform;
            // Four wander points sit along x at 0, 5, 10 and 15, all at z = 10.
            for (int i = 0; i < 4; i++) Object("Wander Point " + i, wander).transform.position = new Vector3(i * 5, 0, 10);
            Object("Vehicles", null, "VehiclesParent");

            // Hud looks up the UIStuffSetter on this canvas, so it needs a canvas made by
            // Interface, which adds that component.
            Hud(Interface("Canvas"));
            // The row is built first because the player's playerScoreboardName field takes it.
            // PlayerPrefab is set before the spawner so that _playerPrefab and LevelGameplay both
            // get the same prefab.
            PlayerPrefab = PlayerPrefabFor(Row());
            var spawner = Object("Object Spawner");
            // NetworkObject, GameManager and ObjectSpawner all sit on the one Object Spawner
            // GameObject.
            spawner.AddComponent<NetworkObject>();
            spawner.AddComponent<GameManager>();
            // Apart from the player prefab, every collection the spawner is given is empty: items,
            // entities, vehicles and all four kinds of spawn points.
            Set(spawner.AddComponent<ObjectSpawner>(), ("_playerPrefab", PlayerPrefab), ("items", new List<Item>()), ("entities", new Entity[0]),
                ("entitySpawnPoints", new Transform[0]), ("itemSpawnPoints", new Transform[0]), ("itemWallSpawnPoints", new Transform[0]),
                ("vehicleSpawnPoints", new Transform[0]), ("vehicles", new NetworkObject[0]));
            // This runs last, after the HUD, PlayerPrefab and spawner exist.
            LevelGameplay(name);
        }

        /// <summary>The in-level HUD on the level's canvas: the bars, the countdown, the leaderboard, the panels and the item counters.</summary>
        static UIStuffSetter Hud(Transform canvas)
        {
            // The component is fetched, not added, so this depends on Interface having already put
            // a UIStuffSetter on the canvas.
            var ui = canvas.GetComponent<UIStuffSetter>();
            // Panels that start hidden are built with Closed. The bars, texts and images start
            // active.
            Set(ui, ("healthBar", Bar("Health Bar", canvas)), ("energyBar", Bar("Energy Bar", canvas)), ("batteryBar", Bar("Battery Bar", canvas)),
                ("gameReadyText", Object("Get Ready", canvas)), ("leaderboard", Object("Leaderboard", canvas).transform),
                ("losePanel", Closed("Lose Panel", canvas)), ("winPanel", Closed("Win Panel", canvas)), ("winText", Object<RTLTextMeshPro>("Win Text", canvas)),
                ("backpackPanel", Closed("Backpack Panel", canvas)), ("emotePanel", Closed("Emote Panel", canvas)),
                ("actionText", Object<RTLTextMeshPro>("Action Text", canvas)), ("chat", Closed("Chat", canvas)), ("chatNotif", Closed("Chat Notification", canvas)),
                ("cursorAlert", Closed("Cursor Alert", canvas)), ("speedometer", Object<Text>("Speedometer", canvas)),
                ("carKey", Closed("Car Key", canvas)), ("carKeyLock", Closed("Car Key Lock", canvas)), ("carLogo", Object<Image>("Car Logo", canvas)),
                ("eyeAnimator", Object<Animator>("Eye", canvas)), ("backpackCapacityBar", Object<Image>("Backpack Capacity", canvas)),
                ("useOrAttackIcon", Object<Image>("Use Or Attack", canvas)), ("dropAmount", Object<InputField>("Drop Amount", canvas)));
            // Any change to the Drop Amount text calls DropAmountChanged; the new value itself is
            // ignored. MenuSettings wires the menu's field the same way.
            Widget<InputField>(ui, "dropAmount").onValueChanged.AddListener(_ => ui.DropAmountChanged());
            ((Text)Serialized.Get(ui, "speedometer")).gameObject.SetActive(false);
            ((RTLTextMeshPro)Serialized.Get(ui, "actionText")).gameObject.SetActive(false);
            // Each item info text is a canvas child named exactly after the field it fills.
            foreach (var info in new[] { "itemInfoAmount", "itemInfoName", "itemInfoDescription" })
                Set(ui, (info, Object<RTLTextMeshPro>(info, canvas)));
            // The counters are plain UI Text objects, again named after their fields.
            foreach (var counter in new[] { "almondWaterAmountText", "marshmallowAmountText", "realityFreshnerAmountText", "healthKitAmountText",
                         "flashlightChargeText", "squirtGunChargeText", "totalChipsText" })
                Set(ui, (counter, Object<Text>(counter, canvas)));
            // Level does not use this return value.
            return ui;
        }

        /// <summary>
        /// The object is deactivated right after it is created, so it stays hidden until a script
        /// turns it on.
        /// </summary>
        static GameObject Closed(string name, Transform parent)
        {
            var go = Object(name, parent);
            go.SetActive(false);
            return go;
        }

        /// <summary>A HUD bar: the fill image (with its flash animation), an icon, and the percentage as its second child.</summary>
        static Image Bar(string name, Transform parent)
        {
            // The bar's fill Image and its Animation sit on the bar object itself. The children
            // are created in a fixed order: Icon is child 0 and Percentage is child 1.
            var bar = Object<Image>(name, parent);
            bar.gameObject.AddComponent<Animation>();
            Object<Image>("Icon", bar.transform);
            Object<Text>("Percentage", bar.transform);
            return bar;
        }

        /// <summary>The leaderboard row Player.Spawned puts on the leaderboard; ReportPlayer and Moderation read its children by index and name.</summary>
        static GameObject Row()
        {
            // The child order below fixes the indices: Profile Picture 0, Platform Icon 1,
            // Username 2, Rank BG 3, Rank 4, Special Rank 5, Report Button 6, Report Panel 7,
            // Moderation 8.
            var row = Engine.Prefab(Object("Player Row"));
            Object<Image>("Profile Picture", row.transform);
            Object<Image>("Platform Icon", row.transform);
            Object<Text>("Username", row.transform);
            Object<Image>("Rank BG", row.transform);
            Object<Text>("Rank", row.transform);
            Object<Text>("Special Rank", row.transform);
            Object<Button>("Report Button", row.transform);
            var report = Object<ReportPlayer>("Report Panel", row.transform);
            // The gameName here is the same "backrooms" string given to Moderation below and to
            // NetManager in Startup.
            Set(report, ("gameName", "backrooms"));
            // The report panel is deactivated only after its field is set, so the row starts with
            // it hidden.
            report.gameObject.SetActive(false);
            var moderation = Object<Moderation>("Moderation", row.transform);
            // Mod Panel is a hidden child of the Moderation object, and the ban reason field and
            // admin lock are its children.
            var modPanel = Closed("Mod Panel", moderation.transform);
            // LayerMask 1 has only bit 0 set, so onlyDefaultLayer covers just Unity's Default
            // layer.
            Set(moderation, ("gameName", "backrooms"), ("modPanel", modPanel), ("banReason", Object<InputField>("Ban Reason", modPanel.transform)),
                ("adminLock", Object("Admin Lock", modPanel.transform)), ("onlyDefaultLayer", (LayerMask)1));
            // The Moderation object also starts inactive, like the report panel.
            moderation.gameObject.SetActive(false);
            return row;
        }

        /// <summary>The player: the network object with its movement, inventory, look and hints, the camera rig, the name tag, the effects and three skin rigs.</summary>
        static Player PlayerPrefabFor(GameObject row)
        {
            // The root carries the Player tag. The AudioSource kept as source is later given to
            // Inventory as mySource.
            var root = Engine.Prefab(Object("Player", null, "Player"));
            root.AddComponent<NetworkObject>();
            root.AddComponent<CapsuleCollider>();
            root.AddComponent<Rigidbody>();
            var source = root.AddComponent<AudioSource>();
            // The sound player gets a single blank AudioClip and does not play on awake.
            Set(root.AddComponent<RandomSoundPlayer2000>(), ("sounds", new[] { new AudioClip() }), ("playOnAwake", false));
            Object<ReflectionProbe>("Reflection Probe", root.transform);

            // This builds the hierarchy Player/Camera Root/Look Root/Player Camera. Look Root
            // carries both the camShake Animator and the HandHeldCam, and MouseLook later uses it
            // for both yaw and pitch.
            var lookRoot = Object("Look Root", Object("Camera Root", root.transform).transform);
            var camShake = lookRoot.AddComponent<Animator>();
            var handHeld = lookRoot.AddComponent<HandHeldCam>();
            var camera = Object<Camera>("Player Camera", lookRoot.transform);
            camera.gameObject.AddComponent<Animator>();
            // The KCCCamera starts disabled.
            camera.gameObject.AddComponent<KCCCamera>().enabled = false;

            // Name tag layout: Username text under the Name image, Rank text under the Rank BG
            // image, and the HP Bar image under an HP object.
            var tag = Object<FollowButDontRotateLOL>("Name Tag", root.transform).transform;
            var username = Object<Text>("Username", Object<Image>("Name", tag).transform);
            var rank = Object<Text>("Rank", Object<Image>("Rank BG", tag).transform);
            var hp = Object<Image>("HP Bar", Object("HP", tag).transform);
            var hitEffect = Object<ParticleSystem>("Hit Effect", root.transform);
            hitEffect.gameObject.AddComponent<AudioSource>();
            // oof is the hit effect's sound player. It is kept for the skin's hitEffect field,
            // while Player's hitEffect field gets the ParticleSystem itself.
            var oof = Set(hitEffect.gameObject.AddComponent<RandomSoundPlayer2000>(), ("sounds", new[] { new AudioClip() }), ("playOnAwake", false));
            var startingEffect = Object<ParticleSystem>("Starting Effect", root.transform);
            startingEffect.gameObject.AddComponent<AudioSource>();

            root.AddComponent<SimpleKCC>();
            // camShake and camShakeCode come from Look Root. Energy is consumed at 0.1 and
            // regenerated at 0.2, and the walking and running delays are 0.5 and 0.3.
            Set(root.AddComponent<ControllerKCC>(), ("camShake", camShake), ("camShakeCode", handHeld), ("energyConsumptionSpeed", 0.1f),
                ("energyRegenSpeed", 0.2f), ("TransformLocal", true), ("walkingDelay", 0.5f), ("runningDelay", 0.3f));
            var player = root.AddComponent<Player>();
            // Player gets 12 profile sprites named PFP 0 to PFP 11 and 5 platform icons named
            // Platform 0 to Platform 4. Its blockables mask covers only layer 0.
            Set(player, ("playerScoreboardName", row), ("gemEffect", Object("Gem Effect", root.transform)), ("usernameText", username), ("rankText", rank),
                ("hpBar", hp), ("hitEffect", hitEffect), ("startingEffect", startingEffect), ("blockables", (LayerMask)1),
                ("profilePics", Enumerable.Range(0, 12).Select(i => new Sprite { name = "PFP " + i }).ToArray()),
                ("platformIcons", Enumerable.Range(0, 5).Select(i => new Sprite { name = "Platform " + i }).ToArray()));

            // The customization handler and the inventory must exist before the rigs, because Rig
            // writes fields into both.
            var skin = root.AddComponent<CharacterCustomizationHandler>();
            var inventory = root.AddComponent<Inventory>();
            // Rig appends the suffix to the field names it sets. For example, knifeVisual becomes
            // knifeVisual for the male rig, knifeVisualF for the female rig and
            // knifeVisualFirstPerson for the first-person rig.
            var male = Rig("Male", root.transform, skin, inventory, "");
            var female = Rig("Female", root.transform, skin, inventory, "F");
            var firstPerson = Rig("First Person", root.transform, skin, inventory, "FirstPerson");
            Set(skin, ("myAnimatorM", male), ("myAnimatorF", female), ("myAnimatorFirstPerson", firstPerson), ("hitEffect", oof),
                ("logos", new[] { new Material(Shader.Find("Standard")) { name = "livethink" } }), ("femaleOofSounds", new[] { new AudioClip() }));
            // Of the three rigs, only the first-person rig is listed in destroyWhenNotMyPlayer.
            Set(player, ("destroyWhenNotMyPlayer", new[] { firstPerson.gameObject }));
            // The mask 1 << 8 = 256 selects layer 8 alone for interactables. The blocking masks
            // select layer 0.
            Set(inventory, ("mySource", source), ("skins", new Material[0]), ("interactables", (LayerMask)(1 << 8)), ("blockables", (LayerMask)1),
                ("dropBlockables", (LayerMask)1));
            // Each of the four item fields gets its own prefab with a NetworkObject and an Item,
            // named after the field.
            foreach (var item in new[] { "flashlightItemPrefab", "almondWaterItemPrefab", "healthKitItemPrefab", "marshmallowItemPrefab" })
            {
                var prefab = Engine.Prefab(Object(item));
                prefab.AddComponent<NetworkObject>();
                Set(inventory, (item, prefab.AddComponent<Item>()));
            }
            // This runs after all the explicit Set calls on the inventory.
            Commands.FillPlaceholders(inventory);
            root.AddComponent<InventoryUtil>();
            root.AddComponent<Eye>();
            // Yaw and pitch both act on Look Root, and rotateY is turned off.
            Set(root.AddComponent<MouseLook>(), ("yawTransform", lookRoot.transform), ("pitchTransform", lookRoot.transform), ("rotateY", false));
            // InfoShower on the camera uses the same layer 8 and layer 0 masks as Inventory.
            Set(camera.gameObject.AddComponent<InfoShower>(), ("myPlayer", player), ("interactables", (LayerMask)(1 << 8)), ("blockables", (LayerMask)1));
            return player;
        }

        /// <summary>One skin rig: its animator with the bones the item visuals hang from, its suit renderers and its item visuals
        /// (a flashlight keeps its light as child 0).</summary>
        static Animator Rig(string name, Transform parent, CharacterCustomizationHandler skin, Inventory inventory, string suffix)
        {
            var rig = Object<Animator>(name, parent);
            // Path creates the chain Armature/Hips/Spine/Spine1/Spine2 under the rig. Both arm
            // chains below start from Spine2, so the two shoulders share that bone.
            var spine = Path(rig.transform, "Armature/Hips/Spine/Spine1/Spine2");
            var right = Path(spine, "RightShoulder/RightArm/RightForeArm/RightHand");
            var left = Path(spine, "LeftShoulder/LeftArm/LeftForeArm/LeftHand");
            // Each visual hangs from the given hand and has a MeshRenderer, an AudioSource and an
            // inactive Light as child 0. It is stored in the skin field named field + suffix, and
            // the whole visual starts inactive.
            GameObject Visual(string field, Transform hand)
            {
                var go = Object(field, hand);
                go.AddComponent<MeshRenderer>();
                go.AddComponent<AudioSource>();
                Object<Light>("Light", go.transform).gameObject.SetActive(false);
                Serialized.Set(skin, field + suffix, go);
                go.SetActive(false);
                return go;
            }
            // The knife, flashlight and squirt gun go on the right hand. Almond water,
            // marshmallows and the wall mask go on the left hand.
            var knife = Visual("knifeVisual", right);
            var flashlight = Visual("flashlightVisual", right);
            var almondWater = Visual("almondWaterVisual", left);
            var marshmallows = Visual("greasyMarshmallowsVisual", left);
            Visual("squirtGunVisual", right);
            Visual("wallMaskVisual", left);
            // The first-person rig gets only its suit and gloves renderers and returns early. It
            // has no pockets, no Suit call and no Inventory fields.
            if (suffix == "FirstPerson")
            {
                Set(skin, ("suitFirstPerson", Object<SkinnedMeshRenderer>("Suit", rig.transform)), ("glovesFirstPerson", Object<SkinnedMeshRenderer>("Gloves", rig.transform)));
                return rig;
            }
            // The three pocket objects hang from Spine2. Every third-person rig's pockets go into
            // the skin fields, but only the male rig's pockets (suffix "") go into the Inventory.
            foreach (var pocket in new[] { "knifePocket", "flashlightPocket", "almondWaterPocket" })
            {
                var go = Object(pocket, spine);
                go.AddComponent<MeshRenderer>();
                Serialized.Set(skin, pocket + suffix, go);
                if (suffix == "") Serialized.Set(inventory, pocket, go);
            }
            // Inventory's item visuals come only from the male rig. The female rig's visuals are
            // bound on the skin handler alone.
            if (suffix == "")
                Set(inventory, ("knifeVisual", knife), ("flashlightVisual", flashlight), ("almondWaterVisual", almondWater), ("greasyMarshmallowsVisual", marshmallows));
            Suit(skin, rig.transform, suffix);
            return rig;
        }

        /// <summary>A rig's visor (its colour in material slot 1), head, logo and the suit renderers ApplyCustomization colours.</summary>
        static void Suit(CharacterCustomizationHandler skin, Transform rig, string suffix)
        {
            // The visor gets two separate Standard materials, so slots 0 and 1 can be changed
            // independently.
            var visor = Object<MeshRenderer>("Visor", rig);
            visor.sharedMaterials = new[] { new Material(Shader.Find("Standard")), new Material(Shader.Find("Standard")) };
            // Visor, Head and Logo are bound under the field names visor, head and logo plus the
            // suffix, such as visorF for the female rig.
            Set(skin, ("visor" + suffix, visor), ("head" + suffix, Object("Head", rig)), ("logo" + suffix, Object<DecalProjector>("Logo", rig)));
            // The five renderers are named after their base fields. The male rig fills suit, and
            // the female rig fills suitF.
            foreach (var part in new[] { "suit", "suitHead", "gloves", "belt", "shoes" })
                Set(skin, (part + suffix, Object<SkinnedMeshRenderer>(part, rig)));
        }

        /// <summary>
        /// The path is split on '/'. For each segment the method reuses an existing child found by
        /// Transform.Find or creates a new one, and it returns the deepest transform. Calling it
        /// twice with the same path returns the same object, which is how both arm paths join the
        /// one Spine2.
        /// </summary>
        static Transform Path(Transform parent, string path)
        {
            foreach (var name in path.Split('/')) parent = parent.Find(name) ?? Object(name, parent).transform;
            return parent;
        }
    }
}
