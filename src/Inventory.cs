/*
 * Manages a networked player's carried weapons and consumables. It loads counts from the account
 * inventory string, lets the owning player cycle weapons and pick up, use and drop items, and
 * mirrors hand-held models, flashlight light and animations on every peer. Start's inventory setup
 * and the per-frame Update run only on the peer with input authority, which alone holds the
 * InventoryUtil counts. Each RPC here is sent from and run on all peers, so receivers apply
 * visuals from the arguments they get. ShowItemInfo records the selected item name that UseItem
 * and DropItem later act on, while usingItem and doingAnimation, set by the animation coroutine,
 * block input and overlapping animations.
 */
using System.Collections;
using Fusion;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.SceneManagement;

public class Inventory : NetworkBehaviour
{
	[Header("Weapons")]
	[SerializeField] private GameObject knifeVisualPrefab;
	[SerializeField] private LocalizedString knifeName;
	[SerializeField] private LocalizedString knifeDescription;
	[SerializeField] private Item flashlightItemPrefab;
	[SerializeField] private GameObject flashlightVisualPrefab;
	[ColorUsage(true, true)]
	[SerializeField] private Color flashlightEmission;
	[SerializeField] private LocalizedString flashlightName;
	[SerializeField] private LocalizedString flashlightDescription;

	[Header("Items")]
	[SerializeField] private Item almondWaterItemPrefab;
	[SerializeField] private GameObject almondWaterVisualPrefab;
	[SerializeField] private LocalizedString almondWaterName;
	[SerializeField] private LocalizedString almondWaterDescription;
	[SerializeField] private AudioClip almondWaterClip;
	[SerializeField] private Item healthKitItemPrefab;
	[SerializeField] private LocalizedString healthKitName;
	[SerializeField] private LocalizedString healthKitDescription;
	[SerializeField] private AudioClip healthKitClip;
	[SerializeField] private Item marshmallowItemPrefab;
	[SerializeField] private GameObject marshmallowVisualPrefab;
	[SerializeField] private LocalizedString marshmallowName;
	[SerializeField] private LocalizedString marshmallowDescription;
	[SerializeField] private AudioClip marshmallowClip;

	/// <summary>
	/// Skin names are networked strings of at most 64 characters. LoadSkinsAfterASecond compares
	/// knifeSkin and flashlightSkin against material names in skins on every peer.
	/// </summary>
	[Networked, Capacity(64)] public string knifeSkin { get; set; }
	[Networked, Capacity(64)] public string flashlightSkin { get; set; }
	[Networked, Capacity(64)] public string squirtGunSkin { get; set; }
	[Networked, Capacity(64)] public string wallMaskSkin { get; set; }

	/// <summary>
	/// Any material whose name equals knifeSkin or flashlightSkin is applied to both the held model
	/// and the pocket model of that weapon.
	/// </summary>
	[SerializeField] private Material[] skins;

	[Header("Misc")]
	[SerializeField] private LayerMask interactables;
	/// <summary>
	/// blockables stops the line of sight to an item in view and is the mask for melee raycasts;
	/// dropBlockables is only used by DropItem to test each candidate drop direction.
	/// </summary>
	[SerializeField] private LayerMask blockables;
	[SerializeField] private LayerMask dropBlockables;
	[SerializeField] private AudioSource mySource;
	[SerializeField] private AudioClip grabClip;
	[SerializeField] private AudioClip doorOpenAndCloseClip;
	[SerializeField] private AudioClip elevatorClip;
	[SerializeField] private AudioClip hornClip;
	[SerializeField] private Sprite grabItemIcon;
	[SerializeField] private Sprite knifeIcon;
	[SerializeField] private Sprite fistIcon;
	[SerializeField] private Sprite flashlightIcon;
	[SerializeField] private Sprite squirtGunIcon;

	public GameObject knifeVisual;
	public GameObject flashlightVisual;
	public GameObject almondWaterVisual;
	public GameObject knifePocket;
	public GameObject flashlightPocket;
	public GameObject almondWaterPocket;
	public GameObject greasyMarshmallowsVisual;
	public Animator playerSkin;

	/// <summary>
	/// Networked so every peer sees the current weapon. The owner changes it while cycling weapons,
	/// in UseItem, on a flashlight pickup at zero battery, and when the battery runs out.
	/// </summary>
	[Networked] public Items equippedWeapon { get; set; }

	public GameObject flashlightLight;
	private Transform cameraTran;
	/// <summary>
	/// Shared by the interaction raycast in Update and the melee raycasts in the fire RPC; each
	/// call overwrites it.
	/// </summary>
	private RaycastHit hitInfo;
	/// <summary>
	/// Set on the first look at an item, so the clean-up of outline, prompt and eye state only
	/// starts once something has been shown.
	/// </summary>
	private bool shownOnce;
	private AudioSource flashlightSource;
	private RandomSoundPlayer2000 swooshSource;
	/// <summary>
	/// True while AttackCooldown waits. Its value is sent with each fire RPC, and every receiver
	/// skips the attack when it is set.
	/// </summary>
	private bool attackCooldown;
	private bool hornCooldown;
	private WaitForSeconds knifeCooldownAmount;
	private WaitForSeconds flashlightCooldownAmount;
	private WaitForSeconds hornCooldownAmount;
	private WaitForSeconds fistsCooldownAmount;
	private WaitForSeconds drinkingWait;
	private WaitForSeconds marshmallowAnimWait;
	private WaitForSeconds healthkitAnimWait;
	private WaitForSeconds marshmallowWait;
	private Eye eye;
	/// <summary>
	/// True for the duration of an item animation. It stops Update right after the backpack toggle
	/// and pauses battery drain in FixedUpdateNetwork.
	/// </summary>
	private bool usingItem;
	/// <summary>
	/// Display name of the item selected through ShowItemInfo, such as "Almond Water". UseItem and
	/// a DropItem call with the default argument switch on it.
	/// </summary>
	private string currentItem;
	private Item tempItem;
	public bool inDarkArea;
	/// <summary>
	/// Assigned only on the input-authority peer in Start, so any code that reads it must run on
	/// that peer.
	/// </summary>
	private InventoryUtil ThingsInInventory;
	private Item itemInView;
	private ObjectSpawner spawner;
	/// <summary>
	/// Guards RPC_DoAnimation calls so a second item or pickup animation is not started while one
	/// is playing.
	/// </summary>
	private bool doingAnimation;
	/// <summary>
	/// Remembers the last outline turned on, so looking at another collectible switches the old one
	/// off and only one is lit.
	/// </summary>
	private GameObject previousOutline;
	/// <summary>
	/// Instance material of the held flashlight. Emission on it shows the light state, and it is
	/// fetched again after a skin change replaces the material.
	/// </summary>
	private Material flashlightMat;

	/// <summary>
	/// Percent of battery lost per second of network time while the light is on. At 0.5, a full
	/// 100% lasts 200 seconds.
	/// </summary>
	public float batteryDrainingSpeed = 0.5f;

	private int equippedWeaponIndex { get; set; }

	/// <summary>
	/// Caches components and creates each WaitForSeconds once so coroutines can reuse them. Only
	/// the owner continues past the authority check: it waits for gameStarted and one more frame,
	/// then fills the inventory and the UI from the account data.
	/// </summary>
	private IEnumerator Start()
	{
		playerSkin = GetComponent<CharacterCustomizationHandler>().myAnimator;
		flashlightLight = flashlightVisual.transform.GetChild(0).gameObject;
		flashlightSource = flashlightVisual.GetComponent<AudioSource>();
		flashlightMat = flashlightVisual.GetComponent<Renderer>().material;
		flashlightMat.SetColor("_EmissionColor", Color.black);
		flashlightMat.DisableKeyword("_EMISSION");
		spawner = FindObjectOfType<ObjectSpawner>();
		cameraTran = transform.Find("Camera Root/Look Root/Player Camera");
		swooshSource = GetComponent<RandomSoundPlayer2000>();
		eye = GetComponent<Eye>();
		fistsCooldownAmount = new WaitForSeconds(1.5f);
		knifeCooldownAmount = new WaitForSeconds(2f);
		flashlightCooldownAmount = new WaitForSeconds(0.2f);
		hornCooldownAmount = new WaitForSeconds(0.5f);
		drinkingWait = new WaitForSeconds(5f);
		marshmallowAnimWait = new WaitForSeconds(4f);
		healthkitAnimWait = new WaitForSeconds(3f);
		marshmallowWait = new WaitForSeconds(30f);

		// Remote copies stop here and never receive ThingsInInventory.
		if (!Object.HasInputAuthority) {
			yield break;
		}

		ThingsInInventory = GetComponent<InventoryUtil>();
		UIStuff.totalChipsText.text = CommonVars.ourPlayer.score.ToString("N0");
		// Inventory is filled only after the game starts. Update also returns until gameStarted,
		// so it never reads the counts before they exist.
		yield return new WaitUntil(() => CommonVars.ourPlayer.gameStarted);
		UIStuff.actionText.gameObject.SetActive(true);
		yield return CommonVars.oneFrame;

		// For these scene names the action prompt starts empty.
		var sceneName = SceneManager.GetActiveScene().name;
		if (sceneName == "The Hub" || sceneName == "The Manila Room" || sceneName == "Level 6" ||
		    sceneName == "Level 12" || sceneName == "Level 202" || sceneName == "Level 69") {
			UIStuff.actionText.text = "";
		}

		// AccountInfo.inventory is split on '&'. Field 0 is flashlight battery, 1 the squirt gun
		// count, 2 almond water, 3 marshmallows, and 4 health kits. For example, "75&0&3&1&2"
		// gives a flashlight at 75%, no squirt gun, 3 waters, 1 marshmallow pack and 2 kits. A
		// missing field throws IndexOutOfRangeException, and a non-numeric field makes int.Parse
		// or float.Parse throw.
		ThingsInInventory.weapons.Add(Items.Fists, 1);
		ThingsInInventory.weapons.Add(Items.Knife, 1);
		ThingsInInventory.weapons.Add(Items.SquirtGun, int.Parse(AccountInfo.inventory.Split('&')[1]));
		// A battery field of exactly "0" means no flashlight, so its weapon count is 0. Any other
		// value grants it, with the battery clamped to 100.
		if (AccountInfo.inventory.Split('&')[0] != "0") {
			ThingsInInventory.weapons.Add(Items.Flashlight, 1);
			ThingsInInventory.flashlightBattery = float.Parse(AccountInfo.inventory.Split('&')[0]);
			if (ThingsInInventory.flashlightBattery > 100f) {
				ThingsInInventory.flashlightBattery = 100f;
			}
			UIStuff.batteryBar.fillAmount = ThingsInInventory.flashlightBattery / 100f;
		} else {
			ThingsInInventory.weapons.Add(Items.Flashlight, 0);
		}
		ThingsInInventory.items.Add(Items.AlmondWater, int.Parse(AccountInfo.inventory.Split('&')[2]));
		ThingsInInventory.items.Add(Items.GreasyMarshmallows, int.Parse(AccountInfo.inventory.Split('&')[3]));
		ThingsInInventory.items.Add(Items.HealthKit, int.Parse(AccountInfo.inventory.Split('&')[4]));

		// Filled volume is each count times its per-unit volume. For instance, 3 waters at a
		// volume of 2 plus 1 kit at 4 gives 10. The backpack bar shows this value divided by
		// overallCapacity.
		ThingsInInventory.filledVolume += ThingsInInventory.items.Get(Items.AlmondWater) * ThingsInInventory.almondWaterVolumeInInventory;
		ThingsInInventory.filledVolume += ThingsInInventory.items.Get(Items.GreasyMarshmallows) * ThingsInInventory.marshmallowVolumeInInventory;
		ThingsInInventory.filledVolume += ThingsInInventory.items.Get(Items.HealthKit) * ThingsInInventory.healthKitVolumeInInventory;

		UIStuff.flashlightChargeText.text = ThingsInInventory.flashlightBattery.ToString("N0") + "%";
		UIStuff.batteryPercentage.text = ThingsInInventory.flashlightBattery.ToString("N0") + "%";
		UIStuff.almondWaterAmountText.text = ThingsInInventory.items.Get(Items.AlmondWater).ToString();
		UIStuff.marshmallowAmountText.text = ThingsInInventory.items.Get(Items.GreasyMarshmallows).ToString();
		UIStuff.healthKitAmountText.text = ThingsInInventory.items.Get(Items.HealthKit).ToString();
		UIStuff.backpackCapacityBar.fillAmount = ThingsInInventory.filledVolume / ThingsInInventory.overallCapacity;
	}

	/// <summary>
	/// Index 1 of the array sets the knife skin and index 2 the flashlight skin; index 0 is not
	/// read here. A shorter array leaves that skin unchanged. Skin materials are applied after the
	/// delay in LoadSkinsAfterASecond.
	/// </summary>
	public void ImSpawned(string[] skins)
	{
		if (skins.Length > 1) {
			knifeSkin = skins[1];
		}
		if (skins.Length > 2) {
			flashlightSkin = skins[2];
		}
		StartCoroutine(LoadSkinsAfterASecond());
	}

	/// <summary>
	/// Owner-only per-frame input, handled in this order: guards, horn, vehicle early-out, backpack
	/// toggle, weapon cycling, then either interaction with the item in view or an attack.
	/// </summary>
	private void Update()
	{
		if (!Object.HasInputAuthority || !playerSkin || !CommonVars.ourPlayer.gameStarted) {
			return;
		}
		// An open chat blocks all input here unless on-screen input is in use.
		if (CommonVars.chatOpen && !CommonVars.inputManager.onScreenInput) {
			return;
		}
		if (CommonVars.died || CommonVars.usingTerminal) {
			return;
		}

		// The horn works in any vehicle except in the scene named "Level 3". hornCooldown is set
		// by Horn once the RPC arrives locally, which limits the horn to one blast per
		// hornCooldownAmount.
		if (CommonVars.inputManager.horn && !string.IsNullOrEmpty(CommonVars.ourPlayer.inAVehicle) && !hornCooldown) {
			if (SceneManager.GetActiveScene().name != "Level 3") {
				RPC_Horn();
			}
		}

		// While in a vehicle, or while wasInACar is set, the backpack, weapons and interaction
		// below are skipped.
		if (!string.IsNullOrEmpty(CommonVars.ourPlayer.inAVehicle) || CommonVars.ourPlayer.wasInACar) {
			return;
		}

		// Opening the backpack locks camera rotation. With mouse and keyboard it also frees and
		// shows the cursor; closing it reverses both.
		if (CommonVars.inputManager.inventory && !CommonVars.died && !UIStuff.yesNoPanel.activeInHierarchy) {
			UIStuff.backpackPanel.SetActive(!UIStuff.backpackPanel.activeInHierarchy);
			UIStuff.emotePanel.SetActive(false);
			CommonVars.ourPlayer.SetCameraRotationLockState(UIStuff.backpackPanel.activeInHierarchy);
			if (!CommonVars.inputManager.onScreenInput) {
				Cursor.lockState = UIStuff.backpackPanel.activeInHierarchy ? CursorLockMode.None : CursorLockMode.Locked;
				Cursor.visible = UIStuff.backpackPanel.activeInHierarchy;
			}
		}

		if (usingItem) {
			return;
		}
		// A visible cursor without on-screen input, as when the backpack is open, stops weapon
		// switching, pickup and attacks.
		if (Cursor.visible && !CommonVars.inputManager.onScreenInput) {
			return;
		}

		// Forward cycle is Fists → Knife → Flashlight → SquirtGun → Fists, skipping the flashlight
		// or squirt gun unless its weapon count is exactly 1. With neither owned, the knife goes
		// straight back to fists. The current light state is passed so every peer keeps the light
		// as it is.
		if (CommonVars.inputManager.switchWeapons || Input.GetAxis("Mouse ScrollWheel") > 0f) {
			switch (equippedWeapon) {
				case Items.Fists:
					equippedWeapon = Items.Knife;
					break;
				case Items.Knife:
					if (ThingsInInventory.weapons.Get(Items.Flashlight) == 1) {
						equippedWeapon = Items.Flashlight;
					} else if (ThingsInInventory.weapons.Get(Items.SquirtGun) == 1) {
						equippedWeapon = Items.SquirtGun;
					} else {
						equippedWeapon = Items.Fists;
					}
					break;
				case Items.Flashlight:
					if (ThingsInInventory.weapons.Get(Items.SquirtGun) == 1) {
						equippedWeapon = Items.SquirtGun;
					} else {
						equippedWeapon = Items.Fists;
					}
					break;
				case Items.SquirtGun:
					equippedWeapon = Items.Fists;
					break;
			}
			RPC_UpdateVisualBasedOnEquippedWeapon(equippedWeapon, flashlightLight.activeInHierarchy);
		}

		// Backward cycle is the reverse: Fists → SquirtGun → Flashlight → Knife → Fists, with the
		// same count-of-1 checks for skipping.
		if (Input.GetAxis("Mouse ScrollWheel") < 0f) {
			switch (equippedWeapon) {
				case Items.Fists:
					if (ThingsInInventory.weapons.Get(Items.SquirtGun) == 1) {
						equippedWeapon = Items.SquirtGun;
					} else if (ThingsInInventory.weapons.Get(Items.Flashlight) == 1) {
						equippedWeapon = Items.Flashlight;
					} else {
						equippedWeapon = Items.Knife;
					}
					break;
				case Items.Knife:
					equippedWeapon = Items.Fists;
					break;
				case Items.Flashlight:
					equippedWeapon = Items.Knife;
					break;
				case Items.SquirtGun:
					if (ThingsInInventory.weapons.Get(Items.Flashlight) == 1) {
						equippedWeapon = Items.Flashlight;
					} else {
						equippedWeapon = Items.Knife;
					}
					break;
			}
			RPC_UpdateVisualBasedOnEquippedWeapon(equippedWeapon, flashlightLight.activeInHierarchy);
		}

		// An item is in view when a 2-unit ray from the camera hits an interactable and the line
		// from the camera to one unit above the item's transform is not blocked.
		if (Physics.Raycast(cameraTran.position, cameraTran.forward, out hitInfo, 2f, interactables) &&
		    !Physics.Linecast(cameraTran.position, hitInfo.collider.transform.position + Vector3.up, blockables)) {
			shownOnce = true;
			UIStuff.useOrAttackIcon.sprite = grabItemIcon;
			if (eye.currentState != EyeState.Item) {
				eye.Be(EyeState.Item);
			}

			// The Item component may sit on the hit collider itself or on its parent.
			itemInView = hitInfo.collider.gameObject.GetComponent<Item>()
				? hitInfo.collider.gameObject.GetComponent<Item>()
				: hitInfo.collider.transform.parent.gameObject.GetComponent<Item>();

			if (itemInView.collectible && !itemInView.outline.activeInHierarchy) {
				if (previousOutline) {
					previousOutline.SetActive(false);
				}
				previousOutline = itemInView.outline;
				previousOutline.SetActive(true);
			}

			// The prompt shows access text when set, otherwise a pick hint with the charge as a
			// percent for the flashlight and squirt gun. Other collectibles get a pick hint with
			// the count shown only above 1, for example the hint, the name and " (3)" for three
			// waters. Non-collectibles get a use hint, except doors, which show only the name.
			if (!itemInView.itemDisplayName.IsEmpty && !string.IsNullOrEmpty(itemInView.itemDisplayName.GetLocalizedString())) {
				if (!string.IsNullOrEmpty(itemInView.access)) {
					UIStuff.actionText.text = itemInView.itemDisplayName.GetLocalizedString() + " (" + itemInView.access + ")";
				} else if (itemInView.itemName == Items.Flashlight || itemInView.itemName == Items.SquirtGun) {
					UIStuff.actionText.text = LangStrings.hintPick + " " + itemInView.itemDisplayName.GetLocalizedString() + " (" + itemInView.charge.ToString("N0") + "%)";
				} else if (itemInView.collectible) {
					UIStuff.actionText.text = LangStrings.hintPick + " " + itemInView.itemDisplayName.GetLocalizedString() + (itemInView.charge > 1f ? " (" + itemInView.charge.ToString() + ")" : "");
				} else {
					UIStuff.actionText.text = (itemInView.itemName == Items.Door ? "" : LangStrings.hintUse + " ") + itemInView.itemDisplayName.GetLocalizedString() + (itemInView.charge > 1f ? " (" + itemInView.charge.ToString() + ")" : "");
				}
			}

			// Without a use press nothing more happens. With one, the press is spent on the item
			// instead of an attack.
			if (!CommonVars.inputManager.use) {
				return;
			}

			// At least one unit must fit or the pickup is refused. The flashlight and squirt gun
			// count as one unit whatever their charge.
			if (itemInView.collectible) {
				if (ThingsInInventory.overallCapacity - ThingsInInventory.filledVolume < itemInView.volumeInInventory) {
					UIStuff.ShowNotification(LangStrings.inventoryCapacityAlert);
					return;
				}

				// When only part of a stack fits, the item's charge is cut to what fits and the
				// rest is dropped. Example: capacity 10, filled 7, unit volume 1, charge 5 gives
				// free 3 and needed 5, so fitting is 3 and excess is 2. Two units are spawned
				// beside the player and 3 are taken.
				float excess = 0f;
				float freeVolume = ThingsInInventory.overallCapacity - ThingsInInventory.filledVolume;
				float amount = itemInView.itemName == Items.Flashlight || itemInView.itemName == Items.SquirtGun ? 1f : itemInView.charge;
				float neededVolume = itemInView.volumeInInventory * amount;
				if (freeVolume < neededVolume) {
					float fitting = Mathf.Floor(freeVolume / itemInView.volumeInInventory);
					itemInView.charge = fitting;
					excess = amount - fitting;
				}
				if (excess > 0f) {
					// Passing false spawns the excess without checking or deducting inventory
					// counts. The enum is mapped to the display names that DropItem switches on.
					DropItem(int.Parse(Mathf.Floor(excess).ToString()), itemInView.itemName == Items.AlmondWater ? "Almond Water" : itemInView.itemName == Items.GreasyMarshmallows ? "Greasy Marshmallows" : itemInView.itemName == Items.HealthKit ? "Health Kit" : itemInView.itemName.ToString(), false);
				}

				// With the battery already at 100 the flashlight pickup is refused.
				if (itemInView.itemName == Items.Flashlight && ThingsInInventory.flashlightBattery == 100f) {
					UIStuff.ShowNotification(LangStrings.errorHaveItemMaximumReached);
					return;
				}

				if (!doingAnimation) {
					RPC_DoAnimation("Pick Item");
				}

				// Adds the same volume the capacity check used; the charge was already reduced to
				// what fits.
				ThingsInInventory.filledVolume += itemInView.volumeInInventory * (itemInView.itemName == Items.Flashlight || itemInView.itemName == Items.SquirtGun ? 1f : itemInView.charge);
				UIStuff.backpackCapacityBar.fillAmount = ThingsInInventory.filledVolume / ThingsInInventory.overallCapacity;

				switch (itemInView.itemName) {
					case Items.Flashlight:
						// A battery of 0 means the flashlight weapon was removed when it ran dry,
						// so picking one up grants it again and equips it.
						if (ThingsInInventory.flashlightBattery == 0f) {
							ThingsInInventory.weapons.Set(Items.Flashlight, 1);
							equippedWeapon = Items.Flashlight;
							RPC_UpdateVisualBasedOnEquippedWeapon(equippedWeapon, flashlightLight.activeInHierarchy);
						}
						// The battery over 100 is spawned back as a flashlight item. Example:
						// battery 80 plus charge 50 gives overflow 30, a 30% flashlight dropped,
						// and the battery clamped to 100.
						float overflow = 0f;
						if (ThingsInInventory.flashlightBattery + itemInView.charge > 100f) {
							overflow = ThingsInInventory.flashlightBattery + itemInView.charge - 100f;
						}
						ThingsInInventory.flashlightBattery += itemInView.charge;
						if (overflow != 0f) {
							DropItem(int.Parse(Mathf.Floor(overflow).ToString()), "Flashlight", true);
						}
						if (ThingsInInventory.flashlightBattery > 100f) {
							ThingsInInventory.flashlightBattery = 100f;
						}
						UIStuff.batteryBar.fillAmount = ThingsInInventory.flashlightBattery / 100f;
						UIStuff.batteryPercentage.text = ThingsInInventory.flashlightBattery.ToString("N0") + "%";
						UIStuff.flashlightChargeText.text = ThingsInInventory.flashlightBattery.ToString("N0") + "%";
						break;
					case Items.AlmondWater:
						// Adds one per loop pass while i is below the charge, so a whole charge of
						// 3 adds 3, and a fractional 2.5 also adds 3.
						for (int i = 0; i < itemInView.charge; i++) {
							ThingsInInventory.items.Set(Items.AlmondWater, ThingsInInventory.items.Get(Items.AlmondWater) + 1);
						}
						UIStuff.almondWaterAmountText.text = ThingsInInventory.items.Get(Items.AlmondWater).ToString();
						break;
					case Items.GreasyMarshmallows:
						for (int i = 0; i < itemInView.charge; i++) {
							ThingsInInventory.items.Set(Items.GreasyMarshmallows, ThingsInInventory.items.Get(Items.GreasyMarshmallows) + 1);
						}
						UIStuff.marshmallowAmountText.text = ThingsInInventory.items.Get(Items.GreasyMarshmallows).ToString();
						break;
					case Items.HealthKit:
						for (int i = 0; i < itemInView.charge; i++) {
							ThingsInInventory.items.Set(Items.HealthKit, ThingsInInventory.items.Get(Items.HealthKit) + 1);
						}
						// The per-unit kit volume is taken from the item picked up, and later
						// volume sums use it.
						ThingsInInventory.healthKitVolumeInInventory = itemInView.volumeInInventory;
						UIStuff.healthKitAmountText.text = ThingsInInventory.items.Get(Items.HealthKit).ToString();
						break;
					case Items.Chips:
						// Chips are added only while the score is below 2000.
						if (CommonVars.ourPlayer.score < 2000) {
							CommonVars.ourPlayer.AddChips(int.Parse(Mathf.Floor(itemInView.charge).ToString()));
							UIStuff.totalChipsText.text = CommonVars.ourPlayer.score.ToString("N0");
						} else {
							UIStuff.ShowNotification(LangStrings.errorTooManyChipsCollected);
						}
						break;
				}

				// After a pickup the counts are synced by a coroutine and the world item is
				// removed through its own RPC.
				StartCoroutine(ThingsInInventory.SyncInventorySilently());
				itemInView.RPC_KillYourselfRightNow();
				return;
			}

			// Use on a radio, health kit or particle effect that is not collectible does nothing.
			switch (itemInView.itemName) {
				case Items.InvoluntarilyPortableRadio:
				case Items.HealthKit:
				case Items.ParticleEffect:
					return;
				case Items.OfficeTerminal:
					if (!Object.HasInputAuthority) {
						return;
					}
					itemInView.ToggleTerminal();
					return;
				case Items.Door:
					if (itemInView.locked) {
						UIStuff.ShowNotification(LangStrings.notifThisDoorIsLocked);
						return;
					}
					// An exit door leaves the level, and any other door teleports to its target.
					// The sound is the elevator clip when the object name contains "Elevator",
					// otherwise the door clip.
					if (itemInView.isExit) {
						itemInView.ExitThePlayerFromThisLevel();
					} else {
						CommonVars.ourPlayer.TeleportTo(itemInView.doorTeleportTarget.position, itemInView.doorTeleportTarget.rotation);
					}
					if (itemInView.gameObject.name.Contains("Elevator")) {
						mySource.clip = elevatorClip;
					} else {
						mySource.clip = doorOpenAndCloseClip;
					}
					mySource.Play();
					return;
				case Items.Vehicle:
					// A vehicle with no driver can be taken at seat 0 by the owner, whose username
					// matches access, or by anyone when access is "Unlocked".
					if (!itemInView.hasADriver) {
						if (itemInView.access == AccountInfo.username || itemInView.access == "Unlocked") {
							UIStuff.actionText.text = "";
							CommonVars.ourPlayer.EnterOrExitVehicle(true, itemInView, 0);
							return;
						}
						UIStuff.ShowNotification(LangStrings.youAreNotTheOwnerMessage);
						return;
					}
					// Passenger search starts at seat 1 and stops at the first index below Length
					// whose seat transform has exactly two children. If none matches, the loop
					// ends at Length + 1 and the full message shows. Example: with 4 seats where
					// seats[1] fails and seats[2] matches, seat 2 is used.
					byte seat = 1;
					for (; seat <= itemInView.seats.Length; seat++) {
						if (seat < itemInView.seats.Length && itemInView.seats[seat].childCount == 2) {
							break;
						}
					}
					if (seat <= itemInView.seats.Length - 1) {
						UIStuff.actionText.text = "";
						CommonVars.ourPlayer.EnterOrExitVehicle(true, itemInView, seat);
						return;
					}
					UIStuff.ShowNotification(LangStrings.vehicleFullCapacityMessage);
					return;
			}
		} else {
			// With no item in view, use fires the equipped weapon. The sender passes its light
			// state, whether the battery is above 0, and its current cooldown.
			if (CommonVars.inputManager.use) {
				RPC_FireVisualBasedOnEquippedWeapon(equippedWeapon, flashlightLight.activeInHierarchy, ThingsInInventory.flashlightBattery > 0f, attackCooldown);
				return;
			}
			// Looking away clears the outline, prompt and item eye state.
			if (shownOnce) {
				if (itemInView && itemInView.collectible && itemInView.outline.activeInHierarchy) {
					itemInView.outline.SetActive(false);
				}
				if (!string.IsNullOrEmpty(UIStuff.actionText.text)) {
					UIStuff.actionText.text = "";
				}
				if (eye.currentState == EyeState.Item) {
					eye.Be(EyeState.Normal);
				}
			}
			// The grab sprite is swapped back to the weapon's sprite.
			if (UIStuff.useOrAttackIcon.sprite == grabItemIcon) {
				UpdateWeaponIcon();
			}
		}
	}

	/// <summary>
	/// Maps the equipped weapon to the attack-button sprite; any other value leaves the sprite as
	/// it is.
	/// </summary>
	private void UpdateWeaponIcon()
	{
		switch (equippedWeapon) {
			case Items.Fists:
				UIStuff.useOrAttackIcon.sprite = fistIcon;
				return;
			case Items.Knife:
				UIStuff.useOrAttackIcon.sprite = knifeIcon;
				return;
			case Items.Flashlight:
				UIStuff.useOrAttackIcon.sprite = flashlightIcon;
				return;
			case Items.SquirtGun:
				UIStuff.useOrAttackIcon.sprite = squirtGunIcon;
				return;
		}
	}

	/// <summary>
	/// Drains the battery each tick while the owner's light is on. When it hits zero, the light is
	/// turned off on every peer, the flashlight weapon is removed, fists are equipped and the
	/// battery bar animation plays. Example: 1% at 0.5 per second lasts 2 seconds.
	/// </summary>
	public override void FixedUpdateNetwork()
	{
		if (usingItem || !Object.HasInputAuthority || !playerSkin || !flashlightLight || !flashlightLight.activeInHierarchy) {
			return;
		}

		if (ThingsInInventory.flashlightBattery > 0f) {
			ThingsInInventory.flashlightBattery -= batteryDrainingSpeed * Runner.DeltaTime;
			UIStuff.batteryBar.fillAmount = ThingsInInventory.flashlightBattery / 100f;
			UIStuff.batteryPercentage.text = ThingsInInventory.flashlightBattery.ToString("N0") + "%";
			UIStuff.flashlightChargeText.text = ThingsInInventory.flashlightBattery.ToString("N0") + "%";
			return;
		}

		// Reached only once the battery is at or below 0 with the light on. The RPC hides the
		// light, so later ticks return at the guard.
		RPC_TurnOffFlashlight();
		ThingsInInventory.RemoveItem(Items.Flashlight, 1);
		equippedWeapon = Items.Fists;
		RPC_UpdateVisualBasedOnEquippedWeapon(equippedWeapon, flashlightLight.activeInHierarchy);
		UIStuff.batteryBar.GetComponent<Animation>().Play();
	}

	/// <summary>
	/// Runs on every peer: plays the flashlight click, hides the light and turns off emission on
	/// the held model.
	/// </summary>
	[Rpc(RpcSources.All, RpcTargets.All)]
	private void RPC_TurnOffFlashlight(RpcInfo info = default)
	{
		flashlightSource.Play();
		flashlightLight.SetActive(false);
		flashlightMat.SetColor("_EmissionColor", Color.black);
		flashlightMat.DisableKeyword("_EMISSION");
	}

	[Rpc(RpcSources.All, RpcTargets.All)]
	private void RPC_TurnOnFlashlight(RpcInfo info = default)
	{
		flashlightLight.SetActive(true);
		flashlightMat.SetColor("_EmissionColor", flashlightEmission);
		flashlightMat.EnableKeyword("_EMISSION");
	}

	/// <summary>
	/// Fills the info panel for the selected item and sets the maximum drop amount: the count for
	/// consumables and the battery percent for the flashlight. currentItem is recorded first, so an
	/// unmatched name still becomes the selection.
	/// </summary>
	public void ShowItemInfo(string itemName)
	{
		currentItem = itemName;
		switch (itemName) {
			case "Almond Water":
				UIStuff.itemInfoName.text = almondWaterName.GetLocalizedString();
				UIStuff.itemInfoAmount.text = LangStrings.amount + ThingsInInventory.items.Get(Items.AlmondWater).ToString();
				UIStuff.code.maximumDropAmount = ThingsInInventory.items.Get(Items.AlmondWater);
				UIStuff.itemInfoDescription.text = almondWaterDescription.GetLocalizedString();
				return;
			case "Flashlight":
				UIStuff.itemInfoName.text = flashlightName.GetLocalizedString();
				UIStuff.itemInfoAmount.text = LangStrings.amount + ThingsInInventory.flashlightBattery.ToString("N0") + "%";
				UIStuff.code.maximumDropAmount = ThingsInInventory.flashlightBattery;
				UIStuff.itemInfoDescription.text = flashlightDescription.GetLocalizedString();
				return;
			case "Knife":
				UIStuff.itemInfoName.text = knifeName.GetLocalizedString();
				UIStuff.itemInfoAmount.text = "";
				UIStuff.code.maximumDropAmount = 100f;
				UIStuff.itemInfoDescription.text = knifeDescription.GetLocalizedString();
				return;
			case "Health Kit":
				UIStuff.itemInfoName.text = healthKitName.GetLocalizedString();
				UIStuff.itemInfoAmount.text = LangStrings.amount + ThingsInInventory.items.Get(Items.HealthKit).ToString();
				UIStuff.code.maximumDropAmount = ThingsInInventory.items.Get(Items.HealthKit);
				UIStuff.itemInfoDescription.text = healthKitDescription.GetLocalizedString();
				return;
			case "Greasy Marshmallows":
				UIStuff.itemInfoName.text = marshmallowName.GetLocalizedString();
				UIStuff.itemInfoAmount.text = LangStrings.amount + ThingsInInventory.items.Get(Items.GreasyMarshmallows).ToString();
				UIStuff.code.maximumDropAmount = ThingsInInventory.items.Get(Items.GreasyMarshmallows);
				UIStuff.itemInfoDescription.text = marshmallowDescription.GetLocalizedString();
				return;
		}
	}

	/// <summary>
	/// Every peer runs the animation coroutine locally, so models, triggers and sounds match.
	/// </summary>
	[Rpc(RpcSources.All, RpcTargets.All)]
	private void RPC_DoAnimation(string what, RpcInfo info = default)
	{
		StartCoroutine(PlayingAnimation(what));
	}

	/// <summary>
	/// For each known name it sets a trigger, plays a clip and holds usingItem until its wait ends:
	/// drinkingWait, marshmallowAnimWait, healthkitAnimWait, or CommonVars.oneSec for a pickup. The
	/// hand models are shown only for that span. An unknown name only sets and clears
	/// doingAnimation.
	/// </summary>
	private IEnumerator PlayingAnimation(string what)
	{
		doingAnimation = true;
		switch (what) {
			case "Almond Water":
				almondWaterVisual.SetActive(true);
				almondWaterPocket.SetActive(false);
				playerSkin.SetTrigger("drink");
				mySource.clip = almondWaterClip;
				mySource.Play();
				usingItem = true;
				yield return drinkingWait;
				almondWaterVisual.SetActive(false);
				almondWaterPocket.SetActive(true);
				usingItem = false;
				break;
			case "Greasy Marshmallows":
				greasyMarshmallowsVisual.SetActive(true);
				playerSkin.SetTrigger("greasy marshmallows");
				mySource.clip = marshmallowClip;
				mySource.Play();
				usingItem = true;
				yield return marshmallowAnimWait;
				greasyMarshmallowsVisual.SetActive(false);
				usingItem = false;
				break;
			case "Health Kit":
				playerSkin.SetTrigger("health kit");
				mySource.clip = healthKitClip;
				mySource.Play();
				usingItem = true;
				yield return healthkitAnimWait;
				usingItem = false;
				break;
			case "Pick Item":
				playerSkin.SetTrigger("pick");
				mySource.clip = grabClip;
				mySource.Play();
				usingItem = true;
				yield return CommonVars.oneSec;
				usingItem = false;
				break;
		}
		doingAnimation = false;
	}

	[Rpc(RpcSources.All, RpcTargets.All)]
	private void RPC_Horn(RpcInfo info = default)
	{
		StartCoroutine(Horn());
	}

	/// <summary>
	/// Runs on each peer that receives RPC_Horn, so hornCooldown is set on the sender too and holds
	/// for hornCooldownAmount.
	/// </summary>
	private IEnumerator Horn()
	{
		hornCooldown = true;
		mySource.clip = hornClip;
		mySource.Play();
		yield return hornCooldownAmount;
		hornCooldown = false;
	}

	/// <summary>
	/// Applies the item chosen with ShowItemInfo. When hp is above 98, the water and kit cases ask
	/// first, and the confirm callback only removes one unit and plays the animation, with no
	/// healing.
	/// </summary>
	public IEnumerator UseItem()
	{
		switch (currentItem) {
			case "Almond Water":
				if (ThingsInInventory.items.Get(Items.AlmondWater) <= 0) {
					UIStuff.ShowNotification(LangStrings.NoItemAlert);
					yield break;
				}
				if (CommonVars.ourPlayer.hp > 98f) {
					UIStuff.ShowYesNoPanel(LangStrings.healthAlreadyFullTitle, LangStrings.healthAlreadyFullMessage, () => {
						ThingsInInventory.RemoveItem(Items.AlmondWater, 1);
						if (!doingAnimation) {
							RPC_DoAnimation("Almond Water");
						}
					});
					yield break;
				}
				// Heals 20 capped at 100: 90 becomes 100, 50 becomes 70.
				if (CommonVars.ourPlayer.hp + 20f < 100f) {
					CommonVars.ourPlayer.hp += 20f;
				} else {
					CommonVars.ourPlayer.hp = 100f;
				}
				ThingsInInventory.RemoveItem(Items.AlmondWater, 1);
				if (!doingAnimation) {
					RPC_DoAnimation("Almond Water");
				}
				yield break;
			case "Flashlight":
				if (ThingsInInventory.weapons.Get(Items.Flashlight) <= 0) {
					UIStuff.ShowNotification(LangStrings.NoItemAlert);
					yield break;
				}
				equippedWeapon = Items.Flashlight;
				RPC_UpdateVisualBasedOnEquippedWeapon(equippedWeapon, flashlightLight.activeInHierarchy);
				yield break;
			case "Knife":
				if (ThingsInInventory.weapons.Get(Items.Knife) <= 0) {
					UIStuff.ShowNotification(LangStrings.NoItemAlert);
					yield break;
				}
				equippedWeapon = Items.Knife;
				RPC_UpdateVisualBasedOnEquippedWeapon(equippedWeapon, flashlightLight.activeInHierarchy);
				yield break;
			case "Health Kit":
				if (ThingsInInventory.items.Get(Items.HealthKit) <= 0) {
					UIStuff.ShowNotification(LangStrings.NoItemAlert);
					yield break;
				}
				if (CommonVars.ourPlayer.hp > 98f) {
					UIStuff.ShowYesNoPanel(LangStrings.healthAlreadyFullTitle, LangStrings.healthAlreadyFullMessage, () => {
						ThingsInInventory.RemoveItem(Items.HealthKit, 1);
						if (!doingAnimation) {
							RPC_DoAnimation("Health Kit");
						}
					});
					yield break;
				}
				// Heals 50 capped at 100: 40 becomes 90, 60 becomes 100.
				if (CommonVars.ourPlayer.hp + 50f < 100f) {
					CommonVars.ourPlayer.hp += 50f;
				} else {
					CommonVars.ourPlayer.hp = 100f;
				}
				ThingsInInventory.RemoveItem(Items.HealthKit, 1);
				if (!doingAnimation) {
					RPC_DoAnimation("Health Kit");
				}
				yield break;
			// The effect lasts marshmallowWait: energy consumption is halved and regen set to 0.4,
			// then consumption is doubled back and regen set to 0.2.
			case "Greasy Marshmallows":
				if (ThingsInInventory.items.Get(Items.GreasyMarshmallows) <= 0) {
					UIStuff.ShowNotification(LangStrings.NoItemAlert);
					yield break;
				}
				if (!doingAnimation) {
					RPC_DoAnimation("Greasy Marshmallows");
				}
				CommonVars.ourPlayer.gameObject.GetComponent<ControllerKCC>().energyConsumptionSpeed /= 2f;
				CommonVars.ourPlayer.gameObject.GetComponent<ControllerKCC>().energyRegenSpeed = 0.4f;
				eye.Be(EyeState.Drug);
				ThingsInInventory.RemoveItem(Items.GreasyMarshmallows, 1);
				yield return marshmallowWait;
				eye.Be(EyeState.Normal);
				CommonVars.ourPlayer.gameObject.GetComponent<ControllerKCC>().energyConsumptionSpeed *= 2f;
				CommonVars.ourPlayer.gameObject.GetComponent<ControllerKCC>().energyRegenSpeed = 0.2f;
				yield break;
		}
	}

	/// <summary>
	/// Editor-only gizmo: a cyan ray of one unit along forward, starting one unit above the object.
	/// </summary>
	private void OnDrawGizmosSelected()
	{
		Gizmos.color = Color.cyan;
		Gizmos.DrawRay(new Vector3(transform.position.x, transform.position.y + 1f, transform.position.z), transform.forward);
	}

	/// <summary>
	/// Spawns a world item holding dropAmount. The default name drops the current selection.
	/// Dropping is refused when more than 256 Items exist in the scene. With
	/// checkForExistanceInInventory false, the item is spawned without checking or deducting
	/// counts.
	/// </summary>
	public void DropItem(int dropAmount, string item = "CURRENT ITEM", bool checkForExistanceInInventory = true)
	{
		if (FindObjectsOfType<Item>().Length > 256) {
			UIStuff.ShowNotification(LangStrings.errorTooManyItemsDroppedInThisLevel);
			return;
		}

		Vector3 dropPosition;
		var origin = new Vector3(transform.position.x, transform.position.y, transform.position.z);
		// Tries one unit forward, right, left, then back, and the first direction whose line is
		// not blocked wins. The spot is then raised by one unit; with all four blocked, nothing
		// drops.
		if (!Physics.Linecast(origin, origin + transform.forward, dropBlockables)) {
			dropPosition = transform.position + transform.forward;
		} else if (!Physics.Linecast(origin, origin + transform.right, dropBlockables)) {
			dropPosition = transform.position + transform.right;
		} else if (!Physics.Linecast(origin, origin - transform.right, dropBlockables)) {
			dropPosition = transform.position - transform.right;
		} else if (!Physics.Linecast(origin, origin - transform.forward, dropBlockables)) {
			dropPosition = transform.position - transform.forward;
		} else {
			UIStuff.ShowNotification(LangStrings.NoDropSpaceAlert);
			return;
		}
		dropPosition.y++;

		if (item == "CURRENT ITEM") {
			item = currentItem;
		}

		switch (item) {
			case "Almond Water":
				if (ThingsInInventory.items.Get(Items.AlmondWater) < dropAmount && checkForExistanceInInventory) {
					UIStuff.ShowNotification(LangStrings.NoItemAlert);
					return;
				}
				tempItem = CommonVars.netRunner.Spawn(almondWaterItemPrefab);
				tempItem.charge = dropAmount;
				tempItem.transform.SetPositionAndRotation(dropPosition, Quaternion.identity);
				if (checkForExistanceInInventory) {
					ThingsInInventory.RemoveItem(Items.AlmondWater, dropAmount);
				}
				return;
			case "Flashlight":
				// For the flashlight the amount is battery percent. Dropping 40 from 70 leaves 30
				// once RemoveItem deducts it, and the bar and labels are then refreshed.
				if (ThingsInInventory.flashlightBattery < dropAmount && checkForExistanceInInventory) {
					UIStuff.ShowNotification(LangStrings.NoItemAlert);
					return;
				}
				tempItem = CommonVars.netRunner.Spawn(flashlightItemPrefab);
				tempItem.charge = dropAmount;
				tempItem.transform.SetPositionAndRotation(dropPosition, Quaternion.identity);
				if (checkForExistanceInInventory) {
					ThingsInInventory.RemoveItem(Items.Flashlight, dropAmount);
				}
				UIStuff.batteryBar.fillAmount = ThingsInInventory.flashlightBattery / 100f;
				UIStuff.batteryPercentage.text = ThingsInInventory.flashlightBattery.ToString("N0") + "%";
				UIStuff.flashlightChargeText.text = ThingsInInventory.flashlightBattery.ToString("N0") + "%";
				return;
			case "Knife":
				UIStuff.ShowNotification(LangStrings.cantDropKnifeAlert);
				return;
			case "Health Kit":
				if (ThingsInInventory.items.Get(Items.HealthKit) < dropAmount && checkForExistanceInInventory) {
					UIStuff.ShowNotification(LangStrings.NoItemAlert);
					return;
				}
				tempItem = CommonVars.netRunner.Spawn(healthKitItemPrefab);
				tempItem.charge = dropAmount;
				tempItem.transform.SetPositionAndRotation(dropPosition, Quaternion.identity);
				if (checkForExistanceInInventory) {
					ThingsInInventory.RemoveItem(Items.HealthKit, dropAmount);
				}
				return;
			case "Greasy Marshmallows":
				if (ThingsInInventory.items.Get(Items.GreasyMarshmallows) < dropAmount && checkForExistanceInInventory) {
					UIStuff.ShowNotification(LangStrings.NoItemAlert);
					return;
				}
				tempItem = CommonVars.netRunner.Spawn(marshmallowItemPrefab);
				tempItem.charge = dropAmount;
				tempItem.transform.SetPositionAndRotation(dropPosition, Quaternion.identity);
				if (checkForExistanceInInventory) {
					ThingsInInventory.RemoveItem(Items.GreasyMarshmallows, dropAmount);
				}
				return;
		}
	}

	/// <summary>
	/// Instantiates the held models under the hand bones found by these paths, caches the light
	/// child and its audio source, and starts with every held model hidden.
	/// </summary>
	public void SpawnItemVisuals(Animator skin, bool female)
	{
		playerSkin = skin;
		knifeVisual = Instantiate(knifeVisualPrefab, skin.transform.Find("Armature/Hips/Spine/Spine1/Spine2/RightShoulder/RightArm/RightForeArm/RightHand"));
		flashlightVisual = Instantiate(flashlightVisualPrefab, skin.transform.Find("Armature/Hips/Spine/Spine1/Spine2/RightShoulder/RightArm/RightForeArm/RightHand"));
		flashlightLight = flashlightVisual.transform.GetChild(0).gameObject;
		flashlightSource = flashlightVisual.GetComponent<AudioSource>();

		// Female skins get their own knife and flashlight poses. On remote peers the flashlight
		// pose below is applied afterwards and overrides the female one.
		if (female) {
			flashlightVisual.transform.localPosition = new Vector3(-0.1797f, 0.3186f, 0.1129f);
			flashlightVisual.transform.localEulerAngles = new Vector3(28.238f, -28.517f, -68.286f);
			knifeVisual.transform.localPosition = new Vector3(-0.0149f, 0.0761f, 0.0291f);
			knifeVisual.transform.localEulerAngles = new Vector3(3.474f, 77.026f, 152.039f);
		}
		if (!Object.HasInputAuthority) {
			flashlightVisual.transform.localPosition = new Vector3(-0.2083f, 0.2058f, -0.0356f);
			flashlightVisual.transform.localEulerAngles = new Vector3(45.839f, -60.208f, -44.775f);
		}

		almondWaterVisual = Instantiate(almondWaterVisualPrefab, skin.transform.Find("Armature/Hips/Spine/Spine1/Spine2/LeftShoulder/LeftArm/LeftForeArm/LeftHand"));
		greasyMarshmallowsVisual = Instantiate(marshmallowVisualPrefab, skin.transform.Find("Armature/Hips/Spine/Spine1/Spine2/LeftShoulder/LeftArm/LeftForeArm/LeftHand"));

		knifeVisual.SetActive(false);
		knifePocket.SetActive(true);
		flashlightVisual.SetActive(false);
		flashlightLight.SetActive(false);
		flashlightPocket.SetActive(true);
		flashlightVisual.GetComponent<Renderer>().material.SetColor("_EmissionColor", Color.black);
		flashlightVisual.GetComponent<Renderer>().material.DisableKeyword("_EMISSION");
		almondWaterVisual.SetActive(false);
		almondWaterPocket.SetActive(true);
		greasyMarshmallowsVisual.SetActive(false);
		StartCoroutine(LoadSkinsAfterASecond());
	}

	/// <summary>
	/// Waits CommonVars.oneSec, then applies matching skin materials. Assigning a material replaces
	/// the flashlight's instance, so flashlightMat is fetched again and its emission reset to off.
	/// </summary>
	private IEnumerator LoadSkinsAfterASecond()
	{
		yield return CommonVars.oneSec;
		if (!string.IsNullOrEmpty(knifeSkin)) {
			for (int i = 0; i < skins.Length; i++) {
				if (skins[i].name == knifeSkin) {
					knifeVisual.GetComponent<MeshRenderer>().material = skins[i];
					knifePocket.GetComponent<MeshRenderer>().material = skins[i];
				}
			}
		}
		if (!string.IsNullOrEmpty(flashlightSkin)) {
			for (int i = 0; i < skins.Length; i++) {
				if (skins[i].name == flashlightSkin) {
					flashlightVisual.GetComponent<Renderer>().material = skins[i];
					flashlightPocket.GetComponent<Renderer>().material = skins[i];
				}
			}
		}
		flashlightMat = flashlightVisual.GetComponent<Renderer>().material;
		flashlightMat.SetColor("_EmissionColor", Color.black);
		flashlightMat.DisableKeyword("_EMISSION");
	}

	/// <summary>
	/// The owner refreshes its icon. Every peer sets light and emission from the flag, then shows
	/// the chosen weapon in hand and the others in pockets; the squirt gun looks the same as fists.
	/// </summary>
	[Rpc(RpcSources.All, RpcTargets.All)]
	private void RPC_UpdateVisualBasedOnEquippedWeapon(Items currentWeapon, NetworkBool flashlightLightIsOn, RpcInfo info = default)
	{
		if (Object.HasInputAuthority) {
			UpdateWeaponIcon();
		}
		flashlightLight.SetActive(flashlightLightIsOn);
		if (!flashlightLightIsOn) {
			flashlightMat.SetColor("_EmissionColor", Color.black);
			flashlightMat.DisableKeyword("_EMISSION");
		} else {
			flashlightMat.SetColor("_EmissionColor", flashlightEmission);
			flashlightMat.EnableKeyword("_EMISSION");
		}

		switch (currentWeapon) {
			case Items.Fists:
			case Items.SquirtGun:
				playerSkin.SetBool("knife", false);
				playerSkin.SetBool("flashlight", false);
				knifeVisual.SetActive(false);
				knifePocket.SetActive(true);
				flashlightVisual.SetActive(false);
				flashlightPocket.SetActive(true);
				return;
			case Items.Knife:
				playerSkin.SetBool("knife", true);
				playerSkin.SetBool("flashlight", false);
				knifeVisual.SetActive(true);
				knifePocket.SetActive(false);
				flashlightVisual.SetActive(false);
				flashlightPocket.SetActive(true);
				return;
			case Items.Flashlight:
				playerSkin.SetBool("knife", false);
				playerSkin.SetBool("flashlight", true);
				knifeVisual.SetActive(false);
				knifePocket.SetActive(true);
				flashlightVisual.SetActive(true);
				flashlightPocket.SetActive(false);
				return;
		}
	}

	/// <summary>
	/// The cooldown flag comes from the sender, so all peers skip together. Only the owner raycasts
	/// and applies hits, 10 for fists and 30 for the knife; other peers only play the animation and
	/// sound.
	/// </summary>
	[Rpc(RpcSources.All, RpcTargets.All)]
	private void RPC_FireVisualBasedOnEquippedWeapon(Items currentWeapon, NetworkBool flashlightLightIsOn, NetworkBool haveEnoughBattery, NetworkBool cooldown, RpcInfo info = default)
	{
		if (cooldown) {
			return;
		}

		switch (currentWeapon) {
			case Items.Fists:
				if (Object.HasInputAuthority && Physics.Raycast(cameraTran.position, cameraTran.forward, out hitInfo, 2f, blockables)) {
					// Hits on layer 6, other than this object, and on layer 12 only show
					// notifications. Fists still hit an Entity after them, while the knife stops
					// before hitting.
					if (hitInfo.collider.gameObject.layer == 6 && hitInfo.collider.gameObject != gameObject) {
						UIStuff.ShowNotification(LangStrings.errorFriendlyFireIsOff);
					}
					if (hitInfo.collider.gameObject.layer == 12) {
						UIStuff.ShowNotification("NPC interaction coming soon!");
					}
					if (hitInfo.collider.gameObject.GetComponent<Entity>()) {
						hitInfo.collider.gameObject.GetComponent<Entity>().RPC_Hit(10, Object);
					}
				}
				playerSkin.SetTrigger("punch");
				swooshSource.RandomIt();
				break;
			case Items.Knife:
				if (Object.HasInputAuthority && Physics.Raycast(cameraTran.position, cameraTran.forward, out hitInfo, 2f, blockables)) {
					if (hitInfo.collider.gameObject.layer == 6 && hitInfo.collider.gameObject != gameObject) {
						UIStuff.ShowNotification(LangStrings.errorFriendlyFireIsOff);
						break;
					}
					if (hitInfo.collider.gameObject.layer == 12) {
						UIStuff.ShowNotification("NPC interaction coming soon!");
						break;
					}
					if (hitInfo.collider.gameObject.GetComponent<Entity>()) {
						hitInfo.collider.gameObject.GetComponent<Entity>().RPC_Hit(30, Object);
					} else {
						// A knife hit on something without an Entity spawns the knife effect at
						// the hit point instead.
						spawner.SpawnKnifeEffect(hitInfo.point, hitInfo.normal);
					}
				}
				playerSkin.SetBool("knife", true);
				playerSkin.SetTrigger("stab");
				swooshSource.RandomIt();
				break;
			case Items.Flashlight:
				flashlightSource.Play();
				// In the scene named "Level 6" the flashlight clicks but never toggles.
				if (SceneManager.GetActiveScene().name == "Level 6") {
					if (Object.HasInputAuthority) {
						UIStuff.ShowNotification(LangStrings.errorFlashlightsDontWorkOnThisLevel);
					}
				} else if (haveEnoughBattery) {
					// Toggles from the sender's light flag rather than local state, so every peer
					// ends up in the same state.
					flashlightLight.SetActive(!flashlightLightIsOn);
					if (!flashlightLightIsOn) {
						flashlightMat.SetColor("_EmissionColor", flashlightEmission);
						flashlightMat.EnableKeyword("_EMISSION");
					} else {
						flashlightMat.SetColor("_EmissionColor", Color.black);
						flashlightMat.DisableKeyword("_EMISSION");
					}
					// When the owner turns the light on in a dark area, every Smiler within 5
					// units gets its attack state set.
					if (inDarkArea && Object.HasInputAuthority && !flashlightLightIsOn && FindObjectsOfType<Entity>().Length != 0) {
						foreach (Entity entity in FindObjectsOfType<Entity>()) {
							if (Vector3.Distance(entity.transform.position, transform.position) < 5f && entity.entityName == EntityType.Smiler) {
								entity.RPC_SetSmilerAttackState(Object, true);
							}
						}
					}
				} else if (Object.HasInputAuthority) {
					// With no battery the owner's battery bar animation plays instead.
					UIStuff.batteryBar.GetComponent<Animation>().Play();
				}
				break;
			case Items.SquirtGun:
				break;
		}

		// Only the owner runs the cooldown, since only its attackCooldown is sent with later fire
		// RPCs.
		if (Object.HasInputAuthority) {
			StartCoroutine(AttackCooldown());
		}
	}

	/// <summary>
	/// The wait depends on the weapon equipped when the coroutine starts: fistsCooldownAmount,
	/// knifeCooldownAmount or flashlightCooldownAmount. For the squirt gun the flag is cleared in
	/// the same frame.
	/// </summary>
	private IEnumerator AttackCooldown()
	{
		attackCooldown = true;
		switch (equippedWeapon) {
			case Items.Fists:
				yield return fistsCooldownAmount;
				break;
			case Items.Knife:
				yield return knifeCooldownAmount;
				break;
			case Items.Flashlight:
				yield return flashlightCooldownAmount;
				break;
			case Items.SquirtGun:
				break;
		}
		attackCooldown = false;
	}

	/// <summary>
	/// Marks the player as in a dark area and switches the eye state unless it shows an item. If
	/// the light is already on, the owner sets the attack state on each Smiler within 5 units.
	/// </summary>
	public void InDarkArea()
	{
		inDarkArea = true;
		if (eye.currentState != EyeState.DarkArea && eye.currentState != EyeState.Item) {
			eye.Be(EyeState.DarkArea);
		}
		if (flashlightLight.activeInHierarchy && Object.HasInputAuthority && FindObjectsOfType<Entity>().Length != 0) {
			foreach (Entity entity in FindObjectsOfType<Entity>()) {
				if (Vector3.Distance(entity.transform.position, transform.position) < 5f && entity.entityName == EntityType.Smiler) {
					entity.RPC_SetSmilerAttackState(Object, true);
				}
			}
		}
	}

	/// <summary>
	/// Leaves the dark area and resets a dark eye state. The owner clears the attack state on every
	/// Smiler in the scene, at any distance.
	/// </summary>
	public void OutOfDarkArea()
	{
		inDarkArea = false;
		if (eye.currentState == EyeState.DarkArea) {
			eye.Be(EyeState.Normal);
		}
		if (Object.HasInputAuthority && FindObjectsOfType<Entity>().Length != 0) {
			foreach (Entity entity in FindObjectsOfType<Entity>()) {
				if (entity.entityName == EntityType.Smiler) {
					entity.RPC_SetSmilerAttackState(Object, false);
				}
			}
		}
	}
}
