// The flight scene's jobs, each driven through the example host as a player would.
using System;
using System.Linq;
using System.Numerics;
using Xunit;
using static Host;

public class FlightTests
{
    /// <summary>Closes the help twice: past the opening, into stage 1 waiting for the first ring.</summary>
    static string Fly(params string[] commands) => Run("flight",
        new[] { "click HelpCloseClick", "run 11.2", "click HelpCloseClick", "run 0.1" }.Concat(commands).ToArray());

    /// <summary>
    /// Three presses that take the craft to the speed the ring tests fly at.
    /// </summary>
    static readonly string[] FullSpeed = { "key UpArrow", "key UpArrow", "key UpArrow" };

    [Fact]
    public void OpeningFollowsTheSoundToggleThenFliesInAndBlendsToTheChaseView()
    {
        string output = Run("flight", "toggle off", "run 0.1", "show audioSuzume", "toggle on", "run 0.1", "show audioSuzume",
            "click HelpCloseClick", "run 10.5", "show imageHelp", "show jet", "show audioSuzume",
            "run 0.7", "show imageHelp", "show camera_roof");
        string[] birdsong = Shown(output, "audioSuzume"), help = Shown(output, "imageHelp");
        Assert.Contains("active False", birdsong[0]);
        Assert.Contains("active True", birdsong[1]);
        Assert.Contains("active False", birdsong[2]);
        Assert.Contains("active False", help[0]);
        Assert.Contains("active True", Shown(output, "jet")[0]);
        Assert.Contains("active True", help[1]);
        Near(new Vector3(0, 12, -50), Part(Shown(output, "camera_roof")[0], "position"));
    }

    [Fact]
    public void KeysStepTheClampedSlidersThatSteerTheCraftAndTheChaseCamerasFollow()
    {
        string output = Fly("key UpArrow", "key UpArrow", "key UpArrow", "key UpArrow", "key DownArrow",
            "show sd", "run 1", "show sd", "key Q", "key Z", "key Z", "key Q", "run 5", "show sd",
            "key RightArrow", "run 2", "show sd", "show camera_roof", "key A", "run 0.1", "show sd", "run 1", "show sd");
        Vector3[] sd = Shown(output, "sd").Select(line => Part(line, "position")).ToArray();
        // Over "run 1", which is 60 frames, the craft advances 20 units in z.
        Assert.Equal(20, sd[1].Z - sd[0].Z, 0.5);
        // Q, Z, Z, Q and 5 s leave the craft at a height of 200/24, about 8.33.
        Assert.Equal(200 / 24f, sd[2].Y, 0.1);
        float heading = Part(Shown(output, "sd")[3], "euler").Y * MathF.PI / 180;
        Assert.InRange(heading, 0.1f, 1f);
        // The chase camera sits 50 behind along the heading and 6 above. A heading of 0 with the
        // craft at (0, 6, 0) gives (0, 12, -50), as in the opening test.
        Near(sd[3] + new Vector3(-50 * MathF.Sin(heading), 6, -50 * MathF.Cos(heading)), Part(Shown(output, "camera_roof")[0], "position"), 0.5f);
        // After A, the craft does not move over 1 s.
        Near(sd[4], sd[5], 0.01f);
    }

    [Fact]
    public void TiltModeHidesTheSlidersAndSteersByTheAccelerationUntilClickedAgain()
    {
        string output = Fly("click TypeClick", "show scrollbar_speed", "show scrollbar_rot", "tilt 0 0 -1", "show sd", "run 1", "show sd",
            "click TypeClick", "show scrollbar_speed", "slider scrollbar_speed 0.75", "run 1", "show sd");
        Vector3[] sd = Shown(output, "sd").Select(line => Part(line, "position")).ToArray();
        Assert.Contains("active False", Shown(output, "scrollbar_speed")[0]);
        Assert.Contains("active False", Shown(output, "scrollbar_rot")[0]);
        // Tilt (0, 0, -1) gives 30 units of z per second. Back on sliders, speed 0.75 gives 15.
        Assert.Equal(30, sd[1].Z - sd[0].Z, 0.5);
        Assert.Contains("active True", Shown(output, "scrollbar_speed")[1]);
        Assert.Equal(15, sd[2].Z - sd[1].Z, 0.5);
    }

    [Fact]
    public void RingsCountInOrderTurnGreenAndAllFifteenGiveTheGoalAndTheBestTime()
    {
        string output = Fly(FullSpeed.Append("run 13.5").Append("show ring8").Append("show ring9").Append("run 12.5").ToArray());
        float start = When(output, "start_disp: TRIAL START!!");
        // The timer prints 10.0sec ten seconds after TRIAL START. The goal at start + 23.4 s is
        // also the best time.
        Assert.Equal(start + 10, When(output, "SEC_disp: 10.0sec"), 0.1);
        // At 13.5 s ring 8 has been passed and turned green, and ring 9 is still white.
        Assert.Contains("material mat_green", Shown(output, "ring8")[0]);
        Assert.Contains("material mat_white", Shown(output, "ring9")[0]);
        Assert.Equal(start + 23.4f, When(output, "start_disp: GOAL!!"), 0.1);
        Assert.Contains("SEC_best_disp: 23.4sec", output);
    }

    [Fact]
    public void AfterTheGoalTheCraftLandsTheRocketLaunchesAndTheGameRestarts()
    {
        string output = Fly(FullSpeed.Concat(new[] { "run 30.5", "show sd", "show ring1", "run 20", "show rocket", "run 10",
            "show ring1", "show sd" }).ToArray());
        float goal = When(output, "start_disp: GOAL!!");
        // The landing point matches CubeLanding, placed at (0, 6, 800).
        Near(new Vector3(0, 6, 800), Part(Shown(output, "sd")[0], "position"));
        Assert.Contains("active False", Shown(output, "ring1")[0]);
        // The countdown starts 6 s after the goal and the launch comes at 10 s; then the rings
        // come back white and the craft is back at (0, 6, 0).
        Assert.Equal(goal + 6, When(output, "start_disp: Count down!4"), 0.1);
        Assert.Equal(goal + 10, When(output, "start_disp: Launch!!"), 0.1);
        Assert.InRange(Part(Shown(output, "rocket")[0], "position").Y, 100, 1000);
        Assert.Contains("active True material mat_white", Shown(output, "ring1")[1]);
        Near(new Vector3(0, 6, 0), Part(Shown(output, "sd")[1], "position"));
    }

    [Fact]
    public void NinetySecondsAfterTheFirstRingWithoutTheGoalIsTimeUpThenARestart()
    {
        // A stops the craft as in the steering test, so the goal is never reached. The 90 s limit
        // counts from TRIAL START, and the restart follows 5 s after TIME UP.
        string output = Fly("key UpArrow", "run 5", "key A", "run 96", "show sd");
        float timeUp = When(output, "start_disp: TIME UP");
        Assert.Equal(When(output, "start_disp: TRIAL START!!") + 90, timeUp, 0.1);
        Assert.Equal(timeUp + 5, When(output, "SEC_disp: 0.0sec"), 0.1);
        Near(new Vector3(0, 6, 0), Part(Shown(output, "sd")[0], "position"));
    }

    [Fact]
    public void ACrashEndsTheFlightAndTheGameRestartsWithTheFlagCleared()
    {
        string output = Fly("run 0.5", "hit ring1", "run 6");
        float crash = When(output, "start_disp: Crash!!   Game Over");
        // The flag line must come no later than the crash text, and it is cleared 5 s after.
        Assert.True(When(output, "CollisionDetect: 1") <= crash);
        Assert.Equal(crash + 5, When(output, "CollisionDetect: 0"), 0.1);
    }

    [Fact]
    public void HelpShowsTheHelpResetRestartsAndExitEndsTheProgram()
    {
        string output = Fly("key UpArrow", "run 1", "click HelpClick", "show imageHelp", "click ResetClick", "show sd",
            "click ExitClick", "show imageHelp");
        string[] help = Shown(output, "imageHelp");
        // After ExitClick the program has quit, so the second "show imageHelp" prints nothing.
        // Reset puts the craft at the origin, not at (0, 6, 0).
        Assert.Single(help);
        Assert.Contains("active True", help[0]);
        Near(Vector3.Zero, Part(Shown(output, "sd")[0], "position"));
    }
}
