using System.Linq;
using UnityEngine;
using Xunit;

public class StartTests
{
    [Fact]
    public void OfflinePlaySpawnsThePlayerFollowedByTheCameraWithTheFirstStartBonus()
    {
        Main main = Play.Offline();
        Vector3 feet = Main.mPlayer.transform.position;
        Assert.True(Play.OverASpawnPoint(main));
        Assert.True(main.GameInterface.activeSelf && !main.Menu.activeSelf);
        // The camera sits 3 to 3.5 units from the feet and looks at them to within 1 degree.
        Assert.InRange(Vector3.Distance(main.transform.position, feet), 3, 3.5f);
        Assert.True(Vector3.Angle(main.transform.forward, feet - main.transform.position) < 1);
        Assert.Equal(10000, Main.Money);
        // The money texts are checked only after 4 seconds of play.
        Play.Run(4);
        Assert.All(main.Moneys, m => Assert.Equal("$10000", m.text));
    }

    [Fact]
    public void WalkingFollowsTheCameraJumpingLandsAndFallingOutRespawns()
    {
        Main main = Play.Offline();
        // The player settles before walking starts.
        Play.Run(0.4f);
        Vector3 from = Main.mPlayer.transform.position;
        Vector3 look = main.transform.forward;
        Play.Do(main, "joy 0 1");
        Play.Run(1);
        Play.Do(main, "joy 0 0");
        Vector3 walked = Main.mPlayer.transform.position - from;
        Assert.InRange(walked.magnitude, 0.8f, 1.1f);
        // One second of full forward walks about one unit, along the camera's forward flattened
        // onto the ground.
        Assert.True(Vector3.Angle(walked, new Vector3(look.x, 0, look.z)) < 5);
        // The player gets a second to stop, and the next second must then move it less than 0.01.
        Play.Run(1);
        from = Main.mPlayer.transform.position;
        Play.Run(1);
        Assert.True(Vector3.Distance(from, Main.mPlayer.transform.position) < 0.01f);

        // The camera swings round behind the player gradually, so a push to the side walks it aside.
        Vector3 right = Main.mPlayer.transform.right;
        Play.Do(main, "joy 1 0");
        Play.Run(1);
        Play.Do(main, "joy 0 0");
        Assert.True(Vector3.Dot(Main.mPlayer.transform.position - from, right) > 0.5f);

        // A jump from standing: just after the jump's lift the ground check still finds the ground, where walking sets the speed.
        Play.Run(0.02f);
        float ground = Main.mPlayer.transform.position.y;
        Play.Do(main, "Jump");
        Play.Run(0.2f);
        Assert.True(Main.mPlayer.transform.position.y > ground + 0.3f);
        Play.Run(1);
        // The player lands back at the starting height to two decimals.
        Assert.Equal(ground, Main.mPlayer.transform.position.y, 2);

        // Walked off the Fallout floor's near edge, the player falls out of the world and comes back at a spawn point.
        Play.Do(main, "JoinFallout");
        Play.Run(4);
        Play.Do(main, "joy 0 1");
        Play.Run(3);
        Play.Do(main, "joy 0 0");
        // Five seconds covers the fall and the respawn, which must come within 0.2 of a spawn
        // point.
        Play.Run(5);
        Assert.Contains(main.SpawnPoints, p => Vector3.Distance(p.position, Main.mPlayer.transform.position) < 0.2f);
    }

    [Fact]
    public void SettingsChangeTheTextsAndQualityAndANewStartReadsThemBack()
    {
        Main main = Play.Start();
        // Each press steps its setting once. Anti-aliasing On gives 2 samples and shadow Mid gives
        // medium resolution.
        Play.Do(main, "OnSettings", "GOnAA", "GOnShadowQuality", "GOnVis");
        Assert.True(main.Settings.activeSelf && !main.Menu.activeSelf);
        Assert.Equal(new[] { "On", "Mid", "Low" }, new[] { main.GraphicsOn.text, main.ShadowOn.text, main.LODONTEXT.text });
        Assert.Equal(2, QualitySettings.antiAliasing);
        Assert.Equal(ShadowResolution.Medium, QualitySettings.shadowResolution);
        Play.Do(main, "Back");
        Assert.True(!main.Settings.activeSelf && main.Menu.activeSelf);

        // Starting again with the saved data kept must show the same setting texts.
        main = Play.Start(keepData: true);
        Assert.Equal(new[] { "On", "Mid", "Low" }, new[] { main.GraphicsOn.text, main.ShadowOn.text, main.LODONTEXT.text });
        // A further shadow press from Mid turns the scene light's shadows off.
        Play.Do(main, "GOnShadowQuality");
        Assert.Equal(LightShadows.None, Object.FindObjectOfType<Light>().shadows);
        Play.Do(main, "GOnReset");
        Assert.Equal(new[] { "Off", "Low", "Low" }, new[] { main.GraphicsOn.text, main.ShadowOn.text, main.LODONTEXT.text });
        Assert.Equal(0, QualitySettings.antiAliasing);
    }

    [Fact]
    public void PlayerNameIsFilteredShownAndSavedWhileCancelKeepsTheOldOne()
    {
        Main main = Play.Start();
        // The typed name passes through the filter, which keeps only "Bob".
        Play.Do(main, "InputField", "field Bob:shit;");
        Assert.True(main.InputWindow.activeSelf && !main.Menu.activeSelf);
        Play.Do(main, "OnNameChange");
        Assert.Equal("Bob", main.bane.text);
        Assert.True(!main.InputWindow.activeSelf && main.Menu.activeSelf);

        main = Play.Start(keepData: true);
        Assert.Equal("Bob", main.bane.text);
        // Cancel discards the typed name, so both the shown and the stored name stay "Bob".
        Play.Do(main, "InputField", "field Alice", "CancelInput");
        Assert.Equal("Bob", main.bane.text);
        Assert.Equal("Bob", Main.PlayerName);
        Assert.True(!main.InputWindow.activeSelf && main.Menu.activeSelf);
    }
}
