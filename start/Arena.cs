// The host's part of loading the arena scene, as Unity's scene and prefabs would do it: every object
// is built from the project's own classes on the Unity stand-in under stubs/.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Networking;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public class Arena
{
    /// <summary>
    /// Both are copies of one prefab, and only local is Host.localPlayer, so remote's
    /// PlayerManager.Start turns off its gun controller, look and cameras.
    /// </summary>
    public PlayerManager local, remote;
    public MobController giant, species;
    public GameObject flarePrefab;
    public OnServerAIController ai;
    public AreaUsage[] areas;
    public gameStateManager gameState;
    public generateSky sky;
    public toyBoxController toyBox;

    // Player 1 is this machine's; player 2 stands for a remote client that has readied up.
    public static Arena Build(bool server = true)
    {
        Host.Clear();
        // With server false, isServer is false everywhere, so gameStateManager's Update returns at
        // once and the match never starts.
        NetworkServer.active = server;
        Time.deltaTime = 0.02f;
        UnityEngine.Random.InitState(1);
        var arena = new Arena();

        // Host.Prefab takes the prefab tree out of the scene, so it gets no Awake, Start or
        // Update; only the two copies made below run.
        GameObject player = PlayerPrefab();
        arena.local = Spawn(player, new Vector3(0f, 1f, 0f), 1);
        arena.remote = Spawn(player, new Vector3(4f, 1f, 0f), 2);
        Host.localPlayer = arena.local.gameObject;
        // The Cmd runs directly and flips remote's playerReady to true; local stays unready, so
        // the match waits for local to ready up too.
        arena.remote.changePlayerReady();

        // PlayerManager.Start finds this object by the name gameStateManager, so the name must
        // stay; that Start runs on the first Host.Frame, after this object exists.
        arena.gameState = new GameObject("gameStateManager").AddComponent<gameStateManager>();
        new GameObject("mobSpawner").transform.position = new Vector3(0f, 30f, 40f);

        var aiObject = new GameObject("AI Controller") { tag = "AIController" };
        arena.ai = aiObject.AddComponent<OnServerAIController>();
        arena.ai.gameState = arena.gameState;
        arena.ai._resetInterval = 5f;
        arena.ai._aiAreaDetection = Child(aiObject, "Area Detection", new Vector3());
        AreaUsage center = Area(arena.ai._aiAreaDetection, "Area Center", new Vector3());
        // Both boxes are 16 wide, so the center area spans x -8..8 and the east one x 16..32, with
        // a gap between them; both player spawn points (x 0 and 4, y 1) lie in the center box.
        AreaUsage east = Area(arena.ai._aiAreaDetection, "Area East", new Vector3(24f, 0f, 0f));
        // Box makes this child a 4-unit trigger on layer 9 with its world center at (24, 0, 4), so
        // it spans z 2..6 inside the east area.
        east._subArea = Box(Child(east.gameObject, "Sub Area", new Vector3(0f, 0f, 4f)), new Vector3(4f, 4f, 4f)).gameObject;
        arena.areas = new[] { center, east };

        // A non-looping particle system with flareBehavior, also handed to the giant below as its
        // attack object.
        arena.flarePrefab = Prefab("Flare", g => Particles(g, false).gameObject.AddComponent<flareBehavior>());
        arena.giant = Mob("giant02", "giant", MobController.mobType.giant02, new Vector3(-3f, 30f, 40f), 1f, arena.flarePrefab);
        arena.species = Mob("species003", "specie", MobController.mobType.species003, new Vector3(3f, 30f, 40f), 4f,
            Prefab("Species003 Attack", g => Blast<species003AttackEffect>(g)));
        Particles(new GameObject("Dust"), false).gameObject.AddComponent<destroyEffectOnEnd>();

        var skyObject = new GameObject("Sky");
        // A flat 9 by 9 grid of 81 vertices at height 0, matching gridSize; Show reports its
        // lowest and highest vertex heights.
        skyObject.AddComponent<MeshFilter>().mesh = Grid(9);
        arena.sky = skyObject.AddComponent<generateSky>();
        arena.sky.gridSize = 9;
        arena.sky.minHigh = -5f;
        arena.sky.maxHigh = 5f;
        arena.sky.secToGenerate = 2f;

        var toyBoxObject = new GameObject("Toy Box");
        arena.toyBox = toyBoxObject.AddComponent<toyBoxController>();
        arena.toyBox._toyBoxAnimator = toyBoxObject.AddComponent<Animator>();
        return arena;
    }

    // One line of input: the frames to run and what is held through them (keys and mouse buttons by
    // KeyCode name, axes as Name=value with _ for a space); "toybox" presses the toy box's UI button.
    public void Run(int frames, params string[] inputs)
    {
        var keys = new List<KeyCode>();
        var axes = new Dictionary<string, float>();
        foreach (string input in inputs)
        {
            // For example, Mouse_X=1.5 splits into two parts and sets axis Mouse X to 1.5; a word
            // without = gives one part.
            string[] axis = input.Split('=');
            // The toy box button acts once, right away, before any frame of this line runs.
            if (input == "toybox") toyBox.ChangeToyBoxState();
            else if (axis.Length == 2) axes[axis[0].Replace('_', ' ')] = float.Parse(axis[1], CultureInfo.InvariantCulture);
            else keys.Add(Enum.Parse<KeyCode>(input));
        }
        // Hold replaces the whole set, so keys from the previous line are released; GetKeyDown is
        // true only on a line's first frame, for keys not held at the end of the line before.
        Input.Hold(keys, axes);
        // With 0 frames, the input and the toy box press still apply, but no time passes.
        for (int i = 0; i < frames; i++) Host.Frame();
    }

    // What the game shows: the HUD, the local player's view, the mobs, the players, the areas, the
    // toy box, the sky and how many objects are live.
    public string Show()
    {
        GUISystem hud = local.GetComponentInChildren<GUISystem>();
        // Tree order puts the head's own camera first and the UI camera, on the head's child,
        // second.
        Camera[] cameras = local.GetComponentsInChildren<Camera>();
        // Folds the head's local x angle into -180..180 with looking up positive: x 350 gives
        // (350+180)%360 = 170, so pitch 10; x 20 gives 200, so pitch -20.
        float pitch = 180f - (cameras[0].transform.localRotation.eulerAngles.x + 180f) % 360f;
        var line = new StringBuilder($"HUD [{hud.playerHpText.text} | {hud.targetNameText.text} | {hud.targetCurrentHp.text} | {hud.targetMaxHp.text}]");
        line.Append($" P1 at {local.transform.position} yaw {local.transform.rotation.eulerAngles.y:F0} pitch {pitch:F0}");
        line.Append($" fov {cameras[0].fieldOfView:F1}/{cameras[1].fieldOfView:F1} gun {local.GetComponentInChildren<gunController>().transform.localPosition}");
        // A destroyed mob has left Host.scene, so it is shown as gone and its parts are not read.
        foreach (MobController mob in new[] { giant, species })
            line.Append(!Host.scene.Contains(mob.gameObject) ? $" | {mob.GetMobName} gone" :
                $" | {mob.GetMobName} state {mob.AIController.GetComponent<MobAiController>().GetMobAIState}" +
                $" {(mob.GetComponent<MeshRenderer>().enabled ? "shown" : "hidden")} at {mob.transform.position} hp {mob.getMobHp}" +
                $" indicator {mob.targetPositionIdicator.transform.position}");
        foreach (PlayerManager player in new[] { local, remote })
            line.Append($" | P{player.getPlayerID} hp {player.getCurrentHP} kills {player.kills}");
        foreach (AreaUsage area in areas)
            line.Append($" | {area.name} {area.GetAreaUsedTime:F2}s");
        line.Append($" | most used {ai.GetMostUsedArea?.name ?? "none"} | toy box {(toyBox.getIsOpenState ? "open" : "shut")}");
        float[] heights = sky.GetComponent<MeshFilter>().mesh.vertices.Select(v => v.y).ToArray();
        line.Append($" | sky {heights.Min():F2}..{heights.Max():F2} | live {Host.scene.Count}");
        return line.ToString();
    }

    static GameObject PlayerPrefab()
    {
        // The Player tag is how gameStateManager finds the players whose readiness it checks.
        var body = new GameObject("Player") { tag = "Player" };
        body.AddComponent<CharacterController>();
        var manager = body.AddComponent<PlayerManager>();
        // With these points, CmdPlayerShoot's ray reaches 60 + 1 = 61 units and does 10 + 2 = 12
        // damage, a third of the mobs' maxHP of 36.
        manager.weaponD = 2;
        manager.weaponR = 1;
        manager.weaponS = 2;
        manager.baseDamage = 10f;
        manager.baseRange = 60f;
        var move = body.AddComponent<playerMove>();
        Serialized(move, "playerM", manager);
        move.horizontalInputName = "Horizontal";
        move.verticalInputName = "Vertical";
        move.moveSpeed = 5f;
        move.jumpKey = KeyCode.Space;
        move.jumpMultiplier = 1f;
        // Linear between keys: 8 at t 0, 4 at 0.25, and 0 from 0.5 on.
        move.jumpFallOff = new AnimationCurve(new Keyframe(0f, 8f), new Keyframe(0.5f, 0f));

        GameObject head = Child(body, "Camera", new Vector3(0f, 0.6f, 0f));
        var look = head.AddComponent<playerLook>();
        look.mouseXInputName = "Mouse X";
        look.mouseYInputName = "Mouse Y";
        look.mouseSensitivity = 100f;
        look.minXAxisAngle = -60f;
        look.maxXAxisAngle = 60f;
        look.playerBody = body.transform;
        var fov = head.AddComponent<simpleFOVonUICam>();
        fov.mainCam = head.AddComponent<Camera>();
        fov.uiCam = Child(head, "UI Camera", new Vector3()).AddComponent<Camera>();

        var side = new Vector3(0.4f, -0.3f, 0.6f);
        GameObject gun = Child(head, "Gun", side);
        var gunControl = gun.AddComponent<gunController>();
        gunControl.sideMarker = Child(head, "Side Marker", side).transform;
        gunControl.aimMarker = Child(head, "Aim Marker", new Vector3(0f, -0.2f, 0.6f)).transform;
        gunControl.gunMoveSpeed = 10f;
        gunControl.camZoomSpeed = 10f;
        gunControl.baseChargeTime = 1.5f;
        // CmdPlayerShoot casts from this barrel's position along its forward, 0.5 ahead of the
        // gun.
        manager.gunBarrel = Child(gun, "Barrel", new Vector3(0f, 0f, 0.5f)).transform;

        var hud = Child(body, "HUD", new Vector3()).AddComponent<GUISystem>();
        hud.playerManager = manager;
        hud.playerHpText = Child(hud.gameObject, "HP", new Vector3()).AddComponent<Text>();
        hud.targetNameText = Child(hud.gameObject, "Target Name", new Vector3()).AddComponent<Text>();
        hud.targetCurrentHp = Child(hud.gameObject, "Target HP", new Vector3()).AddComponent<Text>();
        hud.targetMaxHp = Child(hud.gameObject, "Target Max HP", new Vector3()).AddComponent<Text>();
        Host.Prefab(body);
        return body;
    }

    static PlayerManager Spawn(GameObject prefab, Vector3 at, int id)
    {
        // Instantiate remaps each field that points inside the tree, so the copy's gunBarrel, HUD
        // playerManager, playerM and playerBody point at the copy's own parts.
        GameObject player = Object.Instantiate(prefab);
        player.transform.position = at;
        var manager = player.GetComponent<PlayerManager>();
        // Set after copying, so each copy has its own id; CmdPlayerShoot passes it to
        // MobController.TakeDamage.
        manager.playerID = id;
        return manager;
    }

    static MobController Mob(string name, string tag, MobController.mobType type, Vector3 at, float timeToFall, GameObject attack)
    {
        // Layer 10 is the one CmdPlayerShoot's mask 1 << 10 takes, and the two tags used are the
        // ones it checks.
        var body = new GameObject(name) { tag = tag, layer = 10 };
        body.transform.position = at;
        body.AddComponent<MeshRenderer>();
        body.AddComponent<NavMeshAgent>();
        // A solid 1 by 2 by 1 box, raised by its center to span 0..2 above the mob's origin; since
        // it is not an area, the mob keeps layer 10.
        Box(body, new Vector3(1f, 2f, 1f), false).center = new Vector3(0f, 1f, 0f);
        var mob = body.AddComponent<MobController>();
        mob.mobName = name;
        mob.mob = type;
        mob.maxHP = 36f;
        mob.mobRange = 3f;
        mob.timeToAttaque = 3f;
        mob.targetPositionIdicator = Particles(Child(body, "Target Indicator", new Vector3()), true);
        mob.meteorSParticleSystem = Particles(Child(body, "Meteor", new Vector3()), true);
        Serialized(mob, "explosionPrefab", Prefab("Meteor Explosion", g => Blast<meteorExplosionBehavior>(g)));
        Serialized(mob, "mobAttackObject", attack);
        mob.AIController = Child(body, "AI", new Vector3());
        var brain = mob.AIController.AddComponent<MobAiController>();
        brain._fallVelocity = 20f;
        brain._timeToFall = timeToFall;
        return mob;
    }

    static AreaUsage Area(GameObject detection, string name, Vector3 at)
    {
        GameObject area = Child(detection, name, at);
        Box(area, new Vector3(16f, 4f, 16f));
        return area.AddComponent<AreaUsage>();
    }

    // Areas are triggers on layer 9.
    static BoxCollider Box(GameObject target, Vector3 size, bool area = true)
    {
        var box = target.AddComponent<BoxCollider>();
        box.size = size;
        box.isTrigger = area;
        if (area) target.layer = 9;
        return box;
    }

    static void Blast<T>(GameObject blast) where T : Component, new()
    {
        var sphere = blast.AddComponent<SphereCollider>();
        sphere.isTrigger = true;
        // A trigger sphere of radius 3 with a non-looping particle child; T is added last, once
        // the collider and particles exist.
        sphere.radius = 3f;
        Particles(Child(blast, "Particles", new Vector3()), false);
        blast.AddComponent<T>();
    }

    static GameObject Prefab(string name, Action<GameObject> build)
    {
        var prefab = new GameObject(name);
        build(prefab);
        Host.Prefab(prefab);
        return prefab;
    }

    static ParticleSystem Particles(GameObject target, bool loop)
    {
        var particles = target.AddComponent<ParticleSystem>();
        particles.loop = loop;
        // A non-looping one stops after about 25 frames of 0.02 s; with the default 1 s lifetime,
        // its particles keep IsAlive true up to a second longer.
        particles.duration = 0.5f;
        return particles;
    }

    static GameObject Child(GameObject parent, string name, Vector3 localPosition)
    {
        var child = new GameObject(name);
        child.transform.parent = parent.transform;
        child.transform.localPosition = localPosition;
        return child;
    }

    static Mesh Grid(int size)
    {
        var vertices = new List<Vector3>();
        for (int i = 0; i < size; i++)
            for (int j = 0; j < size; j++)
                vertices.Add(new Vector3(j, 0f, i));
        var mesh = new Mesh();
        mesh.SetVertices(vertices);
        return mesh;
    }

    // Unity's serializer fills private [SerializeField] fields from the scene.
    static void Serialized(object target, string field, object value) =>
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
}
