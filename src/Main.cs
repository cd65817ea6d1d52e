/*
 * Drives the game's client side from one component: the menus, character selection and spawning,
 * switching between walking and riding a vehicle, the scope and fire buttons, chat, money, the
 * vehicle and weapon shop, the graphics settings and two timed minigames. Most state is held in
 * static fields (player, money, health, chat lines, minigame state), which `Networker` and other
 * components can read or write alongside these methods. A session runs Start, then a server press,
 * then BeginChoose, ChooseDir, FinalizeSpawn and Spawn. Spawn creates the real player, after which
 * Update polls input, falls, minigame exits and the money counter each frame. Death goes through
 * Hit, DeadPlayer, WakeUp and Respawn, and each spawn grants five seconds without damage.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.IO;
using UnityEngine.Advertisements;
using System;

public class Main : MonoBehaviour
{
    public Texture2D ShareImage;
    public GameObject[] DerpySpawns;
    public GameObject Derpy;
    /// <summary>
    /// Minigame state shared with other code: 0 means none, -1 means registered for Fallout and -2
    /// registered for Derpy (both set from chat commands), 1 means playing Fallout and 2 playing
    /// Derpy (set by JoinFallout and JoinDerpy). Update clears it back to 0 when a round ends.
    /// </summary>
    public static int derpynation = 0;
    public RealFallout mFallout;
    public Transform[] FalloutSpawns;
    public GameObject Snow;
    /// <summary>
    /// Seconds until the next minigame round. It is only read here, to fill in the registration
    /// chat messages.
    /// </summary>
    public static int nextMiniGames = 0;
    public static bool isGrounded = true;
    public static string PlayerName = "Player1";
    /// <summary>
    /// Real time at which the last UDP sync request was started, stamped by Start, CheckSyn and
    /// Retry before each ReceiveUDP call.
    /// </summary>
    public static float synTime = 0;
    /// <summary>
    /// Money is the true balance saved to PlayerPrefs. MoneyF is the value on screen, which Update
    /// eases toward Money after each AddMoney.
    /// </summary>
    public static int Money = 0;
    public static float MoneyF = 0;
    public static float HP = 100;
    public static bool FirstLoad = false;
    public static float vis = 100;
    public Transform Deathrun;
    public Transform DeathrunOP;
    public Transform[] Characters;
    public Transform[] Vehicles;
    public Transform[] Weapons;
    public Transform[] SpawnPoints;
    public Slider Vis;
    public Slider Shadow;
    public Slider slider;
    public GameObject[] Servers;
    /// <summary>
    /// Five rich-text colour openers for chat names, but EnterMessage picks with Random.Range(0,
    /// 4), so only the first four are ever used.
    /// </summary>
    public static string[] ColorTags = new string[] { "<color=#00ffffff>", "<color=#008000ff>", "<color=#00ff00ff>", "<color=#800000ff>", "<color=#808000ff>" };
    public static string ColorEnder = "</color>";
    public Transform WeaponHolder;
    public Transform CarHolder;
    public Transform BikeHolder;
    public Transform PlaneHolder;
    public Transform[] ShopPlanes;
    public Transform[] ShopWeapons;
    public Transform[] ShopBikes;
    public int[] ShopCarsPrice, ShopBikesPrice, ShopPlanesPrice, ShopWeaponsPrice;
    public GameObject ServerList, SpawnCam, ChoosePoint, Choose, InputWindow;
    public GameObject PlaneControlls, JoyBack, FireScopeButton, ScopeCam, ScopeButton, EnterVehicleButton, RewardButton;
    public GameObject ShopMenu, ShopCam;
    public GameObject CarControlls;
    public GameObject FootControlls;
    public GameObject GameInterface;
    public GameObject Menu;
    public GameObject Settings;
    public GameObject Shop;
    public GameObject Server;
    public GameObject Dis;
    /// <summary>
    /// Rolling four-line chat buffer. Index 3 is the newest line, and each new line shifts the
    /// others up by one, dropping index 0.
    /// </summary>
    public static string[] Chat = new string[4];
    /// <summary>
    /// Color1 and Color2 are the shop picks still pending, with -1 meaning no pick. PermaColor1 and
    /// PermaColor2 are copied from them on a car purchase and reapplied when Flip respawns the car.
    /// LODON is a 0/1 toggle that only changes a settings label here.
    /// </summary>
    public static int Color1 = -1, Color2 = -1, PermaColor1 = -1, PermaColor2 = -1, LODON = 1;
    public Color[] mColors;
    public InputField Field;
    public Text LODONTEXT, RecServer2, RecServer, ChatBox, serverCounter, bane, GraphicsOn, ShadowOn, ShopPrice;
    public static string ChatText = string.Empty;
    public static int ServerNumber = 0, CharacterID = 0, ChatInt = 0;
    public Text AllPlayers, PlayerCount, Ping;
    public Text[] Moneys, Ammos;
    public Text cfirst, csecond, cthird;
    public AudioSource audioSource;
    public AudioClip Police, Beep, Button, CarSwitchSound, CheckPointSound;
    private PopUpMethod mPopUpOk, mPopUpCancel;
    public Networker mNetworker;
    public Follow mFollow;
    /// <summary>
    /// The one live player. It is replaced by BeginChoose, ChooseDir and Spawn, and the static Hit
    /// reads it.
    /// </summary>
    public static Player mPlayer;
    /// <summary>
    /// Formatted money string, for example "$1180", rebuilt every frame and copied into each Moneys
    /// text.
    /// </summary>
    public static string MoneyLerp;

    /// <summary>
    /// Opens the colour list and records which slot the next OnColorPick writes to: 1 for the
    /// primary colour, anything else for the secondary.
    /// </summary>
    public void OnColorSelect(int SelectedColorType)
    {
        ColorPicker.SetActive(true);
        ColorTarget = SelectedColorType;
    }

    /// <summary>
    /// Index into mColors. It comes from the buttons that Start builds and is tinted straight onto
    /// the shop preview car.
    /// </summary>
    public void OnColorPick(int Color)
    {
        if (ColorTarget == 1)
        {
            Main.Color1 = Color;
            ShopCar.mRenderer.material.color = mColors[Color];
        }
        else
        {
            // The secondary colour goes into the shader's "_sColor" property rather than the main
            // material colour.
            ShopCar.mRenderer.material.SetColor("_sColor", mColors[Color]);
            Main.Color2 = Color;
        }
        ColorPicker.SetActive(false);
    }

    /// <summary>
    /// Puts the player into a Fallout round: resets the arena, leaves the shop, vehicle or scope,
    /// then moves the player to a random Fallout spawn. Update ends the round once the player drops
    /// below a height of 110.
    /// </summary>
    public void JoinFallout()
    {
        mFallout.mReset();
        Main.derpynation = 1;
        Shop.SetActive(false);
        if (ShopMenu.activeSelf)
        {
            CloseShop();
        }
        // EnterVehicle toggles, so with inCar set this call takes the player out of the vehicle
        // before the teleport.
        if (inCar)
        {
            EnterVehicle();
        }
        else
        {
            StopScope();
            StopFire();
        }
        mFallout.gameObject.SetActive(true);
        // Random.Range with integer bounds excludes the maximum, so this picks any of the spawns,
        // from 0 to Length - 1.
        int mRand = UnityEngine.Random.Range(0, FalloutSpawns.Length);
        mPlayer.transform.position = FalloutSpawns[mRand].transform.position;
        mPlayer.transform.forward = FalloutSpawns[mRand].transform.forward;
    }

    /// <summary>
    /// The Spawn argument is replaced straight away by a random Derpy spawn index. Joining needs an
    /// existing vehicle of type Car; otherwise the player gets an error line and derpynation
    /// returns to 0.
    /// </summary>
    public void JoinDerpy(int Spawn)
    {
        Spawn = UnityEngine.Random.Range(0, DerpySpawns.Length);

        if (Spawn > DerpySpawns.Length - 1)
        {
            EnterMessageServer("Error: too many players joined the minigame");
            Main.derpynation = 0;
            return;
        }

        // Only a Car qualifies, so an owned bike or plane fails here the same way as having no
        // vehicle.
        if (mCar != null && mCar.vehicle == Vehicle.VehicleType.Car)
        {
            Main.derpynation = 2;
            Shop.SetActive(false);
            if (!inCar)
            {
                // Makes sure the player is seated, because the teleport below moves the car and
                // not the player.
                EnterVehicle();
            }

            mCar.transform.position = DerpySpawns[Spawn].transform.position;
            mCar.transform.forward = DerpySpawns[Spawn].transform.forward;
            // Zeroing both velocities stops the car arriving at the spawn still carrying its
            // previous speed or spin.
            mCar.mRigidbody.velocity = Vector3.zero;
            mCar.mRigidbody.angularVelocity = Vector3.zero;
        }
        else
        {
            EnterMessageServer("Error: couldn't join the minigame, you must be in a car to join /derpy, next round starts in 5 mins");
            Main.derpynation = 0;
        }
    }

    /// <summary>
    /// One-time setup: builds the colour buttons, seeds the chat, loads or creates the player name,
    /// loads money and graphics settings, then starts the first UDP sync check.
    /// </summary>
    private void Start()
    {
        // Starts at 1, so the existing FirstColor button is left as the row's first entry and a
        // clone is made for each further colour.
        for (int i = 1; i < mColors.Length; i++)
        {
            GameObject tempObject = Instantiate(FirstColor);
            tempObject.transform.SetParent(FirstColor.transform.parent, false);

            RectTransform firstRect = FirstColor.GetComponent<RectTransform>();
            RectTransform cloneRect = tempObject.GetComponent<RectTransform>();

            // Each clone is moved down by 13% of the screen height per index. On a 1080-pixel
            // screen, colour 2 sits 280.8 pixels below the first button.
            cloneRect.position = new Vector3(firstRect.position.x, firstRect.position.y - 0.13f * i * Screen.height, firstRect.position.z);
            cloneRect.localScale = firstRect.localScale;

            Button mButton = tempObject.GetComponent<Button>();
            Image mImage = tempObject.GetComponent<Image>();
            mImage.color = mColors[i];

            // Copies the loop variable because the lambda captures a variable, not a value;
            // without the copy every button would call OnColorPick with the final i, which equals
            // mColors.Length and is out of range.
            int tempI = i;
            mButton.onClick.AddListener(() => { OnColorPick(tempI); });
        }

        Advertisement.Initialize("YOUR_UNITY_ADS_GAME_ID", false);
        Chat[2] = Chat[3] = string.Empty;
        Chat[0] = "<color=#ff0000ff>Server: Click on the chat box to type, click on the chat icon to hide the chat.</color> Only nearby players will receive your message. Have fun!";
        Chat[1] = "<color=#ff0000ff>Server: Type /help for a list of commands and fun stuff.</color>";
        // The first launch is detected by the absence of the "FirstLoad" key. FirstLoad stays true
        // until Spawn grants the starting bonus.
        if (PlayerPrefs.GetInt("FirstLoad", 0) == 0)
        {
            FirstLoad = true;
            PlayerPrefs.SetInt("FirstLoad", 1);
            // The integer Random.Range gives a suffix from 100 to 2999, for example "Player1742".
            PlayerName = "Player" + UnityEngine.Random.Range(100, 3000);
            PlayerPrefs.SetString("PlayerName", PlayerName);
        }
        else
        {
            PlayerName = PlayerPrefs.GetString("PlayerName");
            if (PlayerPrefs.GetInt("RatedBefore", 0) == 0)
            {
                PlayerPrefs.SetInt("RatedBefore", 1);
            }
        }

        // The same strip list is applied to chat text in Update and to typed names in
        // OnNameChange. Each Replace is case-sensitive, which is why both capitalisations are
        // listed.
        PlayerName = PlayerName.Replace(":", string.Empty);
        PlayerName = PlayerName.Replace("Mom", string.Empty);
        PlayerName = PlayerName.Replace("mom", string.Empty);
        PlayerName = PlayerName.Replace("fuck", string.Empty);
        PlayerName = PlayerName.Replace("Fuck", string.Empty);
        PlayerName = PlayerName.Replace("bitch", string.Empty);
        PlayerName = PlayerName.Replace("Bitch", string.Empty);
        PlayerName = PlayerName.Replace("whore", string.Empty);
        PlayerName = PlayerName.Replace("Whore", string.Empty);
        PlayerName = PlayerName.Replace("Shit", string.Empty);
        PlayerName = PlayerName.Replace("shit", string.Empty);
        PlayerName = PlayerName.Replace(";", string.Empty);
        PlayerName = PlayerName.Replace("\\", string.Empty);

        bane.text = PlayerName;
        // MoneyF starts equal to Money so the counter shows the saved balance at once, without
        // easing up from 0.
        Money = PlayerPrefs.GetInt("Money", 0);
        MoneyF = Money;
        PlayerPrefs.Save();
        synTime = Time.realtimeSinceStartup;
        mNetworker = GetComponent<Networker>();
        // Starts CheckSyn by name with a 0.25 second delay. ReceiveUDP is then called below, so
        // the check measures that first request.
        StartCoroutine("CheckSyn", 0.25f);
        mFollow = GetComponent<Follow>();

        audioSource = GetComponent<AudioSource>();
        // The defaults apply only when a key is missing: Low shadows, a shadow size of 0 and no
        // anti-aliasing. UpdateGraphics then applies these values and saves them again.
        gShadow = PlayerPrefs.GetInt("ShadowQuality", 1);
        gShadowSize = PlayerPrefs.GetFloat("ShadowSize", 0f);
        LODON = PlayerPrefs.GetInt("LODONN", 0);
        vis = 100f;
        gGraphics = PlayerPrefs.GetInt("AA", 0);
        UpdateGraphics();
        mNetworker.ReceiveUDP();
    }

    public Image Health;
    public Vehicle mCar;
    public bool inCar;
    public int curVehicle;
    private int gGraphics, gShadow;
    private float gShadowSize;
    public Vector2 InputAxis = new Vector2();
    public TouchScreenKeyboard keyboard;
    public Image mColor1, mColor2;
    /// <summary>
    /// Set by OnColorSelect. A value of 1 sends picks to the primary colour; any other value sends
    /// them to "_sColor".
    /// </summary>
    public int ColorTarget;
    public GameObject ColorPicker, FirstColor;
    public GameObject mColor11, mColor22;
    public GameObject[] SelectedColors;
    public bool ChatOn = false;
    /// <summary>
    /// Time of the last public /police siren, used for a five-second cooldown.
    /// </summary>
    public float lastPolice;
    /// <summary>
    /// Time of the last AddMoney call. Update pays 600 once this is more than 120 seconds old.
    /// </summary>
    private float timer;
    /// <summary>
    /// The balance before the latest AddMoney, used as the start point of the counter's lerp.
    /// </summary>
    private float MoneyFake;
    private bool CountingMoney;
    private int PlaneID;
    private static bool GodMode;

    /// <summary>
    /// Toggles the chat box. EnterMessage also reads ChatOn to decide whether the siren may play.
    /// </summary>
    public void OnChat()
    {
        ChatBox.gameObject.SetActive(ChatOn = !ChatOn);
    }

    /// <summary>
    /// Opens the on-screen keyboard. Update polls it each frame and handles the text once it
    /// reports done.
    /// </summary>
    public void EnterChat()
    {
        keyboard = TouchScreenKeyboard.Open(string.Empty, TouchScreenKeyboardType.Default);
    }

    /// <summary>
    /// One button with three results. In a vehicle, it rights the vehicle. With no vehicle, it
    /// spawns the last owned one (VehicleID) at the player with saved colours and enters it. With a
    /// vehicle but on foot, it calls that vehicle to the player and enters it.
    /// </summary>
    public void Flip()
    {
        if (mCar != null && inCar)
        {
            FlipCar();
            CloseShop();
        }
        else if (mCar == null)
        {
            // Vehicles is indexed by VehicleID, which OnShopBuy sets as 0–12 for cars, 13–14 for
            // bikes and 15–17 for planes.
            Transform mTransform = Instantiate(Vehicles[VehicleID]);
            mCar = mTransform.gameObject.GetComponent<Vehicle>();
            if (mCar.mCar != null)
            {
                // The Colors count on the car decides how many saved colours apply. A -1 permanent
                // colour leaves the prefab's own colour in place.
                if (mCar.mCar.Colors == 1 && PermaColor1 != -1)
                {
                    mCar.mCar.mRenderer.material.color = mColors[PermaColor1];
                }
                else if (mCar.mCar.Colors == 2)
                {
                    if (PermaColor1 != -1)
                    {
                        mCar.mCar.mRenderer.material.color = mColors[PermaColor1];
                    }
                    if (PermaColor2 != -1)
                    {
                        mCar.mCar.mRenderer.material.SetColor("_sColor", mColors[PermaColor2]);
                    }
                }
            }
            mTransform.position = mPlayer.transform.position;
            mTransform.forward = mPlayer.transform.forward;
            // inCar is forced to false so that the toggling EnterVehicle takes the entry branch.
            inCar = false;
            EnterVehicle();
            CloseShop();
        }
        else
        {
            // The existing vehicle is teleported to the player with its motion cleared, rather
            // than a new one being created.
            mCar.transform.position = mPlayer.transform.position;
            mCar.transform.forward = mPlayer.transform.forward;
            mCar.mRigidbody.velocity = Vector3.zero;
            mCar.mRigidbody.angularVelocity = Vector3.zero;
            inCar = false;
            EnterVehicle();
            CloseShop();
        }
    }

    /// <summary>
    /// Rights the vehicle in place. Dropping the forward vector's vertical part and assigning it
    /// rebuilds the rotation with world up, which removes pitch and roll but keeps heading.
    /// Velocities are zeroed so it does not tip again.
    /// </summary>
    public void FlipCar()
    {
        if (mCar != null)
        {
            Vector3 tFrw = mCar.transform.forward;
            // For example, a forward of (0.6, 0.8, 0) becomes (1, 0, 0) after normalising: the
            // same compass heading, now level.
            tFrw.y = 0;
            mCar.transform.forward = tFrw.normalized;
            mCar.mRigidbody.velocity = Vector3.zero;
            mCar.mRigidbody.angularVelocity = Vector3.zero;
        }
    }

    /// <summary>
    /// Adds a chat line from PlayerName, for the local player or another sender, and reacts to some
    /// commands inside the text. The second parameter name hides the static Main.PlayerName, which
    /// is why the kill check below qualifies it.
    /// </summary>
    public void EnterMessage(string PlayerName, string Message)
    {
        // Text carrying this marker is handled as a command and never shown. It plays the siren
        // and pays 5000 for /police, and applies 100 damage when "/kill " plus the local name
        // appears.
        if (Message.Contains("adminactivated"))
        {
            if (Message.Contains("/police"))
            {
                audioSource.PlayOneShot(Police, 0.75f);
                AddMoney(5000);
            }
            if (Message.Contains("/kill " + Main.PlayerName))
            {
                Hit(100);
            }
            return;
        }
        // Shifts the buffer up one line before writing the newest entry into slot 3.
        Chat[0] = Chat[1];
        Chat[1] = Chat[2];
        Chat[2] = Chat[3];
        // The sender's name gets a random colour from the first four tags. Only the name is
        // coloured, because ColorEnder closes the tag before the message.
        Chat[3] = ColorTags[UnityEngine.Random.Range(0, 4)] + PlayerName + ": " + ColorEnder + Message;
        ChatBox.text = Chat[0] + "\n" + Chat[1] + "\n" + Chat[2] + "\n" + Chat[3];

        if (Message.Contains("/police") || Message.Contains("/Police"))
        {
            // The siren sounds only when the chat is visible and at least five seconds have passed
            // since the last one.
            if (ChatOn && Time.time - lastPolice > 5f)
            {
                audioSource.PlayOneShot(Police, 0.75f);
                lastPolice = Time.time;
            }
        }

        // /help adds a server line after the user's own line, so two lines scroll in.
        if (Message.Contains("/help"))
        {
            Chat[0] = Chat[1];
            Chat[1] = Chat[2];
            Chat[2] = Chat[3];
            Chat[3] = "<color=#ff0000ff>Server: known chat commands /fallout /derpy /deathrun /runsniper /police /snow /freemoney (/help for this message)</color>";
            ChatBox.text = Chat[0] + "\n" + Chat[1] + "\n" + Chat[2] + "\n" + Chat[3];
        }
    }

    /// <summary>
    /// Adds a red "Server:" line to the rolling chat. The minigame, prize and error messages use
    /// it.
    /// </summary>
    public void EnterMessageServer(string Message)
    {
        Chat[0] = Chat[1];
        Chat[1] = Chat[2];
        Chat[2] = Chat[3];
        Chat[3] = "<color=#ff0000ff>Server: " + Message + "</color>";
        ChatBox.text = Chat[0] + "\n" + Chat[1] + "\n" + Chat[2] + "\n" + Chat[3];
    }

    /// <summary>
    /// Pays a placing prize after Derpy based on the difference between two Networker counters. A
    /// difference of 1 or less pays 10,000, 2 pays 5,000 and 3 pays 2,500. For example, 7 − 5 = 2
    /// gives second place, and anything above 3 pays nothing.
    /// </summary>
    public void CheckPrizeDerpy()
    {
        // The conditions are checked in order, so each later branch only handles differences
        // larger than the ones before it.
        if (Networker.peebsinderp - Networker.joinPeebsDerp <= 1)
        {
            EnterMessageServer("You won First place 10,000$");
            AddMoney(10000);
        }
        else if (Networker.peebsinderp - Networker.joinPeebsDerp <= 2)
        {
            EnterMessageServer("You won Second place 5,000$");
            AddMoney(5000);
        }
        else if (Networker.peebsinderp - Networker.joinPeebsDerp <= 3)
        {
            EnterMessageServer("You won Third place 2,500$");
            AddMoney(2500);
        }
    }

    /// <summary>
    /// The same placing table as CheckPrizeDerpy, read from the Fallout counters.
    /// </summary>
    public void CheckPrizeFallout()
    {
        if (Networker.peebsinfallout - Networker.joinPeebsinfallout <= 1)
        {
            EnterMessageServer("You won First place 10,000$");
            AddMoney(10000);
        }
        else if (Networker.peebsinfallout - Networker.joinPeebsinfallout <= 2)
        {
            EnterMessageServer("You won Second place 5,000$");
            AddMoney(5000);
        }
        else if (Networker.peebsinfallout - Networker.joinPeebsinfallout <= 3)
        {
            EnterMessageServer("You won Third place 2,500$");
            AddMoney(2500);
        }
    }

    /// <summary>
    /// Per-frame loop. It checks minigame exits, the Escape key, finished keyboard input, the
    /// health bar and the idle payout, advances the money counter, then drives the player on foot
    /// or the vehicle being ridden, and finally refreshes the money and ammo labels.
    /// </summary>
    private void Update()
    {
        // During Fallout, dropping below a height of 110 ends the round for this player, restores
        // the shop button and pays out the placing prize.
        if(derpynation == 1)
        {
            if (mPlayer.transform.position.y < 110)
            {
                derpynation = 0;
                mFallout.gameObject.SetActive(false); 
                Shop.SetActive(true);
                CheckPrizeFallout();
            }
        }
        else if(derpynation == 2)
        {
            // Derpy ends when the car falls below 0 or no longer exists.
            if (mPlayer.transform.position.y < 0|| mCar == null)
            {
                derpynation = 0;
                CheckPrizeDerpy();
            }
        }

        // Escape backs out one layer at a time: scope, then quitting from the main menu, then
        // settings, then the shop. Otherwise it leaves the session by destroying the player and
        // vehicle and disconnecting.
        if (Input.GetKeyUp(KeyCode.Escape))
        {
            if (ScopeCam.activeSelf)
            {
                StopScope();
                StopFire();
            }
            else if (Menu.activeSelf)
            {
                Application.Quit();
            }
            else if (Settings.activeSelf)
            {
                Back();
            }
            else
            if (ShopMenu.activeSelf)
            {
                CloseShop();
            }
            else
            {
                StopScope();
                StopFire();
                if (inCar)
                {
                    EnterVehicle();
                }
                if (mPlayer != null)
                {
                    Destroy(mPlayer.gameObject);
                }
                if (mCar != null)
                {
                    Destroy(mCar.gameObject);
                }
                Networker.Connected = false;
                derpynation = 0;
                mFollow.enabled = false;
                GameInterface.SetActive(false);
                Menu.SetActive(true);
                Choose.SetActive(false);
                mNetworker.DisconnectFromGame();
            }
        }

        // The keyboard is cleared right after its text is read, so each finished entry is handled
        // once.
        if (keyboard != null && keyboard.done)
        {
            ChatText = keyboard.text;
            keyboard = null;

            // The command checks use Contains, so a command anywhere in a line triggers it. Only
            // the first matching command in this chain runs.
            if (ChatText.Contains("/deathrun"))
            {
                if (inCar)
                {
                    EnterVehicle();
                }
                mPlayer.transform.position = Deathrun.transform.position;
                mPlayer.transform.forward = Deathrun.transform.forward;
            }
            else if (ChatText.Contains("/runsniper"))
            {
                if (inCar)
                {
                    EnterVehicle();
                }
                // /runsniper gives weapon slot 1 and moves the player to the second deathrun
                // point.
                mPlayer.SetWeapon(Instantiate(Weapons[1]), 1);
                mPlayer.hasWeapon = true;
                mPlayer.transform.position = DeathrunOP.transform.position;
                mPlayer.transform.forward = DeathrunOP.transform.forward;
            }
            else if (ChatText.Contains("/snow") || ChatText.Contains("/Snow"))
            {
                Snow.SetActive(!Snow.activeSelf);
            }
            else if (ChatText.Contains("/freemoney"))
            {
                AddMoney(200);
            }
            else if (ChatText.Contains("/fallout") || ChatText.Contains("/Fallout"))
            {
                // Registering only sets derpynation negative; the round itself is started by a
                // later JoinFallout or JoinDerpy call.
                if (Main.derpynation == 1)
                {
                    EnterMessageServer("You are already in fallout, next Fallout is in " + Main.nextMiniGames + " seconds.");
                }
                else
                {
                    EnterMessageServer("You have been registered, next Fallout is in " + Main.nextMiniGames + " seconds.");
                    Main.derpynation = -1;
                }
            }
            else if (ChatText.Contains("/derpy") || ChatText.Contains("/Derpy"))
            {
                EnterMessageServer("You have been registered (get a car ready), next Derpy is in " + Main.nextMiniGames + " seconds.");
                // Derpy has no already-registered check, so the command re-registers even during a
                // round.
                Main.derpynation = -2;
            }
            // Commands are also echoed to chat. Any non-empty text is filtered and passed to
            // EnterMessage as the local player's line.
            if (!ChatText.Equals(string.Empty))
            {
                ChatInt++;
                // ChatInt counts lines sent and is incremented before filtering, so a line emptied
                // by the filter still counts.
                string mFilteredString = ChatText.Replace(":", string.Empty);
                mFilteredString = mFilteredString.Replace(";", string.Empty);
                mFilteredString = mFilteredString.Replace("Mom", string.Empty);
                mFilteredString = mFilteredString.Replace("mom", string.Empty);
                mFilteredString = mFilteredString.Replace("fuck", string.Empty);
                mFilteredString = mFilteredString.Replace("Fuck", string.Empty);
                mFilteredString = mFilteredString.Replace("bitch", string.Empty);
                mFilteredString = mFilteredString.Replace("Bitch", string.Empty);
                mFilteredString = mFilteredString.Replace("whore", string.Empty);
                mFilteredString = mFilteredString.Replace("Whore", string.Empty);
                mFilteredString = mFilteredString.Replace("shit", string.Empty);
                mFilteredString = mFilteredString.Replace("Shit", string.Empty);
                mFilteredString = mFilteredString.Replace("\\", string.Empty);

                ChatText = mFilteredString;
                EnterMessage(PlayerName, ChatText);
            }
        }

        // Health is on a 0–100 scale, so HP 75 fills three quarters of the bar.
        Health.fillAmount = HP / 100;

        // AddMoney resets timer, so this pays 600 about every 120 seconds while no other money is
        // earned.
        if (Time.time - timer > 120)
        {
            AddMoney(600);
        }

        // tParam grows by 0.3 per second, so a count-up takes about 3.3 seconds. For example,
        // going from 1000 to 1600, one second in gives tParam 0.3 and MoneyF = 1000 + 0.3 × 600 =
        // 1180.
        if (tParam < 1)
        {
            tParam += Time.deltaTime * 0.3f;
            // The lerp always runs from MoneyFake to the current Money, so a second AddMoney
            // during a count restarts it from the balance before that call.
            MoneyF = Mathf.Lerp(MoneyFake, Money, tParam);
        }
        else
          if (CountingMoney)
        {
            audioSource.Stop();
            CountingMoney = false;
        }
        // The cast to int truncates, so 1180.9 shows as "$1180".
        MoneyLerp = "$" + (int)MoneyF;

        // On foot: falling below 0 respawns the player. Otherwise the joystick either aims the
        // scope or moves the player.
        if (mPlayer != null && !inCar)
        {
            isGrounded = true;

            // Respawn restores HP and adds five seconds without damage, so falling costs no money
            // or health.
            if (mPlayer.transform.position.y < 0)
            {
                Respawn();
            }

            mPlayer.Riding = false;

            // While scoped, the joystick turns the scope camera at up to 15 degrees per second on
            // each axis. The player's body turns to the camera's level heading, and the full 3D
            // aim goes into SniperDirection.
            if (UIRotate.ScopedIn)
            {
                ScopeCam.transform.position = mPlayer.transform.position + Vector3.up * 0.4f;
                // The Y input is negated, so pushing up pitches the camera up.
                ScopeCam.transform.Rotate(new Vector3(JoyStick.InputAxis.y * -15 * Time.deltaTime, JoyStick.InputAxis.x * 15 * Time.deltaTime, 0));
                mPlayer.SniperDirection = ScopeCam.transform.forward;
                Vector3 mDirection = ScopeCam.transform.forward;
                mDirection.y = 0;
                mPlayer.transform.forward = mDirection;
            }
            else
            {
                if (mCar != null)
                {
                    // The enter button appears only within 1 unit of the vehicle.
                    if (Vector3.Distance(mPlayer.transform.position, mCar.transform.position) < 1f)
                    {
                        EnterVehicleButton.SetActive(true);
                    }
                    else
                    {
                        EnterVehicleButton.SetActive(false);
                    }
                }
                else
                {
                    EnterVehicleButton.SetActive(false);
                }

                // The joystick is turned into a direction relative to this camera's facing and
                // flattened to the ground plane.
                Vector3 directionVector = new Vector3(JoyStick.InputAxis.x, 0, JoyStick.InputAxis.y);
                Vector3 t = transform.TransformDirection(directionVector);
                t.y = 0;
                // Normalising and then scaling by the stick magnitude keeps speed independent of
                // camera pitch. A half-tilted stick always gives a length of 0.5.
                mPlayer.Dir = t.normalized * JoyStick.InputAxis.magnitude;
                mPlayer.InputAxis = JoyStick.InputAxis;

                if (mPlayer.hasWeapon)
                {
                    // An empty weapon is removed, and its ammo is held at 0 so the label never
                    // shows a negative count.
                    if (mPlayer.WeaponAmmo <= 0)
                    {
                        ScopeButton.SetActive(false);
                        mPlayer.RemoveWeapon();
                        mPlayer.WeaponAmmo = 0;
                    }
                    ScopeButton.SetActive(true);
                }
                else
                {
                    ScopeButton.SetActive(false);
                }
            }
        }
        else if (inCar && mCar != null)
        {
            // A vehicle below height 0 is destroyed. The player is unparented first so that
            // destroying the vehicle does not destroy the player, which was parented to it if it
            // was a bike.
            if (mCar.transform.position.y < 0)
            {
                mPlayer.transform.parent = null;
                inCar = false;
                Destroy(mCar.gameObject);
                Respawn();
            }

            mPlayer.Riding = true;

            // Planes take the joystick as torque input. Cars and bikes are driven by the slider
            // and the mInputX and mInputY handlers instead.
            if (mCar.vehicle == Vehicle.VehicleType.Plane)
            {
                mCar.SetTorqueAxis(JoyStick.InputAxis);
                isGrounded = true;
            }
            else
            {
                isGrounded = true;
            }
        }
        // Every money label shows the eased value, not the true balance.
        for (int i = 0; i < Moneys.Length; i++)
        {
            Moneys[i].text = MoneyLerp;
        }

        // Ammo labels are updated only on foot.
        if (mPlayer != null && !inCar)
        {
            for (int i = 0; i < Ammos.Length; i++)
            {
                Ammos[i].text = "||" + mPlayer.WeaponAmmo;
            }
        }
    }

    /// <summary>
    /// Adds to the balance, saves it at once, and starts the animated count-up that Update runs.
    /// MoneyFake keeps the old balance as the lerp start, and resetting timer pushes back the idle
    /// payout. The clip on audioSource plays until Update sees the count finish and stops it.
    /// </summary>
    public void AddMoney(int Ammount)
    {
        MoneyFake = Money;
        tParam = 0;
        Money += Ammount;
        timer = Time.time;
        audioSource.Play();
        CountingMoney = true;
        // Saving on each call means a crash right after a reward does not lose it.
        PlayerPrefs.SetInt("Money", Money);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Static so that any component can apply damage. It does nothing while GodMode is on. The
    /// first hit that takes HP to 0 or below calls DeadPlayer on the instance registered as
    /// Networker.mMain.
    /// </summary>
    public static void Hit(int Damage)
    {
        if (GodMode)
        {
            return;
        }
        HP -= Damage;
        if (HP <= 0)
        {
            // The Dead check stops further hits after death from starting another death and
            // respawn sequence.
            if (!mPlayer.Dead)
            {
                Networker.mMain.DeadPlayer();
            }
        }
    }
    /// <summary>
    /// Runs death: hides the interface and joystick and zeroes the stick so the player does not
    /// keep moving. WakeUp then respawns the player two seconds later.
    /// </summary>
    public void DeadPlayer()
    {
        mPlayer.Die();
        GameInterface.SetActive(false);
        JoyBack.SetActive(false);
        JoyStick.InputAxis = Vector2.zero;
        StartCoroutine(WakeUp());
    }

    /// <summary>
    /// Enters character selection: the camera moves to the selection view, and a preview of the
    /// current character is placed at ChoosePoint, replacing any existing player.
    /// </summary>
    public void BeginChoose()
    {
        transform.position = SpawnCam.transform.position;
        transform.forward = SpawnCam.transform.forward;
        Menu.SetActive(false);
        Choose.SetActive(true);
        Transform mPTransform = Instantiate(Characters[CharacterID], ChoosePoint.transform.position, ChoosePoint.transform.rotation);
        if (mPlayer != null)
        {
            Destroy(mPlayer.gameObject);
        }
        mPlayer = mPTransform.gameObject.GetComponent<Player>();
    }

    /// <summary>
    /// Steps through the characters by Dir. The index is clamped to the ends rather than wrapping,
    /// so pressing past the last one reloads the last one.
    /// </summary>
    public void ChooseDir(int Dir)
    {
        pressButton();
        CharacterID += Dir;
        CharacterID = Mathf.Clamp(CharacterID, 0, Characters.Length - 1);
        Destroy(mPlayer.gameObject);
        Transform mPTransform = Instantiate(Characters[CharacterID], ChoosePoint.transform.position, ChoosePoint.transform.rotation);
        mPlayer = mPTransform.gameObject.GetComponent<Player>();
    }

    /// <summary>
    /// Removes the selection preview, connects, and spawns the real player. OnOffline calls Spawn
    /// without connecting.
    /// </summary>
    public void FinalizeSpawn()
    {
        Destroy(mPlayer.gameObject);
        Choose.SetActive(false);
        mNetworker.ConnectToServer();
        Spawn();
    }
    /// <summary>
    /// The two-second pause after death before the interface returns and Respawn runs.
    /// </summary>
    IEnumerator WakeUp()
    {
        yield return new WaitForSeconds(2f);
        GameInterface.SetActive(true);
        JoyBack.SetActive(true);
        Respawn();
        yield return null;
    }

    /// <summary>
    /// The two slider handlers each set one component of InputAxis and send the whole vector, so
    /// steering and throttle keep each other's last value.
    /// </summary>
    public void mInputX(float value)
    {
        InputAxis.x = value;
        mCar.SetInputAxis(InputAxis);
    }
    public void mInputY(float value)
    {
        InputAxis.y = value;
        mCar.SetInputAxis(InputAxis);
    }

    /// <summary>
    /// Throttle slider. The value is clamped to 0.123–0.944. Below 0.279 it gives full reverse (Y =
    /// -1). At or above that it gives forward input Value / 0.944: for example 0.472 gives 0.5, and
    /// the top of 0.944 gives 1.0.
    /// </summary>
    public void OnSlider()
    {
        float Value = slider.value;
        // The clamped value is written back so the handle cannot sit outside the usable range.
        Value = Mathf.Clamp(Value, 0.123f, 0.944f);
        slider.value = Value;

        if (mCar != null)
        {
            if (slider.value < 0.279f)
            {
                mCar.SetInputAxis(new Vector2(0, -1));
            }
            else
            {
                mCar.SetInputAxis(new Vector2(0, Value / 0.944f));
            }
        }
    }
    /// <summary>
    /// On release inside the reverse zone, the handle is snapped to 0.279 and the input is zeroed,
    /// so the car stops reversing once let go.
    /// </summary>
    public void SliderDisabled()
    {
        if (slider.value < 0.279f)
        {
            slider.value = 0.279f;
            mCar.SetInputAxis(new Vector2(0, 0));
        }
    }

    /// <summary>
    /// Jumping is ignored while in a vehicle.
    /// </summary>
    public void Jump()
    {
        if (inCar)
        {
            return;
        }
        mPlayer.Jump();
    }

    /// <summary>
    /// Toggles between walking and riding, based on inCar. The entry branch hides the walking
    /// player, or seats them on a bike, swaps control panels and points the follow camera at the
    /// vehicle. The exit branch drops the player beside the vehicle and restores walking controls
    /// and physics. Callers that need entry set inCar to false first.
    /// </summary>
    public void EnterVehicle()
    {
        // Cleared in both directions so no leftover walking input carries over.
        mPlayer.InputAxis = Vector2.zero;
        mPlayer.Dir = Vector3.zero;
        if (!inCar)
        {
            // A vehicle tilted more than 45 degrees from upright is righted before entry.
            if (Vector3.Angle(Vector3.up, mCar.transform.up) > 45)
            {
                FlipCar();
            }
            inCar = true;
            CarControlls.SetActive(true);
            FootControlls.SetActive(false);
            // The player object is hidden while riding. Only a bike shows it again, seated.
            mPlayer.gameObject.SetActive(false);

            if (mCar.vehicle != Vehicle.VehicleType.Plane)
            {
                JoyBack.SetActive(false);
                PlaneControlls.SetActive(false);
                if (mCar.vehicle == Vehicle.VehicleType.Bike)
                {
                    lastVehicleType = Vehicle.VehicleType.Bike;
                    mPlayer.ikActive = true;
                    Bike mBike = mCar.GetComponent<Bike>();
                    mPlayer.transform.position = mBike.Seat.transform.position;
                    mPlayer.transform.rotation = mBike.Seat.transform.rotation;
                    mPlayer.gameObject.SetActive(true);
                    mPlayer.mBike = mBike;
                    // The seated rider has its collider and physics turned off and is parented to
                    // the bike, so it moves with the bike without pushing against it.
                    mPlayer.GetComponent<CapsuleCollider>().enabled = false;
                    mPlayer.GetComponent<Rigidbody>().isKinematic = true;
                    mPlayer.transform.parent = mBike.transform;
                }
            }
            else
            {
                // Planes use the joystick and plane controls instead of the car controls.
                isGrounded = false;
                CarControlls.SetActive(false);
                PlaneControlls.SetActive(true);
                JoyBack.SetActive(true);
            }
            if (mCar.vehicle == Vehicle.VehicleType.Car)
            {
                mFollow.SetForCar();
            }
            if (mCar.vehicle == Vehicle.VehicleType.Plane)
            {
                mFollow.SetForPlane(PlaneID);
            }
            if (mCar.vehicle == Vehicle.VehicleType.Bike)
            {
                mFollow.SetForBike();
            }
            // Set after the per-type camera settings so the camera follows the vehicle in every
            // case.
            mFollow.Target = mCar.transform; 
        }
        else
        {
            // The player is stood upright and placed 0.2 units to the vehicle's left.
            mPlayer.transform.up = Vector3.up;
            mPlayer.transform.position = mCar.transform.position - mCar.transform.right * 0.2f;
            mPlayer.gameObject.SetActive(true);
            mFollow.Target = mPlayer.transform;
            mFollow.SetForChar();
            CarControlls.SetActive(false);
            PlaneControlls.SetActive(false);
            FootControlls.SetActive(true);
            JoyBack.SetActive(true);
            // Restores the collider and physics that bike riding turned off. This runs for every
            // vehicle type.
            mPlayer.GetComponent<CapsuleCollider>().enabled = true;
            mPlayer.GetComponent<Rigidbody>().isKinematic = false;
            inCar = false;
            mPlayer.transform.parent = null;
            mPlayer.ikActive = false;
        }
    }
    /// <summary>
    /// For weapon 0 the scope button fires automatically, and StopScope ends it. Any other weapon
    /// switches to the scope camera: the main camera is disabled, the scope sits just ahead of and
    /// above the player, and the view is tilted 15 degrees upward from the main camera's heading.
    /// </summary>
    public void Scope()
    {
        // Returns before any scope setup, so weapon 0 never enters scoped mode.
        if (mPlayer.WeaponID == 0)
        {
            mPlayer.FiringAuto = true;
            return;
        }
        UIRotate.ScopedIn = true;
        ScopeCam.SetActive(true);
        mPlayer.InputAxis = Vector2.zero;
        mPlayer.Dir = Vector3.zero;
        InputAxis = Vector2.zero;
        // The scope view comes from the camera on ScopeCam's first child, so the main camera on
        // this object is turned off.
        ScopeCam.transform.GetChild(0).GetComponent<Camera>().enabled = true;
        GetComponent<Camera>().enabled = false;
        // 0.2 units ahead and 0.4 units up from the player's origin.
        ScopeCam.transform.position = mPlayer.transform.position + mPlayer.transform.forward * 0.2f + Vector3.up * 0.4f;
        Vector3 newRotation = transform.forward;
        newRotation.y = 0;
        newRotation.Normalize();
        mPlayer.transform.forward = newRotation;
        // A negative angle about the camera's right axis pitches the view up.
        ScopeCam.transform.forward = Quaternion.AngleAxis(-15, transform.right) * transform.forward;

        // Walking controls and the shop are hidden while scoped; Fire or StopFire brings them
        // back.
        Shop.SetActive(false);
        FootControlls.SetActive(false);
        FireScopeButton.SetActive(true);
    }
    /// <summary>
    /// Only ends auto-fire for weapon 0. Leaving the scope is done by Fire or StopFire.
    /// </summary>
    public void StopScope()
    {
        if (mPlayer.WeaponID == 0)
        {
            mPlayer.FiringAuto = false;
        }
    }
    /// <summary>
    /// Leaves the scope exactly as StopFire does and also increments lastSniperBullet, which marks
    /// that one sniper shot has been fired.
    /// </summary>
    public void Fire()
    {
        Shop.SetActive(true);
        FootControlls.SetActive(true);
        JoyBack.SetActive(true);
        FireScopeButton.SetActive(false);
        UIRotate.ScopedIn = false;
        GetComponent<Camera>().enabled = true;
        ScopeCam.SetActive(false);
        // This counter is the only difference from StopFire.
        mPlayer.lastSniperBullet++;
    }
    /// <summary>
    /// Leaves scoped mode and restores the walking interface and main camera, without firing.
    /// Respawn and the Escape key use it to reset the view.
    /// </summary>
    public void StopFire()
    {
        Shop.SetActive(true);
        FootControlls.SetActive(true);
        JoyBack.SetActive(true);
        FireScopeButton.SetActive(false);
        UIRotate.ScopedIn = false;
        GetComponent<Camera>().enabled = true;
        ScopeCam.SetActive(false);
    }

    /// <summary>
    /// Creates the real player at a random spawn point and points the camera at it. It grants
    /// either the first-launch bonus of 10,000 or a daily bonus of 5,000, then five seconds without
    /// damage.
    /// </summary>
    public void Spawn()
    {
        GameInterface.SetActive(true);
        Menu.SetActive(false);
        int rand = UnityEngine.Random.Range(0, SpawnPoints.Length);
        Transform mPTransform = Instantiate(Characters[CharacterID], SpawnPoints[rand].position, SpawnPoints[rand].rotation);
        mFollow.Retarget(mPTransform);
        mFollow.enabled = true;
        mPlayer = mPTransform.gameObject.GetComponent<Player>();
        // Interpolation and continuous collision keep the moving player's body smooth and stop it
        // passing through thin colliders at speed.
        mPlayer.GetComponent<Rigidbody>().interpolation = RigidbodyInterpolation.Interpolate;
        mPlayer.GetComponent<Rigidbody>().collisionDetectionMode = CollisionDetectionMode.Continuous;
        // Clearing FirstLoad makes the starting bonus a one-time grant. That session skips the
        // daily check.
        if (FirstLoad)
        {
            AddMoney(10000);
            FirstLoad = false;
        }
        else
        {
            // Only the day of the month is stored and compared, and the bonus is paid when it
            // differs from the saved one.
            int mDay = DateTime.Today.Day;
            if (mDay != PlayerPrefs.GetInt("LastDay"))
            {
                PlayerPrefs.SetInt("LastDay", mDay);
                PlayerPrefs.Save();
                AddMoney(5000);
            }
        }
        // GodMode is turned on and a coroutine is started to turn it off after five seconds; Hit
        // ignores damage meanwhile.
        GodMode = true;
        StartCoroutine(DisableGodMode(5));
    }

    /// <summary>
    /// Passes a button state to the plane component; only valid while mCar is a plane.
    /// </summary>
    public void OnA(bool val)
    {
        mCar.mPlane.OnA = val;
    }

    /// <summary>
    /// Returns the player to walking at a random spawn point with full health. Controls, physics,
    /// the camera target and the alive state are all reset. A vehicle below 0 is destroyed; one
    /// above ground is kept where it is.
    /// </summary>
    public void Respawn()
    {
        PlaneControlls.SetActive(false);
        StopFire();
        CarControlls.SetActive(false);
        FootControlls.SetActive(true);
        JoyBack.SetActive(true);
        mPlayer.mRigidbody.isKinematic = false;
        mPlayer.GetComponent<CapsuleCollider>().enabled = true;
        mPlayer.GetComponent<Rigidbody>().isKinematic = false;
        mFollow.Retarget(mPlayer.transform);
        mFollow.enabled = true;
        mPlayer.ikActive = false;
        mPlayer.Dead = false;
        int rand = UnityEngine.Random.Range(0, SpawnPoints.Length);
        // The player is unparented before a destroyed vehicle goes, so a bike rider is not
        // destroyed with it.
        if (mCar != null)
        {
            if (mCar.transform.position.y < 0)
            {
                mPlayer.transform.parent = null;
                Destroy(mCar.gameObject);
            }
        }
        inCar = false;
        mPlayer.gameObject.SetActive(true);
        mPlayer.transform.position = SpawnPoints[rand].position;
        mPlayer.transform.rotation = SpawnPoints[rand].rotation;
        mPlayer.Alive();
        // The coroutine is started before GodMode is set, but it waits five seconds, so the order
        // does not change the result.
        StartCoroutine(DisableGodMode(5));
        GodMode = true;
        HP = 100;
    }

    /// <summary>
    /// Turns GodMode off after Delay seconds.
    /// </summary>
    IEnumerator DisableGodMode(int Delay)
    {
        yield return new WaitForSeconds(Delay);
        GodMode = false;
        yield return null;
    }

    public void pressButton()
    {
        audioSource.PlayOneShot(Button);
    }

    public void OnCheckPoint()
    {
        audioSource.PlayOneShot(CheckPointSound, 0.7f);
    }

    public void CarSwitched()
    {
        audioSource.PlayOneShot(CarSwitchSound);
    }

    public void OnNamePress()
    {
        audioSource.PlayOneShot(Button);
    }

    /// <summary>
    /// Server buttons do nothing until a UDP sync reply has set Networker.synReceived.
    /// </summary>
    public void OnServerPressed(int Value)
    {
        pressButton();
        if (Networker.synReceived)
        {
            ServerNumber = Value;
            BeginChoose();
        }
    }

    /// <summary>
    /// Waits Delay seconds, reconnects once if not yet connected, waits again, and calls
    /// Disconnected if the connection still failed. Two tries in total.
    /// </summary>
    public IEnumerator CheckConnected(float Delay)
    {
        yield return new WaitForSeconds(Delay);
        if (!Networker.Connected)
        {
            mNetworker.ConnectToServer();
            yield return new WaitForSeconds(Delay);
            if (!Networker.Connected)
            {
                Disconnected();
            }
        }
        yield return null;
    }

    /// <summary>
    /// The same two-try pattern as CheckConnected for the UDP sync reply. With the 0.25 second
    /// delay used here, a second failure 0.5 seconds after the start shows the disconnect screen.
    /// </summary>
    public IEnumerator CheckSyn(float Delay)
    {
        yield return new WaitForSeconds(Delay);
        if (!Networker.synReceived)
        {
            synTime = Time.realtimeSinceStartup;
            mNetworker.ReceiveUDP();
            yield return new WaitForSeconds(Delay);
            if (!Networker.synReceived)
            {
                Disconnected();
            }
        }
        yield return null;
    }

    /// <summary>
    /// Shows the disconnect panel instead of the server list and clears the sync flag, so server
    /// buttons stay inactive until Retry succeeds.
    /// </summary>
    public void Disconnected()
    {
        GameInterface.SetActive(false);
        Menu.SetActive(true);
        ServerList.SetActive(false);
        Dis.SetActive(true);
        Networker.synReceived = false;
    }

    /// <summary>
    /// Starts a new sync request and check and brings the server list back.
    /// </summary>
    public void Retry()
    {
        pressButton();
        synTime = Time.realtimeSinceStartup;
        mNetworker.ReceiveUDP();
        StartCoroutine("CheckSyn", 0.25f);
        ServerList.SetActive(true);
        Dis.SetActive(false);
    }

    /// <summary>
    /// Applies the same strip list as Start to the typed name before saving and displaying it.
    /// </summary>
    public void OnNameChange()
    {
        string mFilteredString = Field.text.Replace(":", string.Empty);
        mFilteredString = mFilteredString.Replace(";", string.Empty);
        mFilteredString = mFilteredString.Replace("Mom", string.Empty);
        mFilteredString = mFilteredString.Replace("mom", string.Empty);
        mFilteredString = mFilteredString.Replace("fuck", string.Empty);
        mFilteredString = mFilteredString.Replace("Fuck", string.Empty);
        mFilteredString = mFilteredString.Replace("bitch", string.Empty);
        mFilteredString = mFilteredString.Replace("Bitch", string.Empty);
        mFilteredString = mFilteredString.Replace("whore", string.Empty);
        mFilteredString = mFilteredString.Replace("Whore", string.Empty);
        mFilteredString = mFilteredString.Replace("Shit", string.Empty);
        mFilteredString = mFilteredString.Replace("shit", string.Empty);
        mFilteredString = mFilteredString.Replace("\\", string.Empty);

        Field.text = mFilteredString;
        PlayerName = Field.text;
        bane.text = PlayerName;
        PlayerPrefs.SetString("PlayerName", PlayerName);
        PlayerPrefs.Save();
        Menu.SetActive(true);
        InputWindow.SetActive(false);
    }

    /// <summary>
    /// Opens the name entry window over the menu; OnNameChange or CancelInput closes it.
    /// </summary>
    public void InputField()
    {
        InputWindow.SetActive(true);
        Menu.SetActive(false);
    }

    public void CancelInput()
    {
        InputWindow.SetActive(false);
        Menu.SetActive(true);
    }

    /// <summary>
    /// Closing settings also applies and saves them. This is where a moved shadow-distance slider
    /// takes effect.
    /// </summary>
    public void Back()
    {
        pressButton();
        Settings.SetActive(false);
        Menu.SetActive(true);
        UpdateGraphics();
    }

    /// <summary>
    /// Flips anti-aliasing between off (0) and 2x (1).
    /// </summary>
    public void GOnAA()
    {
        gGraphics = gGraphics == 1 ? 0 : 1;
        UpdateGraphics();
    }

    /// <summary>
    /// Stores the slider value without applying it; UpdateGraphics applies it on Back, GOnReset or
    /// another settings toggle.
    /// </summary>
    public void GOnShadowDistance()
    {
        gShadowSize = Shadow.value;
    }

    /// <summary>
    /// Toggles LODON between 1 and 0; here it changes only the settings label and the saved value.
    /// </summary>
    public void GOnVis()
    {
        if (LODON == 1)
        {
            LODON = 0;
        }
        else
        {
            LODON = 1;
        }
        UpdateGraphics();
    }

    /// <summary>
    /// Cycles shadow quality 0 → 1 → 2 → 0: Off, Low, Mid.
    /// </summary>
    public void GOnShadowQuality()
    {
        gShadow++;
        if (gShadow == 3)
        {
            gShadow = 0;
        }
        UpdateGraphics();
    }

    /// <summary>
    /// Restores defaults: Low shadows, shadow size 0, no anti-aliasing, LODON 1.
    /// </summary>
    public void GOnReset()
    {
        gShadow = 1;
        gShadowSize = 0;
        gGraphics = 0;
        vis = 100f;
        LODON = 1;
        UpdateGraphics();
    }

    /// <summary>
    /// Plays without a server by spawning straight away, skipping selection and connection.
    /// </summary>
    public void OnOffline()
    {
        pressButton();
        Spawn();
    }

    /// <summary>
    /// Applies the current settings to QualitySettings and the scene light, refreshes the labels
    /// and saves every value to PlayerPrefs.
    /// </summary>
    void UpdateGraphics()
    {
        Shadow.value = gShadowSize;
        if (gGraphics == 1)
        {
            QualitySettings.antiAliasing = 2;
            GraphicsOn.text = "On";
        }
        else
        {
            QualitySettings.antiAliasing = 0; GraphicsOn.text = "Off";
        }

        // The shadow changes go to the first Light that FindObjectOfType returns. Any value other
        // than 1 or 2 turns shadows off.
        if (gShadow == 1)
        {
            QualitySettings.shadowResolution = ShadowResolution.Low;
            FindObjectOfType<Light>().shadows = LightShadows.Hard;
            ShadowOn.text = "Low";
        }
        else if (gShadow == 2)
        {
            QualitySettings.shadowResolution = ShadowResolution.Medium;
            FindObjectOfType<Light>().shadows = LightShadows.Hard;
            ShadowOn.text = "Mid";
        }
        else
        {
            FindObjectOfType<Light>().shadows = LightShadows.None;
            ShadowOn.text = "Off";
        }

        if (LODON == 1)
        {
            LODONTEXT.text = "Low";
        }
        else
        {
            LODONTEXT.text = "High";
        }

        // The distance is the slider value plus 5, so a slider at 20 gives 25, and the minimum is
        // 5.
        QualitySettings.shadowDistance = gShadowSize + 5;
        PlayerPrefs.SetInt("ShadowQuality", gShadow);
        PlayerPrefs.SetFloat("ShadowSize", gShadowSize);
        PlayerPrefs.SetInt("AA", gGraphics);
        PlayerPrefs.SetInt("LODONN", LODON);
        PlayerPrefs.SetFloat("Vis", vis);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Opens the shop on the car category with car 0 as a spinning preview, replacing the game
    /// camera with the shop camera. It also clears pending colours and shows the reward button when
    /// the ad placement is ready or loading.
    /// </summary>
    public void OpenShop()
    {
        pressButton();
        ColorPicker.SetActive(false);
        mColor11.SetActive(true);
        mColor22.SetActive(true);
        // Pending colours are cleared so picks from an earlier visit are not applied to a new
        // purchase.
        Color1 = Color2 = -1;
        ShopItem = 0;
        ShopCategory = 0;
        ShopMenu.SetActive(true);
        ShopCam.SetActive(true);
        // The main camera is switched off while the shop camera shows the preview.
        GetComponent<Camera>().enabled = false;
        WeaponHolder.gameObject.SetActive(false);
        GameInterface.SetActive(false);
        CurrentShopItem = UnityEngine.Object.Instantiate(Vehicles[0]);
        ShopCar = CurrentShopItem.GetComponent<Car>();
        CurrentShopItem.parent = CarHolder;
        CurrentShopItem.rotation = CarHolder.rotation;
        ShopPrice.text = "Price: " + ShopCarsPrice[0];
        CurrentShopItem.localPosition = Vector3.zero;
        BetterRotate mBRotate = CurrentShopItem.gameObject.AddComponent<BetterRotate>();
        // The preview's Car script is disabled and its body made kinematic, so it only turns under
        // BetterRotate and does not drive or fall.
        ShopCar.enabled = false;
        CurrentShopItem.GetComponent<Rigidbody>().isKinematic = true;
        mBRotate.Torque = new Vector3(0, 1, 0);
        RewardButton.SetActive(false);
        // Ready or Waiting both show the button; OnShopRewarded checks IsReady again before
        // showing the ad.
        PlacementState res = Advertisement.GetPlacementState("rewardedVideo");
        if (res == PlacementState.Ready || res == PlacementState.Waiting)
        {
            RewardButton.SetActive(true);
        }
    }

    /// <summary>
    /// Destroys the preview, restores the game camera and interface, and hides the shop. Purchases,
    /// Flip and Escape all end here.
    /// </summary>
    public void CloseShop()
    {
        pressButton();
        if (CurrentShopItem != null)
        {
            Destroy(CurrentShopItem.gameObject);
        }
        GetComponent<Camera>().enabled = true;
        ShopCam.gameObject.SetActive(false);
        ShopMenu.SetActive(false);
        GameInterface.SetActive(true);
    }
    /// <summary>
    /// ShopItem is the index within ShopCategory: 0 for cars, 1 for bikes, 2 for planes, 3 for
    /// weapons. CurrentShopItem is the preview instance, destroyed on every change.
    /// </summary>
    int ShopItem = 0, ShopCategory;
    Transform CurrentShopItem;
    public GameObject[] WeaponHolderItems;
    public Car ShopCar;
    public int VehicleID;
    private Vehicle.VehicleType lastVehicleType = Vehicle.VehicleType.Car;
    /// <summary>
    /// Starts at 1 so no count-up runs until the first AddMoney.
    /// </summary>
    private float tParam = 1f;
    public bool first = true;

    /// <summary>
    /// Switches category: destroys the old preview, resets the item and colours, and shows item 0
    /// of the new category. Cars preview the real vehicle prefab, while bikes, planes and weapons
    /// use separate display prefabs that spin on their first child.
    /// </summary>
    public void OnShopCategory(int cat)
    {
        WeaponHolder.gameObject.SetActive(false);
        ShopCategory = cat;
        ShopItem = 0;
        if (CurrentShopItem != null)
        {
            Destroy(CurrentShopItem.gameObject);
        }
        ColorPicker.SetActive(false);
        mColor11.SetActive(false);
        mColor22.SetActive(false);
        Color1 = Color2 = -1;

        if (ShopCategory == 0)
        {

            CurrentShopItem = UnityEngine.Object.Instantiate(Vehicles[0]);
            ShopCar = CurrentShopItem.GetComponent<Car>();
            CurrentShopItem.parent = CarHolder;
            CurrentShopItem.localRotation = Quaternion.identity;
            CurrentShopItem.localScale = Vector3.one;
            CurrentShopItem.localPosition = Vector3.zero;
            BetterRotate mBRotate = CurrentShopItem.gameObject.AddComponent<BetterRotate>();
            ShopCar.enabled = false;
            ShopPrice.text = "Price: " + ShopCarsPrice[0];
            CurrentShopItem.GetComponent<Rigidbody>().isKinematic = true;
            mBRotate.Torque = new Vector3(0, 1, 0);
            // The colour buttons appear only for as many slots as the car supports.
            if (ShopCar.Colors == 1)
            {
                mColor11.SetActive(true);
            }
            else if (ShopCar.Colors == 2)
            {
                mColor11.SetActive(true);
                mColor22.SetActive(true);
            }
        }

        else if (ShopCategory == 1)
        {
            CurrentShopItem = UnityEngine.Object.Instantiate(ShopBikes[0]);
            CurrentShopItem.parent = BikeHolder;
            CurrentShopItem.localRotation = Quaternion.identity;
            CurrentShopItem.localScale = Vector3.one;
            CurrentShopItem.localPosition = Vector3.zero;
            ShopPrice.text = "Price: " + ShopBikesPrice[0];
            // Bikes and weapons spin about Z, while cars and planes spin about Y, matching how
            // each display prefab is oriented.
            BetterRotate mBRotate = CurrentShopItem.GetChild(0).gameObject.AddComponent<BetterRotate>();
            mBRotate.Torque = new Vector3(0, 0, 1);
        }
        else if (ShopCategory == 2)
        {
            CurrentShopItem = UnityEngine.Object.Instantiate(ShopPlanes[0]);
            CurrentShopItem.parent = PlaneHolder;
            CurrentShopItem.localRotation = Quaternion.identity;
            ShopPrice.text = "Price: " + ShopPlanesPrice[0];
            CurrentShopItem.localScale = Vector3.one;
            CurrentShopItem.localPosition = Vector3.zero;
            BetterRotate mBRotate = CurrentShopItem.GetChild(0).gameObject.AddComponent<BetterRotate>();
            mBRotate.Torque = new Vector3(0, 1, 0);
        }
        else if (ShopCategory == 3)
        {
            WeaponHolder.gameObject.SetActive(true);
            CurrentShopItem = UnityEngine.Object.Instantiate(ShopWeapons[0]);
            CurrentShopItem.parent = WeaponHolder;
            CurrentShopItem.localRotation = Quaternion.identity;
            CurrentShopItem.localScale = Vector3.one;
            ShopPrice.text = "Price: " + ShopWeaponsPrice[0];
            CurrentShopItem.localPosition = Vector3.zero;
            BetterRotate mBRotate = CurrentShopItem.GetChild(0).gameObject.AddComponent<BetterRotate>();
            mBRotate.Torque = new Vector3(0, 0, 1);
        }
    }

    /// <summary>
    /// Moves to the next or previous item by dir and rebuilds the preview. Indexes are clamped to
    /// fixed maximums: 12 for cars, 1 for bikes, 2 for planes, 1 for weapons. Pressing past an end
    /// reloads the same item.
    /// </summary>
    public void OnShopNext(int dir)
    {
        pressButton();
        ShopItem += dir;
        if (CurrentShopItem != null)
        {
            Destroy(CurrentShopItem.gameObject);
        }
        ColorPicker.SetActive(false);
        mColor11.SetActive(false);
        mColor22.SetActive(false);
        Color1 = Color2 = -1;
        if (ShopCategory == 0)
        {
            // The car clamp matches the 13 car slots, 0 to 12, that OnShopBuy assumes at the start
            // of Vehicles.
            ShopItem = Mathf.Clamp(ShopItem, 0, 12);
            CurrentShopItem = UnityEngine.Object.Instantiate(Vehicles[ShopItem]);
            ShopCar = CurrentShopItem.GetComponent<Car>();
            CurrentShopItem.parent = CarHolder;
            CurrentShopItem.localRotation = Quaternion.identity;
            ShopPrice.text = "Price: " + ShopCarsPrice[ShopItem];
            CurrentShopItem.localScale = Vector3.one;
            CurrentShopItem.localPosition = Vector3.zero;
            BetterRotate mBRotate = CurrentShopItem.gameObject.AddComponent<BetterRotate>();
            ShopCar.enabled = false;
            CurrentShopItem.GetComponent<Rigidbody>().isKinematic = true;
            mBRotate.Torque = new Vector3(0, 1, 0);

            if (ShopCar.Colors == 1)
            {
                mColor11.SetActive(true);
            }
            else if (ShopCar.Colors == 2)
            {
                mColor11.SetActive(true);
                mColor22.SetActive(true);
            }
        }
        else if (ShopCategory == 1)
        {
            // Bikes, planes and weapons clamp in the same way, to 2, 3 and 2 items.
            ShopItem = Mathf.Clamp(ShopItem, 0, 1);
            CurrentShopItem = UnityEngine.Object.Instantiate(ShopBikes[ShopItem]);
            CurrentShopItem.parent = BikeHolder;
            CurrentShopItem.localRotation = Quaternion.identity;
            ShopPrice.text = "Price: " + ShopBikesPrice[ShopItem];
            CurrentShopItem.localScale = Vector3.one;
            CurrentShopItem.localPosition = Vector3.zero;
            BetterRotate mBRotate = CurrentShopItem.GetChild(0).gameObject.AddComponent<BetterRotate>();
            mBRotate.Torque = new Vector3(0, 0, 1);
        }
        else if (ShopCategory == 2)
        {
            ShopItem = Mathf.Clamp(ShopItem, 0, 2);
            CurrentShopItem = UnityEngine.Object.Instantiate(ShopPlanes[ShopItem]);
            CurrentShopItem.parent = PlaneHolder;
            CurrentShopItem.localRotation = Quaternion.identity;
            CurrentShopItem.localScale = Vector3.one;
            CurrentShopItem.localPosition = Vector3.zero;
            ShopPrice.text = "Price: " + ShopPlanesPrice[ShopItem];
            BetterRotate mBRotate = CurrentShopItem.GetChild(0).gameObject.AddComponent<BetterRotate>();
            mBRotate.Torque = new Vector3(0, 1, 0);
        }
        else if (ShopCategory == 3)
        {
            ShopItem = Mathf.Clamp(ShopItem, 0, 1);
            WeaponHolder.gameObject.SetActive(true);
            CurrentShopItem = UnityEngine.Object.Instantiate(ShopWeapons[ShopItem]);
            CurrentShopItem.parent = WeaponHolder;
            CurrentShopItem.localRotation = Quaternion.identity;
            CurrentShopItem.localScale = Vector3.one;
            ShopPrice.text = "Price: " + ShopWeaponsPrice[ShopItem];
            CurrentShopItem.localPosition = Vector3.zero;
            BetterRotate mBRotate = CurrentShopItem.GetChild(0).gameObject.AddComponent<BetterRotate>();
            mBRotate.Torque = new Vector3(0, 0, 1);
        }
    }

    /// <summary>
    /// Takes money and saves it. MoneyF is set straight to the new balance, so spending shows at
    /// once instead of counting down.
    /// </summary>
    public void DecreaseMoney(int Ammount)
    {
        Money -= Ammount;
        // If a count-up is still running, the next Update goes on lerping from MoneyFake to this
        // new Money.
        MoneyF = Money;
        PlayerPrefs.SetInt("Money", Money);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Buys the selected item if Money covers its price, or beeps. A vehicle purchase replaces the
    /// current vehicle, places the new one at the old vehicle's pose when the player was riding and
    /// otherwise at the player, then enters it and closes the shop. A weapon purchase equips it.
    /// </summary>
    public void OnShopBuy()
    {
        pressButton();
        WeaponHolder.gameObject.SetActive(false);
        if (ShopCategory == 0)
        {
            // The price check uses >=, so a balance equal to the price is enough.
            if (Money >= ShopCarsPrice[ShopItem])
            {
                mPlayer.transform.parent = null;
                Vector3 CurrentPosition = new Vector3();
                Vector3 CurrentRotation = new Vector3();
                // The old vehicle's pose is kept before it is destroyed. A zero vector afterwards
                // means there was no vehicle.
                if (mCar != null)
                {
                    CurrentPosition = mCar.transform.position;
                    CurrentRotation = mCar.transform.eulerAngles;
                    Destroy(mCar.gameObject);
                }
                VehicleID = ShopItem;
                DecreaseMoney(ShopCarsPrice[ShopItem]);
                Transform mTransform = Instantiate(Vehicles[ShopItem]);
                mCar = mTransform.gameObject.GetComponent<Vehicle>();
                // The old pose is reused only when one was found and the player was riding;
                // otherwise the vehicle appears at the player.
                mTransform.position = (CurrentPosition == Vector3.zero || !inCar) ? mPlayer.transform.position : CurrentPosition;
                if (CurrentRotation == Vector3.zero || !inCar)
                {
                    mTransform.transform.forward = mPlayer.transform.forward;
                }
                else
                    mTransform.transform.eulerAngles = CurrentRotation;

                if (mCar.mCar != null)
                {
                    if (mCar.mCar.Colors == 1 && Color1 != -1)
                    {
                        mCar.mCar.mRenderer.material.color = mColors[Color1];
                    }
                    else if (mCar.mCar.Colors == 2)
                    {
                        if (Color1 != -1)
                        {
                            mCar.mCar.mRenderer.material.color = mColors[Color1];
                        }
                        if (Color2 != -1)
                        {
                            mCar.mCar.mRenderer.material.SetColor("_sColor", mColors[Color2]);
                        }
                    }
                }
                // Purchase colours become permanent, so Flip reapplies them. A purchase with no
                // pick saves -1, meaning prefab colours.
                PermaColor1 = Color1;
                PermaColor2 = Color2;
                inCar = false;
                EnterVehicle();
                CloseShop();
            }
            else
            {
                audioSource.PlayOneShot(Beep);
            }
        }
        else if (ShopCategory == 1)
        {
            if (Money >= ShopBikesPrice[ShopItem])
            {
                mPlayer.transform.parent = null;
                Vector3 CurrentPosition = new Vector3();
                Vector3 CurrentRotation = new Vector3();
                if (mCar != null)
                {
                    CurrentPosition = mCar.transform.position;
                    CurrentRotation = mCar.transform.eulerAngles;
                    Destroy(mCar.gameObject);
                }
                VehicleID = ShopItem;
                DecreaseMoney(ShopBikesPrice[ShopItem]);
                // Bikes follow the 13 car slots in Vehicles, so bike 0 is Vehicles[13]. VehicleID
                // is then set to this combined index for Flip.
                Transform mTransform = Instantiate(Vehicles[ShopItem + 13]);
                VehicleID = ShopItem + 13;
                mCar = mTransform.gameObject.GetComponent<Vehicle>();
                mTransform.position = (CurrentPosition == Vector3.zero || !inCar) ? mPlayer.transform.position : CurrentPosition;
                if (CurrentRotation == Vector3.zero || !inCar)
                {
                    mTransform.transform.forward = mPlayer.transform.forward;
                }
                else
                    mTransform.transform.eulerAngles = CurrentRotation;

                inCar = false;
                EnterVehicle();
                CloseShop();
            }
            else
            {
                audioSource.PlayOneShot(Beep);
            }
        }
        else if (ShopCategory == 2)
        {
            if (Money >= ShopPlanesPrice[ShopItem])
            {
                mPlayer.transform.parent = null;
                Vector3 CurrentPosition = new Vector3();
                Vector3 CurrentRotation = new Vector3();
                if (mCar != null)
                {
                    CurrentPosition = mCar.transform.position;
                    CurrentRotation = mCar.transform.eulerAngles;
                    Destroy(mCar.gameObject);
                }
                VehicleID = ShopItem;
                // PlaneID keeps the plane's position within its category for the follow camera's
                // SetForPlane. Planes start at Vehicles[15].
                PlaneID = ShopItem;
                DecreaseMoney(ShopPlanesPrice[ShopItem]);
                // The combined index is 15 plus the plane index, giving 15 to 17.
                Transform mTransform = Instantiate(Vehicles[ShopItem + 15]);
                VehicleID = ShopItem + 15;
                mCar = mTransform.gameObject.GetComponent<Vehicle>();
                mTransform.position = (CurrentPosition == Vector3.zero || !inCar) ? mPlayer.transform.position : CurrentPosition;
                if (CurrentRotation == Vector3.zero || !inCar)
                {
                    mTransform.transform.forward = mPlayer.transform.forward;
                }
                else
                    mTransform.transform.eulerAngles = CurrentRotation;

                inCar = false;
                EnterVehicle();
                CloseShop();
            }
            else
            {
                audioSource.PlayOneShot(Beep);
            }
        }
        else if (ShopCategory == 3)
        {
            if (Money >= ShopWeaponsPrice[ShopItem])
            {
                DecreaseMoney(ShopWeaponsPrice[ShopItem]);
                // The weapon index passes through unchanged to Weapons and SetWeapon.
                mPlayer.SetWeapon(Instantiate(Weapons[ShopItem]), ShopItem);
                mPlayer.hasWeapon = true;
                CloseShop();
            }
            else
            {
                // On failure the weapon holder is shown again, because it was hidden at the start
                // of the purchase.
                WeaponHolder.gameObject.SetActive(true);
                audioSource.PlayOneShot(Beep);
            }
        }
    }

    /// <summary>
    /// Shows the rewarded ad only if the placement is ready; HandleShowResult pays on completion.
    /// </summary>
    public void OnShopRewarded()
    {
        pressButton();
        if (Advertisement.IsReady("rewardedVideo"))
        {
            var options = new ShowOptions { resultCallback = HandleShowResult };
            Advertisement.Show("rewardedVideo", options);
        }
    }

    /// <summary>
    /// Only a finished viewing pays 15,000; skipped or failed views give nothing.
    /// </summary>
    private void HandleShowResult(ShowResult result)
    {
        switch (result)
        {
            case ShowResult.Finished:
                AddMoney(15000);
                break;
            case ShowResult.Skipped:
                break;
            case ShowResult.Failed:
                break;
        }
    }

    public void OnSettings()
    {
        Settings.SetActive(true);
        Menu.SetActive(false);
    }

    /// <summary>
    /// Opens a fixed external profile page in the system browser.
    /// </summary>
    public void OnFollow()
    {
        Application.OpenURL("https://twitter.com/indig0dev");
    }

    /// <summary>
    /// Opens the game's store page through a store link.
    /// </summary>
    public void OnRate()
    {
        audioSource.PlayOneShot(Button);
        Application.OpenURL("market://details?id=com.obvotix.freeroamcity");
    }

    public void OnShare()
    {
        takeScreenShotAndShare();
    }

    private void takeScreenShotAndShare()
    {
        StartCoroutine(takeScreenshotAndSave());
    }

    /// <summary>
    /// Writes the ShareImage texture, a preset image rather than a screen capture, to a PNG under
    /// persistentDataPath, then starts the share. The texture must be readable for EncodeToPNG to
    /// work.
    /// </summary>
    private IEnumerator takeScreenshotAndSave()
    {
        string path = string.Empty;
        // Waits until the end of the frame before encoding.
        yield return new WaitForEndOfFrame();
        // Any existing file at the path is overwritten on each share.
        Texture2D screenImage = ShareImage;
        byte[] imageBytes = screenImage.EncodeToPNG();
        Directory.CreateDirectory(Application.persistentDataPath + "/FreeRoamCity");
        path = Application.persistentDataPath + "/FreeRoamCity/Share.png";
        File.WriteAllBytes(path, imageBytes);
        StartCoroutine(shareScreenshot(path));
    }

    /// <summary>
    /// Starts an Android ACTION_SEND chooser carrying the PNG, a text line and a subject, through
    /// the UnityPlayer activity.
    /// </summary>
    private IEnumerator shareScreenshot(string destination)
    {
        string ShareSubject = "Freeroam City";
        string shareLink = "I am playing #FreeroamCity #freeroam #online by @indig0dev, download from: \nhttps://play.google.com/store/apps/details?id=com.obvotix.freeroamcity";
        Debug.Log(destination);
        // The Java calls work only on an Android device, so nothing is shared in the editor apart
        // from the logged path.
        if (!Application.isEditor)
        {
            AndroidJavaClass intentClass = new AndroidJavaClass("android.content.Intent");
            AndroidJavaObject intentObject = new AndroidJavaObject("android.content.Intent");
            intentObject.Call<AndroidJavaObject>("setAction", intentClass.GetStatic<string>("ACTION_SEND"));

            AndroidJavaClass uriClass = new AndroidJavaClass("android.net.Uri");
            AndroidJavaObject uriObject = uriClass.CallStatic<AndroidJavaObject>("parse", "file://" + destination);
            intentObject.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_STREAM"), uriObject);
            intentObject.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_TEXT"), shareLink);
            intentObject.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_SUBJECT"), ShareSubject);
            intentObject.Call<AndroidJavaObject>("setType", "image/png");

            // The intent has to be started from the current Unity activity, obtained through the
            // UnityPlayer class.
            AndroidJavaClass unity = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject currentActivity = unity.GetStatic<AndroidJavaObject>("currentActivity");
            currentActivity.Call("startActivity", intentObject);
        }
        yield return null;
    }

    private delegate void PopUpMethod();
}
