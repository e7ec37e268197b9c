/*
 * Builds and runs the whole game screen in code. A controller is spawned for each loaded scene. It
 * builds a canvas of panels, sliders, bars and overlays, then each frame steps a GameSimulation
 * and copies its state into that UI and into a SynthAudio component. Update acts as a small state
 * machine: while the menu or the story intro is showing, the simulation is not stepped. Otherwise,
 * keys and on-screen controls call into the simulation, and UpdateInterface reads it back through
 * widget references that BuildInterface must create first. Sprites are generated procedurally and
 * cached in static fields.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

namespace NeGasni
{
    /// <summary>
    /// Полноэкранная кабина в оригинальном дизайне «Не гасни»: живой космос,
    /// физическая панель, внутренние светодиодные шкалы и журнал событий.
    /// </summary>
    public sealed class GameController : MonoBehaviour
    {
        /// <summary>
        /// Shared palette used by every builder and by UpdateInterface for state colouring; the
        /// pale, muted and accent colours are reused so related widgets stay visually linked.
        /// </summary>
        private readonly Color black = Hex("03080C");
        private readonly Color pale = Hex("DCE9E9");
        private readonly Color muted = Hex("7E9299");
        private readonly Color cyan = Hex("41C9F2");
        private readonly Color orange = Hex("FFAA4C");
        private readonly Color green = Hex("62E5A5");
        private readonly Color red = Hex("FF554D");

        /// <summary>
        /// Replaced wholesale by NewGame, so every read goes through this field rather than a
        /// cached copy.
        /// </summary>
        private GameSimulation sim;
        private Font font;
        private SynthAudio shipAudio;
        /// <summary>
        /// Starts true so the first frame shows the main menu, which BuildMainMenu leaves active.
        /// </summary>
        private bool inMenu = true;
        /// <summary>
        /// Newest-first lines of the on-screen event journal, trimmed to three entries in
        /// UpdateInterface.
        /// </summary>
        private readonly List<string> log = new List<string>();
        private RectTransform root;
        private Text timerText, topSunText, topChargeText, topPowerText;
        private Text lifeValue, lifeState, lifeSetText;
        private Text coolValue, coolState, coolSetText;
        private Text chargeValue, chargeCaption, launchText, launchHint;
        private Text reactorValue, oxygenBottomValue;
        private Text incidentTitle, incidentTimer, incidentDescription, logText;
        private Image topSunFill, topChargeFill, lifeFill, coolFill, chargeFill, reactorFill, oxygenRing;
        private Image sunCore, sunGlow, sunHalo, flash;
        private Slider lifeSlider, coolSlider;
        private Button launchButton;
        private GameObject resultOverlay, launchOverlay, menuOverlay, introOverlay;
        private Text resultTitle, resultBody, resultStats, countdownText;
        private Text introText, introChapter;
        private Image introSkipFill;
        /// <summary>
        /// Last simulation message already written to the log; a new log line is added only when
        /// sim.LastMessage differs from this.
        /// </summary>
        private string previousMessage;
        private bool inIntro;
        /// <summary>
        /// Seconds spent in the intro so far; it selects the page and its fade.
        /// </summary>
        private float introTime;
        /// <summary>
        /// Seconds the skip key has been held, decaying when released; reaching 1.2 ends the intro.
        /// </summary>
        private float introHold;

        /// <summary>
        /// Procedural sprites are static, so once one is generated it is reused by later
        /// controllers, including those created after a scene reload, while the cached sprite still
        /// exists.
        /// </summary>
        private static Sprite solidSprite, circleSprite, panelSprite, metalSprite;

        /// <summary>
        /// The game needs no scene asset: every scene that loads, the first one and each reload
        /// from the result screen, gets a fresh controller.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        private static void StartInEveryScene()
        {
            // Runs once before the first scene loads and only registers this handler. Every later
            // sceneLoaded event, including the reload from the result button, then creates a new
            // "Game" object whose Awake builds a fresh UI and simulation.
            UnityEngine.SceneManagement.SceneManager.sceneLoaded += (scene, mode) => new GameObject("Game", typeof(GameController));
        }

        private void Awake()
        {
            // Caps rendering at 60 fps, so per-frame dt is normally around 1/60 s for the
            // simulation and intro timers.
            Application.targetFrameRate = 60;
            sim = new GameSimulation();
            font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
            shipAudio = gameObject.AddComponent<SynthAudio>();
            // Building must come before UpdateInterface because that method writes into the Text
            // and Image fields the builders assign.
            BuildInterface();
            // Fills every label from the fresh simulation so the very first rendered frame is not
            // showing placeholder text.
            UpdateInterface();
        }

        private void Update()
        {
            float dt = Time.deltaTime;

            if (Input.GetKeyDown(KeyCode.F11))
            {
                Screen.fullScreen = !Screen.fullScreen;
            }

            // The menu branch consumes the frame: the simulation is paused, and only resume or
            // new-game keys are handled.
            if (inMenu)
            {
                // Resuming is allowed only once a mission has actually advanced. After NewGame
                // plus an Escape out of the intro, Elapsed is still 0, so Escape stays in the menu
                // and Enter is the only way forward.
                if (Input.GetKeyDown(KeyCode.Escape) && sim.Elapsed > 0f)
                {
                    inMenu = false;
                    menuOverlay.SetActive(false);
                    shipAudio.Relay();
                }
                else if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
                {
                    NewGame();
                }
                return;
            }

            // The intro also blocks simulation steps; Escape returns to the menu without finishing
            // the intro, and Space is polled as held (GetKey) rather than pressed so it can fill
            // the skip bar.
            if (inIntro)
            {
                if (Input.GetKeyDown(KeyCode.Escape))
                {
                    inIntro = false;
                    inMenu = true;
                    introOverlay.SetActive(false);
                    menuOverlay.SetActive(true);
                }
                else
                {
                    UpdateIntro(dt, Input.GetKey(KeyCode.Space));
                }
                return;
            }

            // Opening the menu mid-mission just pauses; the simulation object is kept, so Escape
            // in the menu resumes it since Elapsed is above zero.
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                inMenu = true;
                menuOverlay.SetActive(true);
                return;
            }

            // The simulation advances before input is applied, so key adjustments made this frame
            // take effect on the next step.
            sim.Step(dt);

            // Each press moves a setting by half a unit; on the 0–4.5 slider scale that is nine
            // presses from empty to full.
            if (Input.GetKeyDown(KeyCode.Q)) ChangeLife(0.5f);
            if (Input.GetKeyDown(KeyCode.A)) ChangeLife(-0.5f);
            if (Input.GetKeyDown(KeyCode.W)) ChangeCooling(0.5f);
            if (Input.GetKeyDown(KeyCode.S)) ChangeCooling(-0.5f);
            if (Input.GetKeyDown(KeyCode.Space)) Launch();
            // R restarts in place via NewGame only after a win or loss; the result overlay's
            // button instead reloads the scene.
            if (Input.GetKeyDown(KeyCode.R) && (sim.State == MissionState.Won || sim.State == MissionState.Lost))
            {
                NewGame();
            }

            UpdateInterface();
            // Danger covers low oxygen, high temperature, and any incident that is active or
            // merely announced, so the audio warns during the warning countdown too.
            bool danger = sim.Oxygen < 25f || sim.Temperature > 80f || sim.ActiveIncident != IncidentKind.None || sim.UpcomingIncident != IncidentKind.None;
            shipAudio.Tick(
                dt,
                danger,
                sim.State == MissionState.Launching,
                sim.State == MissionState.Won || sim.State == MissionState.Lost,
                sim.Temperature,
                sim.Oxygen <= 30f);
        }

        /// <summary>
        /// Starts a mission by swapping in a new simulation and resetting all per-run UI state,
        /// then enters the intro rather than gameplay; the mission clock only begins once the intro
        /// ends.
        /// </summary>
        private void NewGame()
        {
            sim = new GameSimulation();
            previousMessage = null;
            log.Clear();
            resultOverlay.SetActive(false);
            launchOverlay.SetActive(false);
            menuOverlay.SetActive(false);
            inMenu = false;
            inIntro = true;
            introTime = 0f;
            introHold = 0f;
            introOverlay.SetActive(true);
            introSkipFill.fillAmount = 0f;
            // Called with zero time so the first page and chapter label appear on this frame
            // instead of the previous run's text.
            UpdateIntro(0f, false);
            UpdateInterface();
            shipAudio.Relay();
        }

        private void ChangeLife(float d)
        {
            sim.AdjustLife(d);
            shipAudio.Relay();
        }

        private void ChangeCooling(float d)
        {
            sim.AdjustCooling(d);
            shipAudio.Relay();
        }

        private void Launch()
        {
            // The relay click plays only when the simulation accepts the launch, so pressing Space
            // while locked gives no audible feedback.
            if (sim.StartLaunch())
            {
                shipAudio.Relay();
            }
        }

        /// <summary>
        /// Creates the entire UI. Siblings created later are drawn over earlier ones, so the order
        /// matters: background, frame and viewport first, then modules, then overlays, with the
        /// flash last so it covers everything.
        /// </summary>
        private void BuildInterface()
        {
            GameObject canvasObject = new GameObject("Ship control panel", typeof(Canvas), typeof(CanvasScaler), typeof(GraphicRaycaster));
            Canvas canvas = canvasObject.GetComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            CanvasScaler scaler = canvasObject.GetComponent<CanvasScaler>();
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            // All hard-coded coordinates in this class are in this 1600×900 reference space; the
            // scaler blends width and height equally when the window aspect differs.
            scaler.referenceResolution = new Vector2(1600f, 900f);
            scaler.matchWidthOrHeight = 0.5f;
            root = canvasObject.GetComponent<RectTransform>();

            // UI clicks need an EventSystem; one is created only if none exists and is parented to
            // this object so it goes away with it.
            if (FindFirstObjectByType<EventSystem>() == null)
            {
                new GameObject("EventSystem", typeof(EventSystem), typeof(StandaloneInputModule)).transform.SetParent(transform);
            }

            // Full-screen background; its anchors are then stretched so it fills the canvas at any
            // aspect instead of staying a fixed 1600×900 rect.
            Image background = Panel(root, 0f, 0f, 1600f, 900f, Color.white);
            background.sprite = GetMetalSprite();
            background.rectTransform.anchorMin = Vector2.zero;
            background.rectTransform.anchorMax = Vector2.one;
            background.rectTransform.offsetMin = Vector2.zero;
            background.rectTransform.offsetMax = Vector2.zero;

            BuildCockpitFrame();
            BuildViewport();

            Module(root, 340, 52, 365, 112, orange);
            Label(root, "СВЕТИМОСТЬ СОЛНЦА", 410, 68, 12, 260, 22, orange, bold: true);
            topSunText = Label(root, "УГАСАНИЕ", 405, 96, 18, 120, 34, pale, bold: true);
            topSunFill = Bar(root, 525, 111, 150, 12, orange);
            Label(root, "СОЛНЕЧНЫЙ КОНТУР", 410, 138, 9, 250, 16, muted);

            Module(root, 722, 52, 330, 112, muted);
            Label(root, "ВРЕМЯ МИССИИ", 748, 67, 11, 180, 20, muted, bold: true);
            timerText = Label(root, "04:00", 748, 92, 30, 220, 42, pale, bold: true);
            Label(root, "ДО ПОЛНОГО ЗАТМЕНИЯ", 748, 138, 9, 240, 16, muted);

            Module(root, 1070, 52, 500, 112, green);
            Label(root, "ЗАРЯД", 1100, 67, 11, 100, 20, green, bold: true);
            topChargeText = Label(root, "0 / 650", 1100, 91, 28, 185, 42, pale, bold: true);
            topChargeFill = Bar(root, 1305, 102, 220, 8, green);
            topPowerText = Label(root, "ГЕНЕРАТОР  /  10.0", 1100, 138, 10, 400, 16, muted);

            Module(root, 340, 188, 300, 356, cyan);
            Label(root, "O2", 365, 210, 30, 52, 44, cyan, TextAnchor.MiddleCenter, true);
            Label(root, "ЖИЗНЕОБЕСПЕЧЕНИЕ", 425, 213, 12, 190, 38, cyan, bold: true);
            lifeValue = Label(root, "СТАБИЛЬНО", 360, 275, 28, 260, 48, pale, TextAnchor.MiddleCenter, true);
            lifeState = Label(root, "Атмосфера в норме", 360, 329, 14, 260, 26, pale, TextAnchor.MiddleCenter);
            // The slider listener forwards drags straight into the simulation; UpdateInterface
            // later writes the simulation value back without notification, which avoids a feedback
            // loop.
            MakePowerSlider(395, 385, cyan, out lifeSlider, out lifeSetText, "Q / A", v => sim.SetLife(v));
            lifeFill = Bar(root, 366, 490, 248, 14, cyan);

            Module(root, 660, 188, 300, 356, orange);
            Label(root, "ΔT", 685, 210, 30, 52, 44, orange, TextAnchor.MiddleCenter, true);
            Label(root, "ОХЛАЖДЕНИЕ", 745, 213, 12, 190, 38, orange, bold: true);
            coolValue = Label(root, "СТАБИЛЬНО", 680, 275, 28, 260, 48, pale, TextAnchor.MiddleCenter, true);
            coolState = Label(root, "Тепловой режим", 680, 329, 14, 260, 26, pale, TextAnchor.MiddleCenter);
            MakePowerSlider(715, 385, orange, out coolSlider, out coolSetText, "W / S", v => sim.SetCooling(v));
            coolFill = Bar(root, 686, 490, 248, 14, orange);

            Module(root, 980, 188, 300, 356, green);
            Label(root, "ϟ", 1005, 207, 36, 50, 50, green, TextAnchor.MiddleCenter, true);
            Label(root, "ЗАРЯДНОЕ\nУСТРОЙСТВО", 1060, 208, 13, 190, 46, green, bold: true);
            chargeValue = Label(root, "5.0 ед/с", 1000, 275, 34, 260, 52, pale, TextAnchor.MiddleCenter, true);
            chargeCaption = Label(root, "ОСТАТОК", 1000, 333, 12, 260, 25, muted, TextAnchor.MiddleCenter);
            chargeFill = Bar(root, 1006, 380, 248, 14, green);
            // The same Launch method serves both the button and the Space key, so both paths share
            // the StartLaunch check.
            launchButton = MakeButton(root, 1006, 429, 248, 58, "ЗАПУСК  [SPACE]", Launch, green, 14);
            // The label created inside MakeButton is fetched back so UpdateInterface can swap
            // between the ready and blocked captions.
            launchText = launchButton.GetComponentInChildren<Text>();
            launchHint = Label(root, "НАКОПЛЕНИЕ", 1006, 499, 10, 248, 20, muted, TextAnchor.MiddleCenter, true);

            BuildIncidentPanel();
            BuildBottomModules();

            Module(root, 250, 829, 1100, 48, orange);
            Label(root, "ПОДДЕРЖИВАЙТЕ БАЛАНС СИСТЕМ, ЧТОБЫ НАКОПИТЬ ДОСТАТОЧНЫЙ ЗАРЯД", 280, 839, 13, 1040, 26, orange, TextAnchor.MiddleCenter, true);
            Label(root, "ИКАР  //  НЕ ГАСНИ", 24, 849, 10, 200, 20, muted, bold: true);
            Label(root, "F11  ПОЛНЫЙ ЭКРАН", 1370, 849, 10, 200, 20, muted, TextAnchor.MiddleRight);

            // Overlays are built after all panels so they draw above them. The menu is built after
            // the intro, so if both were ever active the menu would cover it.
            BuildLaunchOverlay();
            BuildResultOverlay();
            BuildIntroOverlay();
            BuildMainMenu();

            // Full-screen flash starts fully transparent and is only raised on a win.
            flash = Panel(root, 0f, 0f, 1600f, 900f, new Color(1f, 0.93f, 0.72f, 0f));
            // Without this the invisible flash would sit on top of every button and swallow
            // clicks.
            flash.raycastTarget = false;
        }

        private void BuildCockpitFrame()
        {
            // Top bar, its divider line and the two side rails frame the cockpit.
            Panel(root, 0f, 0f, 1600f, 38f, Hex("10171B"));
            Panel(root, 0f, 35f, 1600f, 3f, Hex("394248"));
            Panel(root, 0f, 0f, 18f, 900f, Hex("141D22"));
            Panel(root, 1582f, 0f, 18f, 900f, Hex("141D22"));
            // Decorative rivets with short grooves every 130 units, starting at x = 40: that
            // places twelve, at 40, 170, … 1470.
            for (int x = 40; x < 1580; x += 130)
            {
                Circle(root, x, 14f, 7f, 7f, Hex("4A5051"));
                Panel(root, x + 12, 20f, 55f, 2f, Hex("202B30"));
            }
            // Two tilted struts at the top corners; rotation is around each panel's top-left pivot
            // set by SetRect.
            Panel(root, 300f, 18f, 16f, 150f, Hex("253038")).rectTransform.localRotation = Quaternion.Euler(0f, 0f, -18f);
            Panel(root, 1560f, 25f, 14f, 150f, Hex("253038")).rectTransform.localRotation = Quaternion.Euler(0f, 0f, 16f);
        }

        private void BuildViewport()
        {
            // The mask clips children to this 292×495 window, which is why the sun circles can
            // start at negative x and spill past the edges.
            Component viewport = Panel(root, 24f, 55f, 292f, 495f, black);
            viewport.gameObject.AddComponent<RectMask2D>();
            Transform t = viewport.transform;
            // A fixed seed gives the same star field on every build and every reload.
            System.Random r = new System.Random(19);
            for (int i = 0; i < 70; i++)
            {
                // Star sizes fall in 0.5–2.1 units and alpha in 0–0.7, scattered uniformly over
                // the viewport area.
                float size = ((float)r.NextDouble() * 1.6f) + 0.5f;
                Panel(t, (float)r.NextDouble() * 292f, (float)r.NextDouble() * 495f, size, size, new Color(0.7f, 0.82f, 0.95f, (float)r.NextDouble() * 0.7f));
            }
            // Halo, glow and core are added largest first so the bright core draws on top;
            // UpdateInterface later recolours all three from the sunlight level.
            sunHalo = Circle(t, -185f, 25f, 570f, 570f, new Color(1f, 0.28f, 0.02f, 0.07f));
            sunGlow = Circle(t, -140f, 70f, 480f, 480f, new Color(1f, 0.4f, 0.04f, 0.25f));
            sunCore = Circle(t, -92f, 118f, 384f, 384f, Hex("FFC46B"));
            // Frame-only module drawn on root after the viewport, so it outlines the window
            // without hiding it.
            Module(root, 14f, 45f, 312f, 515f, orange, true);
            Label(root, "ВНЕШНИЙ ОБЗОР", 48f, 527f, 9, 180f, 18f, muted, bold: true);
        }

        private void BuildIncidentPanel()
        {
            Module(root, 1300f, 188f, 276f, 356f, red);
            Label(root, "!", 1320f, 210f, 34, 40f, 44f, red, TextAnchor.MiddleCenter, true);
            incidentTitle = Label(root, "АВАРИЙНАЯ\nСИСТЕМА", 1370f, 210f, 13, 180f, 45f, red, bold: true);
            incidentTimer = Label(root, "НОРМА", 1320f, 271f, 26, 236f, 42f, pale, TextAnchor.MiddleCenter, true);
            Module(root, 1320f, 329f, 236f, 108f, red);
            Label(root, "КОНТРОЛЬ СОБЫТИЙ", 1332f, 341f, 10, 212f, 22f, muted, TextAnchor.MiddleCenter, true);
            incidentDescription = Label(root, "Активных аварий нет.\nСистемы стабильны.", 1332f, 368f, 12, 212f, 54f, pale, TextAnchor.MiddleCenter);
            // Static caption only; nothing in this class updates it.
            Label(root, "АВТОМАТИЧЕСКОЕ\nВОССТАНОВЛЕНИЕ / 18 С", 1320f, 463f, 10, 236f, 42f, muted, TextAnchor.MiddleCenter);
        }

        private void BuildBottomModules()
        {
            Module(root, 40f, 584f, 300f, 218f, orange);
            Label(root, "ТЕМПЕРАТУРА\nРЕАКТОРА", 180f, 605f, 12, 140f, 40f, orange, bold: true);
            // Six decorative reactor rods, each a dark casing with a thin accent core, spaced 15
            // units apart.
            for (int i = 0; i < 6; i++)
            {
                Panel(root, 70 + i * 15, 625f, 7f, 105f, Hex("5E3320"));
                Panel(root, 72 + i * 15, 640f, 3f, 75f, orange);
            }
            reactorValue = Label(root, "НОРМА", 180f, 658f, 18, 135f, 45f, pale, TextAnchor.MiddleLeft, true);
            reactorFill = Bar(root, 180f, 731f, 130f, 10f, orange);

            Module(root, 360f, 584f, 300f, 218f, cyan);
            Circle(root, 390f, 610f, 150f, 150f, Hex("10252E"));
            // Radial fill ring over a dark backing disc; fillOrigin 2 makes the 360° fill start at
            // the top, and UpdateInterface sets its amount from oxygen.
            oxygenRing = Circle(root, 390f, 610f, 150f, 150f, cyan);
            oxygenRing.type = Image.Type.Filled;
            oxygenRing.fillMethod = Image.FillMethod.Radial360;
            oxygenRing.fillOrigin = 2;
            oxygenRing.fillClockwise = true;
            // Inner dark disc turns the filled circle into a ring by covering its centre.
            Circle(root, 410f, 630f, 110f, 110f, Hex("071117"));
            Label(root, "O2", 420f, 657f, 30, 90f, 45f, cyan, TextAnchor.MiddleCenter, true);
            oxygenBottomValue = Label(root, "НОРМА", 540f, 650f, 18, 110f, 45f, pale, TextAnchor.MiddleCenter, true);
            Label(root, "ЗАПАС\nАТМОСФЕРЫ", 550f, 704f, 10, 90f, 40f, muted, TextAnchor.MiddleCenter);

            Module(root, 680f, 584f, 700f, 218f, cyan);
            Label(root, "ЖУРНАЛ СОБЫТИЙ", 710f, 606f, 12, 300f, 24f, pale, bold: true);
            Panel(root, 710f, 638f, 640f, 1f, Hex("253941"));
            // Empty at start; UpdateInterface fills it with up to three time-stamped lines.
            logText = Label(root, "", 710f, 655f, 12, 640f, 112f, muted);
            Label(root, "БОРТОВОЙ КОМПЬЮТЕР  //  КАНАЛ СТАБИЛЕН", 710f, 770f, 9, 500f, 18f, muted);

            Module(root, 1400f, 584f, 170f, 218f, muted);
            Label(root, "СИСТЕМЫ", 1420f, 607f, 10, 130f, 22f, muted, TextAnchor.MiddleCenter, true);
            StatusLamp(1430f, 654f, cyan, "ПИТАНИЕ");
            StatusLamp(1430f, 704f, orange, "РЕАКТОР");
            StatusLamp(1430f, 754f, green, "ЗАРЯД");
        }

        /// <summary>
        /// Decorative lamp: a square in the given colour with a muted caption offset to its right
        /// and slightly up, so text and square line up vertically.
        /// </summary>
        private void StatusLamp(float x, float y, Color color, string text)
        {
            Panel(root, x, y, 14f, 14f, color);
            Label(root, text, x + 26f, y - 5f, 9, 100f, 24f, muted);
        }

        /// <summary>
        /// Builds one power slider with a drawn track, tick marks, fill and handle, and returns the
        /// slider plus the hint label below it. The 0–4.5 range must match the values the
        /// simulation accepts through the listener, because UpdateInterface writes the simulation
        /// setting straight back into the slider.
        /// </summary>
        private void MakePowerSlider(float x, float y, Color accent, out Slider slider, out Text value, string keys, UnityAction<float> onChange)
        {
            GameObject target = new GameObject("Power slider", typeof(RectTransform), typeof(Slider));
            target.transform.SetParent(root, false);
            SetRect((RectTransform)target.transform, x, y, 190f, 44f);
            slider = target.GetComponent<Slider>();
            slider.minValue = 0f;
            slider.maxValue = 4.5f;
            // Placeholder start value; UpdateInterface overwrites it with the simulation setting
            // every frame.
            slider.value = 2.5f;

            Panel(target.transform, 0f, 10f, 190f, 24f, Hex("354750")).sprite = GetSolidSprite();
            Panel(target.transform, 2f, 12f, 186f, 20f, Hex("05090D")).sprite = GetSolidSprite();
            Panel(target.transform, 6f, 20f, 178f, 4f, Hex("26363D")).sprite = GetSolidSprite();
            // Eleven ticks spaced 17.6 apart across the 178-wide track (7 to 183); ticks 0, 5 and
            // 10 are 4 tall, the rest 2, mirrored above and below the groove.
            for (int i = 0; i <= 10; i++)
            {
                float tickX = 7f + i * 17.6f;
                int tickHeight = i % 5 == 0 ? 4 : 2;
                Panel(target.transform, tickX, 14f, 1f, tickHeight, Hex("657983")).sprite = GetSolidSprite();
                Panel(target.transform, tickX, 30 - tickHeight, 1f, tickHeight, Hex("465A64")).sprite = GetSolidSprite();
            }
            Panel(target.transform, 3f, 19f, 2f, 6f, accent * 0.7f).sprite = GetSolidSprite();
            Panel(target.transform, 185f, 19f, 2f, 6f, accent * 0.7f).sprite = GetSolidSprite();

            // Unity's Slider resizes the fill by changing its anchors inside this area, so the
            // fill is stretched to the full area first and the slider then shortens it to the
            // current value.
            GameObject fillArea = new GameObject("Fill area", typeof(RectTransform));
            fillArea.transform.SetParent(target.transform, false);
            SetRect((RectTransform)fillArea.transform, 6f, 21f, 178f, 2f);
            Image fill = Panel(fillArea.transform, 0f, 0f, 178f, 2f, accent);
            fill.sprite = GetSolidSprite();
            RectTransform fillRect = fill.rectTransform;
            fillRect.anchorMin = Vector2.zero;
            fillRect.anchorMax = Vector2.one;
            fillRect.offsetMin = Vector2.zero;
            fillRect.offsetMax = Vector2.zero;

            // The handle is a direct child of the slider root; the Slider positions it by
            // anchoring it to the normalised value.
            Image handle = Panel(target.transform, 0f, 17f, 18f, 10f, Hex("A7B6BA"));
            handle.sprite = GetSolidSprite();
            Panel(handle.transform, 2f, 1f, 14f, 8f, Hex("34434A")).sprite = GetSolidSprite();
            for (int i = 0; i < 5; i++)
            {
                Panel(handle.transform, 3 + i * 3, 2f, 1f, 6f, Hex("82959C")).sprite = GetSolidSprite();
            }
            Panel(handle.transform, 0f, 4f, 18f, 2f, accent).sprite = GetSolidSprite();

            slider.fillRect = fillRect;
            slider.handleRect = handle.rectTransform;
            slider.targetGraphic = handle;
            slider.onValueChanged.AddListener(onChange);

            // Drawn 29 units left of the slider and 248 wide so the centred hint extends past the
            // 190-wide track on both sides; overflow is allowed so it is never wrapped or cut.
            value = Label(target.transform, "ПЛАВНАЯ РЕГУЛИРОВКА  ·  " + keys, -29f, 47f, 8, 248f, 20f, muted, TextAnchor.MiddleCenter);
            value.horizontalOverflow = HorizontalWrapMode.Overflow;
            value.verticalOverflow = VerticalWrapMode.Overflow;
        }

        private void BuildIntroOverlay()
        {
            // Intro overlay stretches over the whole canvas, and its nearly opaque backing both
            // darkens and blocks clicks on the panel underneath.
            introOverlay = new GameObject("Story intro", typeof(RectTransform), typeof(Image));
            introOverlay.transform.SetParent(root, false);
            RectTransform rt = (RectTransform)introOverlay.transform;
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.offsetMin = Vector2.zero;
            rt.offsetMax = Vector2.zero;
            introOverlay.GetComponent<Image>().color = new Color(0.002f, 0.007f, 0.012f, 0.94f);
            Image frame = Module(introOverlay.transform, 350f, 140f, 900f, 620f, orange);
            Label(frame.transform, "ИКАР  //  БОРТОВОЙ ЖУРНАЛ", 70f, 45f, 11, 760f, 26f, orange, TextAnchor.MiddleCenter, true);
            Label(frame.transform, "ПОСЛЕДНИЙ РАССВЕТ", 70f, 92f, 30, 760f, 48f, pale, TextAnchor.MiddleCenter, true);
            introChapter = Label(frame.transform, "01 / 04", 70f, 158f, 11, 760f, 24f, muted, TextAnchor.MiddleCenter);
            introText = Label(frame.transform, "", 105f, 220f, 22, 690f, 220f, pale, TextAnchor.MiddleCenter);
            // Story text wraps horizontally but may overflow vertically, so a four-line page is
            // never truncated.
            introText.horizontalOverflow = HorizontalWrapMode.Wrap;
            introText.verticalOverflow = VerticalWrapMode.Overflow;
            Label(frame.transform, "УДЕРЖИВАЙТЕ SPACE, ЧТОБЫ ПРОПУСТИТЬ", 100f, 493f, 11, 700f, 28f, muted, TextAnchor.MiddleCenter, true);
            Panel(frame.transform, 250f, 541f, 400f, 3f, Hex("26363D")).sprite = GetSolidSprite();
            introSkipFill = Bar(frame.transform, 250f, 541f, 400f, 3f, orange);
            introSkipFill.fillAmount = 0f;
            Label(frame.transform, "ESC  ВЕРНУТЬСЯ В МЕНЮ", 100f, 570f, 9, 700f, 20f, muted, TextAnchor.MiddleCenter);
            // Hidden until NewGame shows it.
            introOverlay.SetActive(false);
        }

        /// <summary>
        /// Advances the intro by dt: it picks a page, fades its text in and out, and tracks the
        /// skip hold. Either running past the last page or holding skip long enough calls
        /// FinishIntro.
        /// </summary>
        private void UpdateIntro(float dt, bool skipHeld)
        {
            string[] pages =
            {
                "Солнце стремительно угасает.\nЕго свет больше не может согреть Землю.",
                "«Икар» — последний корабль человечества.\nОн несёт устройство, способное заново зажечь звезду.",
                "Экипаж не отвечает.\nЗавершить миссию можешь только ты.",
                "Поддерживай жизнеобеспечение и охлаждение.\nНаправляй остаток энергии в зарядное устройство.\nНе дай Солнцу погаснуть."
            };
            introTime += dt;
            // Four pages of 5 s each, so the intro ends by itself after 20 s.
            if (introTime >= pages.Length * 5f)
            {
                FinishIntro();
                return;
            }
            // Example: introTime 6.0 gives chapter 1 (the second page) and local 0.2, so alpha =
            // min(0.8, 3.2) = 0.8. Each page fades in over its first 1.25 s and out over its last
            // 1.25 s.
            int chapter = Mathf.Clamp(Mathf.FloorToInt(introTime / 5f), 0, pages.Length - 1);
            float local = (introTime - chapter * 5f) / 5f;
            float alpha = Mathf.Clamp01(Mathf.Min(local * 4f, (1f - local) * 4f));
            introText.text = pages[chapter];
            introText.color = new Color(pale.r, pale.g, pale.b, alpha);
            // The label pads with a literal "0", so it reads 01–04 for these four pages.
            introChapter.text = $"0{chapter + 1} / 04";

            // Holding adds real time and releasing drains it 2.5 times faster. For example, 1.0 s
            // of holding empties 0.4 s after release, and 1.2 s of continuous hold fills the bar
            // and skips.
            introHold = skipHeld ? introHold + dt : Mathf.Max(0f, introHold - dt * 2.5f);
            introSkipFill.fillAmount = Mathf.Clamp01(introHold / 1.2f);
            if (introHold >= 1.2f)
            {
                FinishIntro();
            }
        }

        /// <summary>
        /// Leaves the intro and resets its timers so a later NewGame starts from page one with an
        /// empty skip bar. From the next frame Update steps the simulation.
        /// </summary>
        private void FinishIntro()
        {
            inIntro = false;
            introTime = 0f;
            introHold = 0f;
            introOverlay.SetActive(false);
            shipAudio.Relay();
        }

        private void BuildMainMenu()
        {
            // Menu overlay stretches over the whole canvas; its dark translucent fill hides and
            // blocks the cockpit while paused. It is never deactivated here, so the game opens on
            // it.
            menuOverlay = new GameObject("Main menu", typeof(RectTransform), typeof(Image));
            menuOverlay.transform.SetParent(root, false);
            RectTransform rt = (RectTransform)menuOverlay.transform;
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.offsetMin = Vector2.zero;
            rt.offsetMax = Vector2.zero;
            menuOverlay.GetComponent<Image>().color = new Color(0.005f, 0.012f, 0.018f, 0.88f);

            Image frame = Module(menuOverlay.transform, 500f, 155f, 600f, 590f, orange);
            Label(frame.transform, "НЕ ГАСНИ", 70f, 58f, 44, 460f, 66f, pale, TextAnchor.MiddleCenter, true);
            Label(frame.transform, "ПОСЛЕДНИЙ КОРАБЛЬ ЧЕЛОВЕЧЕСТВА", 70f, 128f, 12, 460f, 28f, muted, TextAnchor.MiddleCenter);
            MakeButton(frame.transform, 120f, 195f, 360f, 64f, "НОВАЯ ИГРА  [ENTER]", NewGame, cyan, 17);

            Label(frame.transform, "ГРОМКОСТЬ", 120f, 305f, 12, 360f, 24f, pale, bold: true);
            GameObject volumeObject = new GameObject("Volume", typeof(RectTransform), typeof(Slider));
            volumeObject.transform.SetParent(frame.transform, false);
            SetRect((RectTransform)volumeObject.transform, 120f, 350f, 360f, 34f);
            Slider volume = volumeObject.GetComponent<Slider>();
            volume.minValue = 0f;
            volume.maxValue = 1f;
            // The slider starts at the current global listener volume; moving it hands the new
            // value to the synth component.
            volume.value = AudioListener.volume;
            Panel(volumeObject.transform, 0f, 14f, 360f, 6f, Hex("17272E")).sprite = GetSolidSprite();
            GameObject volumeFillArea = new GameObject("Fill area", typeof(RectTransform));
            volumeFillArea.transform.SetParent(volumeObject.transform, false);
            SetRect((RectTransform)volumeFillArea.transform, 0f, 14f, 360f, 6f);
            Image volumeFill = Panel(volumeFillArea.transform, 0f, 0f, 360f, 6f, orange);
            volumeFill.sprite = GetSolidSprite();
            volumeFill.rectTransform.anchorMin = Vector2.zero;
            volumeFill.rectTransform.anchorMax = Vector2.one;
            volumeFill.rectTransform.offsetMin = Vector2.zero;
            volumeFill.rectTransform.offsetMax = Vector2.zero;
            Image volumeHandle = Panel(volumeObject.transform, 0f, 9f, 8f, 16f, pale);
            volumeHandle.sprite = GetSolidSprite();
            // Same fill-area arrangement as the power sliders: the slider narrows the stretched
            // fill by its anchors.
            volume.fillRect = volumeFill.rectTransform;
            volume.handleRect = volumeHandle.rectTransform;
            volume.targetGraphic = volumeHandle;
            volume.onValueChanged.AddListener(v => shipAudio.SetVolume(v));

            // Application.Quit has no effect in the editor, so this button only closes a built
            // player.
            MakeButton(frame.transform, 120f, 445f, 360f, 60f, "ВЫХОД", () => Application.Quit(), red, 16);
            Label(frame.transform, "ESC  МЕНЮ ВО ВРЕМЯ МИССИИ", 70f, 540f, 10, 460f, 20f, muted, TextAnchor.MiddleCenter);
        }

        private void BuildLaunchOverlay()
        {
            launchOverlay = new GameObject("Launch overlay", typeof(RectTransform), typeof(Image));
            launchOverlay.transform.SetParent(root, false);
            // Centred 600×280 panel; UpdateInterface shows it only while the simulation is in the
            // launching state.
            SetRect((RectTransform)launchOverlay.transform, 500f, 250f, 600f, 280f);
            Image bg = launchOverlay.GetComponent<Image>();
            bg.sprite = GetPanelSprite();
            bg.type = Image.Type.Sliced;
            bg.color = new Color(0.02f, 0.05f, 0.07f, 0.98f);
            Label(launchOverlay.transform, "ПОСЛЕДНИЙ ИМПУЛЬС", 30f, 28f, 17, 540f, 34f, orange, TextAnchor.MiddleCenter, true);
            // The initial text is only a placeholder; UpdateInterface rewrites the countdown every
            // frame.
            countdownText = Label(launchOverlay.transform, "8.0", 30f, 72f, 74, 540f, 105f, pale, TextAnchor.MiddleCenter, true);
            Label(launchOverlay.transform, "НЕ ГАСНИ", 30f, 207f, 16, 540f, 30f, cyan, TextAnchor.MiddleCenter, true);
            launchOverlay.SetActive(false);
        }

        private void BuildResultOverlay()
        {
            resultOverlay = new GameObject("Result overlay", typeof(RectTransform), typeof(Image));
            resultOverlay.transform.SetParent(root, false);
            SetRect((RectTransform)resultOverlay.transform, 350f, 180f, 900f, 540f);
            Image bg = resultOverlay.GetComponent<Image>();
            bg.sprite = GetPanelSprite();
            bg.type = Image.Type.Sliced;
            bg.color = new Color(0.015f, 0.035f, 0.05f, 0.98f);
            resultTitle = Label(resultOverlay.transform, "", 55f, 38f, 44, 790f, 66f, pale, TextAnchor.MiddleCenter, true);
            resultBody = Label(resultOverlay.transform, "", 80f, 130f, 18, 740f, 80f, pale, TextAnchor.MiddleCenter);
            resultStats = Label(resultOverlay.transform, "", 80f, 235f, 14, 740f, 110f, muted, TextAnchor.MiddleCenter);
            // Retry reloads the active scene. The sceneLoaded handler then spawns a new controller
            // with its own simulation and UI, while this one is discarded with the old scene.
            MakeButton(resultOverlay.transform, 245f, 405f, 410f, 70f, "ЕЩЁ ОДНА ПОПЫТКА  [R]", () =>
            {
                UnityEngine.SceneManagement.SceneManager.LoadScene(UnityEngine.SceneManagement.SceneManager.GetActiveScene().buildIndex);
            }, cyan, 18);
            resultOverlay.SetActive(false);
        }

        /// <summary>
        /// Copies the whole simulation state into the widgets each frame and triggers the one-shot
        /// end screen; it is also called from Awake and NewGame so the UI is never a frame behind a
        /// reset.
        /// </summary>
        private void UpdateInterface()
        {
            float remaining = Mathf.Max(0f, GameSimulation.Duration - sim.Elapsed);
            // Example: 125.7 s remaining shows 02:05; the seconds are floored, so the display
            // changes only when a whole second passes.
            timerText.text = string.Format("{0:00}:{1:00}", Mathf.FloorToInt(remaining / 60f), Mathf.FloorToInt(remaining % 60f));
            timerText.color = remaining < 30f ? red : pale;
            topSunText.text = sim.Sunlight < 0.2f ? "КРИТИЧНО" : sim.Sunlight < 0.55f ? "СЛАБО" : "УГАСАНИЕ";
            topSunFill.fillAmount = sim.Sunlight;
            topChargeText.text = $"{Mathf.FloorToInt(sim.Charge)} / 650";
            // Image.fillAmount is clamped to 0–1 by Unity, so a charge above the target simply
            // shows a full bar.
            topChargeFill.fillAmount = sim.Charge / GameSimulation.TargetCharge;
            topPowerText.text = $"ГЕНЕРАТОР  /  {sim.AvailablePower:0.0} ЕД/С";

            // Oxygen bands: at or below 20 is critical (red), below 40 is low (orange), otherwise
            // normal. The fill bars divide by 100, treating oxygen and temperature as percentages.
            lifeValue.text = sim.Oxygen <= 20f ? "ОПАСНО" : sim.Oxygen < 40f ? "СНИЖЕНИЕ" : "СТАБИЛЬНО";
            lifeValue.color = sim.Oxygen <= 20f ? red : sim.Oxygen < 40f ? orange : pale;
            lifeState.text = sim.Oxygen <= 20f ? "Критический запас" : sim.Oxygen < 40f ? "Низкий запас" : "Атмосфера в норме";
            lifeState.color = lifeValue.color;
            lifeFill.fillAmount = sim.Oxygen / 100f;
            lifeFill.color = sim.Oxygen <= 20f ? red : (sim.Oxygen < 40f ? orange : cyan);
            lifeSetText.text = "ПЛАВНАЯ РЕГУЛИРОВКА  ·  Q / A";
            // Writing without notification keeps this sync from re-invoking the listener that
            // would call sim.SetLife again.
            lifeSlider.SetValueWithoutNotify(sim.LifeSetting);
            // Sliders lock outside the playing state, so neither dragging nor the display can
            // suggest changes during launch or after the end.
            lifeSlider.interactable = sim.State == MissionState.Playing;

            // Temperature bands: 85 and above is overheating (red, with a note that charging
            // slows), 70 and above is heating (orange).
            coolValue.text = sim.Temperature >= 85f ? "ПЕРЕГРЕВ" : (sim.Temperature >= 70f ? "НАГРЕВ" : "СТАБИЛЬНО");
            coolValue.color = sim.Temperature >= 85f ? red : (sim.Temperature >= 70f ? orange : pale);
            coolState.text = sim.Temperature >= 85f ? "Заряд замедлен" : (sim.Temperature >= 70f ? "Повышенная температура" : "Тепловой режим");
            coolState.color = coolValue.color;
            coolFill.fillAmount = sim.Temperature / 100f;
            coolFill.color = sim.Temperature >= 85f ? red : orange;
            coolSetText.text = "ПЛАВНАЯ РЕГУЛИРОВКА  ·  W / S";
            coolSlider.SetValueWithoutNotify(sim.CoolingSetting);
            coolSlider.interactable = sim.State == MissionState.Playing;

            chargeValue.text = sim.ChargeRate.ToString("0.0") + " ед/с";
            chargeCaption.text = sim.Temperature >= 85f ? "ЭФФЕКТИВНОСТЬ СНИЖЕНА" : "ОСТАТОК МОЩНОСТИ";
            chargeFill.fillAmount = sim.Charge / GameSimulation.TargetCharge;
            // The bottom reactor and oxygen gauges reuse the texts and colours already computed
            // for the cooling and life cards, so both views always agree.
            reactorValue.text = coolValue.text;
            reactorValue.color = coolValue.color;
            reactorFill.fillAmount = sim.Temperature / 100f;
            reactorFill.color = coolFill.color;
            oxygenBottomValue.text = lifeValue.text;
            oxygenBottomValue.color = lifeValue.color;
            oxygenRing.fillAmount = sim.Oxygen / 100f;
            oxygenRing.color = lifeFill.color;

            bool hasIncident = sim.ActiveIncident != IncidentKind.None;
            bool hasWarning = sim.UpcomingIncident != IncidentKind.None;
            // An active incident takes priority for the type being described. When a warning is
            // pending, the title and description show the warning form, while the timer still
            // counts the active incident if there is one.
            IncidentKind displayed = hasIncident ? sim.ActiveIncident : sim.UpcomingIncident;
            incidentTitle.text = !hasWarning ? (!hasIncident ? "АВАРИЙНАЯ\nСИСТЕМА" : (displayed == IncidentKind.Decompression ? "РАЗГЕРМЕ-\nТИЗАЦИЯ" : displayed == IncidentKind.CoolantLeak ? "УТЕЧКА\nОХЛАЖДЕНИЯ" : "СОЛНЕЧНАЯ\nВСПЫШКА")) : "ПРЕДУПРЕЖДЕНИЕ";
            incidentTitle.color = hasIncident ? red : (hasWarning ? orange : green);
            incidentTimer.text = hasIncident ? sim.IncidentRemaining.ToString("0.0") + " с" : (hasWarning ? sim.WarningRemaining.ToString("0.0") + " с" : "НОРМА");
            incidentTimer.color = hasIncident ? red : (hasWarning ? orange : green);
            incidentDescription.text = !hasWarning ? (!hasIncident ? "Активных аварий нет.\nСистемы стабильны." : (displayed == IncidentKind.Decompression ? "Кислород снижается.\nУсильте жизнеобеспечение." : displayed == IncidentKind.CoolantLeak ? "Температура растёт.\nУсильте охлаждение." : "Мощность снижена.\nПерераспределите питание.")) : (displayed == IncidentKind.Decompression ? "Скоро разгерметизация.\nПроверьте атмосферу." : displayed == IncidentKind.CoolantLeak ? "Скоро утечка.\nПроверьте охлаждение." : "Скоро вспышка.\nОжидается дефицит.");

            // Launch needs both the playing state and the simulation's own readiness check.
            launchButton.interactable = sim.State == MissionState.Playing && sim.CanLaunch;
            launchText.text = sim.Charge >= GameSimulation.TargetCharge ? "ЗАПУСК  [SPACE]" : "ЗАПУСК ЗАБЛОКИРОВАН";
            // Three hint states: ready; charge reached but the simulation no longer allows launch;
            // or still charging.
            launchHint.text = sim.CanLaunch ? "УСТРОЙСТВО ГОТОВО" : (sim.Charge >= GameSimulation.TargetCharge ? "ВРЕМЯ ЗАПУСКА УПУЩЕНО" : "НАКОПЛЕНИЕ ЗАРЯДА");
            launchHint.color = sim.CanLaunch ? green : (sim.Charge >= GameSimulation.TargetCharge ? red : muted);

            // The sun darkens toward a dim colour as sunlight falls and turns fully white on a
            // win; glow and halo alpha scale with sunlight the same way.
            sunCore.color = Color.Lerp(Hex("251B1B"), sim.State == MissionState.Won ? Hex("FFFFFF") : Hex("FFC46B"), sim.State == MissionState.Won ? 1f : sim.Sunlight);
            sunGlow.color = new Color(1f, sim.State == MissionState.Won ? 0.95f : 0.4f, 0.04f, sim.State == MissionState.Won ? 0.85f : sim.Sunlight * 0.28f);
            sunHalo.color = new Color(1f, 0.28f, 0.02f, sim.State == MissionState.Won ? 0.4f : sim.Sunlight * 0.08f);
            // Gentle breathing pulse: the amplitude is 1.8 % at full sunlight and shrinks to
            // nothing as the sun fades; the period is about 3.5 s (2π / 1.8).
            sunGlow.rectTransform.localScale = Vector3.one * (1f + Mathf.Sin(Time.time * 1.8f) * 0.018f * sim.Sunlight);

            // A log line is added only when the message text changes, so a repeated identical
            // message does not spam the journal.
            if (sim.LastMessage != previousMessage)
            {
                previousMessage = sim.LastMessage;
                // Newest entry goes first with an mm:ss mission-time stamp; for example, Elapsed
                // 75.4 gives "01:15".
                log.Insert(0, $"{Mathf.FloorToInt(sim.Elapsed / 60f):00}:{Mathf.FloorToInt(sim.Elapsed % 60f):00}    {previousMessage}");
                // Only the newest three lines are kept, matching the height of the journal label.
                if (log.Count > 3) log.RemoveAt(log.Count - 1);
                logText.text = string.Join("\n", log);
                logText.color = hasIncident ? orange : muted;
            }

            launchOverlay.SetActive(sim.State == MissionState.Launching);
            countdownText.text = Mathf.Max(0f, sim.LaunchRemaining).ToString("0.0");

            // The end screen fills once per run: the activeSelf guard stops it repeating each
            // frame, and NewGame hides it again so the next run can show it.
            if ((sim.State == MissionState.Won || sim.State == MissionState.Lost) && !resultOverlay.activeSelf)
            {
                resultOverlay.SetActive(true);
                launchOverlay.SetActive(false);
                bool won = sim.State == MissionState.Won;
                resultTitle.text = won ? "РАССВЕТ" : "ТЕМНОТА";
                resultTitle.color = won ? orange : red;
                resultBody.text = won ? "Солнце вспыхнуло снова.\nГде-то на Земле начнётся ещё одно утро." : sim.FailureReason + ".\nИзмените распределение питания в следующей попытке.";
                // The active incident name comes straight from the enum's ToString, unlike the
                // localised labels on the incident panel.
                string incidentName = sim.ActiveIncident == IncidentKind.None ? "нет" : sim.ActiveIncident.ToString();
                resultStats.text = $"Заряд: {Mathf.FloorToInt(sim.Charge)} / 650     Время: {sim.Elapsed:0.0} с\nМинимальный кислород: {Mathf.RoundToInt(sim.MinimumOxygen)}     Максимальная температура: {Mathf.RoundToInt(sim.MaximumTemperature)}\nАктивное событие: {incidentName}     Аварий пережито: {sim.IncidentsSurvived}";
                if (won)
                {
                    shipAudio.Ignition();
                    // Raises the flash to full; the next statement already starts fading it in the
                    // same frame.
                    flash.color = new Color(1f, 0.93f, 0.72f, 1f);
                }
            }
            // On a win, the flash loses 0.25 alpha per second, so it fades out over about 4 s. In
            // every other state it is kept fully transparent.
            flash.color = sim.State == MissionState.Won ? new Color(1f, 0.93f, 0.72f, Mathf.Clamp01(flash.color.a - Time.deltaTime * 0.25f)) : new Color(1f, 0.93f, 0.72f, 0f);
        }

        /// <summary>
        /// Bevelled panel: a sliced procedural sprite tinted dark, plus a thin accent stripe near
        /// the top. With frameOnly, the tint is a faint translucent grey and there is no stripe,
        /// which leaves only an outline.
        /// </summary>
        private Image Module(Transform parent, float x, float y, float w, float h, Color accent, bool frameOnly = false)
        {
            GameObject panel = new GameObject("Beveled module", typeof(RectTransform), typeof(Image));
            panel.transform.SetParent(parent, false);
            SetRect((RectTransform)panel.transform, x, y, w, h);
            Image image = panel.GetComponent<Image>();
            image.sprite = GetPanelSprite();
            image.type = Image.Type.Sliced;
            // The panel sprite is white in its body, so this colour sets the fill, while its grey
            // rim and dark inner line are darkened by the same tint.
            image.color = frameOnly ? new Color(0.2f, 0.23f, 0.24f, 0.2f) : new Color(0.035f, 0.065f, 0.08f, 0.97f);
            if (!frameOnly)
            {
                Image accentLine = Panel(panel.transform, 10f, 5f, w - 20f, 2f, new Color(accent.r, accent.g, accent.b, 0.55f));
                accentLine.raycastTarget = false;
            }
            return image;
        }

        /// <summary>
        /// Wraps a Module in a Button with colour tinting on the module image and a centred label
        /// in the accent colour; the label ignores raycasts, so clicks reach the button.
        /// </summary>
        private Button MakeButton(Transform parent, float x, float y, float w, float h, string text, Action action, Color accent, int size)
        {
            Image image = Module(parent, x, y, w, h, accent);
            Button button = image.gameObject.AddComponent<Button>();
            button.targetGraphic = image;
            ColorBlock colors = button.colors;
            colors.normalColor = Color.white;
            // Tint colours multiply the image colour, so components above 1 brighten the panel on
            // hover and 0.65 darkens it when pressed.
            colors.highlightedColor = new Color(1.35f, 1.35f, 1.35f, 1f);
            colors.pressedColor = new Color(0.65f, 0.65f, 0.65f, 1f);
            colors.disabledColor = new Color(0.32f, 0.32f, 0.32f, 0.65f);
            button.colors = colors;
            // The Action is wrapped in a lambda because onClick expects a UnityAction.
            button.onClick.AddListener(() => action());
            Label(image.transform, text, 5f, 0f, size, w - 10f, h, accent, TextAnchor.MiddleCenter, true);
            return button;
        }

        /// <summary>
        /// Creates a legacy UI Text with the built-in font, positioned by SetRect. By default it
        /// wraps horizontally and truncates vertically; callers override overflow where text must
        /// not be cut.
        /// </summary>
        private Text Label(Transform parent, string text, float x, float y, int size, float w, float h,
            Color color, TextAnchor align = TextAnchor.MiddleLeft, bool bold = false)
        {
            GameObject obj = new GameObject("Label", typeof(RectTransform), typeof(Text));
            obj.transform.SetParent(parent, false);
            SetRect((RectTransform)obj.transform, x, y, w, h);
            Text label = obj.GetComponent<Text>();
            label.font = font;
            label.text = text;
            label.fontSize = size;
            label.fontStyle = bold ? FontStyle.Bold : FontStyle.Normal;
            label.color = color;
            label.alignment = align;
            label.horizontalOverflow = HorizontalWrapMode.Wrap;
            label.verticalOverflow = VerticalWrapMode.Truncate;
            // Labels never take clicks, so text laid over buttons or sliders does not block them.
            label.raycastTarget = false;
            return label;
        }

        /// <summary>
        /// Basic building block: a plain Image with no sprite, so it renders as a solid rectangle
        /// of the given colour unless a caller assigns a sprite.
        /// </summary>
        private Image Panel(Transform parent, float x, float y, float w, float h, Color color)
        {
            GameObject obj = new GameObject("Panel", typeof(RectTransform), typeof(Image));
            obj.transform.SetParent(parent, false);
            SetRect((RectTransform)obj.transform, x, y, w, h);
            Image image = obj.GetComponent<Image>();
            image.color = color;
            return image;
        }

        /// <summary>
        /// Circles are decorative, so they never intercept clicks.
        /// </summary>
        private Image Circle(Transform parent, float x, float y, float w, float h, Color color)
        {
            Image image = Panel(parent, x, y, w, h, color);
            image.sprite = GetCircleSprite();
            image.raycastTarget = false;
            return image;
        }

        /// <summary>
        /// Draws a bevelled frame 4 units larger on every side, then a horizontally filled bar
        /// inside it. Callers drive fillAmount from the left edge, and it starts full.
        /// </summary>
        private Image Bar(Transform parent, float x, float y, float w, float h, Color color)
        {
            Module(parent, x - 4, y - 4, w + 8, h + 8, color);
            Image fill = Panel(parent, x, y, w, h, color);
            fill.sprite = GetSolidSprite();
            fill.type = Image.Type.Filled;
            fill.fillMethod = Image.FillMethod.Horizontal;
            fill.fillOrigin = 0;
            fill.fillAmount = 1f;
            return fill;
        }

        /// <summary>
        /// Anchors and pivots the rect at the parent's top-left corner and flips y. Example: x =
        /// 340, y = 52 becomes anchoredPosition (340, −52), so coordinates read like a screen
        /// layout measured downward from the top.
        /// </summary>
        private static void SetRect(RectTransform rt, float x, float y, float w, float h)
        {
            rt.anchorMin = new Vector2(0f, 1f);
            rt.anchorMax = new Vector2(0f, 1f);
            rt.pivot = new Vector2(0f, 1f);
            rt.anchoredPosition = new Vector2(x, -y);
            rt.sizeDelta = new Vector2(w, h);
        }

        /// <summary>
        /// A 4×4 all-white sprite that any Image can tint to a flat colour; built once, then
        /// returned from the static cache.
        /// </summary>
        private static Sprite GetSolidSprite()
        {
            if (solidSprite != null) return solidSprite;
            Texture2D texture = new Texture2D(4, 4, TextureFormat.RGBA32, false);
            texture.SetPixels(new Color[]
            {
                Color.white, Color.white, Color.white, Color.white, Color.white, Color.white, Color.white, Color.white,
                Color.white, Color.white, Color.white, Color.white, Color.white, Color.white, Color.white, Color.white
            });
            texture.Apply();
            solidSprite = Sprite.Create(texture, new Rect(0f, 0f, 4f, 4f), new Vector2(0.5f, 0.5f));
            return solidSprite;
        }

        /// <summary>
        /// Builds a 256×256 white disc with a soft edge. Alpha is (1 − d) × 18, clamped, where d is
        /// the distance from the centre over 128. It is fully opaque until d ≈ 0.944 (about 121 px)
        /// and fades to zero at 128 px, giving an antialiased rim about 7 px wide; corners beyond
        /// the rim are transparent.
        /// </summary>
        private static Sprite GetCircleSprite()
        {
            if (circleSprite != null) return circleSprite;
            Texture2D texture = new Texture2D(256, 256, TextureFormat.RGBA32, false);
            Color[] pixels = new Color[256 * 256];
            for (int y = 0; y < 256; y++)
            {
                for (int x = 0; x < 256; x++)
                {
                    float distance = Vector2.Distance(new Vector2(x, y), new Vector2(127.5f, 127.5f)) / 128f;
                    pixels[y * 256 + x] = new Color(1f, 1f, 1f, Mathf.Clamp01((1f - distance) * 18f));
                }
            }
            texture.SetPixels(pixels);
            texture.Apply();
            circleSprite = Sprite.Create(texture, new Rect(0f, 0f, 256f, 256f), new Vector2(0.5f, 0.5f));
            return circleSprite;
        }

        private static Sprite GetPanelSprite()
        {
            if (panelSprite != null) return panelSprite;
            Texture2D texture = new Texture2D(64, 64, TextureFormat.RGBA32, false);
            Color[] pixels = new Color[64 * 64];
            for (int y = 0; y < 64; y++)
            {
                for (int x = 0; x < 64; x++)
                {
                    // nearest is the pixel's distance to the closest texture edge; it decides the
                    // grey rim (below 3) and a dark inner line (exactly 4).
                    int nearest = Mathf.Min(Mathf.Min(x, 63 - x), Mathf.Min(y, 63 - y));
                    // Corner chamfer: a pixel is transparent when its summed distance to any
                    // corner is under 8. For example, (3, 3) sums to 6 and is cut, while (5, 5)
                    // sums to 10 and keeps full alpha.
                    bool cut = Mathf.Min(x + y, Mathf.Min(x + (63 - y), Mathf.Min(63 - x + y, 63 - x + (63 - y)))) < 8;
                    float alpha = cut ? 0f : 1f;
                    Color edge = nearest < 3 ? new Color(0.32f, 0.4f, 0.43f, alpha) : new Color(1f, 1f, 1f, alpha);
                    if (nearest == 4) edge = new Color(0.12f, 0.18f, 0.2f, alpha);
                    pixels[y * 64 + x] = edge;
                }
            }
            texture.SetPixels(pixels);
            texture.Apply();
            // 16-pixel borders on all sides make this a 9-slice sprite, so Sliced images stretch
            // only the middle and keep the chamfered corners and rim lines at a fixed size.
            panelSprite = Sprite.Create(texture, new Rect(0f, 0f, 64f, 64f), new Vector2(0.5f, 0.5f), 100f, 0, SpriteMeshType.FullRect, new Vector4(16f, 16f, 16f, 16f));
            return panelSprite;
        }

        /// <summary>
        /// Builds a dark brushed-metal background texture. Horizontal stripes come from sin(y ×
        /// 0.19) and fine grain from seeded noise, so the pattern is identical every run.
        /// </summary>
        private static Sprite GetMetalSprite()
        {
            if (metalSprite != null) return metalSprite;
            Texture2D texture = new Texture2D(256, 256, TextureFormat.RGBA32, false);
            Color[] pixels = new Color[256 * 256];
            System.Random r = new System.Random(43);
            for (int y = 0; y < 256; y++)
            {
                for (int x = 0; x < 256; x++)
                {
                    float brush = Mathf.Sin(y * 0.19f) * 0.008f;
                    float noise = (float)r.NextDouble() * 0.025f;
                    // Brightness ranges from about 0.047 to 0.088; red and green are then scaled
                    // down to 0.75 and 0.92 of it, which gives a cool tint.
                    float v = 0.055f + brush + noise;
                    pixels[y * 256 + x] = new Color(v * 0.75f, v * 0.92f, v, 1f);
                }
            }
            texture.SetPixels(pixels);
            // Repeat wrap lets the texture tile rather than clamp if it is sampled outside 0–1.
            texture.wrapMode = TextureWrapMode.Repeat;
            texture.Apply();
            metalSprite = Sprite.Create(texture, new Rect(0f, 0f, 256f, 256f), new Vector2(0.5f, 0.5f));
            return metalSprite;
        }

        /// <summary>
        /// Parses a six-digit hex colour after prepending '#'. The boolean result is ignored, so
        /// the palette relies on every string passed here being valid.
        /// </summary>
        private static Color Hex(string hex)
        {
            ColorUtility.TryParseHtmlString("#" + hex, out Color color);
            return color;
        }
    }
}
