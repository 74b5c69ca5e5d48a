/*
 * Checks the Gameplay scene after a lobby start by reading the phone's screen text and the host's
 * dealt cards in the lobby store. Each test hosts and starts a game through Started, then drives
 * shakes, flips and menu lines frame by frame. Dealt cards are read through Assigned, whose
 * entries have the form name-index-role.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine.SceneManagement;
using Xunit;

public class GameplayTests : Phone
{
    private float[] DicePosition()
    {
        // The position is scraped from the screen line of the spawned die, and invariant culture
        // keeps the decimal point parsing the same in any locale.
        Match at = Regex.Match(Screen, @"Dice\(Clone\) at \((\S+), (\S+)\)");
        return new[] { float.Parse(at.Groups[1].Value, CultureInfo.InvariantCulture), float.Parse(at.Groups[2].Value, CultureInfo.InvariantCulture) };
    }

    [Fact]
    public void TheHostDealsOneThiefGuardsAndAJesterInTheSecondMode()
    {
        // Mode 1 is the second dropdown entry, Jester, so four players should give one Jester, one
        // Thief and two Guards.
        string lobbyId = Started(1, "bob", "cy", "di");
        Assert.Single(Assigned(lobbyId, "Jester"));
        Assert.Single(Assigned(lobbyId, "Thief"));
        Assert.Equal(2, Assigned(lobbyId, "Guard").Length);
    }

    [Fact]
    public void NoTwoGuardsGetTheSameCard()
    {
        // In mode 0 the four players give three Guards and one Thief.
        string lobbyId = Started(0, "bob", "cy", "di");
        for (int deal = 0; deal < 12; deal++)
        {
            string[] guards = Assigned(lobbyId, "Guard");
            Assert.Equal(3, guards.Length);
            // Field 1 of an entry such as bob-2-Guard is the card index, so three distinct indexes
            // means no repeated card.
            Assert.Equal(3, guards.Select(e => e.Split('-')[1]).Distinct().Count());
            // Reloading Gameplay deals again, and the short run lets the new deal reach the store
            // before the next check.
            SceneManager.LoadScene("Gameplay");
            phone.Run(0.1f);
        }
    }

    [Fact]
    public void AShakeRollsTheDieWhichBouncesInTheBoxAndRestsTwoSecondsBeforeItGoesToTheTarget()
    {
        Started(0);
        phone.Frame("shake 3 1");
        List<float[]> path = new List<float[]>();
        // One position is recorded per frame while the shake prompt is shown, capped at 500 frames
        // so a die that never settles cannot hang the test.
        while (Screen.Contains("ShakeText") && path.Count < 500)
        {
            path.Add(DicePosition());
            phone.Frame();
        }
        // Reaching about 1.96 on x shows the die hit a side of the box.
        Assert.Contains(path, p => Math.Abs(p[0]) >= 1.96f);
        Assert.All(path, p => Assert.InRange(Math.Abs(p[0]), 0f, 1.97f + 2f));
        // The last 95 frames all sharing one position is the rest before the die moves on.
        Assert.Single(path.Skip(path.Count - 95).Select(p => (p[0], p[1])).Distinct());
        Assert.Equal(new[] { 0f, 3f }, DicePosition());
        Assert.Contains("Canvas/DiceToggle", Screen);
    }

    [Fact]
    public void AShakeBelowTheThresholdDoesNotRoll()
    {
        Started(0);
        Do("shake 1 1");
        phone.Run(3f);
        Assert.Equal(new[] { 0f, 0f }, DicePosition());
        Assert.DoesNotContain("Canvas/Card", Screen);
    }

    [Fact]
    public void AfterTheRollEachPhoneShowsItsOwnCardAndCanFlipItAndHideTheDie()
    {
        // The hyphen in this name shifts the entry's fields by one. In Ann-Marie-2-Guard, field 2
        // is the index and field 3 the role, and the sprite name adds one to the index, giving
        // Guard3.
        me = "Ann-Marie";
        string lobbyId = Started(0, "bob", "cy", "di");
        Roll();
        string[] mine = new[] { "Thief", "Guard" }.SelectMany(role => Assigned(lobbyId, role)).Single(e => e.StartsWith("Ann-Marie-")).Split('-');
        Assert.Contains("Card/CardImage sprite " + mine[3] + (int.Parse(mine[2]) + 1), Screen);
        Assert.Contains("Card/Title \"" + mine[3] + "\"", Screen);
        Assert.Contains("Card/Description \"" + (mine[3] == "Thief" ? "Take the treasure" : "Find the Thief."), Screen);
        Do("flip");
        Assert.DoesNotContain("Card/Title", Screen);
        Assert.Contains("Card/CardFrame sprite CardBack", Screen);
        Do("flip", "dice");
        Assert.Contains("Card/Description", Screen);
        Assert.Contains("Card/CardFrame sprite CardFrame", Screen);
        Assert.Contains("at (0.00, 3.00) face", Screen);
        Assert.EndsWith("hidden", Screen.Split('\n').Single(l => l.StartsWith("Dice(Clone)")).Trim());
        Do("dice");
        Assert.EndsWith("shown", Screen.Split('\n').Single(l => l.StartsWith("Dice(Clone)")).Trim());
    }

    [Fact]
    public void MenuGoesBackToTheLobbyWithAFreshManagerWhereANewLobbyCanBeMade()
    {
        Started(0);
        LobbyManager first = LobbyManager.Instance;
        Do("menu");
        Assert.NotSame(first, LobbyManager.Instance);
        Assert.DoesNotContain("ShakeText", Screen);
        Create();
        Assert.Contains("LobbyCode \"" + LobbyManager.Instance.JoinedLobby.LobbyCode + "\"", Screen);
    }
}
