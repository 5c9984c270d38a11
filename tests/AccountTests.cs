using System;
using System.Collections.Generic;
using System.IO;
using Mailchimp.Internal;
using Newtonsoft.Json.Linq;
using PlayFab.Internal;
using Xunit;

public class AccountTests : IDisposable
{
    static string folder;

    // A new process would start with no login in memory; GameHost.Start keeps the game's statics, so each test clears them.
    public AccountTests() { Dispose(); }

    public void Dispose()
    {
        GameStaticData.ClearLoginDetails();
        GameStaticData.previousLoginName = GameStaticData.previousLoginPassword = string.Empty;
        GameStaticData.previousLoginWithGoogle = false;
    }

    // A new player on a new device: guest login to the tutorial's battle menu.
    static PlayFabAccount StartNewPlayer()
    {
        PlayFabServer.Reset();
        folder = Path.Combine(Path.GetTempPath(), "account-test-" + Guid.NewGuid().ToString("N"));
        GameHost.Start(folder);
        GameHost.Wait(20f);
        return PlayFabServer.Accounts[0];
    }

    // The same player after winning the tutorial (rating 30 on the server) starts the game again.
    static PlayFabAccount StartPastTutorial(string name = null, string email = null)
    {
        PlayFabAccount me = StartNewPlayer();
        me.Statistics["Rating"] = 30;
        me.DisplayName = name;
        me.Email = email;
        GameHost.Start(folder);
        GameHost.Wait(20f);
        // The starter deck that the menu hands over after the tutorial is taken.
        GameHost.Tap("initialDeck");
        GameHost.Wait(10f);
        return me;
    }

    // Another player's account, registered with an email and a password.
    static PlayFabAccount Bob()
    {
        PlayFabAccount bob = PlayFabServer.CreateAccount();
        bob.DisplayName = "Bob";
        bob.Email = "bob@example.com";
        bob.Password = "secret1";
        bob.Statistics["Rating"] = 30;
        bob.ReadOnlyData["TipsData"] = "{\"campaignCompleted\":true,\"firstDeckObtained\":true}";
        return bob;
    }

    // Typed commands, as at the host's prompt; none may be refused.
    static string Do(params string[] commands)
    {
        var output = new StringWriter();
        foreach (string command in commands) GameHost.Command(command, output);
        Assert.DoesNotContain("?", output.ToString());
        return GameHost.Screen();
    }

    [Fact]
    public void ChoosingANameRefusesAnEmptyOrTakenOne()
    {
        PlayFabAccount me = StartPastTutorial();
        Bob();

        Do("tap settingsButton", "wait 1", "tap registerButton", "wait 1");
        string screen = Do("type nameInput", "tap chooseNamePopupPrefab(Clone)", "wait 1");
        Assert.Contains("chooseNameInstructionsText: \"Names have 3 to 25 letters\"", screen);
        screen = Do("type nameInput Bob", "tap chooseNamePopupPrefab(Clone)", "wait 1");
        Assert.Contains("chooseNameInstructionsText: \"That name is taken\"", screen);
        screen = Do("type nameInput Alice", "tap chooseNamePopupPrefab(Clone)", "wait 1");

        Assert.Contains("pusernameText: \"Alice\"", screen);
        Assert.DoesNotContain("chooseNamePopupPrefab(Clone)", screen);
        Assert.Equal("Alice", me.DisplayName);
    }

    [Fact]
    public void RegisteringTurnsTheGuestIntoAnAccount()
    {
        PlayFabAccount me = StartPastTutorial("Alice");

        Do("tap settingsButton", "wait 1", "tap registerButton", "wait 1");
        string screen = Do("type email alice@example.com", "type password 123", "tap registerPopupPrefab(Clone)", "wait 1");
        Assert.Contains("messageText: \"Check your email and password (6 letters or more)\"", screen);
        Assert.Null(me.Email);
        screen = Do("tap messagePopup", "wait 1", "type password secret1", "tap registerPopupPrefab(Clone)", "wait 1");

        Assert.Equal("alice@example.com", me.Email);
        Assert.Equal("secret1", me.Password);
        Assert.DoesNotContain("registerPopupPrefab(Clone)", screen);
        Assert.Contains("messageText: \"Subscribe to the newsletter?\"", screen);
    }

    [Fact]
    public void LoggingInWithEmailSwitchesToThatAccount()
    {
        PlayFabAccount guest = StartNewPlayer();
        PlayFabAccount bob = Bob();

        // A wrong password: the error at the start, then back to the account used before.
        string screen = Do("tap loginButton", "wait 1", "type email bob@example.com", "type password wrong11", "tap loginObject", "wait 2");
        Assert.Contains("messageText: \"Wrong email or password\"", screen);
        screen = Do("tap messagePopup", "wait 20");
        Assert.Contains("menuTitle: \"Tutorial\"", screen);
        Assert.Same(guest, PlayFabServer.Current);

        screen = Do("tap loginButton", "wait 1", "type email bob@example.com", "type password secret1", "tap loginObject", "wait 20");
        Assert.Same(bob, PlayFabServer.Current);
        Assert.Contains("pusernameText: \"Bob\"", screen);
        Assert.Contains("menuTitle: \"Battle\"", screen);
    }

    [Fact]
    public void LoggingOutReloadsTheStartAndTheNextStartKeepsTheNewLogin()
    {
        StartNewPlayer();
        PlayFabAccount bob = Bob();

        Do("tap loginButton", "wait 1", "type email bob@example.com", "type password secret1", "tap loginObject", "wait 0.5");
        Assert.Null(GameHost.Find("GameMenuManager"));
        Assert.NotNull(GameHost.Find("LoginManager"));
        Do("wait 20");

        // The game is closed and started again on the same device: it logs in with the saved email.
        Dispose();
        GameHost.Start(folder);
        GameHost.Wait(20f);
        Assert.Same(bob, PlayFabServer.Current);
        Assert.Contains("pusernameText: \"Bob\"", GameHost.Screen());
    }

    [Fact]
    public void ForgottenPasswordSendsARecoveryEmail()
    {
        StartNewPlayer();
        Bob();

        string screen = Do("tap loginButton", "wait 1", "tap forgotPasswordText", "type email nobody@example.com", "tap resetPasswordObject", "wait 1");
        Assert.Contains("messageText: \"No account with that email\"", screen);
        screen = Do("tap messagePopup", "tap loginButton", "wait 1", "tap forgotPasswordText", "type email bob@example.com", "tap resetPasswordObject", "wait 1");
        Assert.Contains("messageText: \"We sent you an email to reset your password\"", screen);
    }

    [Fact]
    public void NewsletterSubscribesTheAddressOnce()
    {
        MailchimpServer.Lists.Clear();
        PlayFabAccount me = StartPastTutorial("Alice", "alice@example.com");

        string screen = Do("tap settingsButton", "wait 1", "tap newsletterButton", "wait 1");
        Assert.Contains("messageText: \"Subscribe to the newsletter?\"", screen);
        screen = Do("tap confirmationPopup", "wait 1");
        Assert.DoesNotContain("Subscribe to the newsletter?", screen);
        Assert.Contains("\"suscribedGameFlag\":true", me.UserData.GetValueOrDefault("TipsData", ""));

        // A second subscription of the same address is refused: the list keeps the one member.
        Do("tap settingsButton", "wait 1", "tap newsletterButton", "wait 1", "tap confirmationPopup", "wait 1");
        JObject member = Assert.Single(Assert.Single(MailchimpServer.Lists.Values));
        Assert.Equal("alice@example.com", (string)member["email_address"]);
        Assert.Equal("Alice", (string)member["merge_fields"]["FNAME"]);
    }

    [Fact]
    public void GooglePlaySignInAnswersNotSignedIn()
    {
        PlayFabAccount guest = StartNewPlayer();

        string screen = Do("tap settingsButton", "wait 1", "tap gpgsSpritePicker", "wait 1");
        Assert.Contains("messageText: \"Google Play Games is not available\"", screen);
        Assert.Contains("\"signedOutOfGooglePlayFlag\":true", guest.UserData["TipsData"]);

        // Unlinking and the achievements list: with no Google account signed in, nothing opens.
        screen = Do("tap messagePopup", "wait 1", "tap settingsButton", "wait 1", "tap unlinkGPGSButton", "tap googleAchievementsButton", "wait 1");
        Assert.Contains("settingsPopup(Clone)", screen);
        Assert.DoesNotContain("messageText:", screen);

        // Switch account from the settings, then log in with Google: refused at the start, then back to the guest.
        screen = Do("tap switchAccountButton", "wait 1", "tap loginPopupPrefab(Clone)", "wait 2");
        Assert.Contains("messageText: \"Google Play Games is not available\"", screen);
        screen = Do("tap messagePopup", "wait 20");
        Assert.Contains("menuTitle: \"Tutorial\"", screen);
        Assert.Same(guest, PlayFabServer.Current);
        Assert.Null(guest.GoogleId);
    }
}
