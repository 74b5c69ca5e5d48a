/*
 * Checks the main menu's rules pages, music, voiceover and dialogue buttons through the phone's
 * screen text and its console log. The Music property keeps only the bracketed music line, so its
 * volume and state can be compared exactly.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

public class MenuTests : Phone
{
    private string Music => Regex.Match(Screen, @"\[audio music [^\]]*\]").Value;

    [Fact]
    public void RulesShowOnePageAtATimeAndPrevOnTheFirstReturnsToTheMenu()
    {
        Do("rules");
        Assert.Contains("Rules/Page1", Screen);
        Assert.DoesNotContain("MainMenu", Screen);
        Do("next", "next");
        Assert.Contains("Rules/Page3", Screen);
        Assert.DoesNotContain("Page2", Screen);
        Assert.DoesNotContain("NextButton", Screen);
        Do("prev", "prev");
        Assert.Contains("Rules/Page1", Screen);
        Assert.Contains("Rules/NextButton", Screen);
        Do("prev");
        Assert.Contains("Canvas/MainMenu", Screen);
        Assert.DoesNotContain("Canvas/Rules", Screen);
    }

    [Fact]
    public void MusicLoopsAtHalfVolumeAndFadesOutThenRestoresItsVolume()
    {
        // The main menu starts its music looping at half volume.
        Assert.Equal("[audio music playing loop volume 0.50]", Music);
        Do("volume 0.8", "fade 2");
        // Together with the 0.1 seconds Do already ran, a second of the two-second fade has
        // passed. Half of 0.8 gives 0.40.
        phone.Run(0.9f);
        Assert.Equal("[audio music playing loop volume 0.40]", Music);
        phone.Run(1.1f);
        // Once the fade ends, the music stops and its volume goes back to the 0.8 set before the
        // fade.
        Assert.Equal("[audio music stopped loop volume 0.80]", Music);
        Do("name Ann", "rules");
        Assert.Contains("[sound] typing\n[sound] click", log.ToString().Replace("\r", ""));
    }

    [Fact]
    public void PlayTogglesTheVoiceoverAndReplayStartsOver()
    {
        Do("play");
        Assert.Contains("PlayButton/Text \"Pause\"", Screen);
        Assert.Contains("[audio voiceover playing", Screen);
        Do("play");
        Assert.Contains("PlayButton/Text \"Play\"", Screen);
        Assert.Contains("[audio voiceover paused", Screen);
        Do("play");
        Assert.Contains("[audio voiceover playing", Screen);
        Do("play", "replay");
        Assert.Contains("PlayButton/Text \"Pause\"", Screen);
        Assert.Contains("[audio voiceover playing", Screen);
        // Play after pause resumes without a new voiceover sound, while replay starts one, so two
        // are logged.
        Assert.Equal(2, Regex.Matches(log.ToString(), @"\[sound\] voiceover").Count);
        // After a long wait, play still sets the voiceover playing.
        phone.Run(21f);
        Do("play");
        Assert.Contains("[audio voiceover playing", Screen);
    }

    [Fact]
    public void TheDialogueButtonsReachTheDialogues()
    {
        // The text after "talk " keeps its leading and trailing spaces, as the brackets in the
        // logged request show.
        Do("bark", "talk  Where is the Thief? ");
        Assert.Contains("[bark dialogue] request", log.ToString());
        Assert.Contains("[interactive dialogue] request: < Where is the Thief? >", log.ToString());
    }
}
