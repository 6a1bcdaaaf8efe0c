/*
 * Keeps a single running instance. The first launch owns a named mutex, initializes BASS, starts a
 * background named-pipe listener and runs Form1. Any later launch broadcasts a show message, sends
 * its first argument over the pipe, and exits. The listener reads one line per connection and
 * opens that file on the UI thread through Form1.Instance. The primary releases the mutex in a
 * finally once its run ends.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Threading;
using System.IO.Pipes;
using ManagedBass;

namespace PrineZo
{
    static class Program
    {
        /// <summary>
        /// Both names are fixed strings, so every launch opens the same mutex and the client and
        /// server sides find the same pipe.
        /// </summary>
        private static Mutex mutex = new Mutex(false, "{456a5e1f-687f-448a-9583-144b2f613ef3}");
        private static string pipeName = "MyUniqueAppPipe";

        [STAThread]
        static void Main(string[] args)
        {
            // Zero timeout: the first process to own the named mutex becomes primary; any later
            // launch gets false immediately. A mutex left by a primary that crashed is abandoned; the
            // wait that reports it still makes this launch the owner.
            bool isPrimaryInstance;
            try
            {
                isPrimaryInstance = mutex.WaitOne(TimeSpan.Zero, true);
            }
            catch (AbandonedMutexException)
            {
                isPrimaryInstance = true;
            }

            if (!isPrimaryInstance)
            {
                // Bring the primary instance to front
                NativeMethods.PostMessage((IntPtr)0xffff, NativeMethods.WM_SHOWME, IntPtr.Zero, IntPtr.Zero);

                // Send file path to primary instance if provided
                if (args.Length > 0)
                {
                    using (var client = new NamedPipeClientStream(pipeName))
                    {
                        try
                        {
                            // Waits up to one second for the primary's listener. If no listener
                            // answers in time, the exception lands in the message box below.
                            client.Connect(1000);
                            using (var writer = new StreamWriter(client))
                            {
                                // Only args[0] is forwarded, since the server reads exactly one
                                // line per connection.
                                writer.WriteLine(args[0]);
                                writer.Flush();
                            }
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show("Failed to communicate with the running instance.\n" + ex.Message,
                                "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                    }
                }
                return;
            }

            // Primary instance
            try
            {
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);

                // Returning here still runs the finally, so a failed BASS start does not leave the
                // mutex held.
                if (!Bass.Init())
                {
                    MessageBox.Show("Failed to initialize BASS audio library!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }

                // Start named pipe server
                Thread pipeThread = new Thread(() => StartPipeServer());
                // The thread is marked background so the endless listen loop does not keep the
                // process alive after the form closes.
                pipeThread.IsBackground = true;
                pipeThread.Start();

                Application.Run(new Form1(args));
                Bass.Free();
            }
            finally
            {
                mutex.ReleaseMutex();
            }
        }

        private static void StartPipeServer()
        {
            while (true)
            {
                // A new server stream is created for each connection and disposed after that
                // client is served.
                using (NamedPipeServerStream server = new NamedPipeServerStream(pipeName))
                {
                    // The empty catch swallows any failure for one client so the loop keeps
                    // listening.
                    try
                    {
                        server.WaitForConnection();
                        // leaveOpen, so the pipe is still open for Disconnect below.
                        using (StreamReader reader = new StreamReader(server, System.Text.Encoding.UTF8, true, 1024, true))
                        {
                            string filePath = reader.ReadLine();
                            if (!string.IsNullOrEmpty(filePath))
                            {
                                // Invoke blocks this thread until the UI thread has opened the
                                // file. If Form1.Instance is still null, the path is dropped.
                                Form1.Instance?.Invoke(new Action(() =>
                                {
                                    Form1.Instance.OpenFile(filePath);
                                    BringToFront(Form1.Instance);
                                }));
                            }
                        }
                        server.Disconnect();
                    }
                    catch { }
                }
            }
        }

        private static void BringToFront(Form form)
        {
            // A minimized window is restored to normal before it is raised and activated.
            if (form.WindowState == FormWindowState.Minimized)
            {
                form.WindowState = FormWindowState.Normal;
            }
            form.BringToFront();
            form.Activate();
        }
    }
}
