/*
 * Tests GameSimulation by calling Step directly, without the player. The tests cover how power is
 * shared, the oxygen and temperature rates, charging halved from 85 degrees, the incident
 * schedule, the launch window and the ways a mission ends. RunTo advances in 0.1 s steps and stops
 * early once the mission is won or lost. Charged replays the settings of the player's Survive
 * script on a new simulation up to a chosen time, so the launch tests start from a full charge.
 */
using Xunit;

namespace NeGasni.Tests
{
    /// <summary>
    /// The mission rules that the player's jobs rest on, stepped directly.
    /// </summary>
    public class SimulationTests
    {
        /// <summary>
        /// Adding 0.1 steps is not exact in float, so the loop stops once Elapsed is within 0.05 of
        /// the target and never takes one step too many: RunTo(sim, 45f) ends as soon as Elapsed
        /// reaches 44.95, at about 45.
        /// </summary>
        private static void RunTo(GameSimulation sim, float time)
        {
            while (sim.Elapsed < time - .05f && sim.State != MissionState.Won && sim.State != MissionState.Lost) sim.Step(.1f);
        }

        /// <summary>
        /// Survives every incident and reaches 650 charge at about 227 s, as the player's tests do.
        /// </summary>
        private static GameSimulation Charged(float until)
        {
            // Life support is at 2 from the start. Through the leak, from 45 to 63 s, life support
            // is at 2.5 and cooling at 4. Cooling then goes back to 2.5, life support is at 3.5
            // through the decompression from 105 to 123 s, and then back at 2.5.
            var sim = new GameSimulation();
            sim.SetLife(2f);
            RunTo(sim, 45f);
            sim.SetLife(2.5f);
            sim.SetCooling(4f);
            RunTo(sim, 63f);
            sim.SetCooling(2.5f);
            RunTo(sim, 105f);
            sim.SetLife(3.5f);
            RunTo(sim, 123f);
            sim.SetLife(2.5f);
            RunTo(sim, until);
            return sim;
        }

        [Fact]
        public void PowerGoesToLifeSupportThenCoolingAndTheRestCharges()
        {
            var sim = new GameSimulation();
            sim.SetCooling(4.5f);
            sim.Step(1f);
            Assert.Equal(4.5f, sim.CoolingActual);
            // Life support's starting 2.5 plus the 4.5 of cooling is the 7 taken before anything
            // charges.
            Assert.Equal(sim.AvailablePower - 7f, sim.ChargeRate, 4);
            RunTo(sim, 181f);
            // The solar flare takes 2.5 from the generator's 10 - 4 * 181 / 240: life support still
            // gets its 2.5, cooling what is left, and nothing charges.
            Assert.Equal(IncidentKind.SolarFlare, sim.ActiveIncident);
            Assert.Equal(10f - 4f * sim.Elapsed / 240f - 2.5f, sim.AvailablePower, 3);
            Assert.Equal(2.5f, sim.LifeActual);
            Assert.Equal(sim.AvailablePower - 2.5f, sim.CoolingActual, 4);
            Assert.Equal(0f, sim.ChargeRate);
        }

        [Fact]
        public void OxygenAndTemperatureFollowTheSettingsTheLeakAndTheDecompression()
        {
            var sim = new GameSimulation();
            sim.SetLife(2f);
            sim.SetCooling(2f);
            sim.Step(1f);
            // Half a unit under 2.5 costs 1 oxygen and 1.5 degrees a second.
            Assert.Equal(59f, sim.Oxygen, 3);
            Assert.Equal(46.5f, sim.Temperature, 3);
            sim.SetLife(2.5f);
            sim.SetCooling(2.5f);
            // At 46 s the leak, which runs from 45 to 63 s, is active, so the next step includes
            // its added heat.
            RunTo(sim, 46f);
            sim.SetLife(3f);
            sim.SetCooling(4f);
            float temperature = sim.Temperature;
            sim.Step(1f);
            // Cooling at 4 takes 4.5 a second; the leak adds 4.
            Assert.Equal(temperature - .5f, sim.Temperature, 3);
            // At 106 s the decompression, which runs from 105 to 123 s, is active.
            RunTo(sim, 106f);
            float oxygen = sim.Oxygen;
            sim.Step(1f);
            // Life support at 3 adds 1 a second; the decompression takes 2.
            Assert.Equal(oxygen - 1f, sim.Oxygen, 3);
        }

        [Fact]
        public void ChargingHalvesFrom85Degrees()
        {
            var sim = new GameSimulation();
            sim.SetCooling(0f);
            // 45 + 7.5 × 5 = 82.5 is still below 85, so the charge rate is not cut; half a second
            // more reaches 86.25, and the rate is halved.
            sim.Step(5f);
            Assert.Equal(82.5f, sim.Temperature, 3);
            Assert.Equal(sim.AvailablePower - 2.5f, sim.ChargeRate, 4);
            sim.Step(.5f);
            Assert.Equal((sim.AvailablePower - 2.5f) / 2f, sim.ChargeRate, 4);
        }

        [Fact]
        public void IncidentsComeAt45105And180WarnedFiveSecondsAheadForEighteenSeconds()
        {
            var sim = new GameSimulation();
            // Life support at 3.5 and cooling at 4 keep the ship going through all three
            // incidents. For each one, there is no warning 5.5 s before it and a warning with
            // about 4.5 s left 4.5 s before it. It is active 17.5 s after it starts and over 18.5
            // s after, and the survived count rises by one.
            sim.SetLife(3.5f);
            sim.SetCooling(4f);
            var schedule = new[] { (45f, IncidentKind.CoolantLeak), (105f, IncidentKind.Decompression), (180f, IncidentKind.SolarFlare) };
            for (int i = 0; i < schedule.Length; i++)
            {
                (float at, IncidentKind kind) = schedule[i];
                RunTo(sim, at - 5.5f);
                Assert.Equal(IncidentKind.None, sim.UpcomingIncident);
                RunTo(sim, at - 4.5f);
                Assert.Equal(kind, sim.UpcomingIncident);
                Assert.InRange(sim.WarningRemaining, 4.4f, 4.6f);
                RunTo(sim, at + 17.5f);
                Assert.Equal(kind, sim.ActiveIncident);
                Assert.Equal(IncidentKind.None, sim.UpcomingIncident);
                RunTo(sim, at + 18.5f);
                Assert.Equal(IncidentKind.None, sim.ActiveIncident);
                Assert.Equal(i + 1, sim.IncidentsSurvived);
            }
        }

        [Fact]
        public void LaunchIsAcceptedOnlyWhilePlayingWith650ChargeUpTo232Seconds()
        {
            // At 220 s the charge is short of 650 and the launch is refused. By 230 s the charge
            // is capped at 650 even though ChargeRate is still positive. The launch is accepted
            // once, and a second call fails once the state is Launching. At 232.2 s the charge is
            // full but CanLaunch is false.
            var sim = Charged(220f);
            Assert.False(sim.StartLaunch());
            RunTo(sim, 230f);
            // The surplus beyond 650 is discarded.
            Assert.Equal(650f, sim.Charge);
            Assert.True(sim.ChargeRate > 0f);
            Assert.True(sim.StartLaunch());
            Assert.Equal(MissionState.Launching, sim.State);
            Assert.False(sim.StartLaunch());
            var late = Charged(232.2f);
            Assert.Equal(650f, late.Charge);
            Assert.False(late.CanLaunch);
            Assert.False(late.StartLaunch());
        }

        [Fact]
        public void EachLossHasItsReasonAndALaunchInTimeWins()
        {
            var air = new GameSimulation();
            air.SetLife(0f);
            RunTo(air, 20f);
            Assert.Equal(MissionState.Lost, air.State);
            Assert.Equal("КИСЛОРОД ЗАКОНЧИЛСЯ", air.FailureReason);
            var heat = new GameSimulation();
            heat.SetCooling(0f);
            RunTo(heat, 20f);
            Assert.Equal("РЕАКТОР ПЕРЕГРЕЛСЯ", heat.FailureReason);
            // Charged(241f) runs past the 240 s end without a launch, and RunTo stops at the loss.
            Assert.Equal("СОЛНЦЕ ПОГАСЛО", Charged(241f).FailureReason);
            // A long frame carries a launch begun at 231 s past the end.
            var late = Charged(231f);
            late.StartLaunch();
            late.Step(10f);
            Assert.Equal("ЗАПУСК НЕ ЗАВЕРШЁН ВОВРЕМЯ", late.FailureReason);
            // A launch begun at 231 s and stepped to 240 s ends in a win with the dawn message.
            var won = Charged(231f);
            won.StartLaunch();
            RunTo(won, 240f);
            Assert.Equal(MissionState.Won, won.State);
            Assert.Equal("СОЛНЦЕ ВСПЫХНУЛО. ЧЕЛОВЕЧЕСТВО ПОЛУЧИЛО ЕЩЁ ОДИН РАССВЕТ.", won.LastMessage);
        }
    }
}
