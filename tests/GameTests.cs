/*
 * Tests drive the game from outside: each starts a game with Play.Offline or Play.Start, fires
 * named actions with Play.Do, advances time with Play.Run and then checks Main's static fields and
 * interface objects. Buy stocks money and buys one shop item, and Remote queues a relayed record
 * in Networker.lastMessages so another player chats, stands or shoots near the local one.
 * Play.Output collects printed lines such as "Sound: Beep" or device calls, for effects that leave
 * no other state to check. An offline game starts with 10000 money, so the money checks below read
 * as differences from that sum.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.UI;
using Xunit;

public class GameTests
{
    /// <summary>
    /// Adds 100000 first so any item is affordable, then picks the category and the item index
    /// before buying; the 0.1 s run lets the bought vehicle or weapon settle in. Buy(3, 0), for
    /// example, hands over weapon 0.
    /// </summary>
    static Main Buy(int category, int item)
    {
        Main main = Play.Offline();
        main.AddMoney(100000);
        Play.Do(main, "OpenShop", "OnShopCategory " + category, "OnShopNext " + item, "OnShopBuy");
        Play.Run(0.1f);
        return main;
    }

    /// <summary>A remote player's record, as the server relays it: on foot, standing at the given point and facing along +z.</summary>
    static void Remote(string chat, int chatNumber, Vector3 at, int weapon = -1, bool firing = false, int sniperShots = 0)
    {
        // Invariant culture writes the coordinates with a dot as decimal mark whatever the
        // machine's locale; a weapon below 0 sets the flag two fields before the weapon number to
        // 0, and the leading 7 matches the PlayerList[7] entry the shots test reads back.
        Networker.lastMessages.Add(string.Format(System.Globalization.CultureInfo.InvariantCulture,
            "Update\n{0}\n7:Bob:{1}:0:{2}:-1:-1:-1:{3}:0:{4}:{5}:{6}:{7}:{8}:{9}:0:0:1:0:0:0:0:0:0:0:0:1:-1",
            chatNumber + sniperShots, chat, chatNumber, weapon >= 0 ? 1 : 0, weapon, firing ? 1 : 0, sniperShots, at.x, at.y, at.z));
    }

    [Fact]
    public void MoneyCountsUpIsSavedAndGrowsWithoutIncome()
    {
        Main main = Play.Offline();
        Play.Run(4);
        // From 10000, adding 500 aims at 10500; one second later the shown sum must lie strictly
        // between the two, so the display counts up rather than jumping.
        Play.Do(main, "AddMoney 500");
        Play.Run(1);
        int shown = int.Parse(main.Moneys[0].text.Substring(1));
        Assert.InRange(shown, 10001, 10499);
        // Once the count ends, every money label shows the full 10500.
        Play.Run(3);
        Assert.All(main.Moneys, m => Assert.Equal("$10500", m.text));
        // Two minutes with no action must raise 10500 to 11100, and a restart that keeps data must
        // load that same sum.
        Play.Run(120);
        Assert.Equal(11100, Main.Money);
        main = Play.Start(keepData: true);
        Assert.Equal(11100, Main.Money);
    }

    [Fact]
    public void ChatShowsFilteredMessagesAndRunsItsCommands()
    {
        Main main = Play.Offline();
        // The filter drops "mom:" but keeps the spaces on both sides, which leaves two spaces
        // between hello and fine; the end match includes the closing colour tag after the name.
        Play.Do(main, "EnterChat", "type hello mom: fine");
        Play.Run(0.02f);
        Assert.EndsWith(Main.PlayerName + ": </color>hello  fine", main.ChatBox.text);
        Play.Do(main, "EnterChat", "type /help");
        Play.Run(0.02f);
        Assert.Contains("known chat commands", main.ChatBox.text);

        Play.Run(5);
        Play.Do(main, "EnterChat", "type /police");
        Assert.Contains("Sound: Police", Play.Output(() => Play.Run(0.02f)));
        // Free money adds 200 to the 10000 start.
        Play.Do(main, "EnterChat", "type /freemoney");
        Play.Run(0.02f);
        Assert.Equal(10200, Main.Money);
        Play.Do(main, "EnterChat", "type /snow");
        Play.Run(0.02f);
        Assert.True(main.Snow.activeSelf);
        // /deathrun and /runsniper move the player onto the Deathrun and DeathrunOP points, and
        // /runsniper also hands over weapon 1.
        Play.Do(main, "EnterChat", "type /deathrun");
        Play.Run(0.02f);
        Assert.True(Vector3.Distance(main.Deathrun.position, Main.mPlayer.transform.position) < 0.1f);
        Play.Do(main, "EnterChat", "type /runsniper");
        Play.Run(0.02f);
        Assert.True(Vector3.Distance(main.DeathrunOP.position, Main.mPlayer.transform.position) < 0.1f);
        Assert.True(Main.mPlayer.hasWeapon && Main.mPlayer.WeaponID == 1);

        // OnChat toggles the chat box: the first call hides it, the second shows it again.
        Play.Do(main, "OnChat");
        Assert.False(main.ChatBox.gameObject.activeSelf);
        Play.Do(main, "OnChat");
        Assert.True(main.ChatBox.gameObject.activeSelf);

        // A remote chat line carrying the admin kill command with the local name kills the local
        // player and hides the game interface.
        Remote("adminactivated /kill " + Main.PlayerName, 1, new Vector3(50, 0.1f, 50));
        Play.Run(0.1f);
        Assert.True(Main.mPlayer.Dead);
        Assert.False(main.GameInterface.activeSelf);
    }

    [Fact]
    public void ShopWalksThroughItsCategoriesWithinRangesAndPaintsTheShownCar()
    {
        Main main = Play.Offline();
        // Opening shows item 0 of the car category at 1000, with the shown car parented under
        // CarHolder.
        Play.Do(main, "OpenShop");
        Assert.True(main.ShopMenu.activeSelf && !main.GameInterface.activeSelf);
        Assert.Equal("Price: 1000", main.ShopPrice.text);
        Assert.Equal(main.CarHolder, main.ShopCar.transform.parent);
        // Prices are checked after each category and step: 30000, 2500, 20000, 50000 and 5000;
        // category 3 also shows the weapon holder.
        Play.Do(main, "OnShopNext 20");
        Assert.Equal("Price: 30000", main.ShopPrice.text);
        Play.Do(main, "OnShopCategory 1", "OnShopNext 5");
        Assert.Equal("Price: 2500", main.ShopPrice.text);
        Play.Do(main, "OnShopCategory 2", "OnShopNext -1");
        Assert.Equal("Price: 20000", main.ShopPrice.text);
        Play.Do(main, "OnShopNext 2");
        Assert.Equal("Price: 50000", main.ShopPrice.text);
        Play.Do(main, "OnShopCategory 3", "OnShopNext 1");
        Assert.Equal("Price: 5000", main.ShopPrice.text);
        Assert.True(main.WeaponHolder.gameObject.activeSelf);

        // OnColorSelect 1 opens the picker and both colour rows; the button on child 3 paints the
        // main colour mColors[3], then OnColorSelect 2 with OnColorPick 4 sets the second colour
        // in the _sColor slot and closes the picker.
        Play.Do(main, "OnShopCategory 0", "OnShopNext 2", "OnColorSelect 1");
        Assert.True(main.mColor11.activeSelf && main.mColor22.activeSelf && main.ColorPicker.activeSelf);
        main.ColorPicker.transform.GetChild(3).GetComponent<Button>().onClick.Invoke();
        Assert.Equal(main.mColors[3], main.ShopCar.mRenderer.material.color);
        Play.Do(main, "OnColorSelect 2", "OnColorPick 4");
        Assert.Equal(main.mColors[4], main.ShopCar.mRenderer.material.GetColor("_sColor"));
        Assert.False(main.ColorPicker.activeSelf);
        // Within 0.1 s the shown car turns past 1 degree about y.
        Play.Run(0.1f);
        Assert.True(main.ShopCar.transform.localRotation.eulerAngles.y > 1);

        // CloseShop brings back the game interface, and one frame later the shown car is gone.
        Play.Do(main, "CloseShop");
        Play.Run(0.02f);
        Assert.True(!main.ShopMenu.activeSelf && main.GameInterface.activeSelf && main.ShopCar == null);
    }

    [Fact]
    public void BuyingTakesThePriceAndHandsOverTheVehicleOrWeapon()
    {
        Main main = Play.Offline();
        // Car item 2 with colours 1 and 2 costs 2000, leaving 8000, and seats the player in it
        // with both colours set and the on-foot player hidden.
        Play.Do(main, "OpenShop", "OnShopNext 2", "OnColorSelect 1", "OnColorPick 1", "OnColorSelect 2", "OnColorPick 2", "OnShopBuy");
        Play.Run(0.02f);
        Assert.Equal(8000, Main.Money);
        Assert.True(main.inCar && main.mCar.mCar.Colors == 2 && !Main.mPlayer.gameObject.activeSelf);
        Assert.Equal(main.mColors[1], main.mCar.mCar.mRenderer.material.color);
        Assert.Equal(main.mColors[2], main.mCar.mCar.mRenderer.material.GetColor("_sColor"));

        // With 8000 the plane category is not affordable: a beep, no charge, and the shop stays
        // open.
        Play.Do(main, "OpenShop", "OnShopCategory 2");
        Assert.Contains("Sound: Beep", Play.Output(() => Play.Do(main, "OnShopBuy")));
        Assert.Equal(8000, Main.Money);
        Assert.True(main.ShopMenu.activeSelf);

        // The bike costs 800, taking 8000 down to 7200, and becomes the current vehicle.
        Play.Do(main, "OnShopCategory 1", "OnShopBuy");
        Play.Run(0.02f);
        Assert.Equal(Vehicle.VehicleType.Bike, main.mCar.vehicle);
        Assert.Equal(7200, Main.Money);

        // EnterVehicle gets off the bike first; weapon 0 with 200 rounds then costs 2000, leaving
        // 5200.
        Play.Do(main, "EnterVehicle", "OpenShop", "OnShopCategory 3", "OnShopBuy");
        Assert.True(Main.mPlayer.hasWeapon && Main.mPlayer.WeaponID == 0 && Main.mPlayer.WeaponAmmo == 200);
        Assert.Equal(5200, Main.Money);
    }

    [Fact]
    public void RewardedVideoPaysOnlyWhenAnAdIsReadyAndFinished()
    {
        Main main = Play.Offline();
        // With no ready ad the reward button hides and nothing is paid; once SetForTest makes an
        // ad ready and finished, the button shows and 15000 is paid, 10000 up to 25000.
        Play.Do(main, "OpenShop", "OnShopRewarded");
        Assert.False(main.RewardButton.activeSelf);
        Assert.Equal(10000, Main.Money);
        Advertisement.SetForTest(PlacementState.Ready, ShowResult.Finished);
        Play.Do(main, "OpenShop", "OnShopRewarded");
        Assert.True(main.RewardButton.activeSelf);
        Assert.Equal(25000, Main.Money);
    }

    [Fact]
    public void CarDrivesFlipsAndIsLostBelowTheWorld()
    {
        Main main = Buy(0, 0);
        Assert.True(main.CarControlls.activeSelf && !main.FootControlls.activeSelf);
        Vector3 from = main.mCar.transform.position;
        // Full throttle for one second must carry the car more than 3 units along its own forward,
        // and full steer for half a second must turn it 20 to 40 degrees.
        Play.Do(main, "mInputY 1");
        Play.Run(1);
        Assert.True(Vector3.Dot(main.mCar.transform.position - from, main.mCar.transform.forward) > 3);
        float heading = main.mCar.transform.eulerAngles.y;
        Play.Do(main, "mInputX 1");
        Play.Run(0.5f);
        Assert.InRange(Mathf.Abs(main.mCar.transform.eulerAngles.y - heading), 20, 40);
        Play.Do(main, "mInputX 0", "mInputY 0");

        // Turned upside down, 180 degrees about z, the car must stand within 1 degree of upright
        // after Flip.
        main.mCar.transform.rotation = Quaternion.Euler(new Vector3(0, 30, 180));
        Play.Do(main, "Flip");
        Assert.True(Vector3.Angle(Vector3.up, main.mCar.transform.up) < 1);

        // EnterVehicle while driving sets the player down within half a unit of the car; pressed
        // again, it gets back in.
        Play.Do(main, "EnterVehicle");
        Assert.True(Main.mPlayer.gameObject.activeSelf && main.FootControlls.activeSelf && !main.inCar);
        Assert.True(Vector3.Distance(Main.mPlayer.transform.position, main.mCar.transform.position) < 0.5f);

        Play.Do(main, "EnterVehicle");
        // Dropped to y = -5, below the world, the car is removed within 0.1 s and the player
        // appears at a spawn point; Flip then brings a car back.
        main.mCar.transform.position = new Vector3(0, -5, 0);
        Play.Run(0.1f);
        Assert.True(main.mCar == null && !main.inCar);
        Assert.Contains(main.SpawnPoints, p => Vector3.Distance(p.position, Main.mPlayer.transform.position) < 0.2f);
        Play.Do(main, "Flip");
        Assert.True(main.inCar && main.mCar != null);
    }

    [Fact]
    public void BikeSeatsThePlayerWithIKAndALostBikeComesBack()
    {
        // Unlike the car, the bike keeps the player active, parented to the bike with IK on; after
        // 0.1 s the player sits on the seat and the right hand's IK goal is rHand.
        Main main = Buy(1, 0);
        Bike bike = main.mCar.GetComponent<Bike>();
        Assert.True(Main.mPlayer.ikActive && Main.mPlayer.gameObject.activeSelf && Main.mPlayer.transform.parent == bike.transform);
        Play.Run(0.1f);
        Assert.True(Vector3.Distance(bike.Seat.position, Main.mPlayer.transform.position) < 0.01f);
        Assert.Equal(bike.rHand.position, Main.mPlayer.animator.GetIKPosition(AvatarIKGoal.RightHand));

        // A lost bike also turns IK off, and Flip brings one back with the player parented to it
        // again.
        main.mCar.transform.position = new Vector3(0, -5, 0);
        Play.Run(0.1f);
        Assert.True(main.mCar == null && !main.inCar && !Main.mPlayer.ikActive);
        Play.Do(main, "Flip");
        Assert.True(main.inCar && Main.mPlayer.transform.parent == main.mCar.GetComponent<Bike>().transform);
    }

    [Fact]
    public void PlaneControlsSteerAndTheSliderThrottlesOrBrakes()
    {
        Main main = Buy(2, 0);
        Assert.True(main.PlaneControlls.activeSelf && main.JoyBack.activeSelf && !main.CarControlls.activeSelf);
        // The stick's x and y reach the plane's torque axis; the printed forms of both vectors are
        // compared.
        Play.Do(main, "joy 0.5 -0.5");
        Play.Run(0.02f);
        Assert.Equal(new Vector2(0.5f, -0.5f).ToString(), main.mCar.mPlane.TorqueAxis.ToString());
        // Slider 1 is held at 0.944 with throttle input 1, 0.2 gives -1, and SliderDisabled sets
        // the slider to 0.279 with input 0.
        Play.Do(main, "joy 0 0", "slider 1");
        Assert.Equal(0.944f, main.slider.value);
        Assert.Equal(1, main.mCar.mPlane.InputAxis.y);
        Play.Do(main, "slider 0.2");
        Assert.Equal(-1, main.mCar.mPlane.InputAxis.y);
        Play.Do(main, "SliderDisabled");
        Assert.Equal(0.279f, main.slider.value);
        Assert.Equal(0, main.mCar.mPlane.InputAxis.y);
    }

    [Fact]
    public void RifleFiresAutomaticallyUntilStoppedAndIsRemovedWhenEmpty()
    {
        Main main = Buy(3, 0);
        // Scope starts automatic fire with this weapon: one second uses 5 to 10 of the 200 rounds,
        // and after StopScope the count holds.
        Play.Do(main, "Scope");
        Play.Run(1);
        Play.Do(main, "StopScope");
        int left = Main.mPlayer.WeaponAmmo;
        Assert.InRange(left, 190, 195);
        Play.Run(0.5f);
        Assert.Equal(left, Main.mPlayer.WeaponAmmo);
        Assert.True(main.ScopeButton.activeSelf);

        // With no rounds left, hasWeapon clears after one frame, and the weapon object and the
        // scope button are gone after the next.
        Main.mPlayer.WeaponAmmo = 0;
        Play.Run(0.02f);
        Assert.False(Main.mPlayer.hasWeapon);
        Play.Run(0.02f);
        Assert.True(Main.mPlayer.Weapon == null);
        Assert.False(main.ScopeButton.activeSelf);
    }

    [Fact]
    public void SniperScopesAimsWithTheStickAndShootsOnceTopplingAFalloutTarget()
    {
        Main main = Play.Offline();
        // Scope switches to the scope camera; holding the stick right for half a second turns that
        // camera more than 5 degrees.
        Play.Do(main, "EnterChat", "type /runsniper");
        Play.Run(0.1f);
        Play.Do(main, "Scope");
        Assert.True(main.ScopeCam.activeSelf && UIRotate.ScopedIn && main.FireScopeButton.activeSelf);
        Vector3 look = main.ScopeCam.transform.forward;
        Play.Do(main, "joy 1 0");
        Play.Run(0.5f);
        Play.Do(main, "joy 0 0");
        Assert.True(Vector3.Angle(look, main.ScopeCam.transform.forward) > 5);

        Fallout target = Object.FindObjectOfType<Fallout>();
        // Aims from 0.4 above the player straight at the Fallout target; one Fire spends a single
        // round, leaving 19, leaves the scope, fires no more over the next half second and brings
        // the target below y = 20.
        main.ScopeCam.transform.forward = target.transform.position - (Main.mPlayer.transform.position + Vector3.up * 0.4f);
        Play.Run(0.02f);
        Play.Do(main, "Fire");
        Play.Run(0.1f);
        Assert.Equal(19, Main.mPlayer.WeaponAmmo);
        Assert.False(main.ScopeCam.activeSelf || UIRotate.ScopedIn);
        Play.Run(0.5f);
        Assert.Equal(19, Main.mPlayer.WeaponAmmo);
        Assert.True(target.transform.position.y < 20);
    }

    [Fact]
    public void RemoteShotsHurtAfterTheSpawnGraceAndAKillRespawnsTwoSecondsLater()
    {
        Main main = Play.Offline();
        // The remote player stands 3 units back on z, facing +z toward the local player, and fires
        // weapon 0 automatically.
        Vector3 at = Main.mPlayer.transform.position - new Vector3(0, 0, 3);
        Remote("", 0, at, 0, true);
        // Full HP after the first second shows the spawn grace; over 4.2 s more, hits must bring
        // HP to between 20 and 80, always in steps of 20.
        Play.Run(1);
        Assert.Equal(100, Main.HP);

        Play.Run(4.2f);
        Assert.InRange(Main.HP, 20, 80);
        Assert.Equal(0, (100 - Main.HP) % 20);

        // Auto fire is stopped on entry 7 and the local player moved 8 units in front of the
        // shooter, where one sniper shot, weapon 1 with sniperShots 1, kills; two seconds later
        // the player is back with 100 HP.
        Networker.PlayerList[7].player.FiringAuto = false;
        Main.mPlayer.transform.position = at + new Vector3(0, 0, 8);
        Remote("", 0, at, 1, false, 1);
        Play.Run(0.1f);
        Assert.True(Main.mPlayer.Dead && !main.GameInterface.activeSelf);
        Play.Run(2);
        Assert.True(!Main.mPlayer.Dead && main.GameInterface.activeSelf);
        Assert.Equal(100, Main.HP);
    }

    [Fact]
    public void EscapeBacksOutOfScopeShopSettingsAndTheGameThenQuits()
    {
        Main main = Play.Offline();
        Play.Do(main, "EnterChat", "type /runsniper");
        Play.Run(0.02f);
        // Escape closes the scope, then the shop; after JoinFallout it leaves for the menu,
        // removing the player and disconnecting, which is waited for in real time; at settings it
        // returns to the menu, and at the menu it asks to quit.
        Play.Do(main, "Scope", "key Escape");
        Play.Run(0.02f);
        Assert.False(main.ScopeCam.activeSelf);
        Play.Do(main, "OpenShop", "key Escape");
        Play.Run(0.02f);
        Assert.True(!main.ShopMenu.activeSelf && main.GameInterface.activeSelf);
        Play.Do(main, "JoinFallout", "key Escape");
        Play.RealTime(0.3f);
        Assert.True(main.Menu.activeSelf && !main.GameInterface.activeSelf && Main.mPlayer == null && !Networker.Connected);
        Play.Do(main, "OnSettings", "key Escape");
        Play.Run(0.02f);
        Assert.True(!main.Settings.activeSelf && main.Menu.activeSelf);
        Assert.False(Application.quitRequested);
        Play.Do(main, "key Escape");
        Play.Run(0.02f);
        Assert.True(Application.quitRequested);
        Application.quitRequested = false;

        // The Fallout round left with the game is over: playing again wins nothing.
        Play.Do(main, "OnOffline");
        Play.Run(0.1f);
        Assert.DoesNotContain("You won", main.ChatBox.text);
    }

    [Fact]
    public void ShareWritesThePictureAndHandsItToTheDeviceWhileLinksOpenTheirAddresses()
    {
        Main main = Play.Start();
        string printed = Play.Output(() =>
        {
            // All three actions run inside Output so their printed device calls are caught.
            Play.Do(main, "OnShare", "OnRate", "OnFollow");
            Play.Run(0.04f);
        });
        // Exactly one Share.png must exist under the data folder, starting with the expected four
        // header bytes, and its path is passed as the stream extra of the started activity; rate
        // and follow open a market: and an https: address.
        string picture = Directory.GetFiles(Play.Data, "Share.png", SearchOption.AllDirectories).Single();
        Assert.Equal(new byte[] { 137, 80, 78, 71 }, File.ReadAllBytes(picture).Take(4));
        Assert.Contains("android.net.Uri.parse(file://" + picture + ")", printed);
        Assert.Contains("putExtra(EXTRA_STREAM, android.net.Uri.parse)", printed);
        Assert.Contains("startActivity(android.content.Intent)", printed);
        Assert.Contains("OpenURL: market://", printed);
        Assert.Contains("OpenURL: https://", printed);
    }

    [Fact]
    public void HighDetailForcesTheFinestLevelEverySecondAndLowDoesNot()
    {
        Main main = Play.Offline();
        // High is the default, and within 1.1 s the player's LOD group is forced to level 0; in a
        // new game, GOnVis before going offline leaves forcedLOD at -1 over two seconds.
        Assert.Equal("High", main.LODONTEXT.text);
        Play.Run(1.1f);
        Assert.Equal(0, Main.mPlayer.lodGroup.forcedLOD);

        main = Play.Start();
        Play.Do(main, "GOnVis", "OnOffline");
        Play.Run(2);
        Assert.Equal(-1, Main.mPlayer.lodGroup.forcedLOD);
    }

    [Fact]
    public void ButtonsPlayTheirSounds()
    {
        Main main = Play.Start();
        // Each action prints exactly one sound line, in call order.
        string printed = Play.Output(() => Play.Do(main, "OnCheckPoint", "CarSwitched", "OnNamePress"));
        Assert.Equal(new[] { "Sound: CheckPoint", "Sound: CarSwitch", "Sound: Button" }, printed.Trim().Split('\n').Select(l => l.Trim()));
    }
}
