// The Menu's account and community screens.
using System;
using System.Linq;
using RTLTMPro;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;

namespace Host
{
    public static partial class Scenes
    {
        /// <summary>
        /// Makes four sprites named "Profile Picture 0" to "Profile Picture 3". Each call builds a
        /// fresh array, so every component gets its own.
        /// </summary>
        static Sprite[] ProfilePictures() => Enumerable.Range(0, 4).Select(i => new Sprite { name = "Profile Picture " + i }).ToArray();

        /// <summary>
        /// Materials use the Standard shader and are named so that the skin and logo materials can
        /// be told apart when printed.
        /// </summary>
        static Material AccountMaterial(string name) => new Material(Shader.Find("Standard")) { name = name };

        /// <summary>Account settings (MelvarelAccountSettings with the SaveAndLoad beside it): the Menu's, or the Startup scene's page in startup mode.</summary>
        static GameObject AccountSettings(Transform canvas, bool startup)
        {
            // SaveAndLoad sits on the same object as MelvarelAccountSettings.
            var settings = Object("Account Settings", canvas);
            settings.AddComponent<SaveAndLoad>();
            // The reset code panel is created hidden, and the reset code input sits under it.
            var resetCodePanel = Object("Reset Code Panel", settings.transform);
            resetCodePanel.SetActive(false);
            // In startup mode the same object serves the Startup scene's page. Every reference is
            // a named child of the settings object.
            Set(settings.AddComponent<MelvarelAccountSettings>(), ("gameName", "backrooms"), ("startup", startup),
                ("displayUsername", Object<Text>("Username", settings.transform)), ("displayEmail", Object<RTLTextMeshPro>("Email", settings.transform)),
                ("displayEditDate", Object<Text>("Edit Date", settings.transform)), ("displayCreationDate", Object<Text>("Creation Date", settings.transform)),
                ("newUsername", Object<InputField>("New Username", settings.transform)), ("newPassword", Object<InputField>("New Password", settings.transform)),
                ("newEmail", Object<InputField>("New Email", settings.transform)), ("autoLogin", Object<Toggle>("Auto Login", settings.transform)),
                ("resetCodePanel", resetCodePanel), ("resetCode", Object<InputField>("Reset Code", resetCodePanel.transform)),
                ("emailAlert", Object("Email Alert", settings.transform)), ("profilePics", ProfilePictures()),
                ("profilePictureImage", Object<Image>("Profile Picture", settings.transform)), ("claimDonorButton", Object("Claim Donor", settings.transform)));
            return settings;
        }

        static void MenuAccount(Transform canvas)
        {
            // The Menu always gets the non-startup variant.
            AccountSettings(canvas, false);

            // The account panel; its rank badge is the rank text's parent.
            var panel = Object("Account Panel", canvas);
            // The rank text is created under the badge, not under the panel.
            var badge = Object<Image>("Rank Badge", panel.transform);
            Set(panel.AddComponent<DisplayAccountInfo>(), ("username", Object<Text>("Username", panel.transform)), ("rank", Object<Text>("Rank", badge.transform)),
                ("gems", Object<Text>("Chips", panel.transform)), ("specialAccess", Object<Text>("Special Access", panel.transform)),
                ("profilePictureImage", Object<Image>("Profile Picture", panel.transform)), ("profilePics", ProfilePictures()));

            // The appeal form, hidden until the code opens it for a "Bad Username" ban.
            var appeal = Object("Appeal Form", canvas);
            // The input is deactivated only after the component is added and its field set.
            Set(appeal.AddComponent<Appeal>(), ("appeal", Object<TMP_InputField>("New Username", appeal.transform)));
            appeal.SetActive(false);

            // The shop is built first because the showcase uses its MenuSkin as skinLoader.
            var shop = MenuShop(canvas);
            MenuShowcase(canvas, shop);

            // The donors ticker.
            var donors = Object("Donors", canvas);
            // RectTransform is added before Text because UI text needs one.
            donors.AddComponent<RectTransform>();
            donors.AddComponent<Text>();
            donors.AddComponent<DonorsScroll>();
        }

        /// <summary>The skins shop: MenuSkin with the avatar loader and the preview character beside it.</summary>
        static MenuSkin MenuShop(Transform canvas)
        {
            var shop = Object("Skins Shop", canvas);
            var handler = shop.AddComponent<CharacterCustomizationHandler>();
            // Male and female avatars have the same layout, and each has its own "Visor" renderer
            // with two materials.
            var male = Object<Animator>("Character M", shop.transform);
            var visor = Object<MeshRenderer>("Visor", male.transform);
            visor.sharedMaterials = new[] { AccountMaterial("Visor Glass"), AccountMaterial("Visor") };
            var female = Object<Animator>("Character F", shop.transform);
            var femaleVisor = Object<MeshRenderer>("Visor", female.transform);
            femaleVisor.sharedMaterials = new[] { AccountMaterial("Visor Glass"), AccountMaterial("Visor") };
            // The female avatar starts hidden, so the male one is shown first.
            female.gameObject.SetActive(false);
            Set(handler, ("myAnimatorM", male), ("myAnimatorF", female), ("visor", visor), ("visorF", femaleVisor),
                ("logos", new[] { AccountMaterial("Rallaro"), AccountMaterial("Livethink") }));
            // Each body part gets a male renderer and an F-suffixed female one, so "gloves" sets
            // both gloves and glovesF.
            foreach (var part in new[] { "suit", "suitHead", "gloves", "belt", "shoes" })
            {
                Set(handler, (part, Object<SkinnedMeshRenderer>(part, male.transform)), (part + "F", Object<SkinnedMeshRenderer>(part, female.transform)));
            }
            Set(handler, ("logo", Object<DecalProjector>("Logo", male.transform)), ("logoF", Object<DecalProjector>("Logo", female.transform)),
                ("hitEffect", Set(Object<RandomSoundPlayer2000>("Hit Effect", shop.transform), ("playOnAwake", false))));
            // Every serialized reference not set above gets a blank object or an empty array.
            Commands.FillPlaceholders(handler);

            shop.AddComponent<SkinLoader>();
            // The avatar's idle now and then plays a random one, after which the loader straightens the avatar up.
            foreach (var avatar in new[] { male, female })
            {
                // Idle and Random Idle alternate. Each leaves at exit time 1, the end of one pass
                // through its state. The RandomRandomness behaviour on Random Idle is marked
                // parentIsSkinLoader.
                avatar.AddState("Idle", 5f, true);
                avatar.AddState("Random Idle", 3f);
                avatar.AddStateBehaviour("Random Idle", Serialized.Set(ScriptableObject.CreateInstance<RandomRandomness>(), "parentIsSkinLoader", true));
                avatar.AddTransition("Idle", "Random Idle", exitTime: 1f);
                avatar.AddTransition("Random Idle", "Idle", exitTime: 1f);
            }
            var menuSkin = shop.AddComponent<MenuSkin>();
            // Each entry gives a skin name, the required rank as text and a price. Car skins also
            // get a hidden preview object.
            var skins = new[]
            {
                ShopSkin(shop, "Default Knife", "0", 0),
                ShopSkin(shop, "Golden Knife", "3", 2000),
                ShopSkin(shop, "Default Flashlight", "0", 0),
                ShopSkin(shop, "Ember Flashlight", "10", 3000),
                ShopSkin(shop, "No Car Default", "0", 0, car: true),
                ShopSkin(shop, "Jolt Runner", "8", 4000, car: true),
                ShopSkin(shop, "Wave", "0", 0),
                ShopSkin(shop, "Salute", "2", 500),
            };
            // Each weapon list holds a single renderer.
            Set(menuSkin, ("discountedSkinsLink", "https://game-backend.example/lore/discounted-skins.php"), ("skins", skins),
                ("knives", new[] { Object<MeshRenderer>("Knife", shop.transform) }), ("flashlights", new[] { Object<MeshRenderer>("Flashlight", shop.transform) }),
                ("squirtGuns", new[] { Object<MeshRenderer>("Squirt Gun", shop.transform) }));
            // Fills whatever MenuSkin fields the Set above left empty.
            Commands.FillPlaceholders(menuSkin);
            return menuSkin;
        }

        // A shop button as MenuSkin reads it: its name is the skin's, with the lock (price, rank, discount) and the applied mark.
        static Skin ShopSkin(GameObject shop, string name, string rank, int price, bool car = false)
        {
            // The skin's name is the button's name. The lock holds the price, rank and discount
            // children, and the discount panel and the "Applied" mark start hidden.
            var button = Object(name, shop.transform);
            var shopLock = Object("Lock", button.transform);
            Object<Text>("Price Text", Object("Price", shopLock.transform).transform);
            Object<Text>("Rank Text", Object("Rank", shopLock.transform).transform);
            var discount = Object("Discounted Panel", shopLock.transform);
            Object<Text>("Discount Price Text", discount.transform);
            discount.SetActive(false);
            Object("Applied", button.transform).SetActive(false);
            // Each skin gets its own material, named after the skin.
            var skin = new Skin { name = name, rootButtonObject = button, skin = AccountMaterial(name), requiredRank = rank, price = price, car = car };
            if (car)
            {
                skin.previewCar = Object(name + " Preview", shop.transform);
                skin.previewCar.SetActive(false);
            }
            return skin;
        }

        /// <summary>The avatar showcase (ten avatar buttons, the detail view) and the admins' commentary form.</summary>
        static void MenuShowcase(Transform canvas, MenuSkin shop)
        {
            var commentary = Object("Admin Commentary", canvas);
            // The comment input is limited to 500 characters.
            var admin = Set(commentary.AddComponent<AdminCommentary>(), ("comment", Set(Object<TMP_InputField>("Comment", commentary.transform), ("characterLimit", 500))),
                ("characterCount", Object<TextMeshProUGUI>("Character Count", commentary.transform)));
            // Each edit of the comment updates the character count.
            Widget<TMP_InputField>(admin, "comment").onValueChanged.AddListener(_ => admin.UpdateCharacterCount());

            var showcase = Object("Avatar Showcase", canvas);
            var component = showcase.AddComponent<AvatarShowcase>();
            Object("Gallery", showcase.transform);
            // The element type of avatarButtons is read by reflection. The entries are built with
            // Activator and filled field by field by name.
            var field = Serialized.Field(typeof(AvatarShowcase), "avatarButtons");
            var buttonType = field.FieldType.GetElementType();
            var buttons = Array.CreateInstance(buttonType, 10);
            // Ten entries are made, each under its own "Avatar i" button with its own children.
            // The likes count sits under the Likes image.
            for (int i = 0; i < 10; i++)
            {
                var button = Object<Button>("Avatar " + i, showcase.transform);
                var likes = Object<Image>("Likes", button.transform);
                object entry = Activator.CreateInstance(buttonType);
                foreach (var (name, value) in new (string, object)[]
                {
                    ("butt", button), ("loading", Object<Image>("Loading", button.transform)), ("avatarPreview", Object<RawImage>("Preview", button.transform)),
                    ("usernameText", Object<Text>("Username", button.transform)), ("rankText", Object<Text>("Rank", button.transform)),
                    ("rankImage", Object<Image>("Rank Badge", button.transform)), ("pfpHidden", Object<Image>("Profile Picture", button.transform)),
                    ("likesCountText", Object<Text>("Likes Count", likes.transform)), ("vehicleIcon", Object<Image>("Vehicle", button.transform)),
                    ("hasMelvarelCommentary", Object("Commentary Mark", button.transform)),
                })
                    Serialized.Set(entry, name, value);
                buttons.SetValue(entry, i);
            }
            // The detail view; the report panel reads the author's name as its parent's child 2 and disables child 6 on a self-report.
            var detail = Object("Showcase", showcase.transform);
            // Counting the children made here in order, Username is child 2 and Report Button is
            // child 6. Adding a child above them shifts both.
            var pfp = Object<Image>("Profile Picture", detail.transform);
            var rankBadge = Object<Image>("Rank Badge", detail.transform);
            var username = Object<Text>("Username", detail.transform);
            var likeCount = Object<Text>("Likes", detail.transform);
            var likeOrDislike = Object<Text>("Like Or Dislike", detail.transform);
            Set(Object<ReportPlayer>("Report Panel", detail.transform), ("gameName", "backrooms"));
            Object<Button>("Report Button", detail.transform);
            // The component's fields are set only after all the objects it refers to exist.
            Set(component, ("skinLoader", shop), ("avatarButtons", buttons), ("loadingAvatar", new Texture2D(8, 8)),
                ("prevPage", Object<Button>("Previous Page", showcase.transform)), ("nextPage", Object<Button>("Next Page", showcase.transform)),
                ("pageNo", Object<Text>("Page", showcase.transform)), ("jumpTo", Object<TMP_InputField>("Jump To", showcase.transform)),
                ("melvarelCommentary", Object<Toggle>("Commentary Filter", showcase.transform)), ("myFavs", Object<Toggle>("My Favourites", showcase.transform)),
                ("usernameShowcase", username), ("likeCountShowcase", likeCount), ("likeOrDislikeTextShowcase", likeOrDislike),
                ("commentaryTitleShowcase", Object<Text>("Commentary Title", detail.transform)), ("commentaryShowcase", Object<Text>("Commentary", detail.transform)),
                ("commentaryInputFieldShowcase", Object<TMP_InputField>("Commentary Input", detail.transform)),
                ("rankShowcase", Object<Text>("Rank", rankBadge.transform)), ("rankImageShowcase", rankBadge), ("pfpShowcase", pfp),
                ("cars", Object("Cars", showcase.transform).transform));
            // Changing either filter toggle calls MelvarelCommentaryToggled.
            foreach (var filter in new[] { "melvarelCommentary", "myFavs" })
                Widget<Toggle>(component, filter).onValueChanged.AddListener(_ => component.MelvarelCommentaryToggled());
            // Fills the remaining empty serialized fields of AvatarShowcase.
            Commands.FillPlaceholders(component);
        }
    }
}
