/*
 * Menu behaviour is driven end to end through a Host that takes text commands. "set <control>
 * <value>" fills a UI control, "ui_..." names press menu actions, and Panels() and the text Run
 * returns report what is on screen. Game.Fresh starts each test from a clean state, and with a
 * null argument the name panel shows first. Creating a new Host stands for a restart that reads
 * back what PlayerPrefs saved.
 */
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem.EnhancedTouch;
using VisualDesignCafe.Rendering.Nature;
using Xunit;

public class MenuTests
{
    [Fact]
    public void StartUp_SecondRunOpensPlayMenuWithSavedSettings()
    {
        Host h = Game.Fresh(null);
        Assert.Contains("namepanel", h.Panels());
        h.Run("set slider 0.3");
        h.Run("ui_volume");
        h.Run("ui_options");
        h.Run("set tdropdown 3");
        h.Run("ui_options_back");
        h.Run("set tinput Ann");
        h.Run("ui_play");

        // The second Host reads back the saved name, volume and quality, and it is expected to
        // open the play menu instead of the name panel.
        h = new Host();
        Assert.Contains("playmenu", h.Panels());
        Assert.DoesNotContain("namepanel", h.Panels());
        Assert.Equal("Ann", h.ui.tinput.text);
        Assert.Equal(0.3f, AudioListener.volume);
        // Dropdown index 3 gives quality level 2 because index 0 of the dropdown is Auto Tune, so
        // each later index sits one above its level.
        Assert.Equal(2, QualitySettings.GetQualityLevel());
    }

    [Fact]
    public void Play_NeedsName()
    {
        Host h = Game.Fresh(null);
        // A bare set leaves the name empty, so play is refused with a big message and the name
        // panel stays.
        h.Run("set tinput");
        string s = h.Run("ui_play");
        Assert.Contains("big: Player Name/Alias REQUIRED", s);
        Assert.Contains("namepanel", h.Panels());

        h.Run("set tinput Ann");
        h.Run("ui_play");
        // With a name given, play hides the menus and leaves only the in-game controls, and the
        // name is saved under useralias.
        Assert.Equal("panels: joystick_look joystick_attack b_touch", h.Panels());
        Assert.Equal("Ann", PlayerPrefs.GetString("useralias", ""));
        Assert.Equal("Ann", World.get_me().username);
    }

    [Fact]
    public void Pause_TogglesMainMenu()
    {
        Host h = Game.Fresh();
        h.Run("ui_pause False");
        Assert.Contains("mainmenu", h.Panels());
        Assert.True(World.menu);
        // ui_pause False toggles, so the second call closes the menu and gives look control back;
        // ui_menu only opens, so calling it twice still leaves the main menu up.
        h.Run("ui_pause False");
        Assert.DoesNotContain("mainmenu", h.Panels());
        Assert.True(World.look);
        h.Run("ui_menu");
        h.Run("ui_menu");
        Assert.Contains("mainmenu", h.Panels());
        h.Run("ui_unpause");
        Assert.DoesNotContain("mainmenu", h.Panels());
    }

    [Fact]
    public void Options_ApplyLevelAndGrass()
    {
        Host h = Game.Fresh();
        NatureRendererCameraSettings grass = h.ui.maincamera.GetComponent<NatureRendererCameraSettings>();
        Assert.Equal("Auto Tune", h.ui.tdropdown.options[0].text);
        // Index 6 is the fresh-start default, and with the one-step offset it stands for level 5.
        Assert.Equal(6, h.ui.tdropdown.value);

        // On a fresh start Very High must not stay Ultra.
        h.Run("ui_options");
        h.Run("set tdropdown 5");
        h.Run("ui_options_back");
        Assert.Equal(4, QualitySettings.GetQualityLevel());
        Assert.Contains("mainmenu", h.Panels());
        Assert.True(grass.Render && grass.RenderShadows);

        // Lower levels cut grass: index 3 (level 2) draws to 40 without shadows, and index 1
        // (level 0) turns grass off with distance 10.
        h.Run("set tdropdown 3");
        h.Run("ui_options_back");
        Assert.Equal(40, grass.RenderDistance);
        Assert.False(grass.RenderShadows);

        h.Run("set tdropdown 1");
        h.Run("ui_options_back");
        Assert.False(grass.Render);
        Assert.Equal(10, grass.RenderDistance);

        // Index 0 switches on auto tuning, which here lands on level 2.
        h.Run("set tdropdown 0");
        h.Run("ui_options_back");
        Assert.True(Uistuff.quality_auto);
        Assert.Equal(2, QualitySettings.GetQualityLevel());

        // Auto Tune stays on across a restart and an unchanged options visit.
        h = new Host();
        Assert.Equal(0, h.ui.tdropdown.value);
        // Leaving options without touching the dropdown must not overwrite the saved Auto Tune
        // choice.
        h.Run("ui_options");
        h.Run("ui_options_back");
        Assert.True(Uistuff.quality_auto);
    }

    [Fact]
    public void Volume_AppliesAndSaves()
    {
        Host h = Game.Fresh();
        // The slider value is applied by ui_volume, which also saves it under volume.
        h.Run("set slider 0.3");
        h.Run("ui_volume");
        Assert.Equal(0.3f, AudioListener.volume);
        Assert.Equal(0.3f, PlayerPrefs.GetFloat("volume", 1));
    }

    [Fact]
    public void Help_ShowsAndHides()
    {
        Host h = Game.Fresh();
        h.Run("ui_show_help");
        Assert.Contains("helpmenu", h.Panels());
        Assert.False(World.look);
        h.Run("ui_hide_help");
        Assert.DoesNotContain("helpmenu", h.Panels());
        Assert.True(World.look);
    }

    [Fact]
    public void Scores_ShowText()
    {
        Host h = Game.Fresh();
        h.Run("show_scores Ann 3 Bob 1");
        Assert.Contains("scorepanel", h.Panels());
        Assert.Equal("Ann 3 Bob 1", h.ui.scorepanel.GetComponentInChildren<TMP_Text>().text);
        h.Run("close_scores");
        Assert.DoesNotContain("scorepanel", h.Panels());
    }

    [Fact]
    public void JoystickTouchAndMobile()
    {
        Host h = Game.Fresh();
        // Each ui_joystick_toggle flips the look joysticks and reports the new state; once
        // disabled, no joystick panel remains.
        Assert.Contains("big: Joystick Enabled", h.Run("ui_joystick_toggle"));
        Assert.True(World.islook);
        Assert.Contains("big: Joystick Disabled", h.Run("ui_joystick_toggle"));
        Assert.False(World.islook);
        Assert.DoesNotContain("joystick_", h.Panels());

        // Touch mode takes effect on the next play: the starter-asset joystick canvas and an Esc
        // button appear and touch simulation starts. A second ui_touch followed by play turns
        // simulation off.
        Assert.Contains("touch enabled", h.Run("ui_touch"));
        h.Run("ui_menu");
        h.Run("ui_play");
        Assert.Equal("panels: UI_Canvas_StarterAssetsInputs_Joysticks b_touch Esc", h.Panels());
        Assert.True(TouchSimulation.enabled);
        Assert.True(World.touch);
        h.Run("ui_pause False");
        Assert.Contains("mainmenu", h.Panels());
        h.Run("ui_touch");
        h.Run("ui_play");
        Assert.False(TouchSimulation.enabled);

        // mobile_mode removes the touch toggle button.
        h.Run("mobile_mode");
        Assert.DoesNotContain("b_touch", h.Panels());
    }

    [Fact]
    public void ScreenToWorldAndDeepChild()
    {
        Camera camera = new GameObject("camera").AddComponent<Camera>();
        // The screen z of 99 is dropped in favour of the camera's near clip plane.
        Vector3 p = Util.ScreenToWorld(camera, new Vector3(5, 7, 99));
        Assert.Equal(camera.nearClipPlane, p.z);
        Assert.Equal(5, p.x);

        Host h = Game.Fresh();
        h.Run("ui_pause False");
        // FindDeepChild looks up a descendant by name and returns null when no object has that
        // name.
        Transform quit = h.ui.mainmenu.transform.FindDeepChild("b_quitkill");
        Assert.Equal("Quit", quit.GetComponentInChildren<TMP_Text>().text);
        Assert.Null(h.ui.mainmenu.transform.FindDeepChild("nothing"));
    }
}
