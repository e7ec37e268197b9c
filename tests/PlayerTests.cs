/*
 * Plays the game end to end through Player.Program.Run and checks the lines it prints: the text,
 * fill and slider lines of each show, the volume and fullscreen lines, and the sound and stop
 * lines. Play turns a ';'-separated script into one command per line. Screens cuts the output at
 * each show's time line, and Heard pulls the time and volume out of one clip's sound lines. The
 * scripts build on each other: Mission gets from the menu into the mission, and OutOfAir, Overheat
 * and Survive extend it. Launched plays the long winning run once, and several tests share it.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using NAudio.Wave;
using Xunit;

// The stand-in engine is one static world, so the tests take turns with it.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NeGasni.Tests
{
    /// <summary>
    /// Each test plays the game from its start as the player does, with the player's commands
    /// separated by ';', and reads what the player prints.
    /// </summary>
    public class PlayerTests
    {
        /// <summary>
        /// Return opens the intro and a 1.3 s hold of Space skips it; the skip test shows that a
        /// 1.1 s hold still leaves the intro up with its bar at 92%, so the hold here is longer
        /// than that.
        /// </summary>
        private const string Mission = "press Return;hold Space 1.3";
        /// <summary>
        /// Life support starts at 2.5 and each A takes off half, so five presses reach 0. Oxygen
        /// then falls 5 a second from 60 (2.5 units short, at 1 oxygen per half unit) and runs out
        /// at 12 s of mission time, which the 13 s wait covers.
        /// </summary>
        private const string OutOfAir = Mission + ";press A;press A;press A;press A;press A;wait 13";
        /// <summary>
        /// Five S presses take cooling from 2.5 to 0, so the reactor heats 7.5 a second from 45 and
        /// passes 85 at about 5.33 s; the 8 s wait ends in the overheating loss that the loss test
        /// checks.
        /// </summary>
        private const string Overheat = Mission + ";press S;press S;press S;press S;press S;wait 8";
        // Survives every incident and reaches 650 charge at about 227 s of mission time, which
        // starts 1.23 s into the run: life support at 2 until the coolant leak, cooling at 4
        // through it, and life support at 3.5 through the decompression.
        private const string Survive = Mission + ";press A;wait 45;press Q;press W;press W;press W;wait 18;press S;press S;press S;wait 42;press Q;press Q;wait 18;press A;press A";
        /// <summary>
        /// The winning run. After Survive, 101.5 s more comes before 650 is reached, so the first
        /// Space is refused, and the show 3.4 s later finds the device ready. The second Space
        /// starts the launch, the next two shows catch the countdown and then the dawn, and R with
        /// the intro skip starts a new game. Lazy plays it once, on first use, so every test that
        /// reads it indexes the same shows.
        /// </summary>
        private static readonly Lazy<string> Launched = new Lazy<string>(() => Play(Survive + ";wait 101.5;press Space;show;wait 3.4;show;press Space;wait 3;show;wait 5.1;show;press R;hold Space 1.3;wait 1;show"));

        private static string Play(string commands)
        {
            // Each call feeds its whole script to one Run; ';' becomes a newline because Run reads
            // one command per line, and the StringWriter keeps everything Run prints.
            var output = new StringWriter();
            Player.Program.Run(new StringReader(commands.Replace(';', '\n')), output);
            return output.ToString();
        }

        /// <summary>
        /// Element n is the n-th show with the sounds that followed it; element 0 is what came
        /// before the first.
        /// </summary>
        private static string[] Shows(string commands) => Screens(Play(commands));
        /// <summary>
        /// The split is on the newline before "time ", so each piece starts just after a show's
        /// first word. A show printed before any other line would have no newline ahead of it and
        /// would stay in element 0; the hum test expects the output to begin with the hum's sound
        /// line instead.
        /// </summary>
        private static string[] Screens(string output) => output.Split("\ntime ");

        /// <summary>
        /// The clip name goes into the pattern unescaped, so a name with spaces matches literally.
        /// The first group is the time and the second the volume, which ends at the space before an
        /// optional loop: "sound 0.00 Ship hum 3.000 s at 0.160 loop", read for "Ship hum", gives
        /// (0, 0.16).
        /// </summary>
        private static (float time, float volume)[] Heard(string output, string clip) =>
            Regex.Matches(output, $@"sound (\S+) {clip} \S+ s at (\S+)").Select(m => (float.Parse(m.Groups[1].Value), float.Parse(m.Groups[2].Value))).ToArray();

        [Fact]
        public void StartShowsTheMainMenuOverTheCockpit()
        {
            // The show straight after start has the menu's title and items over the cockpit's
            // readouts, with the clock at 04:00, the charge at 0 of 650 and the first log line.
            string screen = Shows("show")[1];
            foreach (string shown in new[] { "#DCE9E9FF НЕ ГАСНИ", "НОВАЯ ИГРА  [ENTER]", "ГРОМКОСТЬ", "ВЫХОД", "#DCE9E9FF 04:00", "#DCE9E9FF 0 / 650", "00:00    СИСТЕМЫ В НОРМЕ." })
                Assert.Contains(shown, screen);
        }

        [Theory]
        [InlineData("Return")]
        [InlineData("KeypadEnter")]
        public void EnterInTheMenuStartsANewGameOnTheIntro(string key)
        {
            // Either enter key leaves the menu for the first intro page.
            string screen = Shows($"press {key};show")[1];
            Assert.Contains("01 / 04", screen);
            Assert.DoesNotContain("НОВАЯ ИГРА", screen);
        }

        [Fact]
        public void IntroPagesFadeInAndOutAndEndAfterTwentySeconds()
        {
            // The shows come at about 0, 2.5, 4.75, 7.5, 17.5 and 20.5 s after Return. The first
            // page's text alpha goes 00, FF, then 33 as it fades out, the later pages follow, and
            // by 20.5 s the intro is over and the clock reads 03:59. The expected strings also
            // require the page text line to follow the page counter directly, at 455 360, 690 wide
            // and 220 high.
            string[] screens = Shows("press Return;show;wait 2.5;show;wait 2.25;show;wait 2.75;show;wait 10;show;wait 3;show");
            const string first = "#7E9299FF 01 / 04\ntext 455 360 690x220 #DCE9E9{0} Солнце стремительно угасает.";
            Assert.Contains(string.Format(first, "00"), screens[1]);
            Assert.Contains(string.Format(first, "FF"), screens[2]);
            Assert.Contains(string.Format(first, "33"), screens[3]);
            Assert.Contains("02 / 04\ntext 455 360 690x220 #DCE9E9FF «Икар» — последний корабль", screens[4]);
            Assert.Contains("04 / 04\ntext 455 360 690x220 #DCE9E9FF Поддерживай", screens[5]);
            Assert.DoesNotContain("ПОСЛЕДНИЙ РАССВЕТ", screens[6]);
            Assert.Contains("#DCE9E9FF 03:59", screens[6]);
        }

        [Fact]
        public void HoldingSpaceSkipsTheIntroAndEscapeGoesBackToTheMenu()
        {
            // After 1.1 s of Space the intro is still up with its bar at 92%. Escape goes back to
            // the menu, and Mission from there reaches the mission with the clock already at
            // 03:59.
            string[] screens = Shows("press Return;hold Space 1.1;show;press Escape;show;" + Mission + ";show");
            Assert.Contains("01 / 04", screens[1]);
            Assert.Contains("fill 600 681 400x3 92%", screens[1]);
            Assert.Contains("НОВАЯ ИГРА", screens[2]);
            Assert.DoesNotContain("01 / 04", screens[2]);
            Assert.DoesNotContain("ПОСЛЕДНИЙ РАССВЕТ", screens[3]);
            Assert.DoesNotContain("НОВАЯ ИГРА", screens[3]);
            Assert.Contains("#DCE9E9FF 03:59", screens[3]);
        }

        [Fact]
        public void MissionReadoutsFollowTheSimulation()
        {
            // Life support and cooling at 0: the whole generator charges, oxygen falls 5 a second
            // and temperature rises 7.5.
            string[] screens = Shows(Mission + ";press A;press A;press A;press A;press A;press S;press S;press S;press S;press S;wait 1.5;show;wait 4;show");
            // The first show is 1.5 s after the presses. The second comes 4 s later, past the 5.33
            // s at which the reactor reaches 85, so charging is halved from 10.0 to 5.0 ед/с and
            // the orange and red warnings appear.
            foreach (string shown in new[] { "#DCE9E9FF 03:58", "#DCE9E9FF УГАСАНИЕ", "ГЕНЕРАТОР  /  10.0 ЕД/С", "#DCE9E9FF 10.0 ед/с", "#DCE9E9FF Атмосфера в норме",
                "fill 366 490 248x14 52%", "fill 390 610 150x150 52%", "#DCE9E9FF Тепловой режим", "fill 686 490 248x14 57%", "ОСТАТОК МОЩНОСТИ" })
                Assert.Contains(shown, screens[1]);
            foreach (string shown in new[] { "#FFAA4CFF Низкий запас", "fill 390 610 150x150 32%", "#FF554DFF Заряд замедлен", "fill 686 490 248x14 87%",
                "#DCE9E9FF 5.0 ед/с", "ЭФФЕКТИВНОСТЬ СНИЖЕНА", "fill 1305 102 220x8 9%" })
                Assert.Contains(shown, screens[2]);
            // Survive's waits add up to 123 s of mission time, so 90 s later about 214 of the 240
            // s on the 04:00 clock have passed and 00:26 is left; over that span the sun's label
            // goes from СЛАБО to КРИТИЧНО.
            string[] late = Shows(Survive + ";show;wait 90;show");
            Assert.Contains("#DCE9E9FF СЛАБО", late[1]);
            Assert.Contains("#FF554DFF ОПАСНО", late[1]);
            Assert.Contains("#DCE9E9FF КРИТИЧНО", late[2]);
            Assert.Contains("#FF554DFF 00:26", late[2]);
            Assert.Contains("#FFAA4CFF Повышенная температура", late[2]);
        }

        [Fact]
        public void KeysMoveLifeSupportAndCoolingByHalfWithinTheirRangeWhilePlaying()
        {
            // Five Q presses from 2.5 stop at 4.50 rather than 5.0, so 4.5 is the top. With
            // cooling at 3.0 after one W, 10 - 4.5 - 3.0 leaves the 2.5 ед/с that charges. Seven S
            // presses stop at 0.00, the 8 s wait overheats the reactor, and the A pressed after
            // the loss leaves life support at 4.50.
            string[] screens = Shows(Mission + ";press Q;press Q;press Q;press Q;press Q;press W;wait 1;show;press S;press S;press S;press S;press S;press S;press S;wait 8;press A;show");
            Assert.Contains("slider 395 385 190x44 4.50", screens[1]);
            Assert.Contains("slider 715 385 190x44 3.00", screens[1]);
            Assert.Contains("#DCE9E9FF 2.5 ед/с", screens[1]);
            Assert.Contains("ТЕМНОТА", screens[2]);
            Assert.Contains("slider 395 385 190x44 4.50", screens[2]);
            Assert.Contains("slider 715 385 190x44 0.00", screens[2]);
        }

        [Fact]
        public void IncidentsAreWarnedThenLastEighteenSecondsAndAreLogged()
        {
            // The shows fall at about 40.4 s (leak due at 45), 45 (leak active, 17.8 s left after
            // the presses), 63 (over), 100 and 105 (the decompression's warning and start) and 179
            // and 180 (the flare's). The presses in between follow Survive's settings, so the ship
            // lives through all three. At 180 s the generator gives 10 - 4 × 180 / 240 = 7, and
            // the flare's 2.5 leaves the 4.5 ЕД/С shown.
            string[] screens = Shows(Mission + ";press A;wait 40.4;show;wait 4.6;press Q;press W;press W;press W;show;wait 18;show;press S;press S;press S;wait 37;show;"
                + "wait 5;press Q;press Q;show;wait 18;press A;press A;wait 56;show;wait 1;show");
            Assert.Contains("#FFAA4CFF ПРЕДУПРЕЖДЕНИЕ\ntext 1320 271 236x42 #FFAA4CFF 4.5 с", screens[1]);
            Assert.Contains("Скоро утечка.", screens[1]);
            Assert.Contains("#FF554DFF УТЕЧКА / ОХЛАЖДЕНИЯ\ntext 1320 271 236x42 #FF554DFF 17.8 с", screens[2]);
            Assert.Contains("#FFAA4CFF 00:45    УТЕЧКА ОХЛАЖДАЮЩЕЙ ЖИДКОСТИ  //  УСИЛЬТЕ ОХЛАЖДЕНИЕ / 00:00    СИСТЕМЫ В НОРМЕ.", screens[2]);
            Assert.Contains("#62E5A5FF НОРМА", screens[3]);
            Assert.Contains("#7E9299FF 01:03    АВАРИЙНЫЙ ЭФФЕКТ ПРЕКРАЩЁН. НАСТРОЙКИ ПИТАНИЯ СОХРАНЕНЫ. / 00:45", screens[3]);
            Assert.Contains("Скоро разгерметизация.", screens[4]);
            Assert.Contains("#FF554DFF РАЗГЕРМЕ- / ТИЗАЦИЯ", screens[5]);
            Assert.Contains("01:45    РАЗГЕРМЕТИЗАЦИЯ", screens[5]);
            Assert.Contains("Скоро вспышка.", screens[6]);
            Assert.Contains("#FF554DFF СОЛНЕЧНАЯ / ВСПЫШКА", screens[7]);
            Assert.Contains("ГЕНЕРАТОР  /  4.5 ЕД/С", screens[7]);
            // Three lines at most: the first message is gone.
            Assert.DoesNotContain("00:00    СИСТЕМЫ В НОРМЕ", screens[7]);
        }

        [Fact]
        public void SpaceLaunchesOnceChargedAndTheCountdownEndsInDawn()
        {
            string[] screens = Screens(Launched.Value);
            // Shows 1 to 4 of Launched: refused before 650, ready 3.4 s later, the countdown at
            // 5.0 once the launch starts, and the dawn 5.1 s after that, with the full 650 in the
            // summary.
            Assert.Contains("ЗАПУСК ЗАБЛОКИРОВАН", screens[1]);
            Assert.DoesNotContain("ПОСЛЕДНИЙ ИМПУЛЬС", screens[1]);
            Assert.Contains("#62E5A5FF УСТРОЙСТВО ГОТОВО", screens[2]);
            Assert.Contains("ПОСЛЕДНИЙ ИМПУЛЬС\ntext 530 322 540x105 #DCE9E9FF 5.0", screens[3]);
            Assert.Contains("#FFAA4CFF РАССВЕТ", screens[4]);
            Assert.Contains("Солнце вспыхнуло снова.", screens[4]);
            Assert.Contains("Заряд: 650 / 650", screens[4]);
        }

        [Theory]
        [InlineData("КИСЛОРОД ЗАКОНЧИЛСЯ", OutOfAir)]
        [InlineData("РЕАКТОР ПЕРЕГРЕЛСЯ", Overheat)]
        [InlineData("СОЛНЦЕ ПОГАСЛО", Survive + ";wait 120")]
        public void EachLossEndsInDarknessWithItsReason(string reason, string commands)
        {
            // Each script ends in a loss; Survive plus 120 s runs the 04:00 clock out without a
            // launch. The reason and the advice are joined by " / " because Show prints line
            // breaks that way.
            string screen = Shows(commands + ";show")[1];
            Assert.Contains("#FF554DFF ТЕМНОТА", screen);
            Assert.Contains(reason + ". / Измените распределение питания в следующей попытке.", screen);
            Assert.Contains("Минимальный кислород:", screen);
        }

        [Fact]
        public void RAfterAResultStartsANewGame()
        {
            // R during the mission is ignored, so the first show is still the mission, not the
            // intro. Substring(Mission.Length + 1) drops Mission and its ';', so OutOfAir's
            // presses and wait continue the same game. The R pressed after that loss starts a new
            // game with a fresh clock and log.
            string[] screens = Shows(Mission + ";press R;show;" + OutOfAir.Substring(Mission.Length + 1) + ";press R;show");
            Assert.DoesNotContain("01 / 04", screens[1]);
            Assert.Contains("01 / 04", screens[2]);
            Assert.Contains("#DCE9E9FF 04:00", screens[2]);
            Assert.DoesNotContain("ТЕМНОТА", screens[2]);
            Assert.Contains("#7E9299FF 00:00    СИСТЕМЫ В НОРМЕ. ИЗБЫТОК ЭНЕРГИИ НАПРАВЛЕН В ЗАРЯД.\n", screens[2]);
        }

        [Fact]
        public void EscapePausesTheMissionInTheMenuAndResumesIt()
        {
            // The clock stays at 03:57 through 5 s in the paused menu and moves to 03:56 once
            // Escape resumes, so mission time does not run while paused.
            string[] screens = Shows(Mission + ";wait 2;press Escape;show;wait 5;show;press Escape;wait 1;show");
            Assert.Contains("#DCE9E9FF 03:57", screens[1]);
            Assert.Contains("НОВАЯ ИГРА", screens[1]);
            Assert.Contains("#DCE9E9FF 03:57", screens[2]);
            Assert.Contains("#DCE9E9FF 03:56", screens[3]);
            Assert.DoesNotContain("НОВАЯ ИГРА", screens[3]);
        }

        [Fact]
        public void F11TogglesFullScreenInEveryState()
        {
            // F11 is pressed in the menu, on the intro, in the mission and after the overheating
            // loss, and each show finds the flag flipped from the one before.
            string[] screens = Shows("press F11;show;press Return;press F11;show;hold Space 1.3;press F11;show;" + Overheat.Substring(Mission.Length + 1) + ";press F11;show");
            Assert.Contains("fullscreen True", screens[1]);
            Assert.Contains("fullscreen False", screens[2]);
            Assert.Contains("fullscreen True", screens[3]);
            Assert.Contains("fullscreen False", screens[4]);
        }

        // A click on the label of НОВАЯ ИГРА reaches the button beneath it.
        [Fact]
        public void ClickingNewGameStartsANewGame() => Assert.Contains("01 / 04", Shows("click 800 380;show")[1]);

        [Fact]
        public void PowerSlidersSetLifeSupportAndCoolingWhilePlaying()
        {
            // The life slider spans x 395 to 585 and the cooling slider starts at x 715; both run
            // from y 385 to 429. The clicks at y 405 therefore hit the right end of life support
            // (4.50) and the left end of cooling (0.00), and the charge rate becomes 10 - 4.5 =
            // 5.5. After the overheating loss, a click at life support's left end changes nothing.
            string[] screens = Shows(Mission + ";click 585 405;click 715 405;wait 1;show;wait 8;click 395 405;show");
            Assert.Contains("slider 395 385 190x44 4.50", screens[1]);
            Assert.Contains("slider 715 385 190x44 0.00", screens[1]);
            Assert.Contains("#DCE9E9FF 5.5 ед/с", screens[1]);
            Assert.Contains("ТЕМНОТА", screens[2]);
            Assert.Contains("slider 395 385 190x44 4.50", screens[2]);
        }

        [Fact]
        public void LaunchButtonTakesAClickOnlyOnceTheDeviceIsReady()
        {
            // After the win, ЕЩЁ ОДНА ПОПЫТКА takes its click through the fading flash.
            string[] screens = Shows(Survive + ";wait 101.5;click 1130 458;show;wait 3.4;show;click 1130 458;wait 8.1;click 800 620;show");
            Assert.DoesNotContain("ПОСЛЕДНИЙ ИМПУЛЬС", screens[1]);
            Assert.Contains("УСТРОЙСТВО ГОТОВО", screens[2]);
            Assert.Contains("Ignition", screens[2]);
            Assert.Contains("НОВАЯ ИГРА", screens[3]);
        }

        [Fact]
        public void OneMoreTryReloadsTheSceneIntoAFreshMenu()
        {
            // Exactly one СВЕТИМОСТЬ СОЛНЦА label after the reload shows that the scene was
            // replaced, not loaded on top of the old one.
            string[] screens = Shows(Overheat + ";click 800 620;show");
            Assert.Contains("НОВАЯ ИГРА", screens[1]);
            Assert.Contains("#DCE9E9FF 04:00", screens[1]);
            Assert.DoesNotContain("ТЕМНОТА", screens[1]);
            Assert.Single(Regex.Matches(screens[1], "СВЕТИМОСТЬ СОЛНЦА"));
        }

        [Fact]
        public void ExitQuitsTheGame()
        {
            // Run stops reading once the game quits, so the show after the click on ВЫХОД never
            // runs and no fullscreen line is printed.
            string output = Play("click 800 630;show");
            Assert.EndsWith("Application.Quit\n", output);
            Assert.DoesNotContain("fullscreen", output);
        }

        [Fact]
        public void VolumeSliderSetsTheListenerVolumeThatScalesEverySound()
        {
            // The click at 800 522 sets the listener volume to 0.50. Show prints a looping
            // source's volume times the listener volume, so the hum's 0.160 shows as 0.080.
            string output = Play("click 800 522;show;press Return");
            Assert.Contains("volume 0.50", output);
            Assert.Contains("playing Ship hum at 0.080", output);
            Assert.Contains("Relay 0.120 s at 0.175", output);
        }

        [Fact]
        public void MenuAndIntroTakeTheClicksMeantForWhatLiesBeneath()
        {
            // Clicks at the right end of the life slider while the menu or the intro is up leave
            // it at its starting 2.50.
            string[] screens = Shows("click 585 405;show;press Return;click 585 405;show");
            Assert.Contains("slider 395 385 190x44 2.50", screens[1]);
            Assert.Contains("slider 395 385 190x44 2.50", screens[2]);
        }

        [Fact]
        public void HumLoopsEasesDownForTheLaunchFadesAfterAResultAndIgnitionStopsIt()
        {
            string[] screens = Screens(Launched.Value);
            // Show lists only looping sources that are playing. The hum eases to 0.025 in the
            // countdown, stops just before Ignition starts at 0.800, is absent after the dawn,
            // returns in the next game, and sits at 0.000 after the overheating loss.
            Assert.StartsWith("sound 0.00 Ship hum 3.000 s at 0.160 loop\n", screens[0]);
            Assert.Contains("playing Ship hum at 0.025", screens[3]);
            Assert.Matches(@"stop \S+ Ship hum\nsound \S+ Ignition 4\.000 s at 0\.800", screens[3]);
            Assert.DoesNotContain("playing", screens[4]);
            // The game that R starts after the win hums again.
            Assert.Contains("playing Ship hum", screens[5]);
            Assert.Contains("playing Ship hum at 0.000", Shows(Overheat + ";show")[1]);
        }

        [Fact]
        public void RelayClicksOnKeysAcceptedLaunchNewGameIntroEndAndResume()
        {
            string output = Play(Mission + ";press Q;press A;press W;press S;press Escape;press Escape;wait 1");
            Assert.Equal(7, Heard(output, "Relay").Length);
            string[] launch = Screens(Launched.Value);
            // The refused Space press before the first show clicks nothing; the accepted one does.
            Assert.Empty(Heard(launch[1], "Relay"));
            Assert.Single(Heard(launch[2], "Relay"));
        }

        [Fact]
        public void AlarmRepeatsWhileInDangerButNotDuringTheLaunch()
        {
            // Oxygen falls under 25 at 7 s of mission time and runs out at 12 s.
            var alarms = Heard(Play(OutOfAir), "Alarm");
            Assert.Equal(3, alarms.Length);
            // Oxygen crosses 25 (60 - 5 × 7) at 7 s of mission time; the 1.23 s start and the
            // frames of the five presses put that at 8.3 to 8.4 s of run time. The first and third
            // alarms are 3.6 to 3.7 s apart.
            Assert.InRange(alarms[0].time, 8.3f, 8.4f);
            Assert.InRange(alarms[2].time - alarms[0].time, 3.6f, 3.7f);
            Assert.Empty(Heard(Screens(Launched.Value)[2] + Screens(Launched.Value)[3], "Alarm"));
        }

        [Fact]
        public void GeigerClicksFrom85DegreesCloserAndLouderTowards100()
        {
            var clicks = Heard(Play(Overheat), "Reactor radiation");
            // The reactor passes 85 degrees at 5.33 s of mission time.
            Assert.InRange(clicks[0].time, 6.65f, 6.75f);
            Assert.True(clicks[^1].volume > clicks[0].volume);
            Assert.True(clicks[^1].time - clicks[^2].time < clicks[1].time - clicks[0].time);
        }

        [Fact]
        public void BreathingEveryFiveSecondsAtLowOxygenButNotDuringTheLaunch()
        {
            // Oxygen reaches 30 at 6 s of mission time.
            var breaths = Heard(Play(OutOfAir), "Suffocation");
            // Oxygen is 30 at 6 s (60 - 5 × 6) and runs out at 12 s, so two breaths fit, 5 s
            // apart, the first at volume 0.82.
            Assert.Equal(2, breaths.Length);
            Assert.InRange(breaths[1].time - breaths[0].time, 4.99f, 5.01f);
            Assert.Equal(0.82f, breaths[0].volume);
            Assert.Empty(Heard(Screens(Launched.Value)[2] + Screens(Launched.Value)[3], "Suffocation"));
        }

        [Fact]
        public void RecordingsInResourcesReplaceTheGeneratedClips()
        {
            // The temporary folder becomes the current directory so the game finds Resources/Audio
            // there. The current directory belongs to the whole process, so the finally block
            // restores the old one before deleting the folder.
            string folder = Directory.CreateTempSubdirectory().FullName, before = Environment.CurrentDirectory;
            Directory.CreateDirectory(Path.Combine(folder, "Resources", "Audio"));
            // The Geiger recording's loudest frame is at 40 ms of 50: the click starts 6 ms before it
            // and is cut short at the end, 16 ms long.
            using (var geiger = new WaveFileWriter(Path.Combine(folder, "Resources", "Audio", "geiger_counter.wav"), new WaveFormat(8000, 16, 1)))
                for (int i = 0; i < 400; i++) geiger.WriteSample(i == 320 ? .9f : .1f);
            // Stereo at 8000 Hz: 8000 × 6 × 2 samples make 8000 × 6 frames of two channels, 6 s
            // long, which the game reports as a 4.800 s clip.
            using (var breath = new WaveFileWriter(Path.Combine(folder, "Resources", "Audio", "breathing_man.wav"), new WaveFormat(8000, 16, 2)))
                for (int i = 0; i < 8000 * 6 * 2; i++) breath.WriteSample(.2f);
            try
            {
                Environment.CurrentDirectory = folder;
                string output = Play(Mission + ";press A;press A;press A;press A;press A;press S;press S;press S;press S;press S;wait 8");
                Assert.Contains("Recorded Geiger click 0.016 s", output);
                Assert.Contains("Human breathing 4.800 s", output);
            }
            finally
            {
                Environment.CurrentDirectory = before;
                Directory.Delete(folder, true);
            }
        }
    }
}
