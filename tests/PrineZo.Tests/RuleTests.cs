/*
 * Checks the rules that the user jobs rest on. Saving after a load must read back to the same
 * players and colours, and a broken settings file must stop with a message. The other rules are
 * Next and Prev at both ends of a list with and without Loop, the end of a track under Loop,
 * playlist mode or neither, extension matching in any case, the time label's hour format and
 * colours, and mouse-wheel steps with Shift and at the limits. Settings files are loaded as a user
 * would load them, through comboBoxLoad.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ManagedBass;
using Xunit;

namespace PrineZo.Tests
{
    /// <summary>The rules, branches and error paths that the jobs rest on.</summary>
    public class RuleTests : FormTest
    {
        /// <summary>
        /// These eleven colour lines come in the order Save writes them, directly after the window
        /// lines, and the round-trip test compares them line for line.
        /// </summary>
        private static readonly string[] Colours =
        {
            "textColor=#102030", "backColor=#203040", "buttonTextColor=#304050", "buttonBackColor=#405060",
            "comboboxTextColor=#506070", "comboboxBackColor=#607080", "timeColor=#708090", "timePausedColor=#8090A0",
            "timePlayingColor=#90A0B0", "timeMutedColor=#A0B0C0", "timeStoppedColor=#B0C0D0"
        };

        /// <summary>
        /// Refilling the list first lets the test pick a file that was written after start, and
        /// selecting it triggers the load.
        /// </summary>
        private void Load(string fileName)
        {
            Call(Form, "PopulateComboBoxLoad");
            Find<ComboBox>("comboBoxLoad").SelectedItem = fileName;
        }

        [Fact]
        public void SaveThenLoadGivesBackThePlayersInOrderAndTheColours()
        {
            Wav("a.wav", 5);
            Wav("b.wav", 5);
            // b.wav comes first with playlist mode on and a.wav second with Loop on, so a
            // reordering of players or a swap of flags during the round trip would change the
            // description.
            File.WriteAllLines(Path.Combine(Dir, "set.ini"), Colours.Concat(new[]
            {
                "---",
                "[]", "file=b.wav", "dir=" + Dir, "vol=0.25", "time=3", "live=0", "loop=0", "playlistMode=1",
                "[]", "file=a.wav", "dir=" + Dir, "vol=0.5", "time=2", "live=0", "loop=1", "playlistMode=0"
            }));
            Start();
            Load("set.ini");
            // Each player becomes a string of its file, folder, volume, position to a tenth of a
            // second and three flags, so the whole set compares as a single string.
            Func<string> describe = () => string.Join("|", Players.Select(p =>
                $"{p.FileName} {p.Dir} {p.Volume} {p.Position:0.0} {p.IsLive} {p.Loop} {p.PlaylistMode}"));
            var loaded = describe();
            Assert.Equal($"b.wav {Dir} 0.25 3.0 False False True|a.wav {Dir} 0.5 2.0 False True False", loaded);

            Find<Button>("buttonSave").PerformClick();
            // Loading the file that was just saved must give the same description as loading
            // set.ini did.
            Load(SettingsName);

            Assert.Equal(loaded, describe());
            Assert.Equal(Colours, File.ReadAllLines(Path.Combine(Dir, SettingsName)).Skip(5).Take(11));
            Assert.Equal(ColorTranslator.FromHtml("#B0C0D0"), Field<Color>(Form, "colorTimeStoppedColor"));
            // The buttonTextColor line sets the save button's text colour.
            Assert.Equal(ColorTranslator.FromHtml("#304050"), Find<Button>("buttonSave").ForeColor);
        }

        [Fact]
        public void BrokenSettingsFilesShowTheirErrorAndStopThere()
        {
            // A settings file holding only --- has no players, so the form starts with just the
            // argument's player.
            File.WriteAllLines(Path.Combine(Dir, SettingsName), new[] { "---" });
            File.WriteAllLines(Path.Combine(Dir, "gone.ini"), new[] { "---" });
            Start(Wav("a.wav", 1));
            // gone.ini was listed in the combo box at start, so deleting it now makes picking it
            // fail to find the file.
            File.Delete(Path.Combine(Dir, "gone.ini"));

            var combo = Find<ComboBox>("comboBoxLoad");
            // The failed load leaves the existing player in place.
            Assert.Equal("Settings file gone.ini not found!", CloseMessageBox(() => combo.SelectedItem = "gone.ini"));
            Assert.Single(Players);

            // plain.ini has no --- line. Loading it shows the format error, leaves no players and
            // applies none of its colours.
            File.WriteAllLines(Path.Combine(Dir, "plain.ini"), Colours.Concat(new[] { "[]", "file=a.wav" }));
            Assert.Equal("Invalid settings file format!", CloseMessageBox(() => Load("plain.ini")));
            Assert.Empty(Players);
            Assert.NotEqual(ColorTranslator.FromHtml("#304050"), Find<Button>("buttonSave").ForeColor);
        }

        [Fact]
        public void NextAndPrevAtBothEndsOfTheList()
        {
            Wav("a.wav", 1);
            Start(Wav("b.wav", 1));
            var player = Players.Single();
            // The list is read from the combo box, not assumed, and index 1 is the last of its two
            // entries.
            var files = FileList(player).Items.Cast<string>().ToArray();
            FileList(player).SelectedIndex = 1;

            // Without Loop, Next at the last entry stays there and stops the player. Prev at the
            // first entry stays on the first, so two Prevs starting from index 1 end at index 0.
            player.LoopCheckBox.Checked = false;
            player.NextButton.PerformClick();
            Assert.Equal(files[1], player.FileName);
            Assert.True(player.Stopped);
            player.PrevButton.PerformClick();
            player.PrevButton.PerformClick();
            Assert.Equal(files[0], player.FileName);

            // With Loop, Prev at the first entry wraps to the last and Next at the last wraps back
            // to the first, and the player keeps playing.
            player.LoopCheckBox.Checked = true;
            player.PrevButton.PerformClick();
            Assert.Equal(files[1], player.FileName);
            player.NextButton.PerformClick();
            Assert.Equal(files[0], player.FileName);
            Assert.False(player.Stopped);
        }

        [Fact]
        public void EndOfATrackWithLoopWithPlaylistModeAndWithNeither()
        {
            Wav("a.wav", 0.3);
            Start(Wav("b.wav", 0.3));
            var player = Players.Single();
            var files = FileList(player).Items.Cast<string>().ToArray();
            FileList(player).SelectedIndex = 0;
            int ends = 0;
            // This added End sync counts ends. Two ends with Loop on mean the track wrapped at
            // least once without changing file.
            Bass.ChannelSetSync(player.StreamHandle, SyncFlags.End, 0, (h, c, d, u) => ends++);

            Assert.True(WaitFor(() => ends >= 2));
            Assert.Equal(files[0], player.FileName);
            Assert.Equal(PlaybackState.Playing, State(player));

            // Without Loop or playlist mode, the end stops the player on the same file and
            // unchecks the play button.
            player.LoopCheckBox.Checked = false;
            Assert.True(WaitFor(() => player.Stopped));
            Assert.False(player.PlayPauseButton.Checked);
            Assert.Equal(files[0], player.FileName);

            // In playlist mode the end of files[0] moves to files[1]. That is the last entry and
            // Loop is off, so its end stops the player there.
            player.PlaylistModeCheckBox.Checked = true;
            player.PlayPauseButton.Checked = true;
            Assert.True(WaitFor(() => player.FileName == files[1]));
            Assert.True(WaitFor(() => player.Stopped));
            Assert.Equal(files[1], player.FileName);
        }

        [Fact]
        public void AudioFilesAreKnownByTheirExtensionInAnyCase()
        {
            Start();
            var flow = Find<FlowLayoutPanel>("flowLayoutPanel1");
            // All six files hold wav data, so each one can be opened. c.txt is skipped only
            // because of its extension, while WAV, Aiff, FLAC, Ogg and mP3 pass whatever their
            // case.
            DropFiles(flow, Wav("a.WAV", 1), Wav("b.Aiff", 1), Wav("c.txt", 1), Wav("d.FLAC", 1), Wav("e.Ogg", 1), Wav("f.mP3", 1));
            Assert.Equal(new[] { "a.WAV", "b.Aiff", "d.FLAC", "e.Ogg", "f.mP3" }, Players.Select(p => p.FileName));

            var player = Players[0];
            // A dropped file that is not audio leaves the player as it was, while an audio file
            // replaces its track.
            DropFiles(player.Container, Path.Combine(Dir, "c.txt"));
            Assert.Equal("a.WAV", player.FileName);
            DropFiles(player.Container, Path.Combine(Dir, "f.mP3"));
            Assert.Equal("f.mP3", player.FileName);
        }

        [Fact]
        public void TimeLabelShowsHoursPastOneHourAndColoursTheState()
        {
            // At 1 Hz each sample is one second, so the 3700 s file stays small and the time bar's
            // maximum is 3700.
            Start(Wav("long.wav", 3700, rate: 1));
            var player = Players.Single();
            Assert.Equal(3700, player.TimeTrackBar.Maximum);
            Assert.True(WaitFor(() => player.TimeLabel.ForeColor == Color.LawnGreen));

            // A volume of 0 turns the label DodgerBlue while the track is still playing.
            Field<TrackBar>(player, "volumeTrackBar").Value = 0;
            Assert.True(WaitFor(() => player.TimeLabel.ForeColor == Color.DodgerBlue));

            // 3650 s is 1 h 0 min 50 s, so pausing there gives the label an hour field, 01:00:50,
            // and turns it Goldenrod.
            player.TimeTrackBar.Value = 3650;
            Raise(player.PlayPauseButton, "OnClick", EventArgs.Empty);
            Assert.True(WaitFor(() => player.TimeLabel.Text == "01:00:50"));
            Assert.Equal(Color.Goldenrod, player.TimeLabel.ForeColor);

            player.PlayPauseButton.Checked = true;
            // Stop returns the label to 00:00 and turns it DarkGray.
            player.StopButton.PerformClick();
            Assert.True(WaitFor(() => player.TimeLabel.Text == "00:00"));
            Assert.Equal(Color.DarkGray, player.TimeLabel.ForeColor);
        }

        [Fact]
        public void WheelStepsWithAndWithoutShiftAreHeldAtTheEnds()
        {
            Start(Wav("a.wav", 100, rate: 100));
            var player = Players.Single();
            var volume = Field<TrackBar>(player, "volumeTrackBar");
            var keys = Keys.None;
            // The modifier keys come from this lambda, so Shift can be switched on without a
            // keyboard. The handlers are called directly with a null sender and a 120-unit wheel
            // notch.
            player.SetMouseWheelModifierKeysProvider(() => keys);
            Action<string, int> wheel = (handler, delta) =>
                Call(player, handler, null, new HandledMouseEventArgs(MouseButtons.None, 0, 0, 0, delta));

            // Starting from the default volume of 100, one notch up adds 1, and one notch on the
            // time bar adds 1 s.
            wheel("VolumeTrackBar_MouseWheel", 120);
            Assert.Equal(101, volume.Value);
            wheel("TimeTrackBar_MouseWheel", 120);
            Assert.Equal(1, player.TimeTrackBar.Value);

            keys = Keys.Shift;
            // With Shift, a notch down takes 25 off the volume, from 101 to 76, which is a volume
            // of 0.076. A notch up moves the time bar from 1 to 5.
            wheel("VolumeTrackBar_MouseWheel", -120);
            Assert.Equal(76, volume.Value);
            Assert.Equal(0.076, player.Volume, 3);
            wheel("TimeTrackBar_MouseWheel", 120);
            Assert.Equal(5, player.TimeTrackBar.Value);

            // At the limits a step is cut short: 990 plus 25 stops at 1000, and 2 minus a Shift
            // step stops at 0.
            volume.Value = 990;
            wheel("VolumeTrackBar_MouseWheel", 120);
            Assert.Equal(1000, volume.Value);
            player.TimeTrackBar.Value = 2;
            wheel("TimeTrackBar_MouseWheel", -120);
            Assert.Equal(0, player.TimeTrackBar.Value);
        }
    }
}
