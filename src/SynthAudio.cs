/*
 * Unity component that makes all game sound through two sources: a looping hum and a shared source
 * for one-shot effects. Awake builds every clip, synthesizing most of them and preferring two
 * recordings from Resources when they load. Awake must run before Relay, Ignition or Tick, because
 * those use the sources and clips it creates. Each frame the caller passes game flags to Tick,
 * which fades the hum and uses three countdown timers to repeat the alarm, Geiger clicks and
 * breathing at their own rates.
 */
using UnityEngine;

namespace NeGasni
{
    public sealed class SynthAudio : MonoBehaviour
    {
        private AudioSource hum, effects;
        private AudioClip relay, alarm, ignition, geiger, breathing;
        private float alarmTimer;
        private float geigerTimer;
        private float breathTimer;

        private void Awake()
        {
            // Adds a listener when the scene has none, so that audio is heard at all.
            if (FindFirstObjectByType<AudioListener>() == null) gameObject.AddComponent<AudioListener>();
            AudioListener.volume = 1f;
            hum = gameObject.AddComponent<AudioSource>();
            effects = gameObject.AddComponent<AudioSource>();
            hum.clip = MakeClip("Ship hum", 3f, 0); hum.loop = true; hum.volume = .16f; hum.Play();
            relay = MakeClip("Relay", .12f, 1);
            alarm = MakeClip("Alarm", .5f, 2);
            ignition = MakeClip("Ignition", 4f, 3);
            var geigerRecording = Resources.Load<AudioClip>("Audio/geiger_counter");
            var breathRecording = Resources.Load<AudioClip>("Audio/breathing_man");
            // Without the recordings, the synthesized kinds 4 and 5 stand in for the click and the
            // breath.
            geiger = geigerRecording != null ? ExtractGeigerClick(geigerRecording) : MakeClip("Reactor radiation", .07f, 4);
            // Keeps the first 4.8 s of the recording, with 40 ms fades at both ends.
            breathing = breathRecording != null ? TrimClip("Human breathing", breathRecording, 0f, 4.8f, .04f) : MakeClip("Suffocation", 2.4f, 5);
        }

        /// <summary>
        /// AudioListener.volume is global, so this scales every source in the scene, not just these
        /// two.
        /// </summary>
        public void SetVolume(float value) => AudioListener.volume = Mathf.Clamp01(value);
        public void Relay() => effects.PlayOneShot(relay, .35f);
        public void Ignition() { hum.Stop(); effects.PlayOneShot(ignition, .8f); }

        public void Tick(float dt, bool danger, bool launching, bool ended, float reactorTemperature, bool lowOxygen)
        {
            // Once the game has ended the hum fades at one volume unit per second, and no cues
            // play because the timers are skipped.
            if (ended) { hum.volume = Mathf.MoveTowards(hum.volume, 0f, dt); return; }
            // Ignition stops the hum on a win, so the next game starts it again.
            if (!hum.isPlaying) hum.Play();
            // A Lerp factor of dt*2 eases the volume toward its target each frame, and a launch
            // ducks the hum to near silence.
            hum.volume = Mathf.Lerp(hum.volume, launching ? .025f : .16f, dt * 2f);
            alarmTimer -= dt;
            geigerTimer -= dt;
            breathTimer -= dt;
            // Timers keep counting below zero while idle, so the first alarm plays at once and
            // then repeats every 1.8 s.
            if (danger && !launching && alarmTimer <= 0f) { effects.PlayOneShot(alarm, .2f); alarmTimer = 1.8f; }
            if (reactorTemperature >= 85f && !launching && geigerTimer <= 0f)
            {
                // Maps 85..100 degrees smoothly onto 0..1. At 92.5 it gives 0.5: volume 0.54 and a
                // gap of about 0.23 s, varied by ±22% so the clicks sound random.
                float danger01 = Mathf.SmoothStep(0f, 1f, Mathf.InverseLerp(85f, 100f, reactorTemperature));
                effects.PlayOneShot(geiger, Mathf.Lerp(.42f, .66f, danger01));
                geigerTimer = Mathf.Lerp(.38f, .075f, danger01) * Random.Range(.78f, 1.22f);
            }
            else if (reactorTemperature < 85f) geigerTimer = 0f;
            if (lowOxygen && !launching && breathTimer <= 0f)
            {
                effects.PlayOneShot(breathing, .82f);
                breathTimer = 5f;
            }
        }

        /// <summary>
        /// Finds the frame whose absolute samples, summed over all channels, are largest, and cuts
        /// a 75 ms clip around it. For a 44100 Hz clip peaking at frame 44100, the cut starts at
        /// 0.994 s.
        /// </summary>
        private static AudioClip ExtractGeigerClick(AudioClip recording)
        {
            var samples = new float[recording.samples * recording.channels];
            recording.GetData(samples, 0);
            int peak = 0;
            float best = 0f;
            for (int i = 0; i < recording.samples; i++)
            {
                float magnitude = 0f;
                for (int c = 0; c < recording.channels; c++) magnitude += Mathf.Abs(samples[i * recording.channels + c]);
                if (magnitude > best) { best = magnitude; peak = i; }
            }

            // Start a few milliseconds before the loudest sample so the attack is kept.
            float start = Mathf.Max(0f, (peak - recording.frequency * .006f) / recording.frequency);
            return TrimClip("Recorded Geiger click", recording, start, .075f, .0015f);
        }

        /// <summary>
        /// Samples are interleaved, so frame f of channel c sits at f*channels+c. The length is cut
        /// short at the end of the source, and linear fades are applied to both ends.
        /// </summary>
        private static AudioClip TrimClip(string name, AudioClip source, float start, float duration, float fade)
        {
            int channels = source.channels;
            int rate = source.frequency;
            // The start is clamped to the last frame, so a start past the end still yields a
            // one-frame clip instead of a negative length.
            int first = Mathf.Clamp(Mathf.RoundToInt(start * rate), 0, source.samples - 1);
            int frames = Mathf.Min(Mathf.RoundToInt(duration * rate), source.samples - first);
            var sourceSamples = new float[source.samples * channels];
            var data = new float[frames * channels];
            source.GetData(sourceSamples, 0);
            System.Array.Copy(sourceSamples, first * channels, data, 0, data.Length);
            // Capping the fade at half the frames keeps the fade-in and fade-out from overlapping.
            int fadeFrames = Mathf.Min(Mathf.RoundToInt(fade * rate), frames / 2);
            for (int i = 0; i < fadeFrames; i++)
            {
                float amount = i / (float)fadeFrames;
                for (int c = 0; c < channels; c++)
                {
                    data[i * channels + c] *= amount;
                    data[(frames - 1 - i) * channels + c] *= amount;
                }
            }
            var clip = AudioClip.Create(name, frames, channels, rate, false);
            clip.SetData(data, 0);
            return clip;
        }

        /// <summary>
        /// Builds a mono 22050 Hz clip whose generator is chosen by kind. The Random seed depends
        /// only on kind, so each kind gives the same samples on every run.
        /// </summary>
        private static AudioClip MakeClip(string name, float length, int kind)
        {
            int rate = 22050;
            int frames = Mathf.RoundToInt(length * rate);
            var data = new float[frames];
            var random = new System.Random(kind * 97 + 11);
            float noise = 0f, noiseLow = 0f, noiseHigh = 0f;
            float catchPhase = 0f;
            float machinePhase = 0f;
            for (int i = 0; i < frames; i++)
            {
                float t = i / (float)rate;
                float envelope = 1f, sample = 0f;
                // Kind 0 is the hum: each of its three frequencies completes a whole number of
                // cycles in 3 s (144, 219 and 288), so the loop joins without a click. Kind 1
                // decays linearly, kind 2 switches pitch halfway, kind 3 sweeps upward, and kind 4
                // is a noise burst that decays exponentially.
                if (kind == 0) sample = Mathf.Sin(t * 2f * Mathf.PI * 48f) * .35f + Mathf.Sin(t * 2f * Mathf.PI * 73f) * .12f + Mathf.Sin(t * 2f * Mathf.PI * 96f) * .08f;
                else if (kind == 1) { envelope = Mathf.Clamp01(1f - t / length); sample = (Mathf.Sin(t * 2f * Mathf.PI * 950f) + Mathf.Sin(t * 2f * Mathf.PI * 1400f) * .4f) * envelope; }
                else if (kind == 2) { envelope = Mathf.Sin(t / length * Mathf.PI); sample = Mathf.Sin(t * 2f * Mathf.PI * (t < length * .5f ? 660f : 880f)) * envelope; }
                else if (kind == 3) { envelope = Mathf.Clamp01(t * 3f) * Mathf.Clamp01((length - t) * .7f); float noisy = Mathf.PerlinNoise(t * 37f, .3f) * 2f - 1f; sample = (Mathf.Sin(t * 2f * Mathf.PI * (42f + t * 24f)) * .65f + noisy * .2f) * envelope; }
                else if (kind == 4) { float impulse = (float)random.NextDouble() * 2f - 1f; envelope = Mathf.Exp(-t * 150f) * Mathf.Clamp01(t * 4000f); sample = (impulse * .82f + Mathf.Sin(t * 2f * Mathf.PI * 1700f) * .18f) * envelope; }
                else
                {
                    float source = (float)random.NextDouble() * 2f - 1f;
                    // A chain of one-pole smoothers: noiseLow is a slower copy of noise, and
                    // noiseHigh follows what is left after subtracting it, giving a brighter band.
                    noise = Mathf.Lerp(noise, source, .13f);
                    noiseLow = Mathf.Lerp(noiseLow, noise, .045f);
                    noiseHigh = Mathf.Lerp(noiseHigh, noise - noiseLow, .28f);

                    // A breath is a continuous hiss with two soft exhalations
                    // followed by an inhalation. Subtle amplitude modulation
                    // avoids the exact repetition of a loop.
                    float breathExhale = (t >= .04f && t < .50f) ? Mathf.Pow(Mathf.Sin((t - .04f) / .46f * Mathf.PI), .85f) : 0f;
                    float breathSecond = (t >= .61f && t < 1.04f) ? Mathf.Pow(Mathf.Sin((t - .61f) / .43f * Mathf.PI), 1.05f) * .88f : 0f;
                    // The inhalation runs from 1.2 s to the end of the clip, which is 1.2 s for
                    // the 2.4 s fallback.
                    float inhale = t >= 1.20f ? Mathf.Pow(Mathf.Sin((t - 1.20f) / (length - 1.20f) * Mathf.PI), .8f) : 0f;
                    float exhale = Mathf.Max(breathExhale, breathSecond);
                    // A Gaussian dip centred at 0.79 s, inside the second exhalation, cuts it by
                    // up to 48%; exactly at 0.79 the factor is 0.52.
                    float intensity = Mathf.Max(exhale * .88f * (1f - .48f * Mathf.Exp(-Mathf.Pow((t - .79f) / .035f, 2f))), inhale);
                    float breathSway = .90f + Mathf.Sin(t * 27f) * .06f + Mathf.Sin(t * 43f) * .04f;
                    float airFlow = (noise * .52f + noiseLow * .46f + noiseHigh * .24f + source * .035f) * breathSway;

                    // Mechanical ticking is strongest during inhalation and
                    // gives that alien "breath isn't human" cadence without a
                    // clearly synthetic metronome pulse.
                    float tickFrequency = 108f + Mathf.Sin(t * 7.1f) * 8f + Mathf.Sin(t * 19f) * 3f;
                    // Adding to the phase each sample lets the tick frequency wander without jumps
                    // in the waveform.
                    machinePhase += tickFrequency / rate * 2f * Mathf.PI;
                    float machineShape = Mathf.Sin(machinePhase) * .55f + Mathf.Sin(machinePhase * 2.01f) * .25f + Mathf.Sin(machinePhase * 3.02f) * .12f + Mathf.Sin(machinePhase * 4.03f) * .08f;
                    float tickEnvelope = inhale * (.10f + Mathf.Max(0f, noiseHigh) * .7f) + breathSecond * .035f;
                    float machine = machineShape * tickEnvelope * (.72f + Mathf.Sin(t * 34f) * .16f);

                    // A faint intake tone rides on the inhalation.
                    catchPhase += (390f + Mathf.Sin(t * 8f) * 34f) / rate * 2f * Mathf.PI;
                    float inhaleCatch = Mathf.Sin(catchPhase) * .018f + noiseHigh * .06f;
                    float inhaleSound = inhaleCatch * inhale;

                    sample = airFlow * intensity + machine + inhaleSound;
                }
                // The 0.6 scale keeps summed components below full scale.
                data[i] = sample * .6f;
            }
            var clip = AudioClip.Create(name, frames, 1, rate, false);
            clip.SetData(data, 0); return clip;
        }
    }
}
