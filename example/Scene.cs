/*
 * Assembles the game's scripts into a scene from code and drives it from text. Build resets the
 * engine, then creates a world origin, a player carrying input, movement, interaction, menu and
 * death components, a camera with a third-person and a disabled first-person PlayerLook, the menu
 * and interaction-info UI under a canvas, and a deck with a propeller part, a respawn station and
 * an inspectable helm on it. Run turns one command into simulated input, a MenuController call by
 * reflection, a rebind or a wait, and advances frames; Describe reads the resulting state back as
 * one line. Build has to run first, since Run and Describe read the fields it fills.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;

public class Scene
{
    /// <summary>
    /// The command forms Run accepts, printed by the caller when a command is not recognised.
    /// </summary>
    public const string Usage = "commands: press PATH | release PATH | mouse DX DY | scroll DY | click METHOD [ARG] | rebind NAME | wait N | quit";

    /// <summary>
    /// Filled by Build; Run and Describe read them, so they must all be set before either is
    /// called.
    /// </summary>
    public GameObject player;
    public Camera camera;
    public PlayerLook thirdPerson;
    public PlayerLook firstPerson;
    public PlayerInteract playerInteract;
    public MenuController menuController;
    public Rigidbody deck;
    public AirshipPart part;
    public RespawnStation station;
    public Inspectable inspectable;
    public GameObject deathScreen;
    public RebindButton[] rebindButtons;

    /// <summary>
    /// Engine.Reset comes first so that objects, frame count, cursor and input left from an earlier
    /// build are cleared before anything new registers.
    /// </summary>
    public static Scene Build()
    {
        Engine.Reset();
        Scene scene = new Scene();
        // Its Awake runs as it is added, storing this transform as the static origin that
        // AirshipPart.Place parents dropped parts to; every world object below is parented here
        // too.
        Transform origin = Add<FloatingWorldOrigin>("World Origin", null, Vector3.zero).transform;

        Player player = Add<Player>("Player", origin, new Vector3(0, 1, 0));
        scene.player = player.gameObject;
        // Layer 8 keeps the player out of casts that skip it: PlayerMovement's downward ray
        // excludes the player's own layer, and the obstruction mask of value 1 set below is bit 0,
        // layer 0 only.
        scene.player.layer = 8;
        scene.player.AddComponent<InputManager>();
        PlayerMovement movement = scene.player.AddComponent<PlayerMovement>();
        PlayerInteract interact = scene.playerInteract = scene.player.AddComponent<PlayerInteract>();
        MenuController menu = scene.menuController = scene.player.AddComponent<MenuController>();
        PlayerDeath death = scene.player.AddComponent<PlayerDeath>();
        scene.player.AddComponent<BoxCollider>().size = new Vector3(1, 2, 1);

        // The camera is a child of the player, 0.5 up and 6 back, and carries both PlayerLook
        // components.
        scene.camera = Add<Camera>("Camera", player.transform, new Vector3(0, 0.5f, -6));
        PlayerLook third = scene.thirdPerson = scene.camera.gameObject.AddComponent<PlayerLook>();
        PlayerLook first = scene.firstPerson = scene.camera.gameObject.AddComponent<PlayerLook>();
        foreach (PlayerLook look in new[] { third, first })
        {
            look.playerMovement = movement;
            // obstructionMask and objectFocusSpeed are private fields, so they are written by
            // reflection for both looks.
            Serialize(look, "obstructionMask", new LayerMask { value = 1 });
            Serialize(look, "objectFocusSpeed", 1.5f);
        }
        // The third-person look keeps pitch between -40 and 80 and aims 0.5 above its target; the
        // first-person look allows -80 to 80 and has zero distance.
        third.minYAngle = -40;
        third.maxYAngle = 80;
        Serialize(third, "offset", new Vector2(0, 0.5f));
        first.minYAngle = -80;
        first.maxYAngle = 80;
        first.minDistance = 0;
        first.maxDistance = 0;
        Serialize(first, "defaultDistance", 0f);
        // Disabled so the third-person view is the one in use at start; Describe reports the
        // distance of the third-person look whenever it is enabled, else of this one.
        first.enabled = false;

        // A fresh event, so only these four OnConnected handlers are listening, and they run in
        // this order whenever Player invokes it.
        player.onPlayerAwake = new UnityEvent();
        player.onPlayerAwake.AddListener(menu.OnConnected);
        player.onPlayerAwake.AddListener(interact.OnConnected);
        player.onPlayerAwake.AddListener(third.OnConnected);
        player.onPlayerAwake.AddListener(first.OnConnected);

        // At the 1920 x 1080 screen the canvas sits at (960, 540); all UI below is placed relative
        // to it.
        Transform canvas = Add<RectTransform>("Canvas", null, new Vector3(Screen.width / 2f, Screen.height / 2f));
        menu.menu = Add<RectTransform>("Menu", canvas, Vector3.zero).gameObject;
        menu.menuMove = Add<RectTransform>("Menu Panels", menu.menu.transform, Vector3.zero);
        menu.optionsSubMenus = Add<RectTransform>("Options Tabs", menu.menuMove, Vector3.zero);
        // The title starts at x -500, the same value as titleOutPosition; Describe prints its
        // current x.
        menu.title = Add<RectTransform>("Title", canvas, new Vector3(-500, 400));
        menu.titleOutPosition = -500;
        menu.titleInPosition = 0;
        menu.menuLength = -600;
        menu.subMenuHeight = 400;
        menu.menuMoveSpeed = 10;
        menu.thirdPerson = third;
        menu.firstPerson = first;
        // One RebindButton per InputBindings value under the controls tab, 60 units apart downward
        // by index: Movement, the first, at y 0 and ScrollAction, the eighth, at y -420.
        Transform controlsTab = Add<RectTransform>("Controls Tab", menu.optionsSubMenus, new Vector3(0, -800));
        scene.rebindButtons = Enum.GetValues<RebindButton.InputBindings>().Select((binding, i) =>
        {
            RebindButton button = Add<RebindButton>(binding + " Button", controlsTab, new Vector3(0, -60 * i));
            button.binding = binding;
            button.menuController = menu;
            // Each button's text lives on the button's own object; the button's Start fills it
            // from MenuController.GetInputKeybind.
            button.keybindText = button.gameObject.AddComponent<TextMeshProUGUI>();
            return button;
        }).ToArray();
        // Hidden after the buttons exist: components under an inactive object do not start, so the
        // buttons fill in their keys only once the menu is first shown.
        menu.menu.SetActive(false);
        menu.title.gameObject.SetActive(false);

        // PlayerInteract is given the third-person look and the input directly; Inspectable
        // focuses through this playerLook.
        interact.playerLook = third;
        interact.input = scene.player.GetComponent<InputManager>();
        interact.crosshair = Add<RectTransform>("Crosshair", canvas, Vector3.zero);
        interact.interactionTitleBKG = Add<RectTransform>("Info Title", canvas, Vector3.zero);
        interact.interactionTitleOutline = Add<RectTransform>("Info Title Outline", interact.interactionTitleBKG, Vector3.zero);
        interact.interactionInfoTitleOutline = interact.interactionTitleOutline.gameObject.AddComponent<RectOutline>();
        interact.interactionTitleText = Add<TextMeshProUGUI>("Info Title Text", interact.interactionTitleBKG, Vector3.zero);
        interact.interactionDetailBKG = Add<RectTransform>("Info Detail", canvas, Vector3.zero);
        interact.interactionDetailOutline = Add<RectTransform>("Info Detail Outline", interact.interactionDetailBKG, Vector3.zero);
        interact.interactionInfoDetailOutline = interact.interactionDetailOutline.gameObject.AddComponent<RectOutline>();
        interact.interactionTextLeft = Add<TextMeshProUGUI>("Info Text Left", interact.interactionDetailBKG, Vector3.zero);
        interact.interactionTextRight = Add<TextMeshProUGUI>("Info Text Right", interact.interactionDetailBKG, Vector3.zero);
        // Both info panels start hidden; Describe prints the info text only while the detail panel
        // is active.
        interact.interactionTitleBKG.gameObject.SetActive(false);
        interact.interactionDetailBKG.gameObject.SetActive(false);
        interact.interactionInfoTitleOutline.thickness = 4;
        interact.interactInfoSpeed = 10;
        interact.interactTitleWidth = 400;
        interact.interactDetailWidth = 500;
        interact.interactionInfoOffset = new Vector3(120, 60);
        interact.interactionInfoRotateAmount = 10;
        // The scale curve goes from 0.6 at time 0 to 1 at time 1 with slope 0.4 at both ends; time
        // 0.5 evaluates to 0.3 + 0.05 + 0.5 - 0.05 = 0.8.
        interact.interactionInfoScaleCurve = new AnimationCurve(new Keyframe(0, 0.6f, 0, 0.4f), new Keyframe(1, 1, 0.4f, 0));
        interact.outlineMaskMaterial = new Material { name = "Outline Mask" };
        interact.outlineFillMaterial = new Material { name = "Outline Fill" };
        // As a child of the player the rotation arrows move with it.
        interact.rotationArrows = Add<Transform>("Rotation Arrows", player.transform, Vector3.zero);
        interact.arrowScaleSpeed = 10;

        scene.deathScreen = Add<RectTransform>("Death Screen", canvas, Vector3.zero).gameObject;
        scene.deathScreen.SetActive(false);
        death.deathScreen = scene.deathScreen;

        // A 40 x 1 x 40 box centred at y 19.5, so its top face is at y 20; the Rigidbody lets
        // PlayerMovement report it as the body under the player when its downward ray hits it.
        scene.deck = Box("Deck", origin, new Vector3(0, 19.5f, 0), new Vector3(40, 1, 40)).gameObject.AddComponent<Rigidbody>();
        // The three 2-unit boxes are centred at y 21, so their bottoms rest on the deck top at y
        // 20: the propeller at z 6, the station at x 6, the helm at x -6.
        scene.part = Box("Brass Propeller", origin, new Vector3(0, 21, 6), new Vector3(2, 2, 2)).gameObject.AddComponent<AirshipPart>();
        scene.part.titleText = "Brass Propeller";
        // Two lines on each side, so GetTextLines gives 2 and Describe prints them as Mass,Thrust
        // / 120 kg,800 N.
        scene.part.textLeft = "Mass\nThrust";
        scene.part.textRight = "120 kg\n800 N";
        Renderer partRenderer = scene.part.gameObject.AddComponent<Renderer>();
        partRenderer.materials = new[] { new Material { name = "Brass" } };
        scene.part.renderers = new[] { partRenderer };
        scene.station = Box("Respawn Station", origin, new Vector3(6, 21, 0), new Vector3(2, 2, 2)).gameObject.AddComponent<RespawnStation>();
        scene.inspectable = Box("Helm", origin, new Vector3(-6, 21, 0), new Vector3(2, 2, 2)).gameObject.AddComponent<Inspectable>();
        // The helm's view point is 3 units along +x from the helm, turned -90 degrees about y so
        // its forward (0, 0, 1) becomes (-1, 0, 0) and looks back at the helm.
        scene.inspectable.focusPoint = Add<Transform>("Helm View", scene.inspectable.transform, new Vector3(3, 0.5f, 0));
        scene.inspectable.focusPoint.localEulerAngles = new Vector3(0, -90, 0);
        return scene;
    }

    /// <summary>
    /// Creates a named object whose box collider gives it the given size for ray tests.
    /// </summary>
    public static BoxCollider Box(string name, Transform parent, Vector3 position, Vector3 size)
    {
        BoxCollider box = Add<BoxCollider>(name, parent, position);
        box.size = size;
        return box;
    }

    /// <summary>
    /// Makes a new object called name holding one T; it is parented first and positioned after, so
    /// localPosition ends up relative to the new parent whatever SetParent did with the world
    /// position.
    /// </summary>
    private static T Add<T>(string name, Transform parent, Vector3 localPosition) where T : Component, new()
    {
        T component = new GameObject(name).AddComponent<T>();
        component.transform.SetParent(parent);
        component.transform.localPosition = localPosition;
        return component;
    }

    /// <summary>
    /// Writes a non-public instance field by reflection; a misspelled name makes GetField return
    /// null and so throws a NullReferenceException here.
    /// </summary>
    private static void Serialize(object target, string field, object value)
    {
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
    }

    /// <summary>
    /// Returns false for an unknown verb or an unknown MenuController method, which makes the
    /// caller print the usage; missing or unparsable arguments throw and the caller reports them.
    /// Every recognised command advances at least one frame: mouse and scroll through
    /// MoveForOneFrame, the rest through the frame at the end.
    /// </summary>
    public bool Run(string command)
    {
        string[] words = command.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        switch (words.FirstOrDefault())
        {
            case "press":
                // press and release change a control's state through InputSystem; the frame after
                // the switch lets scripts react to it.
                InputSystem.Press(words[1]);
                break;
            case "release":
                InputSystem.Release(words[1]);
                break;
            case "mouse":
                // Parsed with the invariant culture, so 1.5 reads the same whatever the machine's
                // locale.
                MoveForOneFrame("/Mouse/delta", new Vector2(float.Parse(words[1], CultureInfo.InvariantCulture), float.Parse(words[2], CultureInfo.InvariantCulture)));
                return true;
            case "scroll":
                MoveForOneFrame("/Mouse/scroll", new Vector2(0, float.Parse(words[1], CultureInfo.InvariantCulture)));
                return true;
            case "click":
                // Only public methods match, with exact case; an overloaded name makes GetMethod
                // throw.
                MethodInfo method = typeof(MenuController).GetMethod(words[1]);
                if (method == null)
                {
                    return false;
                }
                // Only the first parameter can be given, converted from words[2] by
                // Convert.ChangeType: click M 2 on a method whose first parameter is an int passes
                // 2. Every other parameter, and the first when no argument is typed, gets null.
                object[] arguments = method.GetParameters().Select((parameter, i) => i == 0 && words.Length > 2 ? Convert.ChangeType(words[2], parameter.ParameterType, CultureInfo.InvariantCulture) : null).ToArray();
                method.Invoke(menuController, arguments);
                break;
            case "rebind":
                // Matches the enum name exactly, as in rebind Jump; a name matching no button
                // makes First throw.
                rebindButtons.First(button => button.binding.ToString() == words[1]).Rebind();
                break;
            case "wait":
                // The loop runs N-1 frames and the frame after the switch makes N in all; N of 0
                // or 1 still gives one frame. The bound is parsed again on each pass.
                for (int i = 1; i < int.Parse(words[1]); i++)
                {
                    Engine.Frame();
                }
                break;
            default:
                return false;
        }
        Engine.Frame();
        return true;
    }

    /// <summary>
    /// The value is held for exactly one frame and then zeroed, so one mouse or scroll command is
    /// read as one frame of motion rather than continuing.
    /// </summary>
    private static void MoveForOneFrame(string path, Vector2 delta)
    {
        InputSystem.Move(path, delta);
        Engine.Frame();
        InputSystem.Move(path, Vector2.zero);
    }

    /// <summary>
    /// Reads state only and changes nothing; every field Build fills must still be set or this
    /// throws.
    /// </summary>
    public string Describe()
    {
        MenuController m = menuController;
        PlayerInteract p = playerInteract;
        Vector3 forward = camera.transform.forward;
        // The info part appears only while the detail panel is shown, with the title only while
        // its panel is shown too; newlines become commas to keep the report on one line.
        string info = p.interactionDetailBKG.gameObject.activeSelf
            ? $" | info \"{(p.interactionTitleBKG.gameObject.activeSelf ? p.interactionTitleText.text : "")}\" {p.interactionTextLeft.text} / {p.interactionTextRight.text}".Replace('\n', ',')
            : "";
        // Keys are listed only while the menu is shown, as each binding name followed by its
        // button text.
        string keys = m.menu.activeSelf ? ", keys " + string.Join(", ", rebindButtons.Select(button => button.binding + " " + button.keybindText.text)) : "";
        // Yaw is atan2(x, z) of the camera's forward and pitch is minus asin(y): forward (0, 0, 1)
        // gives yaw 0 and pitch 0, (1, 0, 0) gives yaw 90, and looking down, with y below 0, gives
        // a positive pitch.
        return $"frame {Time.frameCount} | menu {(m.menu.activeSelf ? "shown" : "hidden")}, panels {m.menuMove.localPosition.x:F0}, tabs {m.optionsSubMenus.localPosition.y:F0}, title {m.title.localPosition.x:F0}{keys}"
            + $" | cursor {Cursor.lockState} | camera {camera.transform.position} yaw {Math.Atan2(forward.x, forward.z) * Mathf.Rad2Deg:F1} pitch {-Math.Asin(forward.y) * Mathf.Rad2Deg:F1}"
            + $" distance {(thirdPerson.enabled ? thirdPerson : firstPerson).distance:F2} | crosshair {(Vector2)p.crosshair.localPosition}{info}"
            + $" | held {Name(p.currentCollectable)} | inspecting {Name(p.currentInspectable)} | player {player.transform.position} station {Name(p.respawnStation)}"
            + $" | death screen {(deathScreen.activeSelf ? "shown" : "hidden")}";
    }

    /// <summary>
    /// Gives the object's name, or - when the value is null, is not a UnityEngine.Object, or is one
    /// that converts to false.
    /// </summary>
    private static string Name(object thing) => thing is UnityEngine.Object named && named ? named.name : "-";
}
