// Stand-in for ManagedBass and the BASS audio library, which no registry serves here and whose
// sound card these machines lack. Files are opened with libsndfile; no sound comes out, but each
// stream keeps time as if it played, stops or loops at its end and calls its End syncs.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;

namespace ManagedBass
{
    public static class Bass
    {
        private class Stream
        {
            public long Length;
            public int BlockAlign;
            public double BytesPerSecond;
            public BassFlags Flags;
            public double Volume = 1;
            public PlaybackState State = PlaybackState.Stopped;
            /// <summary>The position in bytes when Clock last started, or where it was held.</summary>
            public long Start;
            public readonly Stopwatch Clock = new Stopwatch();
            public readonly List<SyncProcedure> EndSyncs = new List<SyncProcedure>();
        }

        private static readonly object streamsLock = new object();
        private static readonly Dictionary<int, Stream> streams = new Dictionary<int, Stream>();
        private static int lastHandle;
        private static Timer endTimer;

        [StructLayout(LayoutKind.Sequential)]
        private struct SF_INFO
        {
            public long frames;
            public int samplerate;
            public int channels;
            public int format;
            public int sections;
            public int seekable;
        }

        private const int SFM_READ = 0x10;

        [DllImport("libsndfile.so.1")]
        private static extern IntPtr sf_open(string path, int mode, ref SF_INFO sfinfo);

        [DllImport("libsndfile.so.1")]
        private static extern int sf_close(IntPtr sndfile);

        /// <summary>
        /// This takes no device, rate or flags and opens no output, so it always returns true.
        /// ManagedBass's Init takes those arguments and fails when the device cannot be opened.
        /// </summary>
        public static bool Init()
        {
            return true;
        }

        public static bool Free()
        {
            lock (streamsLock)
            {
                streams.Clear();
            }
            return true;
        }

        /// <summary>
        /// Returns 0 when the file can't be opened as audio. Samples are counted at 4 bytes, as
        /// with BassFlags.Float.
        /// </summary>
        public static int CreateStream(string file, long offset, long length, BassFlags flags)
        {
            // The offset and length arguments are ignored, whereas BASS reads the file's data from
            // that offset for that length. The flags also leave the sample size unchanged, while
            // BASS gives 16-bit samples unless Float is set.
            var info = new SF_INFO();
            IntPtr sndfile = sf_open(file, SFM_READ, ref info);
            if (sndfile == IntPtr.Zero) return 0;
            sf_close(sndfile);

            lock (streamsLock)
            {
                var stream = new Stream
                {
                    BlockAlign = info.channels * 4,
                    Length = info.frames * info.channels * 4,
                    BytesPerSecond = (double)info.samplerate * info.channels * 4,
                    Flags = flags
                };
                streams[++lastHandle] = stream;
                // Ends are also noticed between calls, so that End syncs come on time.
                if (endTimer == null) endTimer = new Timer(_ => AdvanceAll(), null, 10, 10);
                return lastHandle;
            }
        }

        public static bool StreamFree(int handle)
        {
            lock (streamsLock)
            {
                return streams.Remove(handle);
            }
        }

        public static bool ChannelPlay(int handle)
        {
            lock (streamsLock)
            {
                var s = Find(handle);
                if (s == null) return false;
                Advance(handle, s);
                if (s.State == PlaybackState.Playing) return true;
                if (s.Start >= s.Length) s.Start = 0;
                s.State = PlaybackState.Playing;
                s.Clock.Restart();
                return true;
            }
        }

        public static bool ChannelPause(int handle)
        {
            lock (streamsLock)
            {
                var s = Find(handle);
                if (s == null) return false;
                Advance(handle, s);
                if (s.State != PlaybackState.Playing) return false;
                s.Start = Position(s);
                s.State = PlaybackState.Paused;
                s.Clock.Reset();
                return true;
            }
        }

        public static PlaybackState ChannelIsActive(int handle)
        {
            lock (streamsLock)
            {
                var s = Find(handle);
                if (s == null) return PlaybackState.Stopped;
                Advance(handle, s);
                return s.State;
            }
        }

        public static long ChannelGetLength(int handle)
        {
            lock (streamsLock)
            {
                var s = Find(handle);
                return s == null ? -1 : s.Length;
            }
        }

        public static long ChannelGetPosition(int handle)
        {
            lock (streamsLock)
            {
                var s = Find(handle);
                if (s == null) return -1;
                Advance(handle, s);
                return Position(s);
            }
        }

        public static bool ChannelSetPosition(int handle, long position)
        {
            lock (streamsLock)
            {
                var s = Find(handle);
                if (s == null || position < 0 || position > s.Length) return false;
                s.Start = position;
                if (s.State == PlaybackState.Playing) s.Clock.Restart();
                return true;
            }
        }

        public static double ChannelBytes2Seconds(int handle, long position)
        {
            lock (streamsLock)
            {
                var s = Find(handle);
                return s == null ? -1 : position / s.BytesPerSecond;
            }
        }

        public static long ChannelSeconds2Bytes(int handle, double position)
        {
            lock (streamsLock)
            {
                var s = Find(handle);
                if (s == null) return -1;
                long bytes = (long)(position * s.BytesPerSecond);
                return bytes - bytes % s.BlockAlign;
            }
        }

        /// <summary>
        /// The attribute argument is ignored and every value is stored as the volume, which changes
        /// no output. BASS sets whichever attribute is named.
        /// </summary>
        public static bool ChannelSetAttribute(int handle, ChannelAttribute attribute, double value)
        {
            lock (streamsLock)
            {
                var s = Find(handle);
                if (s == null) return false;
                s.Volume = value;
                return true;
            }
        }

        public static BassFlags ChannelFlags(int handle, BassFlags flags, BassFlags mask)
        {
            lock (streamsLock)
            {
                var s = Find(handle);
                if (s == null) return (BassFlags)(-1);
                Advance(handle, s);
                s.Flags = (s.Flags & ~mask) | (flags & mask);
                return s.Flags;
            }
        }

        /// <summary>
        /// The type and parameter are ignored, so every sync is kept as an End sync, while BASS
        /// calls each sync only on the event its type names.
        /// </summary>
        public static int ChannelSetSync(int handle, SyncFlags type, long parameter, SyncProcedure procedure)
        {
            lock (streamsLock)
            {
                var s = Find(handle);
                if (s == null) return 0;
                s.EndSyncs.Add(procedure);
                return s.EndSyncs.Count;
            }
        }

        private static Stream Find(int handle)
        {
            Stream s;
            return streams.TryGetValue(handle, out s) ? s : null;
        }

        private static long Position(Stream s)
        {
            long position = s.Start + (long)(s.Clock.Elapsed.TotalSeconds * s.BytesPerSecond);
            return position - position % s.BlockAlign;
        }

        private static void AdvanceAll()
        {
            lock (streamsLock)
            {
                foreach (var pair in streams)
                {
                    Advance(pair.Key, pair.Value);
                }
            }
        }

        /// <summary>
        /// Notices when a playing stream has reached its end: there it wraps with the Loop flag and
        /// stops without it, and each End sync is called on a thread of its own.
        /// </summary>
        private static void Advance(int handle, Stream s)
        {
            if (s.State != PlaybackState.Playing) return;

            long position = Position(s);
            if (position < s.Length) return;

            if (s.Flags.HasFlag(BassFlags.Loop) && s.Length > 0)
            {
                s.Start = position % s.Length;
                s.Clock.Restart();
            }
            else
            {
                s.Start = s.Length;
                s.State = PlaybackState.Stopped;
                s.Clock.Reset();
            }

            int sync = 0;
            foreach (var procedure in s.EndSyncs)
            {
                int syncHandle = ++sync;
                new Thread(() => procedure(syncHandle, handle, 0, IntPtr.Zero)) { IsBackground = true }.Start();
            }
        }
    }

    [Flags]
    public enum BassFlags
    {
        Default = 0,
        Float = 1,
        Loop = 2
    }

    public enum ChannelAttribute
    {
        Volume
    }

    public enum PlaybackState
    {
        Stopped,
        Playing,
        Paused
    }

    public enum SyncFlags
    {
        End
    }

    public delegate void SyncProcedure(int handle, int channel, int data, IntPtr user);
}
