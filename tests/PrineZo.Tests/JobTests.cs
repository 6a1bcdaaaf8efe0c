/*
 * Drives Form1 through one scenario per user job. The jobs are: starting with a saved settings
 * file and a file argument, restoring a minimized window, dropping files on the window or on a
 * player, switching tracks, play, pause, stop, next and previous, volume and seeking, the running
 * time label, closing and reordering players, saving and loading settings files, and skin images.
 * Each test builds its audio and settings files in its own folder and acts through controls or
 * reflection. It then checks both what the players show and the stream state read back from Bass.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using ManagedBass;
using Xunit;

namespace PrineZo.Tests
{
    /// <summary>One test for each job in JOBS.md.</summary>
    public class JobTests : FormTest
    {
        [Fact]
        public void Job01_StartLoadsTheSettingsFileThenOpensTheArgument()
        {
            Wav("saved.wav", 3);
            // x=10 is a window line and --- ends the window part. [] starts the single saved
            // player, and its vol=0.5 and live=0 apply to that player alone.
            File.WriteAllLines(Path.Combine(Dir, SettingsName), new[] { "x=10", "---", "[]", "file=saved.wav", "dir=" + Dir, "vol=0.5", "live=0" });
            Start(Wav("arg.wav", 3));

            Assert.Equal(new[] { "saved.wav", "arg.wav" }, Players.Select(p => p.FileName));
            var player = Players[1];
            // The argument's player is live, looping and not in playlist mode, and its volume
            // label shows 100, not a value taken from the saved vol=0.5.
            Assert.True(player.IsLive && player.Loop && !player.PlaylistMode);
            Assert.Equal("100", Field<Label>(player, "volumeLabel").Text);
            Assert.Equal(PlaybackState.Playing, State(player));
            Assert.NotEqual(PlaybackState.Playing, State(Players[0]));

            // A start after a primary instance that died owning the mutex becomes the primary.
            var program = typeof(Form1).Assembly.GetType("PrineZo.Program");
            // The thread takes the program's static mutex and exits without releasing it, which
            // leaves the mutex abandoned for the next WaitOne on it.
            var mutex = (Mutex)program.GetField("mutex", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            var crashed = new Thread(() => mutex.WaitOne());
            crashed.Start();
            crashed.Join();
            // Main's message loop returns only when its new form closes. This timer therefore
            // closes that form as soon as it is visible, and the comparison with Form keeps it
            // from closing the test's own form.
            var close = new System.Windows.Forms.Timer { Interval = 50 };
            close.Tick += (s, e) => { if (Form1.Instance != Form && Form1.Instance.Visible) Form1.Instance.Close(); };
            close.Start();
            try
            {
                program.GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { new string[0] });
            }
            finally
            {
                close.Dispose();
            }
            // FormTest.Dispose only reaches Form, so the update timer of the form that Main
            // created is disposed here.
            Field<System.Windows.Forms.Timer>(Form1.Instance, "updateTimer").Dispose();
            Assert.NotSame(Form, Form1.Instance);
        }

        [Fact]
        public void Job02_ShowMeMessageBringsAMinimizedWindowBack()
        {
            Start();
            // Xvfb has no window manager, and without one a window can't be minimized.
            using (var windowManager = Process.Start(new ProcessStartInfo("openbox") { UseShellExecute = false }))
            {
                try
                {
                    // Minimizing is retried inside WaitFor because the window manager that was
                    // just started may not be ready yet, and the state is read back until the
                    // change holds.
                    Assert.True(WaitFor(() =>
                    {
                        Form.WindowState = FormWindowState.Minimized;
                        return Form.WindowState == FormWindowState.Minimized;
                    }));
                    // The WM_SHOWME value is read from NativeMethods by reflection and handed
                    // straight to WndProc, so the check does not depend on a posted message
                    // reaching the queue.
                    int showMe = (int)typeof(Form1).Assembly.GetType("PrineZo.NativeMethods").GetField("WM_SHOWME").GetValue(null);
                    Call(Form, "WndProc", Message.Create(Form.Handle, showMe, IntPtr.Zero, IntPtr.Zero));
                    Assert.True(WaitFor(() => Form.WindowState == FormWindowState.Normal));
                }
                finally
                {
                    windowManager.Kill();
                }
            }
        }

        [Fact]
        public void Job03_DroppedAudioFilesBecomePlayersInDropOrder()
        {
            Start();
            // notes.txt is never created and its extension is not an audio one. Only the two .wav
            // files become players, kept in the order they were dropped, and both start playing.
            DropFiles(Find<FlowLayoutPanel>("flowLayoutPanel1"), Wav("b.wav", 1), Path.Combine(Dir, "notes.txt"), Wav("a.wav", 1));
            Assert.Equal(new[] { "b.wav", "a.wav" }, Players.Select(p => p.FileName));
            Assert.All(Players, p => Assert.Equal(PlaybackState.Playing, State(p)));
        }

        [Fact]
        public void Job04_FileDroppedOnAPlayerReplacesItsTrackAndList()
        {
            Start(Wav("a.wav", 1));
            var other = Path.Combine(Dir, "other");
            Directory.CreateDirectory(other);
            Wav("c.wav", 1, dir: other);
            var player = Players.Single();
            int oldStream = player.StreamHandle;

            // d.wav lies in another folder that also holds c.wav, so the player's folder, file
            // list and stream all have to follow the dropped file. The list is sorted before the
            // comparison because its order is not what this test checks.
            DropFiles(player.Container, Wav("d.wav", 2, dir: other));

            Assert.Equal(other, player.Dir);
            Assert.Equal("d.wav", player.FileName);
            Assert.Equal(new[] { "c.wav", "d.wav" }, FileList(player).Items.Cast<string>().OrderBy(f => f));
            Assert.NotEqual(oldStream, player.StreamHandle);
            Assert.Equal(PlaybackState.Playing, State(player));
        }

        [Fact]
        public void Job05_PickingAnotherTrackChangesTheStream()
        {
            Wav("b.wav", 2);
            Start(Wav("a.wav", 1));
            var player = Players.Single();
            int oldStream = player.StreamHandle;

            // Setting SelectedItem raises the combo box's change event, which opens the new file
            // at once. The time bar's maximum then follows the track's length in seconds, which is
            // 2 for b.wav.
            FileList(player).SelectedItem = "b.wav";

            Assert.Equal("b.wav", player.FileName);
            Assert.NotEqual(oldStream, player.StreamHandle);
            Assert.Equal(2, player.TimeTrackBar.Maximum);
            Assert.Equal(PlaybackState.Playing, State(player));

            // A saved player without a dir= line lists and opens the files beside the exe.
            File.WriteAllLines(Path.Combine(Dir, "nodir.ini"), new[] { "---", "[]", "file=a.wav", "live=1" });
            // The list is refilled because nodir.ini was written after the form started. Without a
            // dir= line the player falls back to Form1.Dir, the test folder, which is where b.wav
            // is found.
            Call(Form, "PopulateComboBoxLoad");
            Find<ComboBox>("comboBoxLoad").SelectedItem = "nodir.ini";
            player = Players.Single();
            FileList(player).SelectedItem = "b.wav";
            Assert.Equal(PlaybackState.Playing, State(player));
        }

        [Fact]
        public void Job06_PlayPauseAndStop()
        {
            Start(Wav("a.wav", 5));
            var player = Players.Single();
            var live = Field<CheckBox>(player, "liveCheckBox");

            // A click on a playing player's play button pauses it and also unchecks Live.
            Raise(player.PlayPauseButton, "OnClick", EventArgs.Empty);
            Assert.False(live.Checked);
            Assert.Equal(PlaybackState.Paused, State(player));

            // Checking Live again resumes playback and checks the play button.
            live.Checked = true;
            Assert.True(player.PlayPauseButton.Checked);
            Assert.Equal(PlaybackState.Playing, State(player));

            // The position is first moved to 3 s so that Stop has something to rewind. After Stop
            // the stream is at byte 0 and paused rather than stopped, and the player's own Stopped
            // flag is set.
            player.TimeTrackBar.Value = 3;
            player.StopButton.PerformClick();
            Assert.True(player.Stopped);
            Assert.False(player.PlayPauseButton.Checked);
            Assert.Equal(0, Bass.ChannelGetPosition(player.StreamHandle));
            Assert.Equal(PlaybackState.Paused, State(player));
        }

        [Fact]
        public void Job07_NextPrevAndPlaylistModeAtTheEndOfATrack()
        {
            // Both tracks last 0.3 s, so the end of a.wav comes well within the ten seconds that
            // WaitFor allows.
            Wav("b.wav", 0.3);
            Start(Wav("a.wav", 0.3));
            var player = Players.Single();

            // Next and Prev step through the folder's list, which holds a.wav and then b.wav.
            player.NextButton.PerformClick();
            Assert.Equal("b.wav", player.FileName);
            player.PrevButton.PerformClick();
            Assert.Equal("a.wav", player.FileName);

            // In playlist mode the end of a.wav opens and plays the next file instead of looping,
            // even though Loop is on by default.
            player.PlaylistModeCheckBox.Checked = true;
            Assert.True(WaitFor(() => player.FileName == "b.wav"));
            Assert.Equal(PlaybackState.Playing, State(player));
        }

        [Fact]
        public void Job08_VolumeAndSeeking()
        {
            Start(Wav("a.wav", 5));
            var player = Players.Single();
            // The click pauses the player, yet the test requires it to be playing again after the
            // seek below.
            Raise(player.PlayPauseButton, "OnClick", EventArgs.Empty);

            // The volume bar works in thousandths, so a value of 250 gives a volume of 0.25, while
            // the label shows the bar's raw value.
            Field<TrackBar>(player, "volumeTrackBar").Value = 250;
            Assert.Equal(0.25, player.Volume);
            Assert.Equal("250", Field<Label>(player, "volumeLabel").Text);

            player.TimeTrackBar.Value = 3;
            // The position is read in bytes and converted to seconds. The last argument compares
            // only to one decimal place because playback keeps moving past 3 s.
            Assert.Equal(3.0, Bass.ChannelBytes2Seconds(player.StreamHandle, Bass.ChannelGetPosition(player.StreamHandle)), 1);
            Assert.Equal(PlaybackState.Playing, State(player));
        }

        [Fact]
        public void Job09_TimeLabelRunsWhilePlaying()
        {
            Start(Wav("a.wav", 30));
            var player = Players.Single();
            // Under an hour the label shows minutes and seconds, and it is LawnGreen while
            // playing. 00:01 appears about a second into the 30 s track.
            Assert.True(WaitFor(() => player.TimeLabel.Text == "00:01"));
            Assert.Equal(Color.LawnGreen, player.TimeLabel.ForeColor);
        }

        [Fact]
        public void Job10_ClosingAPlayerFreesItAndLeavesTheSavedSet()
        {
            Start(Wav("a.wav", 1));
            DropFiles(Find<FlowLayoutPanel>("flowLayoutPanel1"), Wav("b.wav", 1));
            var player = Players[0];
            int stream = player.StreamHandle;

            // ChannelGetLength returns -1 for a handle that is no longer in the stream table,
            // which shows that the stream was freed.
            player.CloseButton.PerformClick();

            Assert.Equal(-1, Bass.ChannelGetLength(stream));
            Assert.DoesNotContain(player.Container, Find<FlowLayoutPanel>("flowLayoutPanel1").Controls.Cast<Control>());
            // Saving after the close writes only the b.wav player, the one that is left.
            Find<Button>("buttonSave").PerformClick();
            var saved = File.ReadAllText(Path.Combine(Dir, SettingsName));
            Assert.DoesNotContain("file=a.wav", saved);
            Assert.Contains("file=b.wav", saved);
        }

        [Fact]
        public void Job11_DraggingAPlayerOntoAnotherReordersThem()
        {
            Start(Wav("a.wav", 1));
            var flow = Find<FlowLayoutPanel>("flowLayoutPanel1");
            DropFiles(flow, Wav("b.wav", 1));
            var first = Players[0].Container;
            // The dragged data is the second player's panel itself. The drop point is 5 pixels
            // inside the first panel, converted to screen coordinates because DragEventArgs
            // carries screen positions.
            var data = new DataObject(Players[1].Container);
            var target = flow.PointToScreen(new Point(first.Left + 5, first.Top + 5));
            var placeholder = Field<Panel>(Form, "placeholderPanel");

            Raise(flow, "OnDragEnter", new DragEventArgs(data, 0, target.X, target.Y, DragDropEffects.Move, DragDropEffects.None));
            Raise(flow, "OnDragOver", new DragEventArgs(data, 0, target.X, target.Y, DragDropEffects.Move, DragDropEffects.None));
            // DragOver shows the placeholder where the panel would land, and the drop hides it
            // again.
            Assert.True(placeholder.Visible);
            Raise(flow, "OnDragDrop", new DragEventArgs(data, 0, target.X, target.Y, DragDropEffects.Move, DragDropEffects.Move));

            Assert.False(placeholder.Visible);
            Assert.Equal(new[] { "b.wav", "a.wav" }, Players.Select(p => p.FileName));
            Find<Button>("buttonSave").PerformClick();
            var saved = File.ReadAllText(Path.Combine(Dir, SettingsName));
            // In the saved file, players are written in the new order of the panels.
            Assert.True(saved.IndexOf("file=b.wav") < saved.IndexOf("file=a.wav"));
        }

        [Fact]
        public void Job12_SaveWritesWindowColoursAndPlayers()
        {
            Start(Wav("a.wav", 1));
            Find<Button>("buttonSave").PerformClick();
            var lines = File.ReadAllLines(Path.Combine(Dir, SettingsName));
            // The first five lines hold the window state and bounds. The next eleven hold the
            // colours, starting at textColor, then comes the --- separator, and then each player
            // from its [] line. The two lines after dir= are not checked.
            Assert.Equal(new[] { "maximized", "x", "y", "width", "height", "textColor" }, lines.Take(6).Select(l => l.Split('=')[0]));
            Assert.Equal(new[] { "---", "[]", "file=a.wav", "dir=" + Dir }, lines.Skip(16).Take(4));
            Assert.Equal(new[] { "live=1", "loop=1", "playlistMode=0" }, lines.Skip(22));
        }

        [Fact]
        public void Job13_PickingASettingsFileReplacesPlayersAndAppliesItsBounds()
        {
            Start(Wav("a.wav", 1));
            Wav("b.wav", 1);
            // set.ini has only bounds before ---, so loading it moves the window to 10,20 at 700
            // by 400 and replaces the a.wav player with a b.wav one.
            File.WriteAllLines(Path.Combine(Dir, "set.ini"), new[] { "x=10", "y=20", "width=700", "height=400", "---", "[]", "file=b.wav", "dir=" + Dir });
            Call(Form, "PopulateComboBoxLoad");
            var load = Find<ComboBox>("comboBoxLoad");
            // Only set.ini is listed because no settings file has been saved under the process
            // name yet.
            Assert.Equal(new[] { "set.ini" }, load.Items.Cast<string>());

            load.SelectedItem = "set.ini";

            Assert.Equal(new[] { "b.wav" }, Players.Select(p => p.FileName));
            Assert.Equal(new Rectangle(10, 20, 700, 400), Form.Bounds);
        }

        [Fact]
        public void Job14_SkinImagesBesideTheExeReplaceTheDefaults()
        {
            // Each skin name gets a 2 by 2 image beside the exe, so a 2 by 2 image on a control
            // shows that the file there was used.
            foreach (var name in new[] { "Panel", "Player", "Grip", "Close", "Play", "Pause", "Stop", "StopHover", "Next", "NextHover", "Prev", "PrevHover" })
                new Bitmap(2, 2).Save(Path.Combine(Dir, name + ".png"), ImageFormat.Png);
            Start(Wav("a.wav", 1));
            var player = Players.Single();

            Assert.NotNull(Find<FlowLayoutPanel>("flowLayoutPanel1").BackgroundImage);
            Assert.NotNull(player.Container.BackgroundImage);
            Assert.Equal(new Size(2, 2), player.DragHandle.Image.Size);
            Assert.Equal(new Size(2, 2), player.CloseButton.Image.Size);
            // A player that is playing shows the pause image on its play button.
            Assert.Same(player.PauseButtonImage, player.PlayPauseButton.Image);
            foreach (var button in new[] { player.StopButton, player.NextButton, player.PrevButton })
            {
                var image = button.Image;
                // Hovering swaps in each button's Hover image, and leaving the button restores the
                // very same image object.
                Raise(button, "OnMouseHover", EventArgs.Empty);
                Assert.NotNull(button.Image);
                Assert.NotSame(image, button.Image);
                Raise(button, "OnMouseLeave", EventArgs.Empty);
                Assert.Same(image, button.Image);
            }
        }
    }
}
