/*
 * Hosts a row of audio player panels (`Player` objects) inside `flowLayoutPanel1`. It loads and
 * saves those players, the window bounds and a set of colours from `.ini` files next to the
 * executable, and refreshes every player's time label and seek bar ten times a second. At startup
 * the constructor builds the skin and the drag-and-drop wiring. `Form1_Load` then fills the
 * settings combo box, whose selection event runs `LoadSettings`, so stored players exist before a
 * command-line file is appended and the timer starts. The `loading` flag stops move and resize
 * events from overwriting window bounds while settings are applied. `Players` is kept in the same
 * order as the panels on screen, and that order is the order `SaveSettings` writes.
 */
using ManagedBass;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace PrineZo
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Folder of the running executable. Every settings file and skin image below is resolved
        /// against it, never against the current working directory.
        /// </summary>
        public static string Dir = Path.GetDirectoryName(Application.ExecutablePath);

        /// <summary>
        /// The default settings file is named after the running process, so "PrineZo.exe" reads and
        /// writes "PrineZo.ini". The Save button always writes this name.
        /// </summary>
        private string settingsFilename = Process.GetCurrentProcess().ProcessName + ".ini";
        /// <summary>
        /// Optional form background named after the process, such as "PrineZo.png". It is stretched
        /// over the form when present.
        /// </summary>
        private string backgroundFilename = Process.GetCurrentProcess().ProcessName + ".png";

        /// <summary>
        /// Skin image names looked up in `Dir` by the constructor and `newPlayer`. When a file is
        /// absent, the image from the designer or the `Player` default stays in place.
        /// </summary>
        private string playImageFilename = "Play.png";
        private string pauseImageFilename = "Pause.png";

        private string stopImageFilename = "Stop.png";
        private string stopHoverImageFilename = "StopHover.png";

        private string nextImageFilename = "Next.png";
        private string nextHoverImageFilename = "NextHover.png";

        private string prevImageFilename = "Prev.png";
        private string prevHoverImageFilename = "PrevHover.png";

        private string panelBackgroundFilename = "Panel.png";
        private string playerBackgroundFilename = "Player.png";
        private string playerGripImageFilename = "Grip.png";
        private string playerCloseImageFilename = "Close.png";

        /// <summary>
        /// First command-line argument, if any. It is opened in `Form1_Load` after the selected
        /// settings file has loaded.
        /// </summary>
        private string openFile;

        /// <summary>
        /// Colour strings exactly as read from the settings file. They are in HTML form for
        /// `ColorTranslator.FromHtml`, are written back unchanged by `SaveSettings`, and stay null
        /// until a file sets them.
        /// </summary>
        private string textColor;
        private string backColor;
        private string buttonTextColor;
        private string buttonBackColor;
        private string comboboxTextColor;
        private string comboboxBackColor;
        private string timeColor;
        private string timePausedColor;
        private string timePlayingColor;
        private string timeMutedColor;
        private string timeStoppedColor;

        /// <summary>
        /// Parsed time-label colours used by the timer tick. These defaults apply until
        /// `LoadSettings` replaces them.
        /// </summary>
        private Color colorTimeColor = Color.CadetBlue;
        private Color colorTimePausedColor = Color.Goldenrod;
        private Color colorTimePlayingColor = Color.LawnGreen;
        private Color colorTimeMutedColor = Color.DodgerBlue;
        private Color colorTimeStoppedColor = Color.DarkGray;

        /// <summary>
        /// Name of the settings file most recently loaded from the combo box. Reselecting the same
        /// name does not reload it.
        /// </summary>
        private string lastSelectedSettingsFile = "";

        /// <summary>
        /// Window bounds saved to and restored from settings. While maximized only `isMaximized`
        /// changes, so the last normal-state bounds are kept for restoring.
        /// </summary>
        private bool isMaximized;
        private int windowX;
        private int windowY;
        private int windowWidth;
        private int windowHeight;

        /// <summary>
        /// Player order matches the order of their containers in `flowLayoutPanel1` once
        /// `ReorderPlayersList` has run, and save order follows this list.
        /// </summary>
        List<Player> Players = new List<Player>();

        /// <summary>
        /// Drag state: the panel being moved and the cursor offset inside it, so the panel follows
        /// the cursor without jumping to its top-left corner.
        /// </summary>
        private Panel draggedPanel;
        private Point dragOffset;
        private Panel hoveredPanel;
        private Panel placeholderPanel;

        private Timer updateTimer;

        /// <summary>
        /// True while settings are being applied or the form is loading. `OnResize` and `OnMove`
        /// then skip recording bounds.
        /// </summary>
        private bool loading;

        // Track instance
        public static Form1 Instance { get; private set; }

        /// <summary>
        /// `WM_SHOWME` is the custom message defined in `NativeMethods`. It restores the window and
        /// raises it. `base.WndProc` still runs afterwards, so normal message handling is
        /// unaffected.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            if (m.Msg == NativeMethods.WM_SHOWME)
            {
                ShowMe();
            }
            base.WndProc(ref m);
        }

        private void ShowMe()
        {
            // Restoring first matters: raising a minimized window would leave it on the taskbar.
            if (WindowState == FormWindowState.Minimized)
            {
                WindowState = FormWindowState.Normal;
            }

            // get our current "TopMost" value (ours will always be false though)
            bool top = TopMost;
            // make our form jump to the top of everything
            TopMost = true;
            // set it back to whatever it was
            TopMost = top;
        }

        /// <summary>
        /// Passes an empty array, so the constructor sees no file to open.
        /// </summary>
        public Form1() : this(new string[0])
        {
        }

        public Form1(string[] args)
        {
            // Published before `InitializeComponent` so the static `Instance` is available as soon
            // as construction begins.
            Instance = this;

            InitializeComponent();

            // `panel1` is only a layout template from the designer. Real player panels come from
            // `Player`, so the template is removed and disposed and never shown.
            if (flowLayoutPanel1.Controls.Contains(panel1))
            {
                flowLayoutPanel1.Controls.Remove(panel1);
                panel1.Dispose();
            }

            // Each background image is used only if its file exists.
            var bgPath = Path.Combine(Dir, backgroundFilename);
            if (File.Exists(bgPath))
            {
                BackgroundImage = Image.FromFile(bgPath);
                BackgroundImageLayout = ImageLayout.Stretch;
            }

            var panelBgPath = Path.Combine(Dir, panelBackgroundFilename);
            if (File.Exists(panelBgPath))
            {
                flowLayoutPanel1.BackgroundImage = Image.FromFile(panelBgPath);
                flowLayoutPanel1.BackgroundImageLayout = ImageLayout.Stretch;
            }

            // Add event handlers
            this.SizeChanged += Form1_SizeChanged;
            // Attached before `Form1_Load`, so the selection made in `PopulateComboBoxLoad`
            // already triggers `LoadSettings`.
            comboBoxLoad.SelectedIndexChanged += ComboBoxLoad_SelectedIndexChanged;

            // Setup drag & drop
            flowLayoutPanel1.AllowDrop = true;
            flowLayoutPanel1.DragEnter += FlowLayoutPanel1_DragEnter;
            flowLayoutPanel1.DragOver += FlowLayoutPanel1_DragOver;
            flowLayoutPanel1.DragDrop += FlowLayoutPanel1_DragDrop;

            // Some initial layout
            flowLayoutPanel1.Location = new Point(12, 48);
            // Leaves a 12-pixel margin at each side and 96 pixels vertically. An 800×450 client
            // area gives 776×354, which matches the designer size. `Form1_SizeChanged` reapplies
            // the same rule.
            flowLayoutPanel1.Size = new Size(ClientSize.Width - 24, ClientSize.Height - 96);

            // Create placeholder
            placeholderPanel = new Panel
            {
                BackColor = Color.Gray,
                Size = new Size(240, 120),
                Visible = false
            };
            // A grey box the size of a player panel (240×120). It stays as a hidden child of the
            // flow panel and takes a slot there during a panel drag to show where the panel will
            // land.
            flowLayoutPanel1.Controls.Add(placeholderPanel);

            // If argument => OpenFile
            if (args.Length > 0)
            {
                // Only the first argument is used; any others are ignored.
                openFile = args[0];
            }
        }

        /// <summary>
        /// The order matters. Settings load inside `PopulateComboBoxLoad`, through the combo box
        /// event, before the argument file is appended as an extra player. The timer starts only
        /// once the players exist.
        /// </summary>
        private void Form1_Load(object sender, EventArgs e)
        {
            loading = true;
            PopulateComboBoxLoad();

            // load file
            if (!String.IsNullOrEmpty(openFile))
            {
                OpenFile(openFile);
            }

            // Set up update timer
            InitializeTimer();
            loading = false;
        }

        /// <summary>
        /// Keeps the margins set in the constructor as the window resizes.
        /// </summary>
        private void Form1_SizeChanged(object sender, EventArgs e)
        {
            flowLayoutPanel1.Size = new Size(ClientSize.Width - 24, ClientSize.Height - 96);
            flowLayoutPanel1.Location = new Point(12, 48);
        }

        /// <summary>
        /// Setting `Location` or `Size` while settings are applied raises resize and move events.
        /// The `loading` check stops those intermediate values from being recorded as user bounds.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            if (loading) return;
            UpdateWindowState();
        }

        protected override void OnMove(EventArgs e)
        {
            base.OnMove(e);
            if (loading) return;
            UpdateWindowState();
        }

        /// <summary>
        /// Records bounds only in a non-maximized state. After maximizing, the fields still hold
        /// the last normal bounds, so a saved file restores a sensible size when un-maximized.
        /// </summary>
        private void UpdateWindowState()
        {
            if (WindowState == FormWindowState.Maximized)
            {
                isMaximized = true;
            }
            else
            {
                isMaximized = false;
                windowX = Location.X;
                windowY = Location.Y;
                windowWidth = Size.Width;
                windowHeight = Size.Height;
            }
        }

        /// <summary>
        /// Files without a known audio extension are ignored silently. Accepted files get the same
        /// defaults as a file dropped on the panel: volume 0.1, position 0, live, looping, no
        /// playlist mode.
        /// </summary>
        public void OpenFile(string filename)
        {
            if (IsAudioFile(filename))
            {
                var dir = Path.GetDirectoryName(filename);
                var fname = Path.GetFileName(filename);

                var p = newPlayer();
                p.FileName = fname;
                p.Dir = dir;
                p.Volume = 0.1;
                p.Position = 0;
                p.IsLive = true;
                p.Loop = true;
                p.PlaylistMode = false;

                initPlayer(p);
            }
        }


        /// <summary>
        /// Lists every `*.ini` in `Dir` by file name. The default settings file is preferred and
        /// otherwise the first file is used. With no `.ini` files nothing is selected, no settings
        /// load, and the colour strings stay null.
        /// </summary>
        private void PopulateComboBoxLoad()
        {
            comboBoxLoad.Items.Clear();
            var iniFiles = Directory.GetFiles(Dir, "*.ini")
                                    .Select(Path.GetFileName)
                                    .ToList();
            comboBoxLoad.Items.AddRange(iniFiles.ToArray());

            if (iniFiles.Contains(settingsFilename))
            {
                comboBoxLoad.SelectedItem = settingsFilename;
            }
            else if (iniFiles.Any())
            {
                comboBoxLoad.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// A Windows Forms timer ticks on the UI thread, so the tick handler can update controls
        /// directly. At 100 ms the time labels refresh ten times a second.
        /// </summary>
        private void InitializeTimer()
        {
            updateTimer = new Timer();
            updateTimer.Interval = 100;
            updateTimer.Tick += UpdateTimer_Tick;
            updateTimer.Start();
        }

        /// <summary>
        /// A `SelectedItem` of null, such as after `Items.Clear`, is ignored. `loading` is raised
        /// for the whole reload so window moves made by `LoadSettings` are not recorded.
        /// </summary>
        private void ComboBoxLoad_SelectedIndexChanged(object sender, EventArgs e)
        {
            var selectedItem = comboBoxLoad.SelectedItem;
            if (selectedItem != null)
            {
                var newlySelectedFile = selectedItem.ToString();
                if (newlySelectedFile != lastSelectedSettingsFile)
                {
                    lastSelectedSettingsFile = newlySelectedFile;
                    loading = true;
                    LoadSettings(newlySelectedFile);
                    loading = false;
                }
            }
        }

        // Periodic tick to update each Player’s UI
        private void UpdateTimer_Tick(object sender, EventArgs e)
        {
            // A player's `dragDropped` flag is consumed here. Once any player reports it, drops
            // are disabled on every player container until a new file drag re-enables them in
            // `FlowLayoutPanel1_DragEnter`.
            foreach (var p in Players)
            {
                if (p.dragDropped)
                {
                    p.dragDropped = false;
                    foreach (var player in Players)
                    {
                        player.Container.AllowDrop = false;
                    }
                }
                // Players without an open stream (handle 0) keep their current label and seek bar.
                if (p.StreamHandle != 0)
                {
                    // BASS positions are in bytes, so both the current position and the total
                    // length are converted to seconds.
                    double currentPos = Bass.ChannelBytes2Seconds(p.StreamHandle, Bass.ChannelGetPosition(p.StreamHandle));
                    double totalDuration = Bass.ChannelBytes2Seconds(p.StreamHandle, Bass.ChannelGetLength(p.StreamHandle));

                    // The sampled position is stored back on the player, and `SaveSettings` writes
                    // it as `time=`.
                    p.Position = currentPos;
                    // For example, 3725 s is shown as "01:02:05" and 125.4 s as "02:05". Fractions
                    // of a second are not shown.
                    TimeSpan ts = TimeSpan.FromSeconds(currentPos);

                    // Show hh:mm:ss if over 1 hour
                    if (currentPos > 3600)
                    {
                        p.TimeLabel.Text = ts.ToString(@"hh\:mm\:ss");
                    }
                    else
                    {
                        p.TimeLabel.Text = ts.ToString(@"mm\:ss");
                    }

                    // Update time trackbar
                    p.IgnoreTimeTrackBarChange = true;
                    if (currentPos <= totalDuration)
                    {
                        // The seek bar counts whole seconds, so 12.7 s becomes 12. The value is
                        // capped at `Maximum`, which keeps it within the range the trackbar
                        // accepts.
                        p.TimeTrackBar.Value = (int)Math.Min(currentPos, p.TimeTrackBar.Maximum);
                    }
                    else
                    {
                        p.TimeTrackBar.Value = p.TimeTrackBar.Maximum;
                    }
                    p.IgnoreTimeTrackBarChange = false;

                    // Color logic
                    p.TimeLabel.ForeColor = colorTimeColor;
                    if (p.Stopped)
                    {
                        p.TimeLabel.ForeColor = colorTimeStoppedColor;
                    }
                    else if (!p.IsLive)
                    {
                        p.TimeLabel.ForeColor = colorTimePausedColor;
                    }
                    else if (p.Volume == 0)
                    {
                        p.TimeLabel.ForeColor = colorTimeMutedColor;
                    }
                    else
                    {
                        p.TimeLabel.ForeColor = colorTimePlayingColor;
                    }
                }
            }
        }

        /// <summary>
        /// The file has general `key=value` lines, then a `---` line, then one block per player,
        /// each starting with a `[]` line. A missing file shows a message and keeps the current
        /// players.
        /// </summary>
        private void LoadSettings(string fileName)
        {
            var filePath = Path.Combine(Dir, fileName);
            if (!File.Exists(filePath))
            {
                MessageBox.Show($"Settings file {fileName} not found!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }

            // remove existing players
            foreach (var p in Players.ToList())
            {
                p.Cleanup();
                flowLayoutPanel1.Controls.Remove(p.Container);
                Players.Remove(p);
            }

            var content = File.ReadAllText(filePath);
            // Any `---` in the text splits it. `sections[0]` holds the general settings,
            // `sections[1]` holds the players, and later parts are ignored.
            var sections = Regex.Split(content, "---");
            if (sections.Length < 2)
            {
                MessageBox.Show("Invalid settings file format!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }

            var general = sections[0].Trim();
            // Lines are split on `Environment.NewLine` only. A line with more than one `=` gives
            // more than two parts and is ignored, as are unknown keys. A value that is not a valid
            // `bool` or `int` throws from `Parse`, which ends the load.
            foreach (var line in general.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries))
            {
                var pair = line.Split('=');
                if (pair.Length == 2)
                {
                    switch (pair[0].Trim())
                    {
                        case "maximized":
                            isMaximized = bool.Parse(pair[1].Trim());
                            break;
                        case "x":
                            windowX = int.Parse(pair[1].Trim());
                            break;
                        case "y":
                            windowY = int.Parse(pair[1].Trim());
                            break;
                        case "width":
                            windowWidth = int.Parse(pair[1].Trim());
                            break;
                        case "height":
                            windowHeight = int.Parse(pair[1].Trim());
                            break;
                        case "textColor":
                            textColor = pair[1].Trim();
                            break;
                        case "backColor":
                            backColor = pair[1].Trim();
                            break;
                        case "buttonTextColor":
                            buttonTextColor = pair[1].Trim();
                            break;
                        case "buttonBackColor":
                            buttonBackColor = pair[1].Trim();
                            break;
                        case "comboboxTextColor":
                            comboboxTextColor = pair[1].Trim();
                            break;
                        case "comboboxBackColor":
                            comboboxBackColor = pair[1].Trim();
                            break;
                        case "timeColor":
                            timeColor = pair[1].Trim();
                            break;
                        case "timePausedColor":
                            timePausedColor = pair[1].Trim();
                            break;
                        case "timePlayingColor":
                            timePlayingColor = pair[1].Trim();
                            break;
                        case "timeMutedColor":
                            timeMutedColor = pair[1].Trim();
                            break;
                        case "timeStoppedColor":
                            timeStoppedColor = pair[1].Trim();
                            break;
                    }
                }
            }

            // When maximized, the stored bounds are not applied, though they stay in the fields
            // for the next save. Otherwise `StartPosition` is set to `Manual` so the saved
            // `Location` is honoured.
            if (isMaximized)
            {
                WindowState = FormWindowState.Maximized;
            }
            else
            {
                WindowState = FormWindowState.Normal;
                StartPosition = FormStartPosition.Manual;
                Location = new Point(windowX, windowY);
                Size = new Size(windowWidth, windowHeight);
            }

            // Keys missing from the file leave the previous string in place, so the parsed colours
            // come from whatever was last read.
            var x = ColorTranslator.FromHtml(timeColor);
            colorTimeColor = x;
            var z = ColorTranslator.FromHtml(timePausedColor);
            colorTimePausedColor = z;
            var q = ColorTranslator.FromHtml(timePlayingColor);
            colorTimePlayingColor = q;
            var t = ColorTranslator.FromHtml(timeMutedColor);
            colorTimeMutedColor = t;
            var s = ColorTranslator.FromHtml(timeStoppedColor);
            colorTimeStoppedColor = s;

            // Recolours every control already on the form, recursively. Players created below get
            // the same strings through `newPlayer` instead.
            SetColorsForControls(this, textColor, backColor,
                                 buttonTextColor, buttonBackColor,
                                 comboboxTextColor, comboboxBackColor);

            // Splitting on `[]` plus a line break makes the text before the first `[]` an empty
            // piece. For example, `"[]\nfile=a.mp3\n[]\nfile=b.ogg"` splits into `""`,
            // `"file=a.mp3\n"` and `"file=b.ogg"`. The empty piece is skipped by the whitespace
            // check.
            var audioSections = Regex.Split(sections[1].Trim(), @"\[\]\r?\n", RegexOptions.Multiline);
            foreach (var section in audioSections)
            {
                var trimmed = section.Trim();
                if (!string.IsNullOrWhiteSpace(trimmed))
                {
                    Player p1 = this.newPlayer();
                    // Keys missing from a block keep the `Player` defaults. The flags are true
                    // only for the exact value "1"; any other value means false. `double.Parse`
                    // uses the current culture, the same culture `SaveSettings` uses to format
                    // `vol` and `time`.
                    foreach (var line in trimmed.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        var pair = line.Split('=');
                        if (pair.Length == 2)
                        {
                            var key = pair[0].Trim();
                            var val = pair[1].Trim();
                            switch (key)
                            {
                                case "file":
                                    p1.FileName = val;
                                    break;
                                case "dir":
                                    p1.Dir = val;
                                    break;
                                case "vol":
                                    p1.Volume = double.Parse(val);
                                    break;
                                case "time":
                                    p1.Position = double.Parse(val);
                                    break;
                                case "live":
                                    p1.IsLive = (val == "1");
                                    break;
                                case "loop":
                                    p1.Loop = (val == "1");
                                    break;
                                case "playlistMode":
                                    p1.PlaylistMode = (val == "1");
                                    break;
                            }
                        }
                    }
                    // `Init` runs only after every key of the block has been assigned, so it sees
                    // the complete configuration.
                    initPlayer(p1);
                }
            }
        }

        /// <summary>
        /// Writes the format `LoadSettings` reads and overwrites any existing file of that name.
        /// Players are written in list order, which is the on-screen order after any reorder.
        /// </summary>
        private void SaveSettings(string fileName)
        {
            using (var writer = new StreamWriter(Path.Combine(Dir, fileName)))
            {
                writer.WriteLine($"maximized={isMaximized}");
                writer.WriteLine($"x={windowX}");
                writer.WriteLine($"y={windowY}");
                writer.WriteLine($"width={windowWidth}");
                writer.WriteLine($"height={windowHeight}");

                writer.WriteLine($"textColor={textColor}");
                writer.WriteLine($"backColor={backColor}");
                writer.WriteLine($"buttonTextColor={buttonTextColor}");
                writer.WriteLine($"buttonBackColor={buttonBackColor}");
                writer.WriteLine($"comboboxTextColor={comboboxTextColor}");
                writer.WriteLine($"comboboxBackColor={comboboxBackColor}");
                writer.WriteLine($"timeColor={timeColor}");
                writer.WriteLine($"timePausedColor={timePausedColor}");
                writer.WriteLine($"timePlayingColor={timePlayingColor}");
                writer.WriteLine($"timeMutedColor={timeMutedColor}");
                writer.WriteLine($"timeStoppedColor={timeStoppedColor}");

                // This separator is what `LoadSettings` splits on, so it must come between the
                // general lines and the player blocks.
                writer.WriteLine("---");

                foreach (var p in Players)
                {
                    writer.WriteLine("[]");
                    writer.WriteLine($"file={p.FileName}");
                    writer.WriteLine($"dir={p.Dir}");
                    writer.WriteLine($"vol={p.Volume}");
                    writer.WriteLine($"time={p.Position}");
                    writer.WriteLine($"live={(p.IsLive ? "1" : "0")}");
                    writer.WriteLine($"loop={(p.Loop ? "1" : "0")}");
                    writer.WriteLine($"playlistMode={(p.PlaylistMode ? "1" : "0")}");
                }
            }
        }

        /// <summary>
        /// Tracks which player container is under the mouse.
        /// </summary>
        private void Panel_MouseEnter(object sender, EventArgs e)
        {
            if (sender is Panel panel)
            {
                hoveredPanel = panel;
            }
        }

        private void Panel_MouseLeave(object sender, EventArgs e)
        {
            if (sender is Panel)
            {
                hoveredPanel = null;
            }
        }

        /// <summary>
        /// The data object carries the `Panel` itself, so the flow panel's handlers recognise an
        /// internal move by checking for `typeof(Panel)`. `DoDragDrop` returns only when the drag
        /// ends.
        /// </summary>
        private void Panel_MouseDown(object sender, MouseEventArgs e)
        {
            if (sender is Panel panel)
            {
                draggedPanel = panel;
                dragOffset = e.Location;
                flowLayoutPanel1.DoDragDrop(panel, DragDropEffects.Move);
                // Hidden here too, since a drag released outside the flow panel or cancelled never
                // reaches its DragDrop.
                HidePlaceholderPanel();
            }
        }

        private void FlowLayoutPanel1_DragOver(object sender, DragEventArgs e)
        {
            // Drop coordinates arrive in screen space and are converted to flow panel coordinates.
            var mousePos = flowLayoutPanel1.PointToClient(new Point(e.X, e.Y));
            if (e.Data.GetDataPresent(typeof(Panel)))
            {
                e.Effect = DragDropEffects.Move;
                if (draggedPanel != null)
                {
                    // Subtracting the grab offset keeps the point where the panel was grabbed
                    // under the cursor.
                    draggedPanel.Location = new Point(
                        mousePos.X - dragOffset.X,
                        mousePos.Y - dragOffset.Y
                    );
                }

                // The placeholder takes the index of the child under the cursor, or the last slot
                // over empty space. Hovering over the third child gives index 2.
                var child = flowLayoutPanel1.GetChildAtPoint(mousePos);
                var idx = (child != null)
                          ? flowLayoutPanel1.Controls.GetChildIndex(child)
                          : flowLayoutPanel1.Controls.Count - 1;

                ShowPlaceholderPanel(idx);
            }
            else if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                e.Effect = DragDropEffects.Copy;
            }
            else
            {
                e.Effect = DragDropEffects.None;
            }
        }

        private void FlowLayoutPanel1_DragEnter(object sender, DragEventArgs e)
        {
            // During a panel move, player containers stop accepting drops so the move is handled
            // only by the flow panel.
            if (e.Data.GetDataPresent(typeof(Panel)))
            {
                e.Effect = DragDropEffects.Move;
                foreach (var player in Players)
                {
                    player.Container.AllowDrop = false;
                }
            }
            else if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                // For a file drag, player containers accept drops again.
                e.Effect = DragDropEffects.Copy;
                foreach (var player in Players)
                {
                    player.Container.AllowDrop = true;
                }
            }
            else
            {
                e.Effect = DragDropEffects.None;
            }
        }

        private void FlowLayoutPanel1_DragDrop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(typeof(Panel)))
            {
                var p = (Panel)e.Data.GetData(typeof(Panel));
                var mousePos = flowLayoutPanel1.PointToClient(new Point(e.X, e.Y));
                var child = flowLayoutPanel1.GetChildAtPoint(mousePos);
                var idx = (child != null)
                          ? flowLayoutPanel1.Controls.GetChildIndex(child)
                          : flowLayoutPanel1.Controls.Count - 1;

                // The panel moves to the slot under the cursor, chosen by the same rule as in
                // `DragOver`. `Players` is then rebuilt so saving follows the new order.
                flowLayoutPanel1.Controls.SetChildIndex(p, idx);
                ReorderPlayersList();
                HidePlaceholderPanel();
            }
            else if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                // Each audio file becomes a new player with the same defaults as `OpenFile`,
                // appended in the order the shell lists the files. Other files are skipped.
                var files = (string[])e.Data.GetData(DataFormats.FileDrop);
                foreach (var file in files)
                {
                    if (IsAudioFile(file))
                    {
                        var dir = Path.GetDirectoryName(file);
                        var fname = Path.GetFileName(file);

                        var p = newPlayer();
                        p.FileName = fname;
                        p.Dir = dir;
                        p.Volume = 0.1;
                        p.Position = 0;
                        p.IsLive = true;
                        p.Loop = true;
                        p.PlaylistMode = false;

                        initPlayer(p);
                    }
                }
            }
        }

        private void ShowPlaceholderPanel(int index)
        {
            // Adds the placeholder back if it has been removed, since `SetChildIndex` needs it to
            // be a child.
            if (!flowLayoutPanel1.Controls.Contains(placeholderPanel))
            {
                flowLayoutPanel1.Controls.Add(placeholderPanel);
            }
            flowLayoutPanel1.Controls.SetChildIndex(placeholderPanel, index);
            placeholderPanel.Visible = true;
        }

        private void HidePlaceholderPanel()
        {
            placeholderPanel.Visible = false;
        }

        /// <summary>
        /// The extension is lower-cased, so "song.MP3" matches. Only these five extensions are
        /// accepted, so "song.m4a" or "song.aif" returns false.
        /// </summary>
        private bool IsAudioFile(string filePath)
        {
            var audioExtensions = new[] { ".ogg", ".mp3", ".wav", ".flac", ".aiff" };
            var extension = Path.GetExtension(filePath).ToLower();
            foreach (var ext in audioExtensions)
            {
                if (ext == extension)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Walks the flow panel's children in display order and looks up the player owning each
        /// container. The placeholder and any other non-player child match nothing and are skipped.
        /// </summary>
        private void ReorderPlayersList()
        {
            // Force Players to match child control order
            var newOrderPlayers = new List<Player>();
            foreach (Control control in flowLayoutPanel1.Controls)
            {
                Player p = null;
                foreach (var player in Players)
                {
                    if (player.Container == control)
                    {
                        p = player;
                        break;
                    }
                }
                if (p != null)
                {
                    newOrderPlayers.Add(p);
                }
            }
            Players = newOrderPlayers;
        }

        /// <summary>
        /// Raised by a player's close request. The player releases its resources, its panel leaves
        /// the layout, and it drops out of the save list.
        /// </summary>
        private void Player_OnCloseRequested(object sender, EventArgs e)
        {
            var p = sender as Player;
            if (p != null)
            {
                p.Cleanup();
                flowLayoutPanel1.Controls.Remove(p.Container);
                Players.Remove(p);
            }
        }

        /// <summary>
        /// The combo box list is built only in `Form1_Load`, so a newly created settings file does
        /// not appear in it until the next start.
        /// </summary>
        private void buttonSave_Click(object sender, EventArgs e)
        {
            SaveSettings(settingsFilename);
        }

        /// <summary>
        /// Builds and skins a player without adding it to the layout, so callers can set its file
        /// and flags before `initPlayer`. The modifier-key provider reads the form's `ModifierKeys`
        /// at each call. Colours are copied from the current strings.
        /// </summary>
        private Player newPlayer()
        {
            var p = new Player();
            p.SetMouseWheelModifierKeysProvider(() => ModifierKeys);

            p.OnCloseRequested += Player_OnCloseRequested;
            p.Container.MouseDown += Panel_MouseDown;
            // Runs after the grip's own handler, whose drag has ended by then.
            p.DragHandle.MouseDown += (sender, e) => HidePlaceholderPanel();
            p.Container.MouseEnter += Panel_MouseEnter;
            p.Container.MouseLeave += Panel_MouseLeave;

            p.TextColor = textColor;
            p.BackColor = backColor;
            p.ButtonTextColor = buttonTextColor;
            p.ButtonBackColor = buttonBackColor;
            p.ComboboxTextColor = comboboxTextColor;
            p.ComboboxBackColor = comboboxBackColor;

            // Panel background
            var panelBg = Path.Combine(Dir, playerBackgroundFilename);
            // Each image below is optional. A hover image is only stored on the player, while a
            // normal image is also put on its button straight away.
            if (File.Exists(panelBg))
            {
                p.Container.BackgroundImage = Image.FromFile(panelBg);
                p.Container.BackgroundImageLayout = ImageLayout.Stretch;
            }
            // Drag handle
            var dragHandle = Path.Combine(Dir, playerGripImageFilename);
            if (File.Exists(dragHandle))
            {
                p.DragHandle.Image = Image.FromFile(dragHandle);
            }
            // Close button
            var closeBtn = Path.Combine(Dir, playerCloseImageFilename);
            if (File.Exists(closeBtn))
            {
                p.CloseButton.Image = Image.FromFile(closeBtn);
            }
            // Play/pause
            var playImg = Path.Combine(Dir, playImageFilename);
            if (File.Exists(playImg))
            {
                p.PlayButtonImage = Image.FromFile(playImg);
                // `IsLive` still holds the `Player` default at this point, because the caller sets
                // the real value after `newPlayer` returns.
                if (p.IsLive)
                {
                    p.PlayPauseButton.Image = p.PlayButtonImage;
                }
            }
            var pauseImg = Path.Combine(Dir, pauseImageFilename);
            if (File.Exists(pauseImg))
            {
                p.PauseButtonImage = Image.FromFile(pauseImg);
                if (!p.IsLive)
                {
                    p.PlayPauseButton.Image = p.PauseButtonImage;
                }
            }
            // Stop
            var stopImg = Path.Combine(Dir, stopImageFilename);
            if (File.Exists(stopImg))
            {
                p.StopButtonImage = Image.FromFile(stopImg);
                p.StopButton.Image = p.StopButtonImage;
            }
            var stopHover = Path.Combine(Dir, stopHoverImageFilename);
            if (File.Exists(stopHover))
            {
                p.StopButtonHoverImage = Image.FromFile(stopHover);
            }
            // Next
            var nextImg = Path.Combine(Dir, nextImageFilename);
            if (File.Exists(nextImg))
            {
                p.NextButtonImage = Image.FromFile(nextImg);
                p.NextButton.Image = p.NextButtonImage;
            }
            var nextHover = Path.Combine(Dir, nextHoverImageFilename);
            if (File.Exists(nextHover))
            {
                p.NextButtonHoverImage = Image.FromFile(nextHover);
            }
            // Prev
            var prevImg = Path.Combine(Dir, prevImageFilename);
            if (File.Exists(prevImg))
            {
                p.PrevButtonImage = Image.FromFile(prevImg);
                p.PrevButton.Image = p.PrevButtonImage;
            }
            var prevHover = Path.Combine(Dir, prevHoverImageFilename);
            if (File.Exists(prevHover))
            {
                p.PrevButtonHoverImage = Image.FromFile(prevHover);
            }

            return p;
        }

        /// <summary>
        /// `Init` runs before the panel joins the layout. Appending keeps `Players` and the flow
        /// panel children in the same order.
        /// </summary>
        private void initPlayer(Player player)
        {
            // Initialize
            player.Init();

            // Add to collection & UI
            Players.Add(player);
            flowLayoutPanel1.Controls.Add(player.Container);
        }

        /// <summary>
        /// Recurses through the whole control tree. Buttons take the button colours, except that a
        /// transparent button keeps its transparent background. Combo boxes take the combo box
        /// colours, trackbars the general back colour, and labels and check boxes the text colour.
        /// A `CheckBox` shown with button appearance is not a `Button`, so it gets only the text
        /// colour.
        /// </summary>
        public static void SetColorsForControls(Control parent, string textColor, string backColor,
                                                string buttonTextColor, string buttonBackColor,
                                                string comboboxTextColor, string comboboxBackColor)
        {
            foreach (Control control in parent.Controls)
            {
                if (control is Button)
                {
                    var color = ColorTranslator.FromHtml(buttonTextColor);
                    control.ForeColor = color;
                    color = ColorTranslator.FromHtml(buttonBackColor);
                    // The check keeps the transparent backgrounds of image-only buttons, such as
                    // the designer's flat transport buttons.
                    if (control.BackColor != Color.Transparent)
                    {
                        control.BackColor = color;
                    }
                }
                if (control is ComboBox)
                {
                    var color = ColorTranslator.FromHtml(comboboxTextColor);
                    control.ForeColor = color;
                    color = ColorTranslator.FromHtml(comboboxBackColor);
                    control.BackColor = color;
                }
                if (control is TrackBar)
                {
                    var color = ColorTranslator.FromHtml(backColor);
                    control.BackColor = color;
                }
                if (control is Label)
                {
                    var color = ColorTranslator.FromHtml(textColor);
                    control.ForeColor = color;
                }
                if (control is CheckBox)
                {
                    var color = ColorTranslator.FromHtml(textColor);
                    control.ForeColor = color;
                }
                // Children are coloured after their parent, so panels nested inside the flow panel
                // are reached too.
                if (control.HasChildren)
                {
                    SetColorsForControls(control, textColor, backColor,
                                         buttonTextColor, buttonBackColor,
                                         comboboxTextColor, comboboxBackColor);
                }
            }
        }
    }
}
