/*
 * Builds a WinForms panel for one audio stream played through ManagedBass, and keeps its controls,
 * its public settings properties and the BASS channel in step. Init turns the settings (Dir,
 * FileName, Volume, Position, Loop, PlaylistMode, IsLive) into control states, lists the folder's
 * audio files and opens the selected one. Cleanup frees the stream, and dropping an audio file
 * runs Cleanup and then Init. After that the control handlers drive the channel: the play/pause
 * button and the live box mirror each other, the time bar seeks in whole seconds, and the volume
 * bar sets a gain from 0 to 1. PlayNextFile and PlayPrevFile move through the file list, also when
 * called from the end-of-track callback, and the initializing and ignore flags stop changes made
 * by code from issuing playback calls.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using ManagedBass;


namespace PrineZo
{
    /// <summary>
    /// One instance owns one Container panel and at most one BASS stream at a time, held in
    /// StreamHandle. The constructor only builds controls, so nothing plays until the settings
    /// properties are assigned and Init runs.
    /// </summary>
    public class Player
    {
        /// <summary>
        /// Name of the track inside the folder, without a path. The combo box handler overwrites it
        /// with each selected item.
        /// </summary>
        public string FileName
        {
            get; set;
        }

        /// <summary>
        /// Folder whose audio files fill the list. When it is null or empty, Init and the combo box
        /// handler use Form1.Dir instead.
        /// </summary>
        public string Dir
        {
            get; set;
        }
        /// <summary>
        /// Gain passed to BASS, from 0 to 1. The volume bar writes Value / 1000 here, so 250 on the
        /// bar gives 0.25.
        /// </summary>
        public double Volume
        {
            get; set;
        }
        /// <summary>
        /// Starting point in seconds, read by Init, which truncates it to whole seconds and caps it
        /// at the track length.
        /// </summary>
        public double Position
        {
            get; set;
        }
        /// <summary>
        /// Mirrors the live check box, which decides whether the stream plays or stays paused after
        /// Init or a track change.
        /// </summary>
        public bool IsLive
        {
            get; set;
        }
        /// <summary>
        /// Written by the Loop check box handler and pushed back into that box by Init.
        /// </summary>
        public bool Loop
        {
            get; set;
        }
        /// <summary>
        /// Written by the Playlist Mode check box handler and pushed back into that box by Init.
        /// </summary>
        public bool PlaylistMode
        {
            get; set;
        }

        /// <summary>
        /// Root panel holding every control of this player. Callers add it to their own layout.
        /// </summary>
        public Panel Container
        {
            get; private set;
        }

        public Label TimeLabel;
        private Label volumeLabel;
        private ComboBox fileComboBox;
        /// <summary>
        /// One step equals one second of the track: Maximum is the length in whole seconds, and
        /// each value change seeks to that second.
        /// </summary>
        public TrackBar TimeTrackBar;
        private TrackBar volumeTrackBar;
        private CheckBox liveCheckBox;
        public CheckBox LoopCheckBox;
        public CheckBox PlaylistModeCheckBox;

        public PictureBox DragHandle;
        public Button CloseButton;

        /// <summary>
        /// A check box drawn as a button. Checked means playing, and its image switches between
        /// PauseButtonImage and PlayButtonImage.
        /// </summary>
        public CheckBox PlayPauseButton;
        public Button StopButton;
        public Button NextButton;
        public Button PrevButton;

        /// <summary>
        /// These take effect only when Init or a handler swaps images, replacing the resource
        /// images that CreateControls sets.
        /// </summary>
        public Image PlayButtonImage;
        public Image PauseButtonImage;
        public Image StopButtonImage;
        public Image StopButtonHoverImage;
        public Image NextButtonImage;
        public Image NextButtonHoverImage;
        public Image PrevButtonImage;
        public Image PrevButtonHoverImage;

        /// <summary>
        /// Colour values handed to Form1.SetColorsForControls in Init. Their format is whatever
        /// that method accepts.
        /// </summary>
        public string TextColor;
        public string BackColor;
        public string ButtonTextColor;
        public string ButtonBackColor;
        public string ComboboxTextColor;
        public string ComboboxBackColor;

        /// <summary>
        /// A value of 0 means no stream is open, and most handlers return early in that case.
        /// </summary>
        public int StreamHandle;

        /// <summary>
        /// True only while Init runs, so the handlers fired by Init's own assignments update state
        /// without touching the channel.
        /// </summary>
        private bool initializing;

        /// <summary>
        /// Until this is set, both wheel handlers return at once without marking the event handled,
        /// so the track bars keep their default wheel behaviour.
        /// </summary>
        private Func<Keys> getModifierKeys;

        /// <summary>
        /// While true, moving TimeTrackBar does not seek. It is public, so outside code can move
        /// the bar without a jump, and the stop handler sets it around its reset.
        /// </summary>
        public bool IgnoreTimeTrackBarChange;
        /// <summary>
        /// Set by the play/pause handler while it writes the live box, so the live handler does not
        /// write back to the button.
        /// </summary>
        private bool ignoreLiveCheckBoxSyncWithPlayPauseCheckBox;

        /// <summary>
        /// While set, a change to the play/pause button only swaps its image. The live box and the
        /// channel are left alone.
        /// </summary>
        private bool ignorePlayPauseCheckBoxChanged;

        /// <summary>
        /// Raised by the close button. Nothing here frees the stream in response.
        /// </summary>
        public event EventHandler OnCloseRequested;

        /// <summary>
        /// Set to true on any file-list drop, even when the first file is rejected. Nothing here
        /// sets it back to false.
        /// </summary>
        public bool dragDropped;
        /// <summary>
        /// Set to true by Stop when the stream was playing, when a track ends without looping, or
        /// when the list end is reached. Each play call here sets it back to false.
        /// </summary>
        public bool Stopped;

        public Player()
        {
            CreateControls();
        }

        /// <summary>
        /// The provider is asked for the current modifier keys on each wheel event, and Shift
        /// selects the coarse step.
        /// </summary>
        public void SetMouseWheelModifierKeysProvider(Func<Keys> modifierKeysProvider)
        {
            getModifierKeys = modifierKeysProvider;
        }

        /// <summary>
        /// Offers Copy only when the first dropped path has one of IsAudioFile's extensions. Any
        /// other files in the drop are ignored.
        /// </summary>
        private void Container_DragEnter(object sender, DragEventArgs e)
        {
            Console.WriteLine("Container_DragEnter");
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                var files = (string[])e.Data.GetData(DataFormats.FileDrop);
                if (files.Length > 0 && IsAudioFile(files[0])) e.Effect = DragDropEffects.Copy;
                else e.Effect = DragDropEffects.None;
            }
            else e.Effect = DragDropEffects.None;
        }

        /// <summary>
        /// The first dropped file replaces the current track: Dir and FileName point at it, Cleanup
        /// frees the old stream, and Init rebuilds the list from the new folder and opens the file
        /// with the current settings.
        /// </summary>
        private void Container_DragDrop(object sender, DragEventArgs e)
        {
            Console.WriteLine("Container_DragDrop");
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                var files = (string[])e.Data.GetData(DataFormats.FileDrop);
                if (files.Length > 0 && IsAudioFile(files[0]))
                {
                    var file = files[0];

                    Dir = Path.GetDirectoryName(file);

                    FileName = Path.GetFileName(file);

                    Cleanup();

                    Init();
                }

                dragDropped = true;
            }
        }

        /// <summary>
        /// Compares extensions case-insensitively through ToLower. This list includes .webm, which
        /// Init's list lacks, but a dropped .webm file still appears because Init adds the current
        /// file's extension.
        /// </summary>
        private bool IsAudioFile(string filePath)
        {
            var audioExtensions = new string[] { ".ogg", ".mp3", ".wav", ".webm", ".flac" };

            var ext = Path.GetExtension(filePath).ToLower();

            foreach (var audioExt in audioExtensions)
                if (audioExt == ext) return true;

            return false;
        }

        /// <summary>
        /// Lays out fixed pixel positions inside a 240 by 120 panel and wires each control to its
        /// handler. No stream exists yet.
        /// </summary>
        private void CreateControls()
        {
            Container = new Panel
            {
                Width = 240,
                Height = 120,
                AutoSize = false,
                BorderStyle = BorderStyle.FixedSingle,
                BackColor = SystemColors.Control
            };
            Container.DragEnter += Container_DragEnter;
            Container.DragDrop += Container_DragDrop;

            TimeLabel = new Label
            {
                Text = "0:00.00",
                Size = new Size(85, 13),
                AutoSize = false,
                Location = new Point(44, 4),
                BackColor = Color.Transparent
            };

            volumeLabel = new Label
            {
                Text = "0",
                Size = new Size(32, 13),
                AutoSize = false,
                Location = new Point(155, 4),
                BackColor = Color.Transparent,
                TextAlign = ContentAlignment.MiddleRight
            };

            fileComboBox = new ComboBox
            {
                Width = 143,
                Height = 21,
                Location = new Point(44, 20),
                FlatStyle = FlatStyle.Flat,
                DropDownStyle = ComboBoxStyle.DropDownList
            };
            fileComboBox.SelectedIndexChanged += FileComboBox_SelectedIndexChanged;

            TimeTrackBar = new TrackBar
            {
                AutoSize = false,
                Size = new Size(143, 24),
                Location = new Point(44, 47),
                BackColor = Color.FromArgb(230, 240, 240),
                TickStyle = TickStyle.None
            };
            TimeTrackBar.MouseWheel += TimeTrackBar_MouseWheel;
            TimeTrackBar.ValueChanged += TimeTrackBar_ValueChanged;

            // The range 0 to 1000 gives a gain step of 0.001 per unit, and LargeChange moves by
            // 0.1.
            volumeTrackBar = new TrackBar
            {
                AutoSize = false,
                Size = new Size(23, 68),
                Location = new Point(192, 47),
                BackColor = Color.FromArgb(230, 240, 240),
                Minimum = 0,
                Maximum = 1000,
                LargeChange = 100,
                Orientation = Orientation.Vertical,
                TickStyle = TickStyle.None
            };
            volumeTrackBar.MouseWheel += VolumeTrackBar_MouseWheel;
            volumeTrackBar.ValueChanged += VolumeTrackBar_ValueChanged;

            liveCheckBox = new CheckBox
            {
                Location = new Point(4, 4),
                Size = new Size(15, 14),
                BackColor = Color.Transparent
            };
            liveCheckBox.CheckedChanged += LiveCheckBox_CheckedChanged;

            LoopCheckBox = new CheckBox
            {
                Text = "Loop",
                Location = new Point(4, 98),
                Size = new Size(50, 17),
                BackColor = Color.Transparent
            };
            LoopCheckBox.CheckedChanged += LoopCheckBox_CheckedChanged;

            PlaylistModeCheckBox = new CheckBox
            {
                Text = "Playlist Mode",
                Location = new Point(60, 98),
                Size = new Size(88, 17),
                BackColor = Color.Transparent
            };
            PlaylistModeCheckBox.CheckedChanged += PlaylistModeCheckBox_CheckedChanged;

            CloseButton = new Button
            {
                BackColor = Color.Transparent,
                FlatStyle = FlatStyle.Flat,
                FlatAppearance =
                {
                    BorderSize = 0,
                    CheckedBackColor = Color.Transparent,
                    MouseDownBackColor = Color.Transparent,
                    MouseOverBackColor = Color.Transparent
                },
                AutoSize = false,
                Location = new Point(216, 3),
                Size = new Size(19, 19),
                Image = Properties.Resources.Close
            };
            CloseButton.Click += CloseButton_Click;

            DragHandle = new PictureBox
            {
                Image = Properties.Resources.GripIcon,
                SizeMode = PictureBoxSizeMode.StretchImage,
                Size = new Size(16, 30),
                Location = new Point(3, 44),
                Cursor = Cursors.Hand,
                BackColor = Color.Transparent
            };
            // Starts a Move drag that carries the panel itself, so a FlowLayoutPanel parent can
            // reorder players. With any other parent, nothing happens.
            DragHandle.MouseDown += (sender, e) =>
            {
                var fl = Container.Parent as FlowLayoutPanel;

                fl?.DoDragDrop(Container, DragDropEffects.Move);
            };

            PlayPauseButton = new CheckBox
            {
                Appearance = Appearance.Button,
                Location = new Point(47, 75),
                Size = new Size(17, 17),
                FlatStyle = FlatStyle.Flat,
                Image = Properties.Resources.Play,
                BackColor = Color.Transparent,
                AutoSize = false,
                FlatAppearance =
                {
                    BorderSize = 0,
                    CheckedBackColor = Color.Transparent,
                    MouseDownBackColor = Color.Transparent,
                    MouseOverBackColor = Color.Transparent
                }
            };
            PlayPauseButton.CheckedChanged += PlayPauseButton_CheckedChanged;

            StopButton = new Button
            {
                BackColor = Color.Transparent,
                FlatStyle = FlatStyle.Flat,
                AutoSize = false,
                FlatAppearance =
                {
                    BorderSize = 0,
                    CheckedBackColor = Color.Transparent,
                    MouseDownBackColor = Color.Transparent,
                    MouseOverBackColor = Color.Transparent
                },
                Image = Properties.Resources.Stop,
                Location = new Point(70, 75),
                Size = new Size(17, 17),
                UseVisualStyleBackColor = false
            };
            StopButton.Click += StopButton_Click;
            StopButton.MouseHover += StopButton_MouseHover;
            StopButton.MouseLeave += StopButton_MouseLeave;

            PrevButton = new Button
            {
                BackColor = Color.Transparent,
                FlatStyle = FlatStyle.Flat,
                AutoSize = false,
                FlatAppearance =
                {
                    BorderSize = 0,
                    CheckedBackColor = Color.Transparent,
                    MouseDownBackColor = Color.Transparent,
                    MouseOverBackColor = Color.Transparent
                },
                Image = Properties.Resources.Prev,
                Location = new Point(93, 75),
                Size = new Size(17, 17),
                UseVisualStyleBackColor = false
            };
            PrevButton.Click += PrevButton_Click;
            PrevButton.MouseHover += PrevButton_MouseHover;
            PrevButton.MouseLeave += PrevButton_MouseLeave;

            NextButton = new Button
            {
                BackColor = Color.Transparent,
                FlatStyle = FlatStyle.Flat,
                AutoSize = false,
                FlatAppearance =
                {
                    BorderSize = 0,
                    CheckedBackColor = Color.Transparent,
                    MouseDownBackColor = Color.Transparent,
                    MouseOverBackColor = Color.Transparent
                },
                Image = Properties.Resources.Next,
                Location = new Point(116, 75),
                Size = new Size(17, 17),
                UseVisualStyleBackColor = false
            };
            NextButton.Click += NextButton_Click;
            NextButton.MouseHover += NextButton_MouseHover;
            NextButton.MouseLeave += NextButton_MouseLeave;

            Container.Controls.Add(TimeLabel);
            Container.Controls.Add(volumeLabel);
            Container.Controls.Add(fileComboBox);
            Container.Controls.Add(TimeTrackBar);
            Container.Controls.Add(volumeTrackBar);
            Container.Controls.Add(liveCheckBox);
            Container.Controls.Add(LoopCheckBox);
            Container.Controls.Add(PlaylistModeCheckBox);
            Container.Controls.Add(DragHandle);
            Container.Controls.Add(CloseButton);
            Container.Controls.Add(PlayPauseButton);
            Container.Controls.Add(StopButton);
            Container.Controls.Add(PrevButton);
            Container.Controls.Add(NextButton);

            volumeTrackBar.Size = new Size(45, 68);
        }

        /// <summary>
        /// The play/pause button and the live box are kept equal. Trace: the user presses Play
        /// while the live box is unchecked, so the values differ, and the live box is set under the
        /// ignore flag; the live handler then starts the channel. If the user ticks the live box
        /// instead, its handler checks this button, the values now match, and the else branch
        /// starts playback.
        /// </summary>
        private void PlayPauseButton_CheckedChanged(object sender, EventArgs e)
        {
            // The image swap comes before the guards, so the picture follows Checked even during
            // Init and Stop.
            if (PlayPauseButton.Checked) PlayPauseButton.Image = PauseButtonImage;
            else PlayPauseButton.Image = PlayButtonImage;

            if (initializing) return;

            if (ignorePlayPauseCheckBoxChanged) return;

            if (liveCheckBox.Checked != PlayPauseButton.Checked)
            {
                ignoreLiveCheckBoxSyncWithPlayPauseCheckBox = true;

                liveCheckBox.Checked = PlayPauseButton.Checked;

                ignoreLiveCheckBoxSyncWithPlayPauseCheckBox = false;
            }
            else
            {
                // The values already match, so the change came from the live handler or followed a
                // Stop, and this branch plays or pauses the channel itself.
                if (liveCheckBox.Checked)
                {
                    if (!Bass.ChannelIsActive(StreamHandle).Equals(PlaybackState.Playing))
                    {
                        Bass.ChannelSetAttribute(StreamHandle, ChannelAttribute.Volume, Volume);
                        Bass.ChannelPlay(StreamHandle);
                        Stopped = false;
                    }
                }
                else
                {
                    Bass.ChannelPause(StreamHandle);
                }
            }
        }

        /// <summary>
        /// Records IsLive and copies the state to the play/pause button, unless that button's
        /// handler is the one writing here.
        /// </summary>
        private void LiveCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            IsLive = liveCheckBox.Checked;

            if (!ignoreLiveCheckBoxSyncWithPlayPauseCheckBox)
            {
                PlayPauseButton.Checked = liveCheckBox.Checked;
            }

            // The guards come after the button sync, so the two controls stay matched during Init
            // and when no stream is open.
            if (StreamHandle == 0) return;

            if (initializing) return;

            if (liveCheckBox.Checked)
            {
                if (!Bass.ChannelIsActive(StreamHandle).Equals(PlaybackState.Playing))
                {
                    Bass.ChannelSetAttribute(StreamHandle, ChannelAttribute.Volume, Volume);
                    Bass.ChannelPlay(StreamHandle);
                    Stopped = false;
                }
            }
            else
            {
                Bass.ChannelPause(StreamHandle);
            }
        }

        /// <summary>
        /// Rewinds to the start and leaves the stream paused. The live box keeps its state, so a
        /// later press of Play finds the two values equal and plays directly.
        /// </summary>
        private void StopButton_Click(object sender, EventArgs e)
        {
            if (StreamHandle == 0) return;

            if (Bass.ChannelIsActive(StreamHandle).Equals(PlaybackState.Playing))
            {
                Bass.ChannelPause(StreamHandle);
                Stopped = true;
            }

            // Both flags stop the reset from starting a seek-and-play through
            // TimeTrackBar_ValueChanged and from routing the uncheck through the live box.
            IgnoreTimeTrackBarChange = true;

            ignorePlayPauseCheckBoxChanged = true;

            TimeTrackBar.Value = 0;

            PlayPauseButton.Checked = false;

            Bass.ChannelSetPosition(StreamHandle, Bass.ChannelSeconds2Bytes(StreamHandle, 0));

            ignorePlayPauseCheckBoxChanged = false;

            IgnoreTimeTrackBarChange = false;
        }

        private void StopButton_MouseHover(object sender, EventArgs e)
        {
            StopButton.Image = StopButtonHoverImage;
        }

        private void StopButton_MouseLeave(object sender, EventArgs e)
        {
            StopButton.Image = StopButtonImage;
        }

        private void PrevButton_Click(object sender, EventArgs e)
        {
            PlayPrevFile();
        }

        private void PrevButton_MouseHover(object sender, EventArgs e)
        {
            PrevButton.Image = PrevButtonHoverImage;
        }

        private void PrevButton_MouseLeave(object sender, EventArgs e)
        {
            PrevButton.Image = PrevButtonImage;
        }

        private void NextButton_Click(object sender, EventArgs e)
        {
            PlayNextFile();
        }

        private void NextButton_MouseHover(object sender, EventArgs e)
        {
            NextButton.Image = NextButtonHoverImage;
        }

        private void NextButton_MouseLeave(object sender, EventArgs e)
        {
            NextButton.Image = NextButtonImage;
        }

        private void CloseButton_Click(object sender, EventArgs e)
        {
            OnCloseRequested?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Shows the raw bar value and applies Value / 1000 as gain. This also runs when Init sets
        /// the bar, so Volume is rounded down to a multiple of 0.001.
        /// </summary>
        private void VolumeTrackBar_ValueChanged(object sender, EventArgs e)
        {
            volumeLabel.Text = volumeTrackBar.Value.ToString();

            Volume = volumeTrackBar.Value / 1000f;

            if (StreamHandle != 0)
            {
                Bass.ChannelSetAttribute(StreamHandle, ChannelAttribute.Volume, Volume);
            }
        }

        /// <summary>
        /// One wheel notch moves the bar by 1, and by 25 with Shift, clamped to 0 to 1000. For
        /// example, 990 plus 25 gives 1000. Setting Value runs the ValueChanged handler, which
        /// applies the gain.
        /// </summary>
        private void VolumeTrackBar_MouseWheel(object sender, MouseEventArgs e)
        {
            if (getModifierKeys == null) return;

            var modifierKeys = getModifierKeys();

            int delta = e.Delta > 0 ? 1 : -1;

            if (modifierKeys.HasFlag(Keys.Shift))
                volumeTrackBar.Value = Math.Max(volumeTrackBar.Minimum, Math.Min(volumeTrackBar.Maximum, volumeTrackBar.Value + (delta * 25)));
            else
                volumeTrackBar.Value = Math.Max(volumeTrackBar.Minimum, Math.Min(volumeTrackBar.Maximum, volumeTrackBar.Value + delta));

            // Marking the event handled stops the TrackBar from also scrolling by its own default
            // amount.
            if (e is HandledMouseEventArgs handledEvent)
            {
                handledEvent.Handled = true;
            }
        }

        /// <summary>
        /// A plain notch moves by one second. With Shift it moves by 4 percent of the length,
        /// rounded: a 185-second track gives Round(7.4) = 7 seconds.
        /// </summary>
        private void TimeTrackBar_MouseWheel(object sender, MouseEventArgs e)
        {
            if (getModifierKeys == null) return;

            var modifierKeys = getModifierKeys();

            int delta = e.Delta > 0 ? 1 : -1;

            if (modifierKeys.HasFlag(Keys.Shift))
            {
                int step = (int)Math.Round(TimeTrackBar.Maximum * 0.04);

                TimeTrackBar.Value = Math.Max(TimeTrackBar.Minimum, Math.Min(TimeTrackBar.Maximum, TimeTrackBar.Value + (delta * step)));
            }
            else TimeTrackBar.Value = Math.Max(TimeTrackBar.Minimum, Math.Min(TimeTrackBar.Maximum, TimeTrackBar.Value + delta));

            if (e is HandledMouseEventArgs handledEvent)
            {
                handledEvent.Handled = true;
            }
        }

        /// <summary>
        /// Seeks to the bar's value in seconds and resumes a channel that is not playing. Any seek,
        /// including one from the wheel, therefore starts playback without updating the live box or
        /// the button.
        /// </summary>
        private void TimeTrackBar_ValueChanged(object sender, EventArgs e)
        {
            if (IgnoreTimeTrackBarChange) return;

            if (StreamHandle == 0) return;

            double seconds = TimeTrackBar.Value;

            Bass.ChannelSetPosition(StreamHandle, Bass.ChannelSeconds2Bytes(StreamHandle, seconds));

            if (!Bass.ChannelIsActive(StreamHandle).Equals(PlaybackState.Playing))
            {
                Bass.ChannelSetAttribute(StreamHandle, ChannelAttribute.Volume, Volume);
                Bass.ChannelPlay(StreamHandle);
                Stopped = false;
            }
        }

        /// <summary>
        /// Loop has two meanings. Outside playlist mode it sets the BASS loop flag so the track
        /// repeats; in playlist mode it makes PlayNextFile and PlayPrevFile wrap around the list.
        /// </summary>
        private void LoopCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            Loop = LoopCheckBox.Checked;

            if (StreamHandle == 0) return;

            if (initializing) return;

            if (LoopCheckBox.Checked)
            {
                if (!PlaylistModeCheckBox.Checked)
                {
                    // ChannelFlags changes only the bits in the mask, here the loop bit, and
                    // leaves the Float flag untouched.
                    Bass.ChannelFlags(StreamHandle, BassFlags.Loop, BassFlags.Loop);

                    if (!Bass.ChannelIsActive(StreamHandle).Equals(PlaybackState.Playing) && PlayPauseButton.Checked)
                    {
                        Bass.ChannelSetAttribute(StreamHandle, ChannelAttribute.Volume, Volume);
                        Bass.ChannelPlay(StreamHandle);
                        Stopped = false;
                    }
                }
                else
                {
                    // A stream that already stopped at its end is advanced now. Because Loop is
                    // checked, PlayNextFile wraps from the last item to the first.
                    if (Bass.ChannelIsActive(StreamHandle).Equals(PlaybackState.Stopped))
                    {
                        PlayNextFile();
                    }
                }
            }
            else
            {
                Bass.ChannelFlags(StreamHandle, BassFlags.Default, BassFlags.Loop);
            }
        }

        /// <summary>
        /// Playlist mode clears the loop bit so the end sync fires and advances instead of the
        /// track repeating. Leaving the mode restores the bit if Loop is checked.
        /// </summary>
        private void PlaylistModeCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            PlaylistMode = PlaylistModeCheckBox.Checked;

            if (StreamHandle == 0) return;

            if (PlaylistModeCheckBox.Checked)
            {
                Bass.ChannelFlags(StreamHandle, BassFlags.Default, BassFlags.Loop);
            }
            else
            {
                if (LoopCheckBox.Checked)
                {
                    Bass.ChannelFlags(StreamHandle, BassFlags.Loop, BassFlags.Loop);
                }
            }
        }

        /// <summary>
        /// Switches the stream to the newly selected file, resolving its path as Dir, or Form1.Dir
        /// when Dir is empty, then falling back to Form1.Dir. The new stream plays if the live box
        /// is checked and is paused otherwise.
        /// </summary>
        private void FileComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            FileName = fileComboBox.SelectedItem.ToString();

            // During Init this only records FileName, because Init opens the stream itself.
            if (initializing) return;

            // The old stream is freed before the new one opens, and its end sync goes with it.
            if (StreamHandle != 0)
            {
                Bass.StreamFree(StreamHandle);
                StreamHandle = 0;
            }

            if (fileComboBox.SelectedItem != null)
            {
                string selectedFile = fileComboBox.SelectedItem.ToString();
                string filePath = Path.Combine(string.IsNullOrEmpty(Dir) ? Form1.Dir : Dir, selectedFile);

                if (!File.Exists(filePath))
                {
                    filePath = Path.Combine(Form1.Dir, selectedFile);
                }

                if (File.Exists(filePath))
                {
                    StreamHandle = Bass.CreateStream(filePath, 0, 0, BassFlags.Float);

                    if (StreamHandle != 0)
                    {
                        // Each new stream needs its own end sync, which drives playlist advance
                        // and the reset of the play button.
                        Bass.ChannelSetSync(StreamHandle, SyncFlags.End, 0, TrackEndCallback);

                        Bass.ChannelSetAttribute(StreamHandle, ChannelAttribute.Volume, Volume);

                        double secondsLength = Bass.ChannelBytes2Seconds(StreamHandle, Bass.ChannelGetLength(StreamHandle));

                        if (secondsLength > 0)
                        {
                            TimeTrackBar.Minimum = 0;

                            // The length is truncated to whole seconds: 185.7 seconds gives a
                            // Maximum of 185.
                            TimeTrackBar.Maximum = (int)secondsLength;

                            // If the bar's value changes here, TimeTrackBar_ValueChanged seeks and
                            // may start the channel. The live check below then leaves it playing
                            // or pauses it.
                            TimeTrackBar.Value = 0;
                        }

                        // The loop bit is applied only outside playlist mode, matching the rule in
                        // the two check box handlers.
                        if (LoopCheckBox.Checked && !PlaylistModeCheckBox.Checked)
                        {
                            Bass.ChannelFlags(StreamHandle, BassFlags.Loop, BassFlags.Loop);
                        }

                        if (liveCheckBox.Checked)
                        {
                            Bass.ChannelSetAttribute(StreamHandle, ChannelAttribute.Volume, Volume);
                            Bass.ChannelPlay(StreamHandle);
                            Stopped = false;
                        }
                        else
                        {
                            Bass.ChannelPause(StreamHandle);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Called from the Next button and from TrackEndCallback, which may run off the UI thread.
        /// That is why each control access checks InvokeRequired. The combo box is disabled while
        /// the index is read and set.
        /// </summary>
        public void PlayNextFile()
        {
            if (fileComboBox.Items.Count == 0 || StreamHandle == 0) return;

            int currentIndex = -1;

            if (fileComboBox.InvokeRequired)
            {
                fileComboBox.Invoke((MethodInvoker)(() =>
                {
                    fileComboBox.Enabled = false;

                    currentIndex = fileComboBox.SelectedIndex;
                }));
            }
            else
            {
                fileComboBox.Enabled = false;

                currentIndex = fileComboBox.SelectedIndex;
            }

            int nextIndex = currentIndex + 1;

            // With 3 items and index 2, nextIndex is 3. With Loop checked it wraps to 0. Without
            // Loop it stays at 2, the track is marked Stopped, and, when called off the UI thread,
            // the button is unchecked without a playback call.
            if (nextIndex >= fileComboBox.Items.Count)
            {
                if (LoopCheckBox.Checked)
                {
                    nextIndex = 0;
                }
                else
                {
                    nextIndex = currentIndex;

                    Stopped = true;

                    if (PlayPauseButton.InvokeRequired)
                        PlayPauseButton.Invoke((MethodInvoker)(() =>
                        {
                            ignorePlayPauseCheckBoxChanged = true;

                            PlayPauseButton.Checked = false;

                            ignorePlayPauseCheckBoxChanged = false;
                        }));
                }
            }

            // A new SelectedIndex runs FileComboBox_SelectedIndexChanged, which swaps the stream.
            // When the index is unchanged, no event fires and the finished stream stays open.
            if (fileComboBox.InvokeRequired)
            {
                fileComboBox.Invoke((MethodInvoker)(() =>
                {
                    if (currentIndex != nextIndex) fileComboBox.SelectedIndex = nextIndex;

                    fileComboBox.Enabled = true;
                }));
            }
            else
            {
                if (currentIndex != nextIndex) fileComboBox.SelectedIndex = nextIndex;

                fileComboBox.Enabled = true;
            }
        }

        /// <summary>
        /// Mirror of PlayNextFile going backwards. From index 0, prevIndex is -1, which wraps to
        /// Count - 1 with Loop checked and otherwise stays at 0.
        /// </summary>
        public void PlayPrevFile()
        {
            if (fileComboBox.Items.Count == 0 || StreamHandle == 0) return;

            int currentIndex = -1;

            if (fileComboBox.InvokeRequired)
            {
                fileComboBox.Invoke((MethodInvoker)(() =>
                {
                    fileComboBox.Enabled = false;

                    currentIndex = fileComboBox.SelectedIndex;
                }));
            }
            else
            {
                fileComboBox.Enabled = false;

                currentIndex = fileComboBox.SelectedIndex;
            }

            int prevIndex = currentIndex - 1;

            if (prevIndex < 0)
            {
                if (LoopCheckBox.Checked)
                {
                    prevIndex = fileComboBox.Items.Count - 1;
                }
                else
                {
                    prevIndex = currentIndex;

                    Stopped = true;

                    if (PlayPauseButton.InvokeRequired)
                        PlayPauseButton.Invoke((MethodInvoker)(() =>
                        {
                            ignorePlayPauseCheckBoxChanged = true;

                            PlayPauseButton.Checked = false;

                            ignorePlayPauseCheckBoxChanged = false;
                        }));
                }
            }

            if (fileComboBox.InvokeRequired)
            {
                fileComboBox.Invoke((MethodInvoker)(() =>
                {
                    if (currentIndex != prevIndex) fileComboBox.SelectedIndex = prevIndex;

                    fileComboBox.Enabled = true;
                }));
            }
            else
            {
                if (currentIndex != prevIndex) fileComboBox.SelectedIndex = prevIndex;

                fileComboBox.Enabled = true;
            }
        }

        /// <summary>
        /// BASS end sync for the current stream, which may run off the UI thread. In playlist mode
        /// it advances the list. Otherwise, when Loop is unchecked, it resets the button to Play
        /// without a playback call and marks the track Stopped. When Loop is checked, the button is
        /// left as it is.
        /// </summary>
        private void TrackEndCallback(int handle, int channel, int data, IntPtr user)
        {
            if (PlaylistModeCheckBox.Checked)
            {
                PlayNextFile();

                return;
            }

            if (!LoopCheckBox.Checked)
            {
                if (PlayPauseButton.InvokeRequired)
                    PlayPauseButton.Invoke((MethodInvoker)(() =>
                    {
                        ignorePlayPauseCheckBoxChanged = true;

                        PlayPauseButton.Checked = false;

                        ignorePlayPauseCheckBoxChanged = false;
                    }));

                Stopped = true;
            }
        }

        /// <summary>
        /// Frees the stream and zeroes the handle, so the handlers that check StreamHandle go idle
        /// until Init or a new selection opens another.
        /// </summary>
        public void Cleanup()
        {
            if (StreamHandle != 0)
            {
                Bass.StreamFree(StreamHandle);
                StreamHandle = 0;
            }
        }

        /// <summary>
        /// Applies the settings properties to the controls, fills the file list and opens FileName
        /// paused or playing. The initializing flag keeps the check box handlers from playing or
        /// pausing while their values are assigned. Callers that replace a track run Cleanup first,
        /// as the drop handler does.
        /// </summary>
        public void Init()
        {
            initializing = true;

            // These assignments run their handlers, which update the mirrored properties and the
            // button while initializing suppresses channel calls.
            PlaylistModeCheckBox.Checked = PlaylistMode; LoopCheckBox.Checked = Loop; liveCheckBox.Checked = IsLive;

            PlayPauseButton.Checked = IsLive;

            // This runs VolumeTrackBar_ValueChanged, so a Volume of 0.1234 becomes 123 on the bar
            // and 0.123 afterwards.
            volumeTrackBar.Value = (int)(Volume * 1000); volumeLabel.Text = volumeTrackBar.Value.ToString();

            Form1.SetColorsForControls(Container, TextColor, BackColor, ButtonTextColor, ButtonBackColor, ComboboxTextColor, ComboboxBackColor);

            fileComboBox.Items.Clear();

            // Starts from the base extensions and adds the current file's extension if the file
            // exists, so that file always appears in its own list.
            var audioExtensions = new List<string> { ".ogg", ".mp3", ".wav", ".flac", ".aiff" };

            string directory = Dir;

            if (string.IsNullOrEmpty(directory)) directory = Form1.Dir;

            string filePath = null;

            // If the folder is missing, the list stays empty and no stream is opened.
            if (!string.IsNullOrEmpty(directory) && Directory.Exists(directory))
            {
                if (!string.IsNullOrEmpty(FileName))
                {
                    filePath = Path.Combine(directory, FileName);

                    if (File.Exists(filePath))
                    {
                        string fileExtension = Path.GetExtension(filePath).ToLower();

                        if (!audioExtensions.Contains(fileExtension))
                        {
                            audioExtensions.Add(fileExtension);
                        }
                    }
                    else
                    {
                        filePath = null;
                    }
                }

                // Reads only the folder itself, not its subfolders, and keeps the order the file
                // system returns.
                string[] files = Directory.GetFiles(directory);

                foreach (var file in files)
                {
                    string extension = Path.GetExtension(file).ToLower();

                    if (audioExtensions.Contains(extension))
                    {
                        fileComboBox.Items.Add(Path.GetFileName(file));
                    }
                }
            }

            if (!string.IsNullOrEmpty(filePath))
            {
                // While initializing, the selection handler only records FileName and opens
                // nothing.
                fileComboBox.SelectedItem = FileName;

                StreamHandle = Bass.CreateStream(filePath, 0, 0, BassFlags.Float);

                // The stream opens silent. Gain is raised to Volume only if the live branch below
                // plays it.
                Bass.ChannelSetAttribute(StreamHandle, ChannelAttribute.Volume, 0.0f);
            }

            // A failed CreateStream returns 0, and this block is skipped.
            if (StreamHandle != 0)
            {
                Bass.ChannelSetSync(StreamHandle, SyncFlags.End, 0, TrackEndCallback);

                double secondsLength = Bass.ChannelBytes2Seconds(StreamHandle, Bass.ChannelGetLength(StreamHandle));

                if (secondsLength > 0)
                {
                    TimeTrackBar.Minimum = 0;

                    TimeTrackBar.Maximum = (int)secondsLength;

                    // Position is truncated and capped: 300.9 seconds on a 185-second track gives
                    // 185. A change in value passes through TimeTrackBar_ValueChanged, which seeks
                    // there.
                    TimeTrackBar.Value = Math.Min((int)Position, TimeTrackBar.Maximum);
                }

                if (LoopCheckBox.Checked && !PlaylistModeCheckBox.Checked)
                {
                    Bass.ChannelFlags(StreamHandle, BassFlags.Loop, BassFlags.Loop);
                }

                if (liveCheckBox.Checked)
                {
                    Bass.ChannelSetAttribute(StreamHandle, ChannelAttribute.Volume, Volume);

                    Bass.ChannelPlay(StreamHandle);
                }
                else
                {
                    Bass.ChannelPause(StreamHandle);
                }
            }

            // Sets the image directly because the button's handler may not have fired if Checked
            // did not change.
            if (liveCheckBox.Checked) { PlayPauseButton.Image = PauseButtonImage; Stopped = false; }

            else PlayPauseButton.Image = PlayButtonImage;

            // From here on, check box changes drive the channel again.
            initializing = false;
        }
    }
}
