/*
 * Drives the settings modal of a freshly booted game through its HeadlessPlayer and checks both
 * what the screens show and what the player's rows and PlayerPrefs hold afterward. Each test boots
 * a new game, opens the settings from the hub's top-right icon, then sends tap and type commands
 * by scene path and waits with RunUntil for the game to settle. Every path is built from the Panel
 * prefix, so renaming an object under it breaks each test that names it. Redeem and OpenSkinner
 * wrap multi-step flows and end by asserting the state that the next step relies on.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using static TestGame;

public class SettingsTests
{
    /// <summary>
    /// Root of every modal; the other path constants extend it.
    /// </summary>
    const string Panel = "UI Root/modalPanel/";
    const string Settings = Panel + "modalSettings/";
    /// <summary>
    /// Description label of the general message modal, which carries the game's replies to codes,
    /// names and support messages. Tests compare its text exactly.
    /// </summary>
    const string Message = Panel + "modalGeneral/sharedBackgroundSmall/background/textModalDescription";
    const string Okay = Panel + "modalGeneral/buttons/sharedGreyButton/button";
    /// <summary>
    /// Armory grid in the inventory modal; a child's name is the skin choice, and the skin test
    /// uses 0 as the empty choice.
    /// </summary>
    const string Skins = Panel + "modalInventory/sharedBackgroundLarge/gridBackground/gridArmoryPanel/gridArmory/";

    /// <summary>
    /// InFleetHub returns only after asserting that the daily reward modal is gone, so this tap
    /// goes to the hub's settings icon.
    /// </summary>
    static HeadlessPlayer InSettings()
    {
        HeadlessPlayer player = TestGame.InFleetHub();
        player.Execute("tap UI Root/screenMain/topRight/settings/icon");
        return player;
    }

    /// <summary>
    /// Opens the bonus-code modal, submits the code and waits up to 5 seconds for the message to
    /// read exactly answer. Any other reply fails the assertion. The closing Tap dismisses the
    /// message so that a following Redeem can open the code modal again.
    /// </summary>
    static void Redeem(HeadlessPlayer player, string code, string answer)
    {
        player.Execute("tap " + Settings + "bottomBox/codeButton");
        player.Execute("type " + Panel + "modalBonusCode/codeText " + code);
        player.Execute("tap " + Panel + "modalBonusCode/submitButton");
        // Label returns null until the message modal exists, so the comparison stays false until
        // the reply is shown.
        Assert.True(TestGame.RunUntil(() => Label(Message) == answer, 5));
        Tap(player, Okay);
    }

    [Fact]
    public void SwitchingTheLanguageFromTheSettingsShowsTheHubInThatLanguage()
    {
        HeadlessPlayer player = InSettings();
        // The default player starts in English; the chicklet tapped as background#2 is the one the
        // later asserts expect to give "fr".
        Assert.Equal("English", Label(Settings + "language/textLanguageValue"));
        player.Execute("tap " + Settings + "language/buttonChange/supportButton");
        player.Execute("tap " + Panel + "modalSettingsLanguage/language/grid/chickletModalSettingsLanguage/background#2");

        // The hub's VIP timer reading "Inactif" shows the hub was redrawn in the new language, and
        // by then the settings modal has closed.
        Assert.True(TestGame.RunUntil(() => Label("UI Root/screenMain/topRight/vip/background/vipTime") == "Inactif", 5));
        Assert.Null(HeadlessPlayer.Existing(Settings));
        // The choice is kept in two places: in PlayerPrefs at once, and in the player's prefs rows
        // only after the server reply, which is why only the second check waits.
        Assert.Equal("fr", PlayerPrefs.GetString("curLang"));
        Assert.True(TestGame.RunUntil(() => Game.ME["prefs"]["curLang"]?.getString("value") == "fr", 5));
    }

    [Fact]
    public void ABonusCodeGivesItsRewardOnceAndItsTitleCanBeWorn()
    {
        HeadlessPlayer player = InSettings();
        // Taken before redeeming so that the asserts measure only the change the code brings.
        int credits = Game.ME.currency(1), carbon = Game.ME.currency(2);
        Redeem(player, "stargazer", "Welcome aboard, Stargazer!");
        Assert.Equal(credits + 100, Game.ME.currency(1));
        // Besides the currency, the code grants items shown in a received modal, which must be
        // closed before the next Redeem.
        Assert.True(TestGame.RunUntil(() => Modal.GetModal<ModalItemsReceived>() != null, 1));
        Tap(player, Panel + "modalItemsReceived/sharedOrangeButton/button");
        Assert.True(TestGame.RunUntil(() => Modal.GetModal<ModalItemsReceived>() == null, 1));

        // The same code, or another of its group, is refused; so is an expired one.
        Redeem(player, "STARGAZER", "You have already claimed this gift.");
        Redeem(player, "FIRSTLIGHT", "You have already claimed this gift.");
        Redeem(player, "LAUNCH", "This code has expired.");
        // None of the three refusals moves currency 1 or 2, so the single gain of 100 from the
        // first code still stands.
        Assert.Equal(credits + 100, Game.ME.currency(1));
        Assert.Equal(carbon, Game.ME.currency(2));

        // The title picker opens from the player-name button; the second title chicklet is the one
        // the code granted, and wearing it sets active_title to 1.
        player.Execute("tap " + Settings + "editPlayerName/button");
        player.Execute("tap " + Panel + "modalSettingsTitle/title/grid/chickletModalSettingsTitle/background#2");
        Assert.True(TestGame.RunUntil(() => Label(Settings + "topBox/textModalPlayerTitleValue") == "Stargazer", 5));
        Assert.Equal(1, System.Convert.ToInt32(Game.ME.val("active_title")));
    }

    [Fact]
    public void ASkinIsPutOnAShipFromItsSidePanelAndTakenOffAgain()
    {
        HeadlessPlayer player = TestGame.InFleetHub();
        // The selector is stepped right before the skinner opens; the later checks read ships row
        // 5.
        player.Execute("tap UI Root/screenMain/bottomMid/sharedSelector/right");
        OpenSkinner(player);
        player.Execute("tap " + Skins + "1/full");
        // A texture on the rotating preview's material shows that the chosen skin reached the
        // preview before the skinner is left.
        Assert.True(TestGame.RunUntil(() => Preview()?.sharedMaterial?.mainTexture != null, 5));
        player.Execute("tap UI Root/uIScreenSkinner/homeButton/button");
        // Leaving through the home button is what the wait measures: it holds once the fleet
        // context is back and ships row 5 carries skin 1, after which no unworn skin remains in
        // the inventory.
        Assert.True(TestGame.RunUntil(() => Game.CONTROLLER.context is ContextFleet && Game.ME["ships"][5].getInt("skin") == 1, 5));
        Assert.Equal(0, Game.ME.skinsInInventory);

        // Worn, the skin still opens the skinner with none left; the empty choice takes it off.
        OpenSkinner(player);
        player.Execute("tap " + Skins + "0/full");
        player.Execute("tap UI Root/uIScreenSkinner/homeButton/button");
        Assert.True(TestGame.RunUntil(() => Game.CONTROLLER.context is ContextFleet && Game.ME["ships"][5].getInt("skin") == 0, 5));
        // Taking the skin off returns it to skins row 1 with count 1.
        Assert.Equal(1, Game.ME["skins"][1].getInt("count"));
    }

    /// <summary>
    /// Runs one second of frames before tapping bay1's host slot under this player's base. It then
    /// waits for the side panel to name the ship and opens the skinner from the ship icon. It
    /// returns once the skinner context is active and its grid holds choice 0.
    /// </summary>
    static void OpenSkinner(HeadlessPlayer player)
    {
        EngineLoop.RunSeconds(1);
        player.Execute("tap BaseArea/Players/" + Game.ME.id + "/fleetHub/fleetBays/bay1/fleetHubBay/hostSlot");
        Assert.True(TestGame.RunUntil(() => Label(Panel + "modalSidePanelShip/background/ship/textShipName") == "Sovereign", 5));
        Tap(player, Panel + "modalSidePanelShip/background/ship/iconShip");
        Assert.True(TestGame.RunUntil(() => Game.CONTROLLER.context is ContextSkinner && HeadlessPlayer.Existing(Skins + "0/full") != null, 3));
    }

    // The ship turning in the skinner.
    static MeshRenderer Preview() => EngineLoop.AllSceneObjects().SelectMany(o => o.m_Components.OfType<RotateObject>()).FirstOrDefault()?.GetComponentInChildren<MeshRenderer>();

    [Fact]
    public void SoundAndMusicTogglesAreKeptWithThePlayer()
    {
        HeadlessPlayer player = InSettings();
        // Both toggles share this parent in the large background's right box.
        string toggles = Settings + "sharedBackgroundLarge/rightBox/";
        player.Execute("tap " + toggles + "sharedToggleButtonSounds/button");
        player.Execute("tap " + toggles + "sharedToggleButtonMusic/button");
        // Each tap sets its flag on the static players at once, before anything is saved to the
        // server.
        Assert.True(SoundPlayer.SoundMute);
        Assert.True(RedshiftMusicPlayer.getInstance().MusicMute);
        // The music toggle's state shows in its grey image's position: after the tap it sits below
        // -90000 on y, out of view.
        Assert.True(HeadlessPlayer.Existing(toggles + "sharedToggleButtonMusic/leftGreyImage").transform.localPosition.y < -90000);

        player.Execute("tap " + Settings + "sharedBackgroundLarge/sharedCloseButton/background");
        // The mute flags reach the player's prefs rows only after the close button, so this wait
        // follows it.
        Assert.True(TestGame.RunUntil(() => Game.ME["prefs"]["musicMute"]?.getInt("value") == 1 && Game.ME["prefs"]["soundMute"]?.getInt("value") == 1, 5));
    }

    [Fact]
    public void TheEncyclopediaFromTheSettingsListsTheShipsOfTheChosenRarity()
    {
        HeadlessPlayer player = InSettings();
        player.Execute("tap " + Settings + "bottomBox/encyclopediaButton");
        string encyclopedia = Panel + "modalEncyclopedia/";
        // With no filter, every row of the ships table is listed.
        Assert.Equal(TypeSelect.select("ships").getCount(), Listed(encyclopedia).Length);
        player.Execute("tap " + encyclopedia + "buttons/buttonImmortal");
        // Both sides are sorted, so only the set of names is compared and the tray's order doesn't
        // matter; the Immortal button is expected to keep rarity 5.
        Assert.Equal(TypeSelect.select("ships").where("rarity", "5", "=").Select(r => r.getString("name")).OrderBy(n => n), Listed(encyclopedia).OrderBy(n => n));
        Assert.Contains("worthy of the finest skins", Label(encyclopedia + "trayRight/sharedTrayV/grid/chickletEncyclopediaShip/textChickletDescription"));

        // The same rarity again lifts the filter.
        player.Execute("tap " + encyclopedia + "buttons/buttonImmortal");
        Assert.Equal(TypeSelect.select("ships").getCount(), Listed(encyclopedia).Length);
        // Reading the encyclopedia raises the wiki_read stat's count to 1.
        Assert.True(TestGame.RunUntil(() => Game.ME["stats"]["wiki_read"]?.getInt("c") == 1, 1));
    }

    /// <summary>
    /// Reads the grid's children in transform order and returns the label on each one's "text"
    /// child; a child without it throws and fails the test.
    /// </summary>
    static string[] Listed(string encyclopedia) => HeadlessPlayer.Existing(encyclopedia + "trayLeft/sharedTrayV/grid").transform.Cast<Transform>()
        .Select(c => c.Find("text").GetComponent<UILabel>().text).ToArray();

    [Fact]
    public void ANameOutsideFourToTwentyLettersIsRefusedAndTheOldOneShown()
    {
        HeadlessPlayer player = InSettings();
        string name = Settings + "topBox/textModalPlayerValue";
        // Typing into the name field submits the name; three letters are refused and the field
        // goes back to the default name.
        player.Execute("type " + name + " Abc");
        Assert.True(TestGame.RunUntil(() => Label(Message) == "Names need at least four characters.", 1));
        Assert.Equal("Captain " + Game.ME.id, Label(name));
        player.Execute("tap " + Okay);
        // Twenty-one characters are refused with the same message as the short case, so the text
        // doesn't tell which bound was broken.
        player.Execute("type " + name + " " + new string('x', 21));
        Assert.True(TestGame.RunUntil(() => Label(Message) == "Names need at least four characters.", 1));
        player.Execute("tap " + Okay);

        // Four letters fall within the range, so the name is saved and Game.ME.name follows.
        player.Execute("type " + name + " Nova");
        Assert.True(TestGame.RunUntil(() => Label(Message) == "Saved: Nova", 5));
        Assert.Equal("Nova", Game.ME.name);
    }

    [Fact]
    public void ASupportMessageNeedsAnEmailATitleAndADescription()
    {
        HeadlessPlayer player = InSettings();
        string support = Panel + "modalSupportMessage/", email = Panel + "modalSupportMessageEmail/textModalInput";
        player.Execute("tap " + Settings + "bottomBox/supportButton");
        player.Execute("type " + support + "labelTitle/textModalTitleInput Bug");
        player.Execute("type " + support + "labelBody/displayCont The hub froze when I opened the shop.");
        player.Execute("tap " + support + "sendButton");
        // The email is checked first: a message with a title and a body is still refused while no
        // email is saved.
        Assert.True(TestGame.RunUntil(() => Label(Message) == "Set your email first, so that we can answer you.", 5));
        Tap(player, Okay);

        player.Execute("tap " + support + "emailButton");
        // Without an @ the address is refused and nothing is saved.
        player.Execute("type " + email + " pilot.example.com");
        Assert.True(TestGame.RunUntil(() => Label(Message) == "That is not an email address.", 1));
        Tap(player, Okay);
        player.Execute("type " + email + " pilot@example.com");
        Assert.True(TestGame.RunUntil(() => Label(Message) == "Your email is saved.", 5));
        Tap(player, Okay);

        player.Execute("tap " + support + "sendButton");
        // With the email saved, the title is checked next: "Bug" has fewer than five letters.
        Assert.True(TestGame.RunUntil(() => Label(Message) == "Give your message a title of at least 5 letters.", 5));
        Tap(player, Okay);
        player.Execute("type " + support + "labelTitle/textModalTitleInput Hub froze");
        player.Execute("tap " + support + "sendButton");
        Assert.True(TestGame.RunUntil(() => Label(Message) == "Thank you! Your message was sent.", 5));
        // The sent message is kept as support_messages row 1 with its final title.
        Assert.Equal("Hub froze", Game.ME["support_messages"][1].getString("title"));
    }
}
