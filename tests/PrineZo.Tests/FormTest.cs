/*
 * Gives each test a fresh temporary folder that Form1 treats as its exe folder, starts the form
 * there, and tears everything down again afterwards. Tests write silent .wav files and settings
 * files into that folder, start the form through Start, and then drive it through protected
 * handlers and private members reached by reflection. WaitFor pumps messages while playback
 * advances on timers. Tests must not run in parallel, which the assembly attribute enforces,
 * because Form1.Dir and the Bass stream table are shared static state.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using ManagedBass;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PrineZo.Tests
{
    /// <summary>
    /// Starts Form1 as Program.Main does, in a folder of its own that stands for the exe's folder.
    /// </summary>
    public abstract class FormTest : IDisposable
    {
        /// <summary>
        /// The GUID in the name gives each test instance its own folder, and Dispose deletes the
        /// folder with everything in it.
        /// </summary>
        protected readonly string Dir = Path.Combine(Path.GetTempPath(), "PrineZo.Tests." + Guid.NewGuid().ToString("N"));
        protected Form1 Form;

        protected FormTest()
        {
            Directory.CreateDirectory(Dir);
            // Form1.Dir is static and the form reads it as its exe folder, so it has to be set
            // before Start constructs the form.
            Form1.Dir = Dir;
        }

        public void Dispose()
        {
            // The update timer is disposed before Bass.Free empties the stream table and before
            // the form is disposed, so no further tick works on the players.
            if (Form != null) Field<System.Windows.Forms.Timer>(Form, "updateTimer").Dispose();
            Bass.Free();
            Form?.Dispose();
            Directory.Delete(Dir, true);
        }

        protected Form1 Start(params string[] args)
        {
            Form = new Form1(args);
            Form.Show();
            Application.DoEvents();
            return Form;
        }

        /// <summary>
        /// The form's own settings file is named after the running process, which here is the test
        /// host and not the app.
        /// </summary>
        protected static string SettingsName => System.Diagnostics.Process.GetCurrentProcess().ProcessName + ".ini";

        /// <summary>Writes a silent 16-bit mono .wav file of the given length.</summary>
        protected string Wav(string name, double seconds, int rate = 8000, string dir = null)
        {
            var path = Path.Combine(dir ?? Dir, name);
            // Each 16-bit mono sample takes two bytes, so 1 s at 8000 Hz gives 16000 data bytes.
            // The RIFF size of 36 + bytes covers the WAVE tag, the 24-byte fmt chunk and the
            // 8-byte data header.
            int bytes = (int)(seconds * rate) * 2;
            using (var w = new BinaryWriter(File.Create(path)))
            {
                w.Write(Encoding.ASCII.GetBytes("RIFF")); w.Write(36 + bytes); w.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
                // The fmt chunk is 16 bytes long: PCM format 1, one channel, the rate, a byte rate
                // of rate * 2, a block align of 2 and 16 bits per sample.
                w.Write(16); w.Write((short)1); w.Write((short)1); w.Write(rate); w.Write(rate * 2); w.Write((short)2); w.Write((short)16);
                w.Write(Encoding.ASCII.GetBytes("data")); w.Write(bytes); w.Write(new byte[bytes]);
            }
            return path;
        }

        protected List<Player> Players => Field<List<Player>>(Form, "Players");

        protected T Find<T>(string name) where T : Control => (T)Form.Controls.Find(name, true).Single();

        /// <summary>
        /// Only instance fields are searched, and a private field must be declared on the runtime
        /// type of o itself to be found.
        /// </summary>
        protected static T Field<T>(object o, string name) =>
            (T)o.GetType().GetField(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);

        /// <summary>Calls a protected On... method, which raises the event as the host would.</summary>
        protected static void Raise(Control control, string method, EventArgs e) =>
            typeof(Control).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { e.GetType() }, null)
                .Invoke(control, new object[] { e });

        /// <summary>
        /// This invokes a non-public instance method by name, and reflection throws if that name is
        /// overloaded.
        /// </summary>
        protected static void Call(object o, string method, params object[] args) =>
            o.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(o, args);

        protected void DropFiles(Control target, params string[] files)
        {
            var data = new DataObject(DataFormats.FileDrop, files);
            var enter = new DragEventArgs(data, 0, 0, 0, DragDropEffects.All, DragDropEffects.None);
            Raise(target, "OnDragEnter", enter);
            // The drop is raised only when the DragEnter handler set an effect, as happens with a
            // real drop, and it carries that effect.
            if (enter.Effect != DragDropEffects.None)
                Raise(target, "OnDragDrop", new DragEventArgs(data, 0, 0, 0, DragDropEffects.All, enter.Effect));
        }

        protected static ComboBox FileList(Player p) => Field<ComboBox>(p, "fileComboBox");

        /// <summary>
        /// The state is read from the stream handle, not from the player's controls.
        /// </summary>
        protected static PlaybackState State(Player p) => Bass.ChannelIsActive(p.StreamHandle);

        /// <summary>Pumps messages until the condition holds, for at most ten seconds.</summary>
        protected static bool WaitFor(Func<bool> condition)
        {
            var end = DateTime.Now.AddSeconds(10);
            while (!condition())
            {
                if (DateTime.Now > end) return false;
                Application.DoEvents();
                Thread.Sleep(10);
            }
            return true;
        }

        /// <summary>Runs an action that shows a modal message box, closes it, and returns its text.</summary>
        protected static string CloseMessageBox(Action action)
        {
            string text = null;
            var timer = new System.Windows.Forms.Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                // Any open form other than a Form1 is taken to be the message box. The timer keeps
                // ticking because the modal box runs its own message loop while action blocks.
                var box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => !(f is Form1));
                if (box == null) return;
                timer.Stop();
                // The text is taken from the box's private msgbox_text field.
                text = Field<string>(box, "msgbox_text");
                box.Close();
            };
            timer.Start();
            action();
            timer.Dispose();
            return text;
        }
    }
}
