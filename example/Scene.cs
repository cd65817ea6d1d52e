/*
 * Builds in code every object the game uses and wires each one into Main. Build sets the data path
 * and makes the ground, the spawns and the camera object that carries Main, Networker and Follow.
 * It then fills in the UI, the level and the prefabs, in that order. Small helpers make each kind
 * of object: Point and Child make empty transforms, Solid a box collider, Panel and Label UI
 * objects, and Character, Weapon, VehiclePrefab and Model the prefabs. Several arrays match by
 * index. The 13 cars, 2 bikes and 3 planes match the lengths of their price lists, and the two
 * weapons match each character's two weapon holders.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Builds in code what the engine's scene file would hold: the camera with Main, Networker and
/// Follow, the UI, the level with its props, and the prefabs that Main instantiates.
/// </summary>
public static class Scene
{
    public static Main Build(string dataFolder, int lobbyPort)
    {
        // Points persistentDataPath at the folder given on the command line, so anything saved
        // there lands in that folder.
        Application.persistentDataPath = dataFolder;
        new GameObject("Sun", typeof(Light));
        // The ground's top is a little above 0, where a player or vehicle counts as fallen out of the world.
        Solid("Ground", new Vector3(0, -0.8f, 0), new Vector3(400, 2, 400));
        // The ground's top is at -0.8 + 2/2 = 0.2, so spawns at 0.1 put the feet 0.1 into it, as
        // the character's ground check needs.
        Transform[] spawns = { Point("Spawn1", 0, 0.1f, 0), Point("Spawn2", 6, 0.1f, 4), Point("Spawn3", -6, 0.1f, 4) };

        var camera = new GameObject("Camera", typeof(Camera), typeof(AudioSource), typeof(Follow), typeof(Networker), typeof(Main));
        camera.GetComponent<AudioSource>().clip = Clip("MoneyCount");
        // While Follow is disabled, the camera stays where it is. Even when Follow is enabled, its
        // LateUpdate does nothing without a Target.
        camera.GetComponent<Follow>().enabled = false;
        Networker networker = camera.GetComponent<Networker>();
        // The lobby is on the loopback address with the port passed in. By default that port is
        // 25810, which the server program also binds to on loopback.
        networker.LobbyAddress = "127.0.0.1";
        networker.LobbyPort = lobbyPort;
        Main main = camera.GetComponent<Main>();
        main.SpawnPoints = spawns;
        main.ShareImage = new Texture2D(64, 64);
        main.Police = Clip("Police");
        main.Beep = Clip("Beep");
        main.Button = Clip("Button");
        main.CarSwitchSound = Clip("CarSwitch");
        main.CheckPointSound = Clip("CheckPoint");
        // There are six colours; index 0, white, is the one the FirstColor button shows and picks.
        main.mColors = new[] { new Color(1, 1, 1), new Color(1, 0, 0), new Color(0, 0, 1), new Color(0, 1, 0), new Color(1, 1, 0), new Color(0, 0, 0) };
        main.ChatOn = true;

        BuildUI(main);
        BuildLevel(main);
        BuildPrefabs(main);
        return main;
    }

    static void BuildUI(Main main)
    {
        // The canvas has no parent. Every screen hangs under it, and Program's Show walks from it.
        Transform canvas = Panel("Canvas", null, true).transform;
        main.Menu = Panel("Menu", canvas, true);
        main.bane = Label("bane", main.Menu);
        main.ServerList = Panel("ServerList", main.Menu.transform, true);
        main.Server = Panel("Server", main.ServerList.transform, true);
        main.RecServer = Label("RecServer", main.Server);
        main.PlayerCount = Label("PlayerCount", main.Server);
        main.Ping = Label("Ping", main.Server);
        main.AllPlayers = Label("AllPlayers", main.ServerList);
        main.serverCounter = Label("serverCounter", main.ServerList);
        // There are four server rows. The first is the Server panel with its named labels; the
        // other three start inactive, with only Count and Ping labels.
        main.Servers = new GameObject[4];
        main.Servers[0] = main.Server;
        for (int i = 1; i < main.Servers.Length; i++)
        {
            main.Servers[i] = Panel("Servers" + i, main.ServerList.transform, false);
            Label("Count", main.Servers[i]);
            Label("Ping", main.Servers[i]);
        }
        main.Dis = Panel("Dis", main.Menu.transform, false);
        Label("DisText", main.Dis).text = "Can't reach the server list";

        main.InputWindow = Panel("InputWindow", canvas, false);
        main.Field = Panel("Field", main.InputWindow.transform, true, typeof(InputField)).GetComponent<InputField>();

        main.Settings = Panel("Settings", canvas, false);
        main.GraphicsOn = Label("GraphicsOn", main.Settings);
        main.ShadowOn = Label("ShadowOn", main.Settings);
        main.LODONTEXT = Label("LODONTEXT", main.Settings);
        main.Vis = Panel("Vis", main.Settings.transform, true, typeof(Slider)).GetComponent<Slider>();
        main.Shadow = Panel("Shadow", main.Settings.transform, true, typeof(Slider)).GetComponent<Slider>();

        main.Choose = Panel("Choose", canvas, false);

        main.GameInterface = Panel("GameInterface", canvas, false);
        Transform game = main.GameInterface.transform;
        main.FootControlls = Panel("FootControlls", game, true);
        main.CarControlls = Panel("CarControlls", game, false);
        main.PlaneControlls = Panel("PlaneControlls", game, false);
        main.slider = Panel("slider", main.PlaneControlls.transform, true, typeof(Slider)).GetComponent<Slider>();
        main.slider.value = 0.279f;
        main.JoyBack = Panel("JoyBack", game, true);
        main.Shop = Panel("Shop", game, true);
        main.ScopeButton = Panel("ScopeButton", main.FootControlls.transform, false);
        main.FireScopeButton = Panel("FireScopeButton", game, false);
        main.EnterVehicleButton = Panel("EnterVehicleButton", game, false);
        main.Health = Panel("Health", game, true, typeof(Image)).GetComponent<Image>();
        main.ChatBox = Label("ChatBox", main.GameInterface);
        // Ammo sits under FootControlls, so it shows only while that panel and the game interface
        // are both active.
        main.Ammos = new[] { Label("Ammo", main.FootControlls) };

        main.ShopMenu = Panel("ShopMenu", canvas, false);
        main.ShopPrice = Label("ShopPrice", main.ShopMenu);
        main.RewardButton = Panel("RewardButton", main.ShopMenu.transform, false);
        main.mColor11 = Panel("mColor11", main.ShopMenu.transform, false);
        main.mColor22 = Panel("mColor22", main.ShopMenu.transform, false);
        main.ColorPicker = Panel("ColorPicker", main.ShopMenu.transform, false);
        main.FirstColor = Panel("FirstColor", main.ColorPicker.transform, true, typeof(Button), typeof(Image));
        main.FirstColor.GetComponent<Image>().color = main.mColors[0];
        main.FirstColor.GetComponent<Button>().onClick.AddListener(() => main.OnColorPick(0));
        // Money shows in two places, the game interface and the shop, and Moneys holds both
        // labels.
        main.Moneys = new[] { Label("Money", main.GameInterface), Label("ShopMoney", main.ShopMenu) };
    }

    static void BuildLevel(Main main)
    {
        main.SpawnCam = Point("SpawnCam", 0, 2, -30).gameObject;
        main.ChoosePoint = Point("ChoosePoint", 0, 0.1f, -27).gameObject;
        main.ScopeCam = new GameObject("ScopeCam");
        new GameObject("ScopeLens", typeof(Camera)).transform.SetParent(main.ScopeCam.transform, false);
        main.ScopeCam.SetActive(false);
        main.ShopCam = new GameObject("ShopCam", typeof(Camera));
        main.ShopCam.SetActive(false);
        // The holders sit at x 500 to 515, outside the ground, which spans -200 to 200 on both x
        // and z.
        main.CarHolder = Point("CarHolder", 500, 0, 500);
        main.BikeHolder = Point("BikeHolder", 505, 0, 500);
        main.PlaneHolder = Point("PlaneHolder", 510, 0, 500);
        main.WeaponHolder = Point("WeaponHolder", 515, 1, 500);
        main.Snow = new GameObject("Snow");
        main.Snow.SetActive(false);

        // The Fallout arena: 16 pieces, its children, with their tops just above 110, and spawns over the last pieces of the list.
        main.mFallout = new GameObject("FalloutArena", typeof(RealFallout)).GetComponent<RealFallout>();
        // Piece i goes to row i / 4 and column i % 4, 4 units apart: i = 6 gives (208, 110, 204).
        // The count of sixteen is also the server program's default number of pieces, from which
        // its Derp message draws random indexes.
        main.mFallout.FalloutPieces = Enumerable.Range(0, 16).Select(i => Solid("FalloutPiece" + i, new Vector3(200 + 4 * (i % 4), 110, 200 + 4 * (i / 4)), new Vector3(4, 1, 4))).ToArray();
        // Setting parent this way, unlike SetParent with false, keeps each piece's world position.
        foreach (GameObject piece in main.mFallout.FalloutPieces) piece.transform.parent = main.mFallout.transform;
        // These stand at z 212 (row 3) and x 204, 208 and 212, so they are 1.5 above the tops of
        // pieces 13, 14 and 15.
        main.FalloutSpawns = new[] { Point("FalloutSpawn1", 204, 112, 212), Point("FalloutSpawn2", 208, 112, 212), Point("FalloutSpawn3", 212, 112, 212) };

        // The Derpy platform stands over nothing, beyond the ground's edge.
        main.Derpy = Solid("DerpyPlatform", new Vector3(-300, 49.5f, -300), new Vector3(40, 1, 40));
        // The platform's top is at 49.5 + 0.5 = 50, where the spawns stand. Each spawn is 10 units
        // from the centre of a platform 40 wide.
        main.DerpySpawns = new[] { Point("DerpySpawn1", -310, 50, -300).gameObject, Point("DerpySpawn2", -290, 50, -300).gameObject, Point("DerpySpawn3", -300, 50, -310).gameObject };

        main.Deathrun = Point("Deathrun", 60, 0.1f, 0);
        Solid("SniperTower", new Vector3(0, 10, 60), new Vector3(4, 20, 4));
        // The tower is 20 high and centred at 10, so its top is at 20, where the perch is.
        main.DeathrunOP = Point("SniperPerch", 0, 20, 60);
        GameObject target = Solid("FalloutTarget", new Vector3(0, 21, 75), new Vector3(2, 2, 2));
        // While kinematic, the target hangs at 21 until Fallout.activatenow turns kinematic off
        // and gravity on.
        target.AddComponent<Rigidbody>().isKinematic = true;
        target.AddComponent<Fallout>();

        GameObject teleporter = Solid("Teleporter", new Vector3(20, 1, 0), new Vector3(2, 2, 2));
        // Being a trigger, the box does not block anything that moves into it; its Ender is the
        // point at (20, 0.1, 40).
        teleporter.GetComponent<BoxCollider>().isTrigger = true;
        teleporter.AddComponent<Teleporter>().Ender = Point("TeleporterEnd", 20, 0.1f, 40).gameObject;
        Rotor rotor = Solid("Rotor", new Vector3(-20, 2, 0), new Vector3(6, 1, 1)).AddComponent<Rotor>();
        rotor.Offsete = new Vector3(0, 90, 0);
        rotor.LerpSpeed = 2;
        rotor.StayTime = 1;
    }

    static void BuildPrefabs(Main main)
    {
        // One Impact prefab serves as the Hit of both characters.
        Transform impact = GameObject.Prefab("Impact").transform;
        main.Characters = new[] { Character("Runner", impact), Character("Builder", impact) };
        main.Weapons = new[] { Weapon("Rifle"), Weapon("Sniper") };
        // Slots 0 to 12 are cars, 13 and 14 bikes, and 15 to 17 two planes and the heli.
        main.Vehicles = new Transform[18];
        for (int i = 0; i < 13; i++)
        {
            // The names run from Car1 to Car13. Colors cycles 0, 1, 2, so Car5 (i = 4) gets 1.
            main.Vehicles[i] = VehiclePrefab("Car" + (i + 1), Vehicle.VehicleType.Car, new Vector3(2, 1.2f, 4), 1);
            Car car = main.Vehicles[i].gameObject.AddComponent<Car>();
            car.Colors = i % 3;
            car.mRenderer = main.Vehicles[i].gameObject.AddComponent<Renderer>();
        }
        for (int i = 13; i < 15; i++)
        {
            // i - 12 names these Bike1 and Bike2.
            main.Vehicles[i] = VehiclePrefab("Bike" + (i - 12), Vehicle.VehicleType.Bike, new Vector3(0.6f, 1, 2), 1);
            Bike bike = main.Vehicles[i].gameObject.AddComponent<Bike>();
            bike.Seat = Child(main.Vehicles[i], "Seat", 0, 0.6f, -0.2f);
            bike.rKnee = Child(main.Vehicles[i], "RightKnee", 0.2f, 0.7f, 0.2f);
            bike.lKnee = Child(main.Vehicles[i], "LeftKnee", -0.2f, 0.7f, 0.2f);
            bike.rHand = Child(main.Vehicles[i], "RightHand", 0.3f, 1, 0.6f);
            bike.lHand = Child(main.Vehicles[i], "LeftHand", -0.3f, 1, 0.6f);
            bike.rLeg = Child(main.Vehicles[i], "RightFoot", 0.2f, 0.3f, 0.3f);
            bike.lLeg = Child(main.Vehicles[i], "LeftFoot", -0.2f, 0.3f, 0.3f);
        }
        for (int i = 15; i < 18; i++)
        {
            // Slot 15 is Plane1, 16 is Plane2 and 17 is Heli, the only one with PlaneScript.Heli
            // set.
            main.Vehicles[i] = VehiclePrefab(i == 17 ? "Heli" : "Plane" + (i - 14), Vehicle.VehicleType.Plane, new Vector3(8, 2, 8), 10);
            main.Vehicles[i].gameObject.AddComponent<PlaneScript>().Heli = i == 17;
        }
        main.ShopBikes = new[] { Model("ShopBike1"), Model("ShopBike2") };
        main.ShopPlanes = new[] { Model("ShopPlane1"), Model("ShopPlane2"), Model("ShopHeli") };
        main.ShopWeapons = new[] { Model("ShopRifle"), Model("ShopSniper") };
        // There are thirteen prices, one for each car slot in order.
        main.ShopCarsPrice = new[] { 1000, 1500, 2000, 3000, 4000, 5000, 6000, 8000, 10000, 12000, 15000, 20000, 30000 };
        main.ShopBikesPrice = new[] { 800, 2500 };
        // There are three prices, matching the three ShopPlanes and the three plane slots.
        main.ShopPlanesPrice = new[] { 20000, 35000, 50000 };
        main.ShopWeaponsPrice = new[] { 2000, 5000 };
    }

    static Transform Character(string name, Transform impact)
    {
        var go = GameObject.Prefab(name, typeof(Animator), typeof(Rigidbody), typeof(CapsuleCollider), typeof(AudioSource), typeof(LODGroup), typeof(Player));
        // The capsule's bottom is more than the ground check's 0.1 above the feet, so that the feet stand in the ground
        // and the check finds the ground, not the player.
        CapsuleCollider capsule = go.GetComponent<CapsuleCollider>();
        // The capsule spans 0.65 ± 0.5, so its bottom is at 0.15.
        capsule.center = new Vector3(0, 0.65f, 0);
        capsule.radius = 0.3f;
        capsule.height = 1;
        Player player = go.GetComponent<Player>();
        player.animator = go.GetComponent<Animator>();
        player.mRigidbody = go.GetComponent<Rigidbody>();
        player.audioSource = go.GetComponent<AudioSource>();
        player.lodGroup = go.GetComponent<LODGroup>();
        // The two holders follow the order of Weapons: rifle, then sniper.
        player.WeaponHolder = new[] { Child(go.transform, "RifleHolder", 0.2f, 0.4f, 0.2f), Child(go.transform, "SniperHolder", 0.2f, 0.4f, 0.2f) };
        player.Hit = impact;
        player.aHit = Clip("Hit");
        player.aJump = Clip("Jump");
        player.aSniper = Clip("SniperShot");
        player.aAK47 = Clip("RifleShot");
        player.aScope = Clip("Scope");
        return go.transform;
    }

    static Transform Weapon(string name)
    {
        Transform weapon = GameObject.Prefab(name).transform;
        // Shoot sits 0.6 ahead of the weapon, with an inactive Flash under it.
        Child(Child(weapon, "Shoot", 0, 0, 0.6f), "Flash", 0, 0, 0).gameObject.SetActive(false);
        return weapon;
    }

    static Transform VehiclePrefab(string name, Vehicle.VehicleType type, Vector3 size, float mass)
    {
        var go = GameObject.Prefab(name, typeof(Rigidbody), typeof(BoxCollider), typeof(Vehicle));
        go.GetComponent<BoxCollider>().size = size;
        // Raising the centre by half the height puts the box's bottom at the prefab's origin: a
        // car's 1.2-high box spans 0 to 1.2.
        go.GetComponent<BoxCollider>().center = new Vector3(0, size.y / 2, 0);
        // Vehicle multiplies its push by the mass, so a car or bike gets the same acceleration at
        // any mass: 20 times the stick's y. Planes get mass 10 and no drag.
        go.GetComponent<Rigidbody>().mass = mass;
        go.GetComponent<Rigidbody>().drag = type == Vehicle.VehicleType.Plane ? 0 : 1;
        go.GetComponent<Vehicle>().vehicle = type;
        return go.transform;
    }

    static Transform Model(string name)
    {
        Transform model = GameObject.Prefab(name).transform;
        Child(model, "Model", 0, 0, 0);
        return model;
    }

    static Transform Child(Transform parent, string name, float x, float y, float z)
    {
        Transform child = new GameObject(name).transform;
        // With worldPositionStays false, the coordinates are local to the parent; with a null
        // parent they are world coordinates.
        child.SetParent(parent, false);
        child.localPosition = new Vector3(x, y, z);
        return child;
    }

    static Transform Point(string name, float x, float y, float z)
    {
        return Child(null, name, x, y, z);
    }

    static GameObject Solid(string name, Vector3 center, Vector3 size)
    {
        // The box is centred on the object's position, so half of each size lies on either side of
        // it.
        var go = new GameObject(name, typeof(BoxCollider));
        go.transform.position = center;
        go.GetComponent<BoxCollider>().size = size;
        return go;
    }

    static AudioClip Clip(string name)
    {
        return new AudioClip { name = name };
    }

    static GameObject Panel(string name, Transform parent, bool active, params Type[] components)
    {
        var go = new GameObject(name, new[] { typeof(RectTransform) }.Concat(components).ToArray());
        go.transform.SetParent(parent, false);
        go.SetActive(active);
        return go;
    }

    static Text Label(string name, GameObject parent)
    {
        return Panel(name, parent.transform, true, typeof(Text)).GetComponent<Text>();
    }
}
