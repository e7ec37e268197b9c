// Stand-in for Unity's player: it does the engine's part and no more. It starts the game through
// the Unity stand-in, then reads commands from standard input, one a line, and prints what the
// screen shows and each sound the game plays.
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

namespace Player
{
    public static class Program
    {
        public static void Main() => Run(Console.In, Console.Out);

        public static void Run(TextReader input, TextWriter output)
        {
            // Where Unity's player sends a sound to the audio device, this one prints a line for
            // each sound that starts or stops, stamped with Time.time in seconds.
            Host.SoundStarted = (clip, volume, loop) => output.WriteLine($"sound {Time.time:0.00} {clip.name} {clip.length:0.000} s at {volume:0.000}{(loop ? " loop" : "")}");
            Host.SoundStopped = clip => output.WriteLine($"stop {Time.time:0.00} {clip.name}");
            // The game's scripts, the assembly that Unity would build from src/.
            Host.Start(Assembly.Load("NeGasni"));
            for (string line; !Host.Quitting && (line = input.ReadLine()) != null;)
            {
                if (!Command(line.Split(' ', StringSplitOptions.RemoveEmptyEntries), output)) output.WriteLine($"error: cannot read the line '{line}'");
            }
            // Unity's Application.Quit ends the player; here Quit only sets Host.Quitting, so the
            // input loop above stops reading and this line reports the quit.
            if (Host.Quitting) output.WriteLine("Application.Quit");
        }

        private static bool Command(string[] words, TextWriter output)
        {
            switch (words.Length > 0 ? words[0] : "")
            {
                case "wait" when words.Length == 2 && Frames(words[1], out int frames):
                    Advance(frames);
                    return true;
                case "press" when words.Length == 2 && Key(words[1], out KeyCode pressed):
                    Host.KeyDown(pressed);
                    Advance(1);
                    Host.KeyUp(pressed);
                    return true;
                case "hold" when words.Length == 3 && Key(words[1], out KeyCode held) && Frames(words[2], out int heldFrames):
                    Host.KeyDown(held);
                    Advance(heldFrames);
                    Host.KeyUp(held);
                    return true;
                case "click" when words.Length == 3 && Number(words[1], out float x) && Number(words[2], out float y):
                    // From the canvas's top-left, as show prints it; the engine counts from the
                    // bottom-left.
                    Host.ClickAt(new Vector2(x, Screen.height - y));
                    Advance(1);
                    return true;
                case "show" when words.Length == 1:
                    Show(output);
                    return true;
                default:
                    return false;
            }
        }

        private static void Advance(int frames)
        {
            // Unity runs frames continuously in real time; this player runs them only when a
            // command asks, each a fixed 1/targetFrameRate step, and stops early once the game
            // quits.
            for (int i = 0; i < frames && !Host.Quitting; i++) Host.Frame();
        }

        private static void Show(TextWriter output)
        {
            output.WriteLine($"time {Time.time:0.00}");
            foreach (Component part in Host.Live())
            {
                if (part is Text text && !string.IsNullOrEmpty(text.text))
                    output.WriteLine($"text {Place(text.rectTransform)} #{ColorUtility.ToHtmlStringRGBA(text.color)} {text.text.Replace("\n", " / ")}");
                else if (part is Image image && image.type == Image.Type.Filled)
                    output.WriteLine($"fill {Place(image.rectTransform)} {image.fillAmount * 100f:0}%");
                else if (part is Slider slider)
                    output.WriteLine($"slider {Place((RectTransform)slider.transform)} {slider.value:0.00}");
                else if (part is AudioSource source && source.isPlaying && source.loop)
                    output.WriteLine($"playing {source.clip.name} at {source.volume * AudioListener.volume:0.000}");
            }
            output.WriteLine($"volume {AudioListener.volume:0.00}");
            output.WriteLine($"fullscreen {Screen.fullScreen}");
        }

        /// <summary>
        /// Left, top, width and height in canvas pixels from the top-left corner.
        /// </summary>
        private static string Place(RectTransform rectTransform)
        {
            var corners = new Vector3[4];
            rectTransform.GetWorldCorners(corners);
            return $"{corners[1].x:0.#} {Screen.height - corners[1].y:0.#} {corners[2].x - corners[1].x:0.#}x{corners[1].y - corners[0].y:0.#}";
        }

        private static bool Key(string name, out KeyCode key) => Enum.TryParse(name, out key) && Enum.IsDefined(key);

        private static bool Number(string text, out float value) => float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value);

        private static bool Frames(string seconds, out int frames)
        {
            bool read = Number(seconds, out float value) && value >= 0f;
            frames = read ? (int)Math.Round(value * Application.targetFrameRate) : 0;
            return read;
        }
    }
}
