/*
 * Turns voice, touch, remote gesture and eye-gaze input into indexes into appConfig.commands and
 * passes them to runCommand, which counts use per modality, slides in a message window with a tone
 * and launches a browser video or a volume tool. A 100 ms animation timer moves the window through
 * opening, opened and closing, using the fields that showWindow and closeWindow set. A feedback
 * timer picks a weighted-random tip or encouragement from the usage counts and from weights that
 * EEG trends adjust. Commands, events and EEG frames are appended as XML lines to per-day
 * experiment files.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Xml.Serialization;
using System.Windows.Media;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Threading;
using Gma.System.MouseKeyHook;
using System.Reflection;
using System.Timers;
using System.Windows.Controls;
using System.Windows.Automation.Peers;
using System.Diagnostics;
using NAudio.Wave;
using System.Linq;
using System.Web.Helpers;
using Fleck;
using System.Media;
using System.Windows.Forms;

namespace MotorSkill
{
    public partial class MotorSkillApp
    {
		/// <summary>
		/// Deserialized from config.xml in loadConfigData; every later step reads it, so it must be
		/// loaded before any modality starts. The command-line argument may clear its enable flags.
		/// </summary>
		private AppConfig appConfig;

		/// <summary>
		/// Per-day log file name, set in loadConfigData as subject_year_month_day.xml; while it is
		/// empty, log writes only to the console.
		/// </summary>
		public string appMainFileName="";

        /// <summary>
        /// The status window is 400 by 400 WPF units and, when hidden, is parked just past the
        /// right screen edge.
        /// </summary>
        private const double WINDOW_WIDTH = 400;
        private const double WINDOW_HEIGHT = 400;
        private const double FULL_WINDOW_HEIGHT = 500;

        /// <summary>
        /// Tray icon with Configure, Analyze and Exit items; clicking it reopens the status window,
        /// and it is disposed when the window closes.
        /// </summary>
        private NotifyIcon nIcon;

        /// <summary>
        /// Display labels indexed by the MODALITIES enum; the command-line filter matches these
        /// labels as substrings, so their spelling is part of how the app is launched.
        /// </summary>
        private readonly string[] MODALITIES_NAME={"Voce","Gest","Ochi","EEG","Încurajare" };
        /// <summary>
        /// Must equal the length of MODALITIES_NAME, the enum and the three control arrays, which
        /// are all indexed together.
        /// </summary>
        private const int MODALITIES_NUMBER = 5;
        private enum MODALITIES
        {
            VOICE,
            GESTURE,
            EYE,
            EEG,
            ENCOURAGEMENT
        };
        /// <summary>
        /// Availability per modality, set by the test-and-start methods and by remote client
        /// connect and disconnect; the encouragement slot is never set here, and its image is not
        /// assigned during setup.
        /// </summary>
        private bool[] modalitiesStatus = new bool[MODALITIES_NUMBER];
        /// <summary>
        /// Commands run per modality, incremented in runCommand; chooseFeedback compares the voice,
        /// gesture and eye counts to name the least- and most-used modality.
        /// </summary>
        private int[] modalitiesFrequency = new int[MODALITIES_NUMBER];

        private Grid[] modalitiesRows;
        private System.Windows.Controls.TextBox[] modalitiesTexts;
        private Image[] modalitiesStatusImages;

        /// <summary>
        /// True for the full status panel and for command banners; false only for encouragement-row
        /// banners, which show at the top with a smaller font and the encouragement tone.
        /// </summary>
        private bool isActionMessage = true;

        private const int BIG_FONT_SIZE = 40;
        private const int MEDIUM_FONT_SIZE = 26;
        private const int SMALL_FONT_SIZE = 20;

        private System.Timers.Timer animationTimer;
        /// <summary>
        /// Milliseconds per animation tick; showWindow and closeWindow copy their arguments here,
        /// and animationTick uses it to size steps and to count ttl down.
        /// </summary>
        private static long tickTime;
        private const long ANIMATION_TICK_TIME = 100; //100ms
        private const long ANIMATION_TIME = 500; //500ms
        /// <summary>
        /// Time a full-width slide should take; a partial slide is scaled to the distance
        /// remaining.
        /// </summary>
        private static long animationTime;

        /// <summary>
        /// Remaining visible time while OPENED; each tick subtracts tickTime, and at zero or below
        /// the window starts closing.
        /// </summary>
        private static long ttl = 0; // ms
        private const long MAX_TTL = 2000; //In millis

        /// <summary>
        /// Stored as an int in windowState and compared through casts in animationTick.
        /// </summary>
        private enum windowStates
        {
            CLOSED,
            CLOSING,
            OPENING,
            OPENED
        }
        /// <summary>
        /// Starts at 0, which is CLOSED; only animationTick, showWindow and closeWindow change it.
        /// </summary>
        private int windowState;

        /// <summary>
        /// Primary screen size in WPF device-independent units; the window slides along the right
        /// edge and the eye-gaze targets sit on its border.
        /// </summary>
        public static readonly double SCREEN_WIDTH = SystemParameters.PrimaryScreenWidth;
        public static readonly double SCREEN_HEIGHT = SystemParameters.PrimaryScreenHeight;

        /// <summary>
        /// Left values for fully shown (right edge flush with the screen) and fully hidden (just
        /// past the right edge).
        /// </summary>
        private readonly double MIN_LEFT = SCREEN_WIDTH - WINDOW_WIDTH;
        private readonly double MAX_LEFT = SCREEN_WIDTH;

        
        /// <summary>
        /// Disposed and recreated on every showWindow call, so a new message's tone replaces any
        /// previous one.
        /// </summary>
        private IWavePlayer audioAnimationPlayer;
        private AudioFileReader audioAnimationReader;

        //Voice
        public readonly int SAMPLE_RATE = 16000;
        /// <summary>
        /// Mono at 16 kHz matches both the Linear16 config sent to the speech service and the
        /// capture WaveFormat; the two must stay in step.
        /// </summary>
        public readonly int CHANNELS = 1;

        //Voice times
        private string lastVoiceCmd = "";
        /// <summary>
        /// Last accepted voice phrase and when it was accepted; the same phrase is ignored until
        /// voiceCommandLength ms have passed, because interim results repeat a phrase while it is
        /// being spoken.
        /// </summary>
        private long lastVoiceCmdEnd = 0;
        

        //Eye
        public static readonly int WPF_DPI = 96;
        public static readonly double INCH_TO_CM = 2.54;
        /// <summary>
        /// Reads the non-public static DpiX and Dpi properties of SystemParameters by reflection;
        /// if either were absent, GetProperty would return null and static initialization would
        /// fail.
        /// </summary>
        public static readonly int WIN_DPI_X = (int)typeof(SystemParameters).GetProperty("DpiX", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null, null);
        public static readonly int WIN_DPI_Y = (int)typeof(SystemParameters).GetProperty("Dpi", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null, null);
        /// <summary>
        /// Scale factors between physical pixels and WPF units; at 144 DPI, WIN_TO_WPF_X is 96/144
        /// ≈ 0.667, so a 1500 px gaze x becomes 1000 WPF units.
        /// </summary>
        public static readonly double WIN_TO_WPF_X = (double)WPF_DPI / WIN_DPI_X;
        public static readonly double WIN_TO_WPF_Y = (double)WPF_DPI / WIN_DPI_Y;
        public static readonly double WPF_TO_WIN_X = 1 / WIN_TO_WPF_X;
        public static readonly double WPF_TO_WIN_Y = 1 / WIN_TO_WPF_Y;

        /// <summary>
        /// Half a centimetre in WPF units: 0.5 / 2.54 × 96 ≈ 18.9, used to place eye-gaze targets
        /// just outside the screen edge.
        /// </summary>
        public static readonly double BEZEL_OFFSET_X = 0.5 / INCH_TO_CM * WPF_DPI;
        public static readonly double BEZEL_OFFSET_Y = 0.5 / INCH_TO_CM * WPF_DPI;

        /// <summary>
        /// Created in testAndStartEyeGazeRecording before the tracker opens, since onEyeTrackerData
        /// hands every valid point to it.
        /// </summary>
        private EyeCommandEngine eng;
        /// <summary>
        /// One eye code per command, in the same order as appConfig.commands; filled in
        /// loadConfigData and handed to the eye engine.
        /// </summary>
        public static string[] eyeDictionary;
        /// <summary>
        /// Null until startEyeTrackerRecording runs; set back to null on stop, so a second stop
        /// does nothing.
        /// </summary>
        private EyeTrackerDataStream eyeTrackerDataStream = null;

        /// <summary>
        /// Passed unchanged to the eye engine's algorithm field.
        /// </summary>
        private int eyeAlgorithm = 1;
		
		/// <summary>
		/// Appending writer for the day's EEG file; stays null if EEG never starts, and
		/// isFileEnableForWriting checks for that before each write.
		/// </summary>
		private StreamWriter eegFile=null;
        /// <summary>
        /// Static lock held around each EEG frame write and flush.
        /// </summary>
        private static ReaderWriterLockSlim eegStreamLock = new ReaderWriterLockSlim();

        public string appEEGFileName="";
        /// <summary>
        /// Holds the trial stream during the availability probe, then is replaced by the recording
        /// stream.
        /// </summary>
        private EEGDataStream eegDataStream = null;

        //Gesture
        public readonly int MAX_STROKES = 100;

        /// <summary>
        /// Completed strokes in the current gesture; a mouse-down fills strokes[strokesCount] and a
        /// mouse-up advances it, so it also indexes the stroke in progress.
        /// </summary>
        private int strokesCount = 0;
        private List<Point>[] strokes;

        /// <summary>
        /// True between a global mouse-down and mouse-up, so moves are recorded only while pressed.
        /// </summary>
        private bool isTouchPressed = false;
        /// <summary>
        /// Global MouseKeyHook source that captures mouse events system-wide, not only over this
        /// window.
        /// </summary>
        IKeyboardMouseEvents m_GlobalHook;
        /// <summary>
        /// Restarted after each stroke; when it elapses without another mouse-down, the stroke
        /// count is turned into a command.
        /// </summary>
        private System.Timers.Timer testTouchGesture;

        /// <summary>
        /// Listens for a remote touch client; webSocket holds only the most recent connection.
        /// </summary>
        private WebSocketServer webServer;
        private IWebSocketConnection webSocket;

        //Feedback
        private System.Timers.Timer feedbackTimer;
        private const int FEEDBACK_TICK_TIME = 100;//100 ms
        /// <summary>
        /// Used for the random early trigger in feedbackTick and for picking message texts.
        /// </summary>
        private System.Random feedbackRandom;

        private const int AVERAGE_TIME_BETWEEN_FEEDBACK = 250000;//4 minutes
        /// <summary>
        /// From MIN to MAX there are 1000 ticks of 100 ms, each with a 1 in 2500 chance, so about
        /// one gap in three (1 − e^−0.4 ≈ 0.33) ends before the forced MAX.
        /// </summary>
        private const int MAX_TIME_BETWEEN_FEEDBACK = 300000;//5 minutes
        private const int MIN_TIME_BETWEEN_FEEDBACK = 200000;//3 minutes
        /// <summary>
        /// Values index feedbackMessageProbability and the three weight tables; chooseFeedback
        /// compares LoadedDie results against them.
        /// </summary>
        private enum FEEDBACK_TYPES
        {
            NONE,
            ENCOURAGEMET,
            TIP_GENERAL,
            TIP_MIN,
            TIP_MAX
        };
        /// <summary>
        /// Must match the enum and the length of each weight table.
        /// </summary>
        public const int FEEDBACK_TYPES_NUMBER = 5;
        /// <summary>
        /// Current weights per type, set to the defaults at startup and moved between the MIN and
        /// MAX tables by analyzeEegHistory.
        /// </summary>
        private int[] feedbackMessageProbability = new int[FEEDBACK_TYPES_NUMBER];
        /// <summary>
        /// Defaults: NONE 20, ENCOURAGEMET 40, TIP_GENERAL 20, TIP_MIN 10, TIP_MAX 10; drawing NONE
        /// records a feedback turn without showing anything.
        /// </summary>
        private readonly int[] DEFAULT_FEEDBACK_MESSAGE_PROBABILITY = { 20, 40, 20, 10, 10 };
        private readonly int[] MIN_FEEDBACK_MESSAGE_PROBABILITY = { 20, 30, 10, 10, 10 };
        private readonly int[] MAX_FEEDBACK_MESSAGE_PROBABILITY = { 20, 50, 20, 15, 15 };
        public readonly string[] ENCOURAGEMENT_MESSAGES = { "Te descurci foarte bine!", "Este în regulă", "Interacționezi bine cu aplicația.", "Aplicația te ajută!", "Continuă să folosești \ncomenzile!", "Ritmul de lucru e bun!" };
        public readonly string[] TIP_GENERAL_MESSAGES = { "Știai că poți \nalterna modalitățile?", "Știai că poți să configurezi \npropriile comenzi.", "Știai că sistemul se adaptează \npe măsură ce îl folosești?", "Știai că poți să dezactivezi \nanumite modalități?" };
        /// <summary>
        /// TIP_MIN texts end with a line break and TIP_MAX texts with a space, because
        /// chooseFeedback appends a modality label.
        /// </summary>
        public readonly string[] TIP_MIN_MESSAGES = { "Poți folosi și modalitatea\n", "Încearcă și modalitatea\n", "Te-ar putea ajuta și modalitatea\n" };
        public readonly string[] TIP_MAX_MESSAGES = { "Te descurci foarte bine \ncu modalitatea ", "Observ că preferi \nmodalitatea ", "Execuți bine comenzi \ncu modalitatea " };
        /// <summary>
        /// Every feedback turn, NONE included, in order; only the last entry is read, for its
        /// timestamp and so its type is not repeated.
        /// </summary>
        private List<FeedbackMessage> feedbackMessages;

        //Videos
        public readonly string[] VIDEOS_ADDRESSES = {"https://www.youtube.com/embed/4KUBX5GwV3M?autoplay=1",
            "https://www.youtube.com/embed/PO3IHpiL5xo?autoplay=1",
            "https://www.youtube.com/embed/NvR9YOpDG4A?autoplay=1",
            "https://www.youtube.com/embed/WhZhEsXJY5M?autoplay=1",
            "https://www.youtube.com/embed/chppF5jqKNw?autoplay=1" };
        /// <summary>
        /// Current entry in VIDEOS_ADDRESSES; command 0 resets it to 0, and commands 1 and 2 step
        /// it, clamped to the list bounds.
        /// </summary>
        public int videoAddressesIndex = 0;
        
        /// <summary>
        /// CodeBase is a URI string, so paths derived from BASE_PATH go through new Uri(...), with
        /// LocalPath for file APIs, rather than being used directly.
        /// </summary>
        public static readonly string BASE_PATH = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetName().CodeBase);
        public static readonly string CONFIG_FILE_NAME = BASE_PATH+"\\config\\config.xml";
        public static readonly string IMAGES_PATH = "\\img\\";
        public static readonly string AUDIO_PATH = "\\audio\\";
        /// <summary>
        /// Relative path, resolved against the current directory rather than BASE_PATH.
        /// </summary>
        public static readonly string SOFT_PATH = "soft\\";
        public static readonly string SOFT_VOLUME_INDICATOR_PATH = SOFT_PATH + "VolumeIndicator\\VolumeIndicator.exe";
        public static readonly string SOFT_VOLUME_SETTER_PATH = SOFT_PATH + "\\SetVol\\SetVol.exe";
        /// <summary>
        /// Fixed absolute path of the browser that the video commands launch.
        /// </summary>
        public static readonly string SOFT_CHROME_PATH = "C:\\Program Files (x86)\\Google\\Chrome\\Application\\chrome.exe";
        public static readonly string ICON_FILE_NAME= BASE_PATH + IMAGES_PATH + "icon.ico";
        public static readonly string STATE_AVAILABLE_FILE_NAME= BASE_PATH + IMAGES_PATH + "stateAvailable.png";
        public static readonly string STATE_UNAVAILABLE_FILE_NAME = BASE_PATH + IMAGES_PATH + "stateUnavailable.png";
        /// <summary>
        /// Folder for the day's XML log and EEG file; log and startEEGRecording write here and
        /// Analyze reads from it.
        /// </summary>
        public static readonly string EXPERIMENT_PATH = BASE_PATH + "\\experiment\\";
        public static readonly string AUDIO_ENCOURAGEMENT_PATH = BASE_PATH + AUDIO_PATH + "messageToneEncouragement.mp3";
        public static readonly string AUDIO_ACTION_PATH = BASE_PATH + AUDIO_PATH + "messageToneAction.mp3";

        /// <summary>
        /// Reads config.xml into appConfig, derives the day's file names, builds the eye dictionary
        /// and the stroke and feedback stores, applies the command-line modality filter and
        /// launches the volume indicator. Nothing here catches, so a missing or invalid config
        /// throws out of the constructor.
        /// </summary>
        private void loadConfigData()
        {
            //Load xml  
            using (FileStream fileStream = File.OpenRead(new Uri(CONFIG_FILE_NAME).LocalPath))
            {
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(AppConfig));
                appConfig = (AppConfig) xmlSerializer.Deserialize(fileStream);
            }

            // Round-trips the current time through its string form; only day, month and year are
            // used, with no zero padding, so month 3 and day 5 give year_3_5.
            DateTime dateNow = Convert.ToDateTime(DateTime.Now.ToString());
            String day = dateNow.Day.ToString();
            String month = dateNow.Month.ToString();
            String year = dateNow.Year.ToString();

            // Both names share subject and date, so every run on the same day appends to the same
            // files.
            appMainFileName = appConfig.subjectName + "_" + year + "_" + month + "_" + day + ".xml";
            appEEGFileName = appConfig.subjectName + "_" + year + "_" + month + "_" + day + "_EEG.xml";

			//1. init eye commands array
			eyeDictionary = new string[appConfig.commands.Length];
			// Index i must stay aligned with appConfig.commands, because eye matches are mapped
			// back by comparing codes in command order.
			for (int i = 0; i < appConfig.commands.Length; i++)
			{
				eyeDictionary[i] = appConfig.commands[i].eye;
			}

            //2. init the strokes stack
            strokes = new List<Point>[MAX_STROKES];

			//3. init feedback messages stack
			feedbackMessages=new List<FeedbackMessage>();

            //4. if start for 1 modality
            if(Environment.GetCommandLineArgs().Length>1)
            {
                // The first argument is matched by substring, so an argument such as Voce+Ochi
                // keeps voice and eye and disables gesture and EEG; with no argument the config
                // flags stand.
                String modalitiesToStart= Environment.GetCommandLineArgs()[1];

                if(!modalitiesToStart.Contains(MODALITIES_NAME[(int)MODALITIES.EEG]))
                {
                    appConfig.isEEGInputEnabled = false;
                }
                if (!modalitiesToStart.Contains(MODALITIES_NAME[(int)MODALITIES.VOICE]))
                {
                    appConfig.isVoiceInputEnabled = false;
                }

                if (!modalitiesToStart.Contains(MODALITIES_NAME[(int)MODALITIES.GESTURE]))
                {
                    appConfig.isGestureInputEnabled = false;
                }

                if (!modalitiesToStart.Contains(MODALITIES_NAME[(int)MODALITIES.EYE]))
                {
                    appConfig.isEyeInputEnabled = false;
                }
            }

            //5. start volume indicator
            Process.Start(SOFT_VOLUME_INDICATOR_PATH);
		}

        /// <summary>
        /// Positions the hidden window, wires the row, text and image arrays, builds the tray menu,
        /// starts the animation and feedback timers, sets the status images and plays the startup
        /// reveal. Must run after the modality start calls, whose flags it reads.
        /// </summary>
        private void initializeCustomGUIComponents()
        {
            Height = WINDOW_HEIGHT;
            Width = WINDOW_WIDTH;
            
            // Left at SCREEN_WIDTH with opacity 0 is the CLOSED position; the first showWindow
            // slides the window in from here.
            Left = SCREEN_WIDTH;
            Top = SCREEN_HEIGHT - WINDOW_HEIGHT;
            Opacity = 0;

            Closed += onMainFormClosed;
            MouseDoubleClick += onMainFormDoubleClick;

			// Array order must match the MODALITIES enum, because showWindow indexes all three
			// arrays by modality number.
			modalitiesRows = new Grid[] { rowVoice, rowGesture, rowEyeGaze, rowEeg,rowEncouragement };
			modalitiesTexts = new System.Windows.Controls.TextBox[] { txtVoice, txtGesture, txtEyeGaze, txtEeg, txtEncouragement};
			modalitiesStatusImages = new Image[] { imgVoiceStatus, imgGestureStatus, imgEyeGazeStatus, imgEegStatus, imgEncouragementStatus };

			//System tray icon
			nIcon = new NotifyIcon();
            // With the taskbar button off, the tray icon is the visible handle for reopening the
            // window.
            ShowInTaskbar = false;
            nIcon.Visible = true;
            nIcon.Icon = new System.Drawing.Icon(new Uri(ICON_FILE_NAME).LocalPath);
            System.Windows.Forms.ContextMenu cm = new System.Windows.Forms.ContextMenu();
            cm.MenuItems.Add(0, new System.Windows.Forms.MenuItem("Configure", onIconMenuConfigClick));
            cm.MenuItems.Add(1, new System.Windows.Forms.MenuItem("Analyze", onIconMenuAnalyzeClick));
            cm.MenuItems.Add(2, new System.Windows.Forms.MenuItem("Exit", onIconMenuExitClick));
            nIcon.ContextMenu = cm;
			// MouseClick fires for left and right clicks, so either reopens the full status panel;
			// a right click also shows the context menu.
			nIcon.MouseClick += onIconMouseClick;

            //Window animation
            animationTimer = new System.Timers.Timer();
            // System.Timers.Timer fires on a pool thread, so animationTick marshals onto the
            // dispatcher before touching window properties.
            animationTimer.Interval = ANIMATION_TICK_TIME;
            animationTimer.Elapsed += animationTick;
            animationTimer.Start();

            //Images
            BitmapImage stateAvailable = new BitmapImage(new Uri(STATE_AVAILABLE_FILE_NAME));
            BitmapImage stateUnavailable = new BitmapImage(new Uri(STATE_UNAVAILABLE_FILE_NAME));
            // Status images are chosen once, here; a later remote client connect or disconnect
            // changes the flag but not the image. The startup reveal below slides over 1000 ms and
            // stays 5000 ms.
            imgEegStatus.Source = modalitiesStatus[(int)MODALITIES.EEG]? stateAvailable: stateUnavailable;
			imgEyeGazeStatus.Source = modalitiesStatus[(int)MODALITIES.EYE] ? stateAvailable : stateUnavailable;
			imgVoiceStatus.Source = modalitiesStatus[(int)MODALITIES.VOICE] ? stateAvailable : stateUnavailable;
			imgGestureStatus.Source = modalitiesStatus[(int)MODALITIES.GESTURE] ? stateAvailable : stateUnavailable;

			//On program start, show status
			showWindow(ANIMATION_TICK_TIME, 1000, 5000);

            //Start
            log("app", "start");

            //Feedback frequency
            feedbackTimer = new System.Timers.Timer();
            feedbackTimer.Interval = FEEDBACK_TICK_TIME;
            feedbackTimer.Elapsed += feedbackTick;
            // The first tick only records a NONE entry, and the random draw cannot happen until
            // 200 s later, so feedbackRandom and the weights set below are ready before
            // chooseFeedback needs them.
            feedbackTimer.Start();

            //Random generator for feedback
            feedbackRandom = new System.Random();

            //Feedback cuantity
            for (int i = 0; i < FEEDBACK_TYPES_NUMBER; i++)
            {
                // Copies the defaults so analyzeEegHistory can change the working weights without
                // touching the tables.
                feedbackMessageProbability[i] = DEFAULT_FEEDBACK_MESSAGE_PROBABILITY[i];
            }
        }

        /// <summary>
        /// Runs every 100 ms on a timer thread and marshals onto the UI thread. OPENING moves Left
        /// toward MIN_LEFT, CLOSING toward MAX_LEFT, and OPENED counts ttl down; CLOSED does
        /// nothing.
        /// </summary>
        private void animationTick(Object sender, System.EventArgs e)
        {
            this.Dispatcher.Invoke(new Action(()=> {
                double lastLeft = Left;
                switch (windowState)
                {
                    case (int)windowStates.OPENED:
                        // With the defaults, 2000 ms of ttl at 100 ms per tick closes the window
                        // after 20 ticks.
                        ttl -= tickTime;

                        if (ttl <= 0)
                        {
                            closeWindow(ANIMATION_TICK_TIME, ANIMATION_TIME);
                        }
                        break;
                    case (int)windowStates.OPENING:
                        if (Left > MIN_LEFT)
                        {
                            // Steps are recomputed from the remaining distance, so step always
                            // equals WINDOW_WIDTH × tickTime / animationTime: with defaults 400 ×
                            // 100 / 500 = 80 units per tick, 5 ticks for a full open; the 1000 ms
                            // startup reveal moves 40 per tick.
                            double positionDistance = (Left - MIN_LEFT) / WINDOW_WIDTH * animationTime;

                            double steps = positionDistance / tickTime;

                            double step = (Left - MIN_LEFT) / steps;
                            // Opacity rises by the remaining gap divided by the remaining steps;
                            // from 0 over 5 steps that is 0.2 per tick.
                            double opacityStep = (1 - Opacity) / steps;

                            Left = Left - step;
                            Opacity = Opacity + opacityStep;
                        }
                        else
                        {
                            // Once Left reaches MIN_LEFT the state flips to OPENED, and the ttl
                            // countdown starts on the next tick.
                            windowState = (int)windowStates.OPENED;
                        }
                        break;
                    case (int)windowStates.CLOSING:
                        if (Left < MAX_LEFT)
                        {
                            // Mirror of opening: step is again WINDOW_WIDTH × tickTime /
                            // animationTime, and opacity falls by its current value divided by the
                            // remaining steps.
                            double positionDistance = (MAX_LEFT - Left) / WINDOW_WIDTH * animationTime;

                            double steps = positionDistance / tickTime;

                            double step = (MAX_LEFT - Left) / steps;
                            double opacityStep = Opacity / steps;

                            Left = Left + step;
                            Opacity = Opacity - opacityStep;
                        }
                        else
                        {
                            // CLOSED has no case, so the window stays off-screen until showWindow
                            // is called again.
                            windowState = (int)windowStates.CLOSED;
                        }
                        break;
                }
            }));
        }

        /// <summary>
        /// Prepares content and starts an OPENING animation. With modalityNumber at its default it
        /// shows the full 400-high panel with every row; otherwise a 100-high banner with only that
        /// row, spanning both columns and showing message. Calling it while open or closing
        /// restarts opening from the current position and resets ttl; background callers wrap it in
        /// Dispatcher.Invoke.
        /// </summary>
        void showWindow(long _tickTime = ANIMATION_TICK_TIME, long _animationTime = ANIMATION_TIME, long _timeToLive = MAX_TTL, int modalityNumber=MODALITIES_NUMBER, string message="")
        {
            isActionMessage = true;
			string audioMessageTonePath = AUDIO_ACTION_PATH;
            //All messages
            if (modalityNumber >= MODALITIES_NUMBER)
            {
                Top = SCREEN_HEIGHT - WINDOW_HEIGHT;
				Height = WINDOW_HEIGHT;
                for (int i = 0; i < MODALITIES_NUMBER; i++)
                {
                    modalitiesRows[i].Visibility = System.Windows.Visibility.Visible;
                    // Rows are placed back in enum order because banner mode moves the chosen row
                    // to grid row 0.
                    modalitiesRows[i].SetValue(Grid.RowProperty, i);
                    modalitiesTexts[i].SetValue(Grid.ColumnSpanProperty, 1);
                    modalitiesTexts[i].Text = MODALITIES_NAME[i];
					modalitiesTexts[i].FontSize = BIG_FONT_SIZE;

                    modalitiesStatusImages[i].Visibility = System.Windows.Visibility.Visible;
                }
            }
            else
            {
                //Action message
                isActionMessage = modalityNumber < (int)MODALITIES.ENCOURAGEMENT; // smaller than 4

                // Action banners sit on the bottom edge, encouragement banners at the top (Top 0).
                Height = 100;
                Top = isActionMessage ? (SCREEN_HEIGHT - Height):0;

                for (int i = 0; i < MODALITIES_NUMBER; i++)
                {
                    // All rows are hidden first so only the chosen one shows; its status image is
                    // hidden too so the text can use both columns.
                    modalitiesRows[i].Visibility = System.Windows.Visibility.Hidden;
                }
                modalitiesRows[modalityNumber].Visibility = System.Windows.Visibility.Visible;
                modalitiesRows[modalityNumber].SetValue(Grid.RowProperty, 0);
                
                modalitiesTexts[modalityNumber].SetValue(Grid.ColumnSpanProperty, 2);
                modalitiesTexts[modalityNumber].Text = message;
                modalitiesTexts[modalityNumber].FontSize = isActionMessage? MEDIUM_FONT_SIZE: SMALL_FONT_SIZE;

                modalitiesStatusImages[modalityNumber].Visibility = System.Windows.Visibility.Hidden;


                //Set audio tone depending on message type
                if (!isActionMessage)
                {
					audioMessageTonePath = AUDIO_ENCOURAGEMENT_PATH;
                }
			}
            
            //Animation
            tickTime = _tickTime;
            animationTime = _animationTime;
            ttl = _timeToLive;
            windowState = (int)windowStates.OPENING;

            //Audio message tone
			audioAnimationPlayer?.Dispose();
			audioAnimationReader?.Dispose();
			// The tone file is reopened on every call; if it cannot be read, the exception leaves
			// showWindow after the animation state is already set.
			audioAnimationReader = new AudioFileReader(new Uri(audioMessageTonePath).LocalPath);
			audioAnimationPlayer = new WaveOut();
			audioAnimationPlayer.Init(audioAnimationReader);
			audioAnimationPlayer.Play();
		}

        /// <summary>
        /// Runs every 100 ms on a timer thread. The first tick records a NONE entry so Last()
        /// always has something to read; after that, feedback is chosen when the last entry is at
        /// least 300 s old, or with 1 in 2500 odds per tick once it is 200 s old.
        /// </summary>
        private void feedbackTick(Object sender, System.EventArgs e)
        {
            if (feedbackMessages.Count==0)
            {
                sendFeedback((int)FEEDBACK_TYPES.NONE, "");//Send empty feedback to initialize stack
            }

            //Get last message time
            long currentTimestamp = AppConfig.getMsDateTime();
            long lastFeedbackMessageTimestamp = feedbackMessages.Last().timestamp;

            //If time exceeds max Time since last feeback, then show feedback //important only after last message
            long deltaMessagesTime = currentTimestamp - lastFeedbackMessageTimestamp;

            // The && short-circuits, so the random draw happens only between MIN and MAX; at 250 s
            // each tick fires only when Next(2500) returns 0, and at 300 s it fires
            // unconditionally.
            if (deltaMessagesTime >= MAX_TIME_BETWEEN_FEEDBACK || (deltaMessagesTime >= MIN_TIME_BETWEEN_FEEDBACK && feedbackRandom.Next(2500)==0))
            {
                chooseFeedback();
            }
        }
        
        /// <summary>
        /// Finds the least- and most-used available modality, draws a type from the weighted die,
        /// redraws while the type repeats the last one or needs a modality when none is available,
        /// then builds the text and passes it to sendFeedback.
        /// </summary>
        void chooseFeedback()
        {
            int maxActiveModality = -1;
            int minActiveModality = -1;
            int minFreq=int.MaxValue;
            int maxFreq = -1;
            // MODALITIES_NUMBER − 2 is 3, covering VOICE, GESTURE and EYE. Strict comparisons keep
            // the first index on ties: with counts voice 2, gesture 0, eye 0, the minimum is
            // gesture and the maximum voice.
            for (int i = 0; i < MODALITIES_NUMBER-2; i++)
            {
                if (modalitiesStatus[i])
                {
                    if (minFreq > modalitiesFrequency[i])
                    {
                        minFreq = modalitiesFrequency[i];
                        minActiveModality = i;
                    }

                    if (maxFreq < modalitiesFrequency[i])
                    {
                        maxFreq = modalitiesFrequency[i];
                        maxActiveModality = i;
                    }
                }
            }

            //Probabilty for each type to occur
            LoadedDie die = new LoadedDie(feedbackMessageProbability);

            //Select message
            string messageToShow = "";

            //avoid repetitions for selected feedback choice
            int type;
            // Every weight table keeps each type at 10 or more, and at least two types remain
            // after the exclusions, so the loop ends; because the startup entry is NONE, the first
            // feedback drawn is never NONE.
            do
            {
                type = die.NextValue();
            }
            while (type == feedbackMessages.Last().type || (minActiveModality < 0 && (type == (int)FEEDBACK_TYPES.TIP_MIN || type == (int)FEEDBACK_TYPES.TIP_MAX)));

            switch (type)
            {
                // NONE shows nothing but is still recorded by sendFeedback, which restarts the
                // feedback interval.
                case (int)FEEDBACK_TYPES.NONE:
                    break;
                case (int)FEEDBACK_TYPES.ENCOURAGEMET:
                    messageToShow = ENCOURAGEMENT_MESSAGES[feedbackRandom.Next(ENCOURAGEMENT_MESSAGES.Length)];
                    break;
                case (int)FEEDBACK_TYPES.TIP_GENERAL:
                    messageToShow = TIP_GENERAL_MESSAGES[feedbackRandom.Next(TIP_GENERAL_MESSAGES.Length)];
                    break;
                case (int)FEEDBACK_TYPES.TIP_MIN:
                    // minActiveModality is valid here because the loop above rejects TIP_MIN and
                    // TIP_MAX when no modality is available.
                    messageToShow = TIP_MIN_MESSAGES[feedbackRandom.Next(TIP_MIN_MESSAGES.Length)] + MODALITIES_NAME[minActiveModality];
                    break;
                case (int)FEEDBACK_TYPES.TIP_MAX:
                    messageToShow = TIP_MAX_MESSAGES[feedbackRandom.Next(TIP_MAX_MESSAGES.Length)] + MODALITIES_NAME[maxActiveModality];
                    break;
            }

            this.sendFeedback(type, messageToShow);
        }

        /// <summary>
        /// Records the turn with the current time before showing it, so the record, not the
        /// display, resets the interval in feedbackTick. Dispatcher.Invoke blocks the timer thread
        /// until the UI thread has run showWindow.
        /// </summary>
        private void sendFeedback(int type, String message)
        {
            feedbackMessages.Add( new FeedbackMessage(AppConfig.getMsDateTime(), type));

            if (type != (int)FEEDBACK_TYPES.NONE)
            {
                this.Dispatcher.Invoke(new Action(() => {
                    //Show window 
                    showWindow(ANIMATION_TICK_TIME, ANIMATION_TIME, MAX_TTL, (int)MODALITIES.ENCOURAGEMENT, message);
                }));
            }
        }

        /// <summary>
        /// Only switches to CLOSING; animationTick does the movement on later ticks.
        /// </summary>
        private void closeWindow(long _tickTime= ANIMATION_TICK_TIME, long _animationTime= ANIMATION_TIME)
        {
            tickTime = _tickTime;
            animationTime = _animationTime;
            windowState = (int)windowStates.CLOSING;
        }

        /// <summary>
        /// A double click hides the window before its ttl runs out.
        /// </summary>
        private void onMainFormDoubleClick(object sender, EventArgs e)
        {
            closeWindow(ANIMATION_TICK_TIME, ANIMATION_TIME);
        }

        /// <summary>
        /// Reopens the full status panel with the default slide time and ttl.
        /// </summary>
        private void onIconMouseClick(Object Sender, System.Windows.Forms.MouseEventArgs e)
        {
            showWindow(ANIMATION_TICK_TIME, ANIMATION_TIME, MAX_TTL);
           
        }

        /// <summary>
        /// Edits take effect only after a restart, because the config is read once, in
        /// loadConfigData.
        /// </summary>
        private void onIconMenuConfigClick(Object sender, System.EventArgs e)
        {
            //Open the config file with the system's program for it
            Process.Start(new Uri(CONFIG_FILE_NAME).LocalPath);
        }

        /// <summary>
        /// Each log entry is written with a leading newline, so the file starts with an empty line;
        /// empty lines are skipped, and each remaining line is converted and written to a .csv
        /// beside the log.
        /// </summary>
        private void onIconMenuAnalyzeClick(Object sender, System.EventArgs e)
        {
            //Export today's experiment log to CSV, one line per logged element
            string experimentFileName = new Uri(EXPERIMENT_PATH + appMainFileName).LocalPath;
            File.WriteAllLines(Path.ChangeExtension(experimentFileName, ".csv"), File.ReadAllLines(experimentFileName).Where(line => line != "").Select(AppConfig.convertXMLToCSV));
        }
        
        private void onIconMenuExitClick(Object sender, System.EventArgs args)
        {
            // Close raises Closed, whose handler disposes the tray icon and stops the devices.
            this.Close();
        }

        /// <summary>
        /// Tears down in order: tray icon, the gRPC environment used by the speech client, eye
        /// tracker, EEG, then logs the stop. The two gRPC shutdown calls are started but not
        /// awaited.
        /// </summary>
        private void onMainFormClosed(Object sender, System.EventArgs args)
        {
            // Kill icon
            nIcon.Dispose();

            Grpc.Core.GrpcEnvironment.KillServersAsync();
            Grpc.Core.GrpcEnvironment.ShutdownChannelsAsync();

            //Turn off eye tracker
            stopEyeTrackerRecording();

            //Turn of EEG
            stopEEGRecording();

            //Log stop
            log("app", "stop");
        }

        /// <summary>
        /// Kills every process whose lowercase name matches the browser's and whose main window
        /// title is not empty; processes without a window title are skipped.
        /// </summary>
        public void killAllChromeInstances()
        {
            Process[] chromeInstances = Process.GetProcesses();

            foreach (Process chromeInstance in chromeInstances)
            {
                if (chromeInstance.MainWindowTitle != "")
                {
                    string processName = chromeInstance.ProcessName.ToLower();

                    if (processName == "chrome")
                    {
                        chromeInstance.Kill();
                    }
                }
            }
        }

        /// <summary>
        /// Shared sink for every recognizer: counts the modality and, if commandIndex is within
        /// appConfig.commands, shows a banner and performs the built-in action for indexes 0 to 6.
        /// Indexes at or beyond the command count are only counted; configured indexes above 6 show
        /// a banner and do nothing else. Callers run on hook, timer, socket and speech threads,
        /// hence Dispatcher.Invoke.
        /// </summary>
        public void runCommand(int modalityIndex, int commandIndex, string otherCommand="")
        {
            modalitiesFrequency[modalityIndex]++;

            //Send visual and audio feedback to the user on successfully mapped input command from user
            if (commandIndex < appConfig.commands.Length)
            {
                // The voice phrase serves as the display name for every modality unless
                // otherCommand overrides it.
                string commandName = otherCommand == "" ? appConfig.commands[commandIndex].voice: otherCommand;
                  this.Dispatcher.Invoke(new Action(() => {
                    //Show window 
                    showWindow(ANIMATION_TICK_TIME, ANIMATION_TIME, MAX_TTL, modalityIndex, commandName);
                }));

                ProcessStartInfo processInfo;
                processInfo = new ProcessStartInfo();
                // UseShellExecute must be false for RedirectStandardOutput to be allowed.
                processInfo.UseShellExecute = false;
                processInfo.RedirectStandardOutput = true;
                processInfo.WindowStyle = ProcessWindowStyle.Hidden;
                processInfo.CreateNoWindow = true;
                Process process=null;

                switch (commandIndex)
                {
                    // Restarts the list from the first video; existing browser windows are killed
                    // first so the new kiosk window replaces them.
                    case 0://CHROME - Full screen on video
                        videoAddressesIndex = 0;
                        
                        killAllChromeInstances();

                        processInfo.FileName = SOFT_CHROME_PATH;
                        processInfo.Arguments = " --kiosk --incognito --start-fullscreen " + VIDEOS_ADDRESSES[videoAddressesIndex];
                        process = new Process();
                        process.StartInfo = processInfo;
                        process.Start();
                        break;
                    case 1:
                        // Clamped at the last entry: with 5 addresses, index 4 stays 4 and the
                        // same video is relaunched.
                        if (videoAddressesIndex < VIDEOS_ADDRESSES.Length - 1)
                        {
                            videoAddressesIndex += 1;
                        }

                        killAllChromeInstances();

                        processInfo.FileName = SOFT_CHROME_PATH;
                        processInfo.Arguments = " --kiosk --incognito --start-fullscreen " + VIDEOS_ADDRESSES[videoAddressesIndex];
                        process = new Process();
                        process.StartInfo = processInfo;
                        process.Start();

                        break;
                    case 2:

                        // Clamped at 0, so stepping back from the first video relaunches it.
                        if (videoAddressesIndex > 0)
                        {
                            videoAddressesIndex -= 1;
                        }

                        killAllChromeInstances();

                        processInfo.FileName = SOFT_CHROME_PATH;
                        processInfo.Arguments = " --kiosk --incognito --start-fullscreen " + VIDEOS_ADDRESSES[videoAddressesIndex];
                        process = new Process();
                        process.StartInfo = processInfo;
                        process.Start();

                        break;
                    case 3://Increse Volume
                        processInfo.FileName = SOFT_VOLUME_SETTER_PATH;
                        // The argument string is passed to the volume tool as is.
                        processInfo.Arguments = " +20";
                        Process.Start(processInfo);
                        break;
                    case 4://Decrease Volume
                        processInfo.FileName = SOFT_VOLUME_SETTER_PATH;
                        processInfo.Arguments = " -20";
                        Process.Start(processInfo);
                        break;
                    case 5://Mute
                        processInfo.FileName = SOFT_VOLUME_SETTER_PATH;
                        processInfo.Arguments = " mute";
                        Process.Start(processInfo);
                        break;
                    case 6://Unmute
                        processInfo.FileName = SOFT_VOLUME_SETTER_PATH;
                        processInfo.Arguments = " unmute";
                        Process.Start(processInfo);
                        break;
                }
            }
        }

        #region VOICE_RECOGNITION
        /// <summary>
        /// A disabled or unavailable microphone is signalled by throwing and caught here to clear
        /// the flag; startStreamingSTT returns at its first await, so errors inside the speech
        /// session do not reach this catch.
        /// </summary>
        private void testAndStartVoiceRecording()
        {
            try
            {
                //Test
                if (!appConfig.isVoiceInputEnabled)
                {
                    throw new Exception("User disabled "+ MODALITIES_NAME[(int)MODALITIES.VOICE]);
                }

                MicrophoneDataStream.testAvailability();

                //Start
                startStreamingSTT();

                modalitiesStatus[(int)MODALITIES.VOICE]=true;
            }
            catch (Exception)
            {
                modalitiesStatus[(int)MODALITIES.VOICE] = false;
            }
        }

        /// <summary>
        /// Runs one recognition session on the thread pool; the caller continues at once.
        /// </summary>
        private async void startStreamingSTT()
        {
            await Task.Run(async () => await StreamingMicRecognizeAsync());
        }

        /// <summary>
        /// Opens a streaming Google Cloud Speech call for Romanian with interim results, sends
        /// audio from capture device 0 as it arrives, and matches every transcript against every
        /// command's voice phrase. The session ends after about 60 s or after the first accepted
        /// command; then capture stops, the request stream completes and the response loop is
        /// awaited.
        /// </summary>
        private async Task<object> StreamingMicRecognizeAsync()
        {
            bool isActive = true;

            // Returns -1 without opening the speech call when there is no capture device.
            if (WaveIn.DeviceCount < 1)
            {
                log("error", MODALITIES_NAME[(int)MODALITIES.VOICE] + ":No microphone!");

                return -1;
            }

            // SpeechClient.Create uses the application's default Google credentials.
            var speech = Google.Cloud.Speech.V1.SpeechClient.Create();
            var streamingCall = speech.StreamingRecognize();
            await streamingCall.WriteAsync(new Google.Cloud.Speech.V1.StreamingRecognizeRequest()
            {
                StreamingConfig = new Google.Cloud.Speech.V1.StreamingRecognitionConfig()
                {
                    Config = new Google.Cloud.Speech.V1.RecognitionConfig()
                    {
                        Encoding =
                        Google.Cloud.Speech.V1.RecognitionConfig.Types.AudioEncoding.Linear16,
                        SampleRateHertz = SAMPLE_RATE,
                        LanguageCode = "ro"
                    },
                    InterimResults = true,
                }
            });
            Task printResponses = Task.Run(async () =>
            {
                // Each response can carry several results and alternatives; every alternative is
                // checked against every command, and interim results can match one phrase several
                // times, which the repeat guard below handles.
                while (await streamingCall.ResponseStream.MoveNext(default(CancellationToken)))
                {
                    foreach (var result in streamingCall.ResponseStream.Current.Results)
                    {
                        foreach (var alternative in result.Alternatives)
                        {
                            string transcript = alternative.Transcript.ToLower();

                            for (int i = 0; i < appConfig.commands.Length; i++)
                            {
                                Command command = appConfig.commands[i];

                                string key = command.voice;

                                //control 1. if distance is bigger than min distance
                                int minDistance = transcript.Length < key.Length ? 0 : (transcript.Length - key.Length);//min levhn distance is len difference

                                double distance = LevenshteinDistance.Compute(transcript, key)-minDistance;

                                double similarity = (1.0 - (distance / key.Length));

                                //Control 2. if max similarity is reached & if is it not near previous command
                                if (similarity > appConfig.voiceLevenshteinDistance)
                                {

                                    //Control 3. if is same key && is recognized in lees than 2 sec or not
                                    if (command.voice != lastVoiceCmd ||
                                        (command.voice == lastVoiceCmd 
                                        && (AppConfig.getMsDateTime()- lastVoiceCmdEnd) >= appConfig.voiceCommandLength))
                                    {
                                        lastVoiceCmd = command.voice;
                                        lastVoiceCmdEnd = AppConfig.getMsDateTime();

                                        // The entry logged next takes acceptance time minus
                                        // voiceCommandLength as its start.
                                        this.runCommand((int)MODALITIES.VOICE, i);

                                        //LOG
                                        this.log( MODALITIES_NAME[(int)MODALITIES.VOICE], appConfig.commands[i].voice, (lastVoiceCmdEnd - appConfig.voiceCommandLength), lastVoiceCmdEnd);

                                        // Clearing isActive ends the wait loop at its next check;
                                        // the break leaves only the command loop, so other
                                        // alternatives in the same response are still checked.
                                        isActive= false;//stop current speech analyzer
                                        break;
                                    }
                                    
                                }
                            }
                        }
                    }
                }
            });
            // The lock serializes audio writes from the capture callback with the shutdown flag;
            // once writeMore is false, late buffers are dropped.
            object writeLock = new object();
            bool writeMore = true;
            WaveInEvent waveIn = new WaveInEvent();
            waveIn.DeviceNumber = 0;
            waveIn.WaveFormat = new WaveFormat(SAMPLE_RATE, CHANNELS);
            waveIn.DataAvailable +=
                (object sender, WaveInEventArgs args) =>
                {
                    lock (writeLock)
                    {
                        if (!writeMore) return;

                        try
                        {
                            // WriteAsync is waited synchronously inside the lock, so requests go
                            // out one at a time in capture order; a failed write is logged and its
                            // buffer dropped.
                            streamingCall.WriteAsync(
                            new Google.Cloud.Speech.V1.StreamingRecognizeRequest()
                            {
                                AudioContent = Google.Protobuf.ByteString
                            .CopyFrom(args.Buffer, 0, args.BytesRecorded)
                            }).Wait();
                        }
                        catch (Exception e)
                        {
                            this.log(
                                    "error",
                                MODALITIES_NAME[(int)MODALITIES.VOICE]+":"
                                    + e.Message);
                        }
                    }
                };
            waveIn.StartRecording();

            //Seconds of activity
            int secondsOfActivity = 0;
            // Polls once per second; a session lasts at most 60 checks, about 60 s, or ends sooner
            // when a command is accepted.
            while (isActive)
            {
                if ((++secondsOfActivity) == 60)
                {
                    isActive = false;
                }

                await Task.Delay(TimeSpan.FromSeconds(1));
            }

            // Capture stops, further writes are blocked under the lock and the device is disposed
            // before the request stream is completed, so no write can follow WriteCompleteAsync.
            waveIn.StopRecording();
            lock (writeLock) writeMore = false;  // avoid Access Violation
            waveIn.Dispose();
            await streamingCall.WriteCompleteAsync();
            await printResponses;

            // A normal end returns 0, the value of NONE; a missing microphone returns -1.
            return ((int)FEEDBACK_TYPES.NONE); 
        }

		private void startMicrophoneRecording()
		{
		}

        private void onMicrophoneData(MicrophoneDataFrame audioDataFrame)
        {
        }
        #endregion

        #region GESTURE_RECOGNITION
        /// <summary>
        /// Requires a touch-type tablet device before installing the global mouse hook; a disabled
        /// config or missing touch screen throws and clears the flag.
        /// </summary>
        private void testAndStartGestureRecording()
        {
            try
            {
                //Test
                if (!appConfig.isGestureInputEnabled)
                {
                    throw new Exception("User disabled "+ MODALITIES_NAME[(int)MODALITIES.GESTURE]);
                }

                testTouchScreenAvailability();

                //Start
                startTouchScreenRecording();

                modalitiesStatus[(int)MODALITIES.GESTURE] = true;
            }
            catch (Exception)
            {
                modalitiesStatus[(int)MODALITIES.GESTURE] = false;
            }
        }

        private void testTouchScreenAvailability()
        {
            bool touchScreenFound = false;
            // Tablet.TabletDevices lists pen and touch digitizers; only a Touch type counts.
            foreach (TabletDevice tabletDevice in Tablet.TabletDevices)
            {
                if (tabletDevice.Type == TabletDeviceType.Touch)
                {
                    touchScreenFound = true;
                    break;
                }
            }

            if(!touchScreenFound)
            {
                throw new System.Exception("No touch screen available");
            }
        }

        /// <summary>
        /// The hooks are global, so strokes are collected from input anywhere on the desktop.
        /// </summary>
        private void startTouchScreenRecording()
        {
            //For Mouse Touch Screen Device
            m_GlobalHook = Hook.GlobalEvents();
            m_GlobalHook.MouseDownExt += GlobalHookMouseDownExt;
            m_GlobalHook.MouseMoveExt += GlobalHookMouseMoveExt;
            m_GlobalHook.MouseUpExt += GlobalHookMouseUpExt;
        }

        /// <summary>
        /// Starts a new stroke and stops the pending gesture timer so a multi-stroke gesture keeps
        /// accumulating; each point stores the time in ms with screen x and y.
        /// </summary>
        private void GlobalHookMouseDownExt(object sender, MouseEventExtArgs e)
        {
            isTouchPressed = true;

            if (testTouchGesture != null)
            {
                testTouchGesture.Stop();
            }

            // Precondition: strokesCount stays below MAX_STROKES (100), the length of strokes.
            strokes[strokesCount] = new List<Point>();
            long currentTimeMilliseconds = AppConfig.getMsDateTime();
            strokes[strokesCount].Add(new Point(currentTimeMilliseconds, e.X, e.Y));
        }


        private void GlobalHookMouseMoveExt(object sender, MouseEventExtArgs e)
        {
            if (isTouchPressed)
            {
                long currentTimeMilliseconds = AppConfig.getMsDateTime();
                strokes[strokesCount].Add(new Point(currentTimeMilliseconds, e.X, e.Y));
            }
        }

        /// <summary>
        /// Closes the current stroke and starts a new separator timer; a mouse-down within
        /// touchGesturesSeparator ms stops it and the gesture continues.
        /// </summary>
        private void GlobalHookMouseUpExt(object sender, MouseEventExtArgs e)
        {
            isTouchPressed = false;

            strokesCount++;

            //Timer that resets strokes when timer elapse
            testTouchGesture = new System.Timers.Timer();
            testTouchGesture.Interval = appConfig.touchGesturesSeparator;
            testTouchGesture.Elapsed += testTouchGestureElapsed;
            testTouchGesture.Start();
        }

        /// <summary>
        /// The stroke count selects the command: 3 strokes run command 0, 4 run command 1 and so
        /// on, and fewer than 3 are discarded. The logged span runs from the first point of the
        /// first stroke to the last point of the last.
        /// </summary>
        private void testTouchGestureElapsed(object sender, System.EventArgs e)
        {
            if (strokesCount >= 3)
            {
                int commandNo = strokesCount - 3;
                if (commandNo < appConfig.commands.Length)
                {
                    this.runCommand((int)MODALITIES.GESTURE, commandNo);
                    this.log( MODALITIES_NAME[(int)MODALITIES.GESTURE], appConfig.commands[commandNo].voice, strokes[0].First().T, strokes[strokesCount - 1].Last().T);
                }
            }

            // Resets for the next gesture; the old stroke lists stay in the array and are replaced
            // by later mouse-downs.
            strokesCount = 0;
            testTouchGesture.Stop();
        }
        #endregion

        #region GESTURE_TOUCH_REMOTE_RECOGNITION
        /// <summary>
        /// Starts a Fleck WebSocket server on port 8181 on all interfaces and marks gesture
        /// available as soon as it starts, before any client connects.
        /// </summary>
        private void testAndStartGestureRemoteRecording()
        {
            try
            {
                //Test
                if (!appConfig.isGestureInputEnabled)
                {
                    throw new Exception("User disabled "+ MODALITIES_NAME[(int)MODALITIES.GESTURE]);
                }

                //Start
                webServer = new WebSocketServer("ws://0.0.0.0:8181");
                // The callback runs once per connection; every handler uses the shared webSocket
                // field, so a newer client takes it over.
                webServer.Start(socket => 
                { 
                    webSocket = socket;
                    socket.OnError = exception => onClientError(exception);
                    socket.OnOpen = () => onClientConnected();
                    socket.OnClose = () => onClientDisconnected();
                    socket.OnMessage = message => onClientMessage(message);
                });

                modalitiesStatus[(int)MODALITIES.GESTURE] = true;
            }
            catch (Exception)
            {
                modalitiesStatus[(int)MODALITIES.GESTURE] = false;
            }
        }

        private void onClientError(System.Exception e)
        {
            log( "error", MODALITIES_NAME[(int)MODALITIES.GESTURE] + ":" + e.Message);
        }

        /// <summary>
        /// Sends touchGesturesSeparator to the client as plain decimal text, shows a banner through
        /// the dispatcher because Fleck calls back on its own threads, and sets the gesture flag.
        /// </summary>
        private void onClientConnected()
        {
            webSocket.Send(appConfig.touchGesturesSeparator.ToString());

            this.Dispatcher.Invoke(new Action(() => {
                //Show window 
                showWindow( ANIMATION_TICK_TIME, ANIMATION_TIME, MAX_TTL, (int)MODALITIES.GESTURE, "Touch conectat");
            }));

            //set touch to connected
            modalitiesStatus[(int)MODALITIES.GESTURE] = true;
            
            log( "touch-device", "connected");
        }

        /// <summary>
        /// Clears the gesture flag even when a local touch screen works, because both share one
        /// slot.
        /// </summary>
        private void onClientDisconnected()
        {
            this.Dispatcher.Invoke(new Action(() => {
                //Show window 
                showWindow(ANIMATION_TICK_TIME, ANIMATION_TIME, MAX_TTL, (int)MODALITIES.GESTURE, "Touch deconectat");
            }));

            //set touch to disconnected
            modalitiesStatus[(int)MODALITIES.GESTURE] = false;
            
            log( "touch-device", "disconnected");
        }

        /// <summary>
        /// Expects JSON with name, gestureTime and recognitionTime. The name is matched against
        /// command names, not voice phrases; an unknown name leaves commandIndex equal to the
        /// command count, which runCommand only counts.
        /// </summary>
        private void onClientMessage(String message)
        {
            dynamic gestureData = Json.Decode(message);

            long timestamp = AppConfig.getMsDateTime();

            //Search for a gesture in all commands, and find it
            int commandIndex;
            for (commandIndex = 0; commandIndex < appConfig.commands.Length; commandIndex++)
            {
                if(gestureData.name == appConfig.commands[commandIndex].name)
                {
                    break;
                }
            }

            this.runCommand((int)MODALITIES.GESTURE, commandIndex);
            // The logged start is the receipt time minus gestureTime and recognitionTime: received
            // at T with 800 and 50 gives T − 850.
            log(MODALITIES_NAME[(int)MODALITIES.GESTURE], gestureData.name, (timestamp- gestureData.gestureTime - gestureData.recognitionTime), timestamp);
        }
        #endregion
        #region EYE_TRACKER_RECOGNITION
        /// <summary>
        /// Builds the eye engine with eight targets just outside the screen, at the four corners
        /// and four edge midpoints, each offset by BEZEL_OFFSET. lociRadius arrives in centimetres
        /// and is converted to WPF units; the other values pass through.
        /// </summary>
        private EyeCommandEngine EyeCommandEngineFactory(string[] dictionary, double lociRadius, int minFixationTime, int maxTravelTime, int minFixationsInCommand, int maxFixationsInCommand)
        {
            double bezelMinX = 0 - BEZEL_OFFSET_X;
			double bezelMaxX = SCREEN_WIDTH + BEZEL_OFFSET_X;
            double bezelMinY = 0 - BEZEL_OFFSET_Y;
            double bezelMaxY = SCREEN_HEIGHT + BEZEL_OFFSET_Y;
            // Order runs clockwise from top-left: top-left, top-middle, top-right, right-middle,
            // bottom-right, bottom-middle, bottom-left, left-middle.
            LociPoint[] lociPoints = {
				new LociPoint(bezelMinX, bezelMinY),
				new LociPoint(SCREEN_WIDTH/2, bezelMinY),
				new LociPoint(bezelMaxX, bezelMinY),
				new LociPoint(bezelMaxX, SCREEN_HEIGHT/2),

				new LociPoint(bezelMaxX, bezelMaxY),
				new LociPoint(SCREEN_WIDTH/2, bezelMaxY),
				new LociPoint(bezelMinX, bezelMaxY),
				new LociPoint(bezelMinX, SCREEN_HEIGHT/2)
			};

            EyeCommandEngine eng = new EyeCommandEngine();

            eng.inchToCm = INCH_TO_CM;
            eng.wpfDPI = WPF_DPI;
            eng.screenWidth = SCREEN_WIDTH;
            eng.screenHeight = SCREEN_HEIGHT;
            eng.bezelOffsetX = BEZEL_OFFSET_X;
            eng.bezelOffsetY = BEZEL_OFFSET_Y;

            eng.bezelMinX = bezelMinX;
            eng.bezelMaxX = bezelMaxX;
            eng.bezelMinY = bezelMinY;
            eng.bezelMaxY = bezelMaxY;

            eng.algorithm = eyeAlgorithm;
            // With the 4 the caller passes: 4 / 2.54 × 96 ≈ 151.2 WPF units.
            eng.lociRadius = lociRadius / INCH_TO_CM * WPF_DPI;
            eng.minFixationTime = minFixationTime;
            eng.minFixationsInCommand = minFixationsInCommand;
            eng.maxFixationsInCommand = maxFixationsInCommand;
            eng.maxTravelTime = maxTravelTime;
            eng.lociPoints = lociPoints;
            eng.dictionary = dictionary;

            return eng;
        }

        /// <summary>
        /// A disabled or missing tracker throws and is caught to clear the flag. The engine gets
        /// radius 4 cm, minFixationTime 200, maxTravelTime 2000, and both minimum and maximum
        /// fixations per command set to 3.
        /// </summary>
        private void testAndStartEyeGazeRecording()
        {
            try
            {
                //Test
                if (!appConfig.isEyeInputEnabled)
                {
                    throw new Exception("User disabled "+ MODALITIES_NAME[(int)MODALITIES.EYE]);
                }

                EyeTrackerDataStream.testAvailability();

                //create eye command engine
                eng = EyeCommandEngineFactory(eyeDictionary, 4, 200, 2000, 3, 3);

                //Start
                startEyeTrackerRecording();

                modalitiesStatus[(int)MODALITIES.EYE] = true;
            }
            catch (Exception)
            {
                modalitiesStatus[(int)MODALITIES.EYE] = false;
            }
        }

        private void startEyeTrackerRecording()
        {
            try
            {
				// Raw gaze frames go to onEyeTrackerData; fixation frames go to a handler with an
				// empty body.
				eyeTrackerDataStream = new EyeTrackerDataStream(new Action<EyeTrackerDataFrame>(onEyeTrackerData), new Action<EyeTrackerFixationDataFrame>(onEyeTrackerFixationData));
                eyeTrackerDataStream.Open();
            }
            catch (Exception e)
            {
                log( "error",MODALITIES_NAME[(int)MODALITIES.EYE] + ":" +e.Message);
            }
        }

        /// <summary>
        /// Converts both eyes' gaze from physical pixels to WPF units in place, builds an EyePoint
        /// from the frame's XML, feeds valid points to the engine and, when the engine returns a
        /// command, runs the first command whose eye code equals its id. Exceptions are logged and
        /// go no further than this callback.
        /// </summary>
        private void onEyeTrackerData(EyeTrackerDataFrame eyeTrackerDataFrame)
        {
            try
            {
                // Scaling must come before the engine sees the point, because the loci and screen
                // size it holds are in WPF units.
                eyeTrackerDataFrame.left_gaze_x *= WIN_TO_WPF_X;
                eyeTrackerDataFrame.left_gaze_y *= WIN_TO_WPF_Y;

                eyeTrackerDataFrame.right_gaze_x *= WIN_TO_WPF_X;
                eyeTrackerDataFrame.right_gaze_y *= WIN_TO_WPF_Y;

                EyePoint ep = new EyePoint(AppConfig.convertObjectToXML(eyeTrackerDataFrame));

                if (ep.isValid())
                {
                    EyeCommand eyeCommand = eng.addEyePoint(ep);
                    if (eyeCommand != null)
                    {
                        // Matching is by eye code; if codes repeat, only the first command runs.
                        for (int i = 0; i < appConfig.commands.Length; i++)
                        {
                            if (appConfig.commands[i].eye == eyeCommand.id)
                            {
                                this.runCommand((int)MODALITIES.EYE, i);

                                //LOG
                                this.log(MODALITIES_NAME[(int)MODALITIES.EYE], appConfig.commands[i].voice, eyeCommand.start, eyeCommand.stop);
                                break;
                            }
                        }

                    }
                }


            }
            catch (Exception e)
            {
				log( "error",MODALITIES_NAME[(int)MODALITIES.EYE] + ":" + e.Message);
			}
		}

		private void onEyeTrackerFixationData(EyeTrackerFixationDataFrame eyeTrackerFixationDataFrame)
		{
		}

		private void stopEyeTrackerRecording()
        {
            if (eyeTrackerDataStream != null)
            {
                // Nulling the field after Close makes a repeat call do nothing.
                eyeTrackerDataStream.Close();
                eyeTrackerDataStream = null;

                Thread.Sleep(100);
            }
        }
        #endregion
        #region EEG_STREAM
        /// <summary>
        /// Uses a bool-returning probe instead of exceptions; the flag is set only when the config
        /// allows EEG and the probe passes.
        /// </summary>
        private void testAndStartEegRecording()
        {
            if (appConfig.isEEGInputEnabled && testEEGAvailability())
            {
                //Start
                startEEGRecording();
                modalitiesStatus[(int)MODALITIES.EEG] = true;
            }
            else
            {
                modalitiesStatus[(int)MODALITIES.EEG] = false;
            }

        }

        
        /// <summary>
        /// Opens a trial stream for 4 s, rejects the device if more than 25 consecutive invalid
        /// user IDs or null data packs were counted, and closes the trial stream in every outcome.
        /// It blocks the calling thread, here the constructor, for those 4 s.
        /// </summary>
        private bool testEEGAvailability()
        {
           
            // edk.dll is looked up relative to the current directory.
            if (false == File.Exists("edk.dll"))
            {
                log( "error",MODALITIES_NAME[(int)MODALITIES.EEG] + ":Failure: no EDK dll found!");

                return false;
            }

            try
            {
                // Frames that arrive during the trial still reach onEEGEmoData and enter
                // eegHistory; eegFile is still null, so none are written.
                eegDataStream = new EEGDataStream(new Action<EEGRawDataFrame>(onEEGRawData), new Action<EEGEmoDataFrame>(onEEGEmoData));
                eegDataStream.Open();

                //wait to see if we get any issues with the userID and data pack correctness
                Thread.Sleep(4000);

                if (eegDataStream.GetContinousInvalidUserCounter() > 25)
                {
                    log( "error",MODALITIES_NAME[(int)MODALITIES.EEG] + ":Failure: userID was invalid more than 25 times in a row; something is wrong with the handset access subsystem!");
                    eegDataStream.Close();

                    return false;
                }

                if (eegDataStream.GetContinousNullDataPacksCounter() > 25)
                {
                    log("error", MODALITIES_NAME[(int)MODALITIES.EEG] + ":Failure: data packs were null more than 25 times in a row; something is wrong with the handset pooling!");
                    eegDataStream.Close();

                    return false;
                }

                //All ok, stop test
                eegDataStream.Close();
            }
            catch (Exception e)
            {
                log( "error",MODALITIES_NAME[(int)MODALITIES.EEG] + ":" + e.Message);
                eegDataStream?.Close();

                return false;
            }

            return true;
        }

        /// <summary>
        /// Opens a new stream, then the day's EEG file in append mode; frames arriving before the
        /// writer exists are skipped because isFileEnableForWriting sees null.
        /// </summary>
        private void startEEGRecording()
        {
            try
            {
                eegDataStream = new EEGDataStream(new Action<EEGRawDataFrame>(onEEGRawData), new Action<EEGEmoDataFrame>(onEEGEmoData));
                eegDataStream.Open();

                eegFile = new StreamWriter((new Uri(EXPERIMENT_PATH+ appEEGFileName)).LocalPath, true /*append*/);
            }
            catch (Exception e)
            {
                log( "error",MODALITIES_NAME[(int)MODALITIES.EEG] + ":" + e.Message);
            }
        }

        private void onEEGRawData(EEGRawDataFrame eegRawDataFrame)
        {

        }

        /// <summary>
        /// Writes each frame as one XML line under the lock and flushes at once, then adds it to
        /// eegHistory and re-evaluates the feedback weights.
        /// </summary>
        private void onEEGEmoData(EEGEmoDataFrame eegEmoDataFrame)
        {
            if (isFileEnableForWriting(eegFile))
            {
                eegStreamLock.EnterWriteLock();
                eegFile.WriteLine(AppConfig.convertObjectToXML(eegEmoDataFrame));
                eegFile.Flush();
                eegStreamLock.ExitWriteLock();
            }


            //for experiment
            eegHistory.Add(eegEmoDataFrame);
            analyzeEegHistory();
        }

        /// <summary>
        /// The file is closed only when a stream was open; nulling the stream makes a repeat call
        /// do nothing.
        /// </summary>
        private void stopEEGRecording()
        {
            if (eegDataStream != null)
            {
                eegDataStream.Close();
                eegDataStream = null;

                if (eegFile != null)
                {
                    eegFile.Close();
                }
            }

        }

        /// <summary>
        /// Holds every frame received, trial frames included; analysis reads only the last 30.
        /// </summary>
        private List<EEGEmoDataFrame> eegHistory = new List<EEGEmoDataFrame>();
        /// <summary>
        /// Window size in frames: the analysis compares the mean of the last 15 with the mean of
        /// the 15 before them.
        /// </summary>
        private int EEG_RELEVANT_HISTORY = 15;
        /// <summary>
        /// Smallest change in a mean score that counts as a trend.
        /// </summary>
        private double EEG_DELTA = 0.001;

        /// <summary>
        /// Compares excitement, frustration and boredom means between the two windows and sets
        /// weights from the MIN and MAX tables. Later checks overwrite earlier ones: frustration
        /// decides encouragement over excitement, boredom decides TIP_GENERAL over both, TIP_MIN
        /// changes only with boredom, and TIP_MAX keeps its default.
        /// </summary>
        private void analyzeEegHistory()
        {
            //recognize trend in engagment
            int size = eegHistory.Count();

            // Strictly greater: with exactly 30 frames nothing happens; with 31, the windows are
            // frames 1 to 15 and 16 to 30, zero-based.
            if (size > 2 * EEG_RELEVANT_HISTORY)
            {
                // Only the four score fields are summed; the seven zero arguments give a zero
                // starting point.
                EEGEmoDataFrame averageLast = new EEGEmoDataFrame(0,0,0,0,0,0,0);
                EEGEmoDataFrame averagePrev = new EEGEmoDataFrame(0, 0, 0, 0, 0, 0, 0);

                //Calculate average score for the previous period
                for (int i = size - 2 * EEG_RELEVANT_HISTORY; i < size - EEG_RELEVANT_HISTORY; i++)
                {
                    averagePrev.shortTermExcitementScore += eegHistory.ElementAt(i).shortTermExcitementScore;
                    averagePrev.longTermExcitementScore += eegHistory.ElementAt(i).longTermExcitementScore;
                    averagePrev.frustrationScore += eegHistory.ElementAt(i).frustrationScore;
                    averagePrev.boredomScore += eegHistory.ElementAt(i).boredomScore;
                }

                // Dividing by 15 turns the sums into means.
                averagePrev.shortTermExcitementScore /= EEG_RELEVANT_HISTORY;
                averagePrev.longTermExcitementScore /= EEG_RELEVANT_HISTORY;
                averagePrev.frustrationScore /= EEG_RELEVANT_HISTORY;
                averagePrev.boredomScore /= EEG_RELEVANT_HISTORY;

                //Calculate average score for the last period
                for (int i = size - EEG_RELEVANT_HISTORY; i < size; i++)
                {
                    averageLast.shortTermExcitementScore += eegHistory.ElementAt(i).shortTermExcitementScore;
                    averageLast.longTermExcitementScore += eegHistory.ElementAt(i).longTermExcitementScore;
                    averageLast.frustrationScore += eegHistory.ElementAt(i).frustrationScore;
                    averageLast.boredomScore += eegHistory.ElementAt(i).boredomScore;
                }

                averageLast.shortTermExcitementScore /= EEG_RELEVANT_HISTORY;
                averageLast.longTermExcitementScore /= EEG_RELEVANT_HISTORY;
                averageLast.frustrationScore /= EEG_RELEVANT_HISTORY;
                averageLast.boredomScore /= EEG_RELEVANT_HISTORY;

                //compare averages
                if ((averageLast.longTermExcitementScore -
                    averagePrev.longTermExcitementScore) > EEG_DELTA ||
                    (averageLast.shortTermExcitementScore -
                    averagePrev.shortTermExcitementScore) > EEG_DELTA)
                {
                    //If EEG engagement increases, less encouragement and more general tips are shown
                    this.feedbackMessageProbability[(int)FEEDBACK_TYPES.ENCOURAGEMET] = this.MIN_FEEDBACK_MESSAGE_PROBABILITY[(int)FEEDBACK_TYPES.ENCOURAGEMET];
                    this.feedbackMessageProbability[(int)FEEDBACK_TYPES.TIP_GENERAL] = this.MAX_FEEDBACK_MESSAGE_PROBABILITY[(int)FEEDBACK_TYPES.TIP_GENERAL];
                }

                // Both excitement directions set the same weights (encouragement 30, TIP_GENERAL
                // 20), so any excitement change beyond EEG_DELTA has one effect.
                if ((averagePrev.longTermExcitementScore -
                    averageLast.longTermExcitementScore) > EEG_DELTA ||
                    (averagePrev.shortTermExcitementScore -
                    averageLast.shortTermExcitementScore) > EEG_DELTA)
                {
                    //If EEG engagement decreases, less encouragement and more general tips are shown
                    this.feedbackMessageProbability[(int)FEEDBACK_TYPES.ENCOURAGEMET] = this.MIN_FEEDBACK_MESSAGE_PROBABILITY[(int)FEEDBACK_TYPES.ENCOURAGEMET];
                    this.feedbackMessageProbability[(int)FEEDBACK_TYPES.TIP_GENERAL] = this.MAX_FEEDBACK_MESSAGE_PROBABILITY[(int)FEEDBACK_TYPES.TIP_GENERAL];
                }

                //compare averages
                if ((averageLast.frustrationScore - averagePrev.frustrationScore) > EEG_DELTA)
                {
                    //If frustration increases, more encouragement and fewer general tips are shown
                    this.feedbackMessageProbability[(int)FEEDBACK_TYPES.ENCOURAGEMET] = this.MAX_FEEDBACK_MESSAGE_PROBABILITY[(int)FEEDBACK_TYPES.ENCOURAGEMET];
                    this.feedbackMessageProbability[(int)FEEDBACK_TYPES.TIP_GENERAL] = this.MIN_FEEDBACK_MESSAGE_PROBABILITY[(int)FEEDBACK_TYPES.TIP_GENERAL];
                }

                // At most one frustration branch fires; either way it overrides the encouragement
                // and TIP_GENERAL weights set by the excitement checks.
                if ((averagePrev.frustrationScore - averageLast.frustrationScore) > EEG_DELTA)
                {
                    //If frustration decreases, less encouragement and more general tips are shown
                    this.feedbackMessageProbability[(int)FEEDBACK_TYPES.ENCOURAGEMET] = this.MIN_FEEDBACK_MESSAGE_PROBABILITY[(int)FEEDBACK_TYPES.ENCOURAGEMET];
                    this.feedbackMessageProbability[(int)FEEDBACK_TYPES.TIP_GENERAL] = this.MAX_FEEDBACK_MESSAGE_PROBABILITY[(int)FEEDBACK_TYPES.TIP_GENERAL];
                }

                //compare averages
                if ((averageLast.boredomScore - averagePrev.boredomScore) > EEG_DELTA)
                {
                    //If boredom increases, the more tips should be shown
                    this.feedbackMessageProbability[(int)FEEDBACK_TYPES.TIP_GENERAL] = this.MAX_FEEDBACK_MESSAGE_PROBABILITY[(int)FEEDBACK_TYPES.TIP_GENERAL];
                    this.feedbackMessageProbability[(int)FEEDBACK_TYPES.TIP_MIN] = this.MAX_FEEDBACK_MESSAGE_PROBABILITY[(int)FEEDBACK_TYPES.TIP_MIN];
                }

                // Boredom checks run last, so they decide TIP_GENERAL whenever boredom moved; a
                // rise sets TIP_GENERAL 20 and TIP_MIN 15, a fall sets 10 and 10.
                if ((averagePrev.boredomScore - averageLast.boredomScore) > EEG_DELTA)
                {
                    //If boredom decreases, the fewer tips should be shown
                    this.feedbackMessageProbability[(int)FEEDBACK_TYPES.TIP_GENERAL] = this.MIN_FEEDBACK_MESSAGE_PROBABILITY[(int)FEEDBACK_TYPES.TIP_GENERAL];
                    this.feedbackMessageProbability[(int)FEEDBACK_TYPES.TIP_MIN] = this.MIN_FEEDBACK_MESSAGE_PROBABILITY[(int)FEEDBACK_TYPES.TIP_MIN];
                }
            }
		}


		#endregion

		#region LOG
		/// <summary>
		/// Writes one entry to the day's file and to the console; a zero start or stop is replaced
		/// by now. With an action, a Log record is written as XML; with an empty action, value is
		/// written verbatim. Each entry gets a leading newline, giving one entry per line for the
		/// Analyze export.
		/// </summary>
		public void log( string action, string value,long start = 0, long stop = 0)
        {
            if (start == 0)
            {
                start = AppConfig.getMsDateTime();
            }

            if (stop == 0)
            {
                stop = AppConfig.getMsDateTime();
            }

            
            if (appMainFileName.Length > 0)
            {
                if (action != "")
                {
                    File.AppendAllText((new Uri(EXPERIMENT_PATH + appMainFileName)).LocalPath, Environment.NewLine + AppConfig.convertObjectToXML(new Log(action, value, start, stop)));
                }
                else
                {
                    File.AppendAllText((new Uri(EXPERIMENT_PATH + appMainFileName)).LocalPath, Environment.NewLine + value);
                }
            }

            Console.WriteLine(action + " || " + value);
		}
        #endregion

        #region UTILITY
        /// <summary>
        /// True only for a non-null writer whose stream is still writable; a closed StreamWriter
        /// reports a null BaseStream, which the middle check covers.
        /// </summary>
        public bool isFileEnableForWriting(StreamWriter file)
        {
            if (file != null)
            {
                if (file.BaseStream != null)
                {
                    if (file.BaseStream.CanWrite)
                    {
                        return true;
                    }
                }
            }

            return false;
        }
        #endregion
    }
}
