/*
 * Models one mission as a state machine that the caller advances with Step(dt), while the player
 * moves two power settings and can start a launch. Each Step advances time, fires at most one
 * scheduled incident, and splits a falling generator output: life support first, then cooling,
 * with the rest feeding the charge. Oxygen and temperature drift from what the two systems
 * actually get. The game is won only if a launch started at full charge runs its LaunchDuration
 * before Duration ends. Won and Lost are final, and Step ignores them.
 */
using System;

namespace NeGasni
{
    public enum MissionState { Playing, Launching, Won, Lost }
    public enum IncidentKind { None, CoolantLeak, Decompression, SolarFlare }

    public sealed class GameSimulation
    {
        public const float Duration = 240f;
        public const float TargetCharge = 650f;
        public const float LaunchDuration = 8f;
        public const float IncidentDuration = 18f;
        /// <summary>
        /// Parallel to incidents: index nextIncident picks both the time and the kind, so the two
        /// arrays must stay the same length and the times must rise.
        /// </summary>
        private static readonly float[] incidentTimes = { 45f, 105f, 180f };
        private static readonly IncidentKind[] incidents = { IncidentKind.CoolantLeak, IncidentKind.Decompression, IncidentKind.SolarFlare };
        private int nextIncident;
        public MissionState State { get; private set; }
        public float Elapsed { get; private set; }
        public float Charge { get; private set; }
        public float Oxygen { get; private set; } = 60f;
        public float Temperature { get; private set; } = 45f;
        public float MinimumOxygen { get; private set; } = 60f;
        public float MaximumTemperature { get; private set; } = 45f;
        public float LifeSetting { get; private set; } = 2.5f;
        public float CoolingSetting { get; private set; } = 2.5f;
        public float AvailablePower { get; private set; } = 10f;
        public float LifeActual { get; private set; } = 2.5f;
        public float CoolingActual { get; private set; } = 2.5f;
        public float ChargeRate { get; private set; } = 5f;
        /// <summary>
        /// Falls linearly from 1 at the start to 0 at Duration, e.g. 0.5 at 120 s.
        /// </summary>
        public float Sunlight => Clamp01(1f - Elapsed / Duration);
        public float LaunchRemaining { get; private set; } = LaunchDuration;
        public IncidentKind ActiveIncident { get; private set; }
        public float IncidentRemaining { get; private set; }
        public int IncidentsSurvived { get; private set; }
        /// <summary>
        /// A launch started by Duration minus LaunchDuration (232 s) can finish before the sun
        /// goes out.
        /// </summary>
        public bool CanLaunch => Charge >= TargetCharge && Elapsed <= Duration - LaunchDuration && (State == MissionState.Playing || State == MissionState.Launching);
        public string FailureReason { get; private set; } = "";
        public string LastMessage { get; private set; } = "СИСТЕМЫ В НОРМЕ. ИЗБЫТОК ЭНЕРГИИ НАПРАВЛЕН В ЗАРЯД.";
        /// <summary>
        /// Gives the next incident only in the 5 s before it starts, while playing with none
        /// active. For example, at 41 s it returns CoolantLeak, and WarningRemaining is 4.
        /// </summary>
        public IncidentKind UpcomingIncident =>
            State != MissionState.Playing || ActiveIncident != IncidentKind.None || nextIncident >= incidents.Length
                ? IncidentKind.None
                : incidentTimes[nextIncident] - Elapsed > 0f && incidentTimes[nextIncident] - Elapsed <= 5f
                    ? incidents[nextIncident]
                    : IncidentKind.None;
        public float WarningRemaining => UpcomingIncident == IncidentKind.None ? 0f : Math.Max(0f, incidentTimes[nextIncident] - Elapsed);

        /// <summary>
        /// Settings are clamped to 0..4.5 and are locked once the game leaves Playing, so they stay
        /// fixed during a launch.
        /// </summary>
        public void SetLife(float value)
        {
            if (State != MissionState.Playing) return;
            LifeSetting = Clamp(value, 0f, 4.5f);
        }
        public void SetCooling(float value)
        {
            if (State != MissionState.Playing) return;
            CoolingSetting = Clamp(value, 0f, 4.5f);
        }
        public void AdjustLife(float delta) => SetLife(LifeSetting + delta);
        public void AdjustCooling(float delta) => SetCooling(CoolingSetting + delta);
        /// <summary>
        /// Same test as CanLaunch, but it only starts from Playing, so a second call while
        /// launching returns false and does not reset the countdown.
        /// </summary>
        public bool StartLaunch()
        {
            if (State != MissionState.Playing || Charge < TargetCharge || Elapsed > Duration - LaunchDuration) return false;
            State = MissionState.Launching;
            LaunchRemaining = LaunchDuration;
            LastMessage = "ПОСЛЕДНИЙ ИМПУЛЬС. НЕ ГАСНИ.";
            return true;
        }

        public void Step(float dt)
        {
            if (dt <= 0f || State == MissionState.Won || State == MissionState.Lost) return;
            Elapsed += dt;

            // One incident per Step at most; with a large dt, a later overdue incident fires on
            // the next Step. Incidents never fire once a launch has begun.
            if (State == MissionState.Playing && nextIncident < incidentTimes.Length && Elapsed >= incidentTimes[nextIncident])
                Activate(incidents[nextIncident++]);

            // Output falls from 10 to 6 over Duration, e.g. 8 at 120 s; a solar flare takes 2.5
            // more, to 5.5.
            AvailablePower = Clamp(10f - 4f * Elapsed / Duration, 6f, 10f);
            if (ActiveIncident == IncidentKind.SolarFlare) AvailablePower = Math.Max(0f, AvailablePower - 2.5f);

            // Life support is served first. With 5.5 available and life set to 4.5, cooling gets
            // only 1 and nothing is left to charge.
            LifeActual = Math.Min(LifeSetting, AvailablePower);
            float afterLife = Math.Max(0f, AvailablePower - LifeActual);
            CoolingActual = Math.Min(CoolingSetting, afterLife);
            float surplus = Math.Max(0f, afterLife - CoolingActual);

            // Both systems are neutral at 2.5. Decompression's -2/s is cancelled at a life setting
            // of 3.5, and a coolant leak's +4/s needs about 3.83 of cooling.
            Oxygen += ((LifeActual - 2.5f) * 2f - (ActiveIncident == IncidentKind.Decompression ? 2f : 0f)) * dt;
            Temperature += ((2.5f - CoolingActual) * 3f + (ActiveIncident == IncidentKind.CoolantLeak ? 4f : 0f)) * dt;
            Oxygen = Clamp(Oxygen, 0f, 100f);
            Temperature = Clamp(Temperature, 0f, 100f);
            // The extremes start from the initial values and are updated after clamping.
            MinimumOxygen = Math.Min(MinimumOxygen, Oxygen);
            MaximumTemperature = Math.Max(MaximumTemperature, Temperature);

            // Above 85 degrees the surplus counts half. Holding a surplus of 5 at normal
            // temperature, 650 takes 130 s.
            ChargeRate = surplus * (Temperature >= 85f ? 0.5f : 1f);
            Charge = Math.Min(TargetCharge, Charge + ChargeRate * dt);

            if (ActiveIncident != IncidentKind.None)
            {
                IncidentRemaining -= dt;
                // An incident counts as survived when its timer runs out, even during a launch;
                // the power settings are not reset.
                if (IncidentRemaining <= 0f) { IncidentRemaining = 0f; ActiveIncident = IncidentKind.None; IncidentsSurvived++; LastMessage = "АВАРИЙНЫЙ ЭФФЕКТ ПРЕКРАЩЁН. НАСТРОЙКИ ПИТАНИЯ СОХРАНЕНЫ."; }
            }

            // Loss checks come after the charge and incident updates. Oxygen is checked first, so
            // if both fail at once the oxygen reason is reported.
            if (Oxygen <= 0f) { Lose("КИСЛОРОД ЗАКОНЧИЛСЯ"); return; }
            if (Temperature >= 100f) { Lose("РЕАКТОР ПЕРЕГРЕЛСЯ"); return; }
            if (State == MissionState.Launching)
            {
                LaunchRemaining -= dt;
                // The tiny tolerance lets a launch that finishes exactly at Duration still win
                // despite float accumulation; otherwise reaching Duration mid-launch is a loss.
                if (LaunchRemaining <= 0f && Elapsed <= Duration + .0001f) { State = MissionState.Won; LaunchRemaining = 0f; LastMessage = "СОЛНЦЕ ВСПЫХНУЛО. ЧЕЛОВЕЧЕСТВО ПОЛУЧИЛО ЕЩЁ ОДИН РАССВЕТ."; }
                else if (Elapsed >= Duration) Lose("ЗАПУСК НЕ ЗАВЕРШЁН ВОВРЕМЯ");
            }
            else if (Elapsed >= Duration) Lose("СОЛНЦЕ ПОГАСЛО");
        }

        private void Activate(IncidentKind kind)
        {
            ActiveIncident = kind;
            IncidentRemaining = IncidentDuration;
            LastMessage = kind == IncidentKind.Decompression ? "РАЗГЕРМЕТИЗАЦИЯ  //  УСИЛЬТЕ ЖИЗНЕОБЕСПЕЧЕНИЕ" :
                          kind == IncidentKind.CoolantLeak ? "УТЕЧКА ОХЛАЖДАЮЩЕЙ ЖИДКОСТИ  //  УСИЛЬТЕ ОХЛАЖДЕНИЕ" :
                          "СОЛНЕЧНАЯ ВСПЫШКА  //  МОЩНОСТЬ ГЕНЕРАТОРА СНИЖЕНА";
        }
        private void Lose(string reason) { State = MissionState.Lost; FailureReason = reason; LastMessage = reason; }
        private static float Clamp(float v, float min, float max) => Math.Max(min, Math.Min(max, v));
        private static float Clamp01(float v) => Clamp(v, 0f, 1f);
    }
}
