/*
 * Tests of the main menu's user management, sound settings, credits, loading animations and
 * message queue, each in a fresh in-process Scene. Commands go through Scene.Do. Results are
 * checked on the screen objects, on GameManager's users and on the UserContainer reloaded from
 * PlayerPrefs. Tests run one at a time because Scene.cs turns off test parallelization, and the
 * engine and PlayerPrefs are shared by the whole process.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class UserAndMenuTests
{
    const string Content = "UserPanel/Content/";

    static string Text(Scene s, string path) { return s.Get<Text>(path).text; }

    /// <summary>
    /// User pages are reached by opening the user menu, then the named entry of its submenu.
    /// </summary>
    static void Open(Scene s, string page)
    {
        s.Do("press UserPanel/Menu/UserBtn");
        s.Do("press UserPanel/Menu/User_Sub/" + page);
    }

    [Fact]
    public void TheFirstStartCreatesTheMainUser()
    {
        // With no users the Scene saves nothing, so the main menu sends the player to
        // CreateMainUser.
        using (var s = new Scene("MainMenu"))
        {
            Assert.Equal("CreateMainUser", Engine.LoadedScene);
            s.Do("type UserAdd/Input Alice");
            s.Do("press UserAdd/Add");
            Assert.Equal("MainMenu", Engine.LoadedScene);
            Assert.Equal("Alice", GameManager.Instance.FirstUser.name);
            Assert.True(GameManager.Instance.FirstUser.main);
            Assert.Equal("Alice", UserContainer.Load().GetMainUser().name);
            // The headline updates only after a frame has run.
            s.Run(0.05f);
            Assert.Equal("Alice", s.Get<TextMesh>("Headline/Headline").text);
        }
    }

    [Fact]
    public void TheChangeListShowsTheOtherUsersAndARowMakesItsUserTheFirst()
    {
        // With three users, the change list shows only the two besides the first user, in saved
        // order.
        using (var s = new Scene("MainMenu", "Alice", "Bob", "Carol"))
        {
            Open(s, "Change");
            Assert.False(s.Find("UserPanel/Menu").activeSelf);
            Assert.Equal("Alice", Text(s, Content + "UserChange/Headline"));
            Assert.False(s.Find(Content + "UserChange/Label").activeSelf);
            Assert.Equal("Bob", Text(s, Content + "UserChange/List/Row0/Name"));
            Assert.Equal("Carol", Text(s, Content + "UserChange/List/Row1/Name"));
            Assert.False(s.Find(Content + "UserChange/List/Row2").activeSelf);

            // Choosing Carol makes her the first user; the list then shows Alice and Bob.
            s.Do("press " + Content + "UserChange/List/Row1");
            Assert.Equal("Carol", GameManager.Instance.FirstUser.name);
            Assert.Equal("Carol", Text(s, Content + "UserChange/Headline"));
            Assert.Equal("Alice", Text(s, Content + "UserChange/List/Row0/Name"));
            Assert.Equal("Bob", Text(s, Content + "UserChange/List/Row1/Name"));
            Assert.Equal("Carol", s.Get<TextMesh>("Headline/Headline").text);
        }
        // With a single user there is no one to switch to: the label shows and no row is active.
        using (var s = new Scene("MainMenu", "Alice"))
        {
            Open(s, "Change");
            Assert.True(s.Find(Content + "UserChange/Label").activeSelf);
            Assert.False(s.Find(Content + "UserChange/List/Row0").activeSelf);
        }
    }

    [Fact]
    public void AddingAUserSavesItBesideTheMainUser()
    {
        using (var s = new Scene("MainMenu", "Alice"))
        {
            Open(s, "Add");
            Assert.True(s.Find(Content + "UserAdd").activeSelf);
            s.Do("type " + Content + "UserAdd/Input Bob");
            s.Do("press " + Content + "UserAdd/Add");
            var saved = UserContainer.Load().Users;
            Assert.Equal(new[] { "Alice", "Bob" }, saved.Select(u => u.name));
            Assert.False(saved[1].main);
            // The added user must get a different idTag from the main user.
            Assert.NotEqual(saved[0].idTag, saved[1].idTag);
            Assert.Equal("Alice", GameManager.Instance.FirstUser.name);
            Assert.Equal("MainMenu", Engine.LoadedScene);
        }
    }

    [Fact]
    public void EditRenamesThroughThePopupAndDeletesOtherUsers()
    {
        using (var s = new Scene("MainMenu", "Alice", "Bob", "Carol"))
        {
            const string list = Content + "UserEdit/List/";
            Open(s, "Edit");
            Assert.Equal(new[] { "Alice", "Bob", "Carol" }, Enumerable.Range(0, 3).Select(i => Text(s, list + "Row" + i + "/Name")));
            // The main user's row has no delete button at all, so Find returns null.
            Assert.Null(s.Find(list + "Row0/Delete_btn"));
            Assert.NotNull(s.Find(list + "Row1/Delete_btn"));
            // Three users fill Row0 to Row2, so Row3 stays hidden.
            Assert.False(s.Find(list + "Row3").activeSelf);

            s.Do("press " + list + "Row1/Edit_btn");
            Assert.True(s.Find(Content + "Popup").activeSelf);
            Assert.Equal("Bob", s.Get<InputField>(Content + "Popup/NameField").text);
            s.Do("type " + Content + "Popup/NameField Robert");
            s.Do("press " + Content + "Popup/Save");
            Assert.Equal("Changes were Saved", Text(s, Content + "Popup/Answer"));
            Assert.Equal("Robert", UserContainer.Load().Users[1].name);
            s.Do("press " + Content + "Popup/Close");
            Assert.False(s.Find(Content + "Popup").activeSelf);
            Assert.Equal("Robert", Text(s, list + "Row1/Name"));

            // Deleting Carol removes her from the saved list and hides the last row.
            s.Do("press " + list + "Row2/Delete_btn");
            Assert.Equal(new[] { "Alice", "Robert" }, UserContainer.Load().Users.Select(u => u.name));
            Assert.False(s.Find(list + "Row2").activeSelf);
        }
    }

    [Fact]
    public void ResetEmptiesTheUsersRestoresTheSoundAndCreatesAMainUserAgain()
    {
        using (var s = new Scene("MainMenu", "Alice", "Bob"))
        {
            // Non-default values are set first, so the reset visibly restores 100 and sound on.
            SoundScript.Instance.Master = 40;
            SoundScript.Instance.SoundToggle = false;
            s.Do("press UserPanel/Menu/UserBtn");
            s.Do("press UserPanel/Menu/User_Sub/Reset");
            Assert.True(s.Find(Content + "ResetPopup").activeSelf);
            // No closes the popup without resetting anything.
            s.Do("press " + Content + "ResetPopup/No");
            Assert.False(s.Find(Content + "ResetPopup").activeSelf);

            s.Do("press UserPanel/Menu/User_Sub/Reset");
            s.Do("press " + Content + "ResetPopup/Yes");
            Assert.Equal(string.Empty, PlayerPrefs.GetString("saveDoc"));
            Assert.Equal(100, SoundScript.Instance.Master);
            Assert.True(SoundScript.Instance.SoundToggle);
            Assert.Equal("CreateMainUser", Engine.LoadedScene);
            // Reset leaves no users, so a new main user must be created.
            Assert.Empty(GameManager.Instance.UserContainer.Users);

            s.Do("type UserAdd/Input Dora");
            s.Do("press UserAdd/Add");
            Assert.Equal(new[] { "Dora" }, UserContainer.Load().Users.Select(u => u.name));
            Assert.True(GameManager.Instance.FirstUser.main);
        }
    }

    [Fact]
    public void TheSoundToggleSilencesAndTheScrollbarsSetTheVolume()
    {
        using (var s = new Scene("MainMenu", "Alice"))
        {
            Assert.Equal("100%", Text(s, "SoundPanel/MasterLabel"));
            s.Do("press SoundPanel/Toggle");
            Assert.False(SoundScript.Instance.SoundToggle);
            Assert.Equal("SoundOff0", s.Get<Image>("SoundPanel/Toggle/Check").sprite.name);
            // While muted, a played sound logs nothing.
            SoundScript.Instance.Play(2);
            Assert.DoesNotContain("Sound:", s.Log);

            s.Do("press SoundPanel/Toggle");
            // The scrollbars take values from 0 to 1, shown as percentages.
            s.Do("type SoundPanel/Master 0.75");
            s.Do("type SoundPanel/SFX 0.5");
            Assert.Equal(75, SoundScript.Instance.Master);
            Assert.Equal("75%", Text(s, "SoundPanel/MasterLabel"));
            Assert.Equal("50%", Text(s, "SoundPanel/SFXLabel"));
            SoundScript.Instance.Play(2);
            // 0.75 master times 0.5 effects is 0.375, logged as 0.38.
            Assert.Contains("Sound: click volume 0.38", s.Log);
        }
    }

    [Fact]
    public void TheDevelopmentDialogRegistersWithTheManagerAndCloses()
    {
        using (var s = new Scene("MainMenu", "Alice"))
        {
            Assert.Equal(s.Find("DevelopmentDialog").transform, GameManager.Instance.developmentDialog);
            Assert.False(s.Find("DevelopmentDialog").activeSelf);
        }
    }

    [Fact]
    public void TheCreditsScrollBackToTheMenuFasterWhileTheMouseIsHeld()
    {
        using (var s = new Scene("Credits", "Alice"))
        {
            s.Run(0.5f);
            // Speed is 30 before the click and 100 after it.
            Assert.Equal(30, s.Get<scrollCredits>("Canvas/Credits").speed);
            float slow = s.Find("Canvas/Credits").transform.localPosition.y;
            // After half a second the credits have moved below their start.
            Assert.True(slow < 0);
            s.Do("click Canvas/Credits");
            Assert.Equal(100, s.Get<scrollCredits>("Canvas/Credits").speed);
            Assert.True(s.Until(() => Engine.LoadedScene == "MainMenu", 4));
        }
    }

    [Fact]
    public void LoadingAnimationsCycleUntilStopped()
    {
        using (var s = new Scene("OnlineGame", "Alice"))
        {
            var selector = s.Get<Image>("ConnectingScreen/LoadingImage");
            // The sprite may not be set yet, hence the null check.
            string first = selector.sprite?.name;
            Assert.True(s.Until(() => selector.sprite != null && selector.sprite.name != first, 1));

            // The slot is activated so its image animation runs.
            s.Find("ConnectingScreen/Player1").SetActive(true);
            var image = s.Get<Image>("ConnectingScreen/Player1/Image");
            Assert.True(s.Until(() => image.sprite != null && image.sprite.name == "Loading2", 1));
            s.Get<animate>("ConnectingScreen/Player1/Image").StopAnimating();
            s.Run(0.2f);
            // Stopping leaves the "Ready" sprite in place.
            Assert.Equal("Ready", image.sprite.name);
        }
    }

    [Fact]
    public void MessagesQueueAndAClickSkipsToTheNext()
    {
        using (var s = new Scene("OnlineGame", "Alice"))
        {
            var text = s.Get<OnlineTextScript>("TextObject");
            // The second argument picks the image, so Message0 and Message1 accompany the two
            // texts.
            text.StartText("First", 0);
            text.StartText("Second", 1);
            Assert.Equal("First", Text(s, "TextObject/Canvas/Text"));
            Assert.Equal("Message0", s.Get<Image>("TextObject/Canvas/Image").sprite.name);
            // A click skips straight to the queued message.
            s.Do("click TextObject");
            Assert.Equal("Second", Text(s, "TextObject/Canvas/Text"));
            Assert.Equal("Message1", s.Get<Image>("TextObject/Canvas/Image").sprite.name);
            // After the last message the canvas hides within three seconds and the click collider
            // is disabled.
            Assert.True(s.Until(() => !s.Find("TextObject/Canvas").activeSelf, 3));
            Assert.False(s.Get<BoxCollider>("TextObject").enabled);
        }
    }
}
