using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The level game (GameScene): play, pause, win, lose; and the rules they rest on.</summary>
public class LevelTests
{
    // a saved, guided player at that level enters GameScene from the board
    private static GameView Play(int level)
    {
        Run.Saved(p => { p.level = level; p.guided = true; });
        UnityEngine.Random.InitState(1); // the level's key shows 70% of the time
        // The level is entered through the board's start button, the same way a player enters it.
        Run.Do("click MergeScene.OnStartClicked");
        return Object.FindObjectOfType<GameView>();
    }

    private static GameObject Bird(GameView view)
    {
        return (GameObject)Run.Field(view, "bird");
    }

    private static int Count<T>() where T : Object
    {
        return Object.FindObjectsOfType<T>().Length;
    }

    [Fact]
    public void TapsDropEggsPerfectFloorsShootBulletsTheKeyIsCollectedAndADangerKills()
    {
        GameView view = Play(2);
        Assert.Contains("startLevelText: 2", Run.Screen);
        // A tap before OnTapToStart drops no egg; only taps after it count.
        Run.Do("tap");
        Assert.Equal(0, Count<EggComponent>());
        Run.Do("click GameView.OnTapToStart", "wait 0.5", "tap", "wait 0.2", "tap");
        Assert.Equal(2, Count<EggComponent>());
        // Two eggs lift the bird above y 7 and move the progress bar past a tenth.
        Assert.True(Bird(view).transform.position.y > 7f);
        Assert.True(view.levelProgress.fillAmount > 0.1f);
        // Three perfect floors in a row make the bird shoot.
        Run.Do("contact Floor1", "contact Floor2", "contact Floor3");
        Assert.True(Count<BulletComponent>() > 0);
        // A bullet breaks the Wall; the Key adds to currentKeyCount and lights the first key icon.
        Run.Do("contact Wall bullet", "contact Key", "wait 1");
        Assert.Null(GameObject.Find("Wall"));
        Assert.Equal(1, Run.Player.currentKeyCount);
        Assert.True(view.keyList[0].activeSelf);
        Run.Do("contact Danger", "wait 1");
        Assert.Contains("dialogs: ResultView", Run.Screen);
        // Each death adds one dead spot to dieList.
        Assert.Single(Run.Player.dieList);
    }

    [Fact]
    public void PauseStopsTheTapsResumeGoesOnRestartReloads()
    {
        GameView view = Play(2);
        Run.Do("click GameView.OnTapToStart", "click GameView.OnPauseClicked", "tap");
        Assert.Contains("dialogs: PauseView", Run.Screen);
        Assert.Equal(0, Count<EggComponent>());
        Run.Do("click PauseComponent.ResumeClicked", "tap");
        // With no dialog the line ends right after "dialogs: "; the \r is dropped so the check
        // holds with either line ending.
        Assert.Contains("dialogs: \n", Run.Screen.Replace("\r", ""));
        Assert.Equal(1, Count<EggComponent>());
        Run.Do("pause", "resume", "pause"); // the app goes to the background mid-level, twice: one PauseView
        // The trailing newline shows that no second PauseView is stacked behind the first.
        Assert.Contains("dialogs: PauseView\n", Run.Screen.Replace("\r", ""));
        Run.Do("resume", "click PauseComponent.ResumeClicked", "tap");
        Assert.Equal(2, Count<EggComponent>());
        // Restart builds a new GameView with the bird back at x 3, and counts as one fail.
        Run.Do("click GameView.OnPauseClicked", "click PauseComponent.RestartClicked");
        GameView again = Object.FindObjectOfType<GameView>();
        Assert.NotSame(view, again);
        Assert.Equal(3f, Bird(again).transform.position.x, 2);
        Assert.Equal(1, GameMan.Instance.GetFailCount());
    }

    [Fact]
    public void AWinPaysTheLuckySpinMultipleForAnAdAndGoesUpALevel()
    {
        Play(2);
        int diamonds = Run.Player.diamonds;
        Run.Do("click GameView.OnTapToStart", "contact Finish", "wait 3");
        Assert.Contains("rewardText: +3", Run.Screen);
        Assert.Equal(3, Run.Player.level);
        Assert.Equal(diamonds + 3, Run.Player.diamonds);
        Run.Do("click ResultComponent.WatchAdsClaimClicked", "wait 5");
        // Reads the number after "rewardText: +" up to the end of the line.
        int shown = int.Parse(Run.Screen.Split("rewardText: +")[1].Split('\n')[0]);
        Assert.Equal(0, shown % 3);
        // The shown reward is 3 times a multiple from MultiClaimRange: with a multiple of 4 it
        // reads +12, and the diamonds rise by 12 in all.
        Assert.InRange(shown / 3, Constant.MultiClaimRange[0], Constant.MultiClaimRange[1]);
        Assert.Equal(diamonds + shown, Run.Player.diamonds); // the shown reward in all, the 3 paid at the result among them
        Run.Do("wait 2");
        Assert.Contains("== MergeScene", Run.Screen);
        Assert.Contains("lbLevelTitle: Level 3", Run.Screen);
    }

    [Fact]
    public void ALossRevivesForAnAdRestartsShowsTheDeadSpotsPaysDiamondsAndSkips()
    {
        GameView view = Play(2);
        Run.Do("click GameView.OnTapToStart", "wait 2", "contact Danger", "wait 1", "skipad", "click ResultComponent.ContinueClicked", "wait 1");
        Assert.Contains("ResultView", Run.Screen); // a skipped video does not revive, but Continue may be tried again
        Run.Do("click ResultComponent.ContinueClicked", "wait 1");
        Assert.DoesNotContain("ResultView", Run.Screen);
        // Continue keeps the same GameView and moves the bird on to the revive cell, not back to
        // the start.
        Assert.Equal(new Vector3(16.5f, 5.5f, 0), Bird(view).transform.position);
        Run.Do("click GameView.OnTapToStart", "wait 1", "contact Snake", "wait 1");
        // After a second death no skip is offered yet; it appears at the third loss.
        Assert.DoesNotContain("skipObject", Run.Screen);
        Run.Do("click ResultComponent.RestartClicked");
        // Restart keeps both dead spots, drawn as two BirdSkinComponent markers.
        Assert.Equal(2, Count<BirdSkinComponent>());
        Run.Do("click GameView.OnTapToStart", "contact Danger", "wait 1");
        Assert.Contains("skipObject: Skip", Run.Screen);
        int diamonds = Run.Player.diamonds;
        Run.Do("click ResultComponent.WatchAdsDiamondClicked", "wait 5", "click GetItemComponent.OkClicked");
        Assert.InRange(Run.Player.diamonds - diamonds, 20, 50);
        Run.Do("click ResultComponent.SkipClicked", "wait 1");
        Assert.Contains("startLevelText: 3", Run.Screen);
        // Skipping goes up a level and clears the dead spots and their markers.
        Assert.Empty(Run.Player.dieList);
        Assert.Equal(0, Count<BirdSkinComponent>());
    }

    [Fact]
    public void WinAndSkipStopOnePastMaxLevel()
    {
        Run.Saved(p => p.level = Constant.MaxLevel);
        UnitySingleton<PlayerMan>.Instance.AddDiePosition(Vector3.one);
        // A win at MaxLevel goes one past it and clears the dead spots; a second win stays at
        // MaxLevel + 1.
        GameMan.Instance.OnGameWin();
        Assert.Equal(Constant.MaxLevel + 1, Run.Player.level);
        Assert.Empty(Run.Player.dieList);
        GameMan.Instance.OnGameWin();
        Assert.Equal(Constant.MaxLevel + 1, Run.Player.level);

        Run.Saved(p => p.level = Constant.MaxLevel);
        GameMan.Instance.SkipLevel();
        // The NoticeView comes up only after half a second.
        Engine.Advance(0.5f);
        Assert.Equal(Constant.MaxLevel + 1, Run.Player.level);
        Assert.Contains("dialogs: NoticeView", Run.Screen);
        Run.Do("click NoticeComponent.OkClicked");
        Assert.Contains("startLevelText: " + (Constant.MaxLevel + 1), Run.Screen);
        // Once past MaxLevel, a skip keeps the level, stays in GameScene and shows no notice.
        GameMan.Instance.SkipLevel();
        Engine.Advance(0.5f);
        Assert.Equal(Constant.MaxLevel + 1, Run.Player.level);
        Assert.Contains("== GameScene", Run.Screen);
        Assert.DoesNotContain("NoticeView", Run.Screen);
    }

    [Fact]
    public void RevivePositionIsTheFirstFreeCellTwoAheadOnGroundOrOnAFloor()
    {
        Play(2);
        LevelComponent level = Object.FindObjectOfType<LevelComponent>();
        // Cells are one unit wide and centred on .5: x 14.75 lies in 14..15, two cells ahead is
        // centred on 16.5, and the ground height stays 5.5.
        Assert.Equal(new Vector3(16.5f, 5.5f, 0), level.FindRevivePosition(new Vector3(14.75f, 5.5f, 0)));
        // the Danger at 30.5 and the cell right of it are passed
        Assert.Equal(new Vector3(32.5f, 5.5f, 0), level.FindRevivePosition(new Vector3(28.3f, 7.6f, 0)));
        // the Wall at 36.5 is three cells ahead: the bird stands on it
        Assert.Equal(new Vector3(36.5f, 6.5f, 0), level.FindRevivePosition(new Vector3(33.2f, 5.5f, 0)));
    }
}
