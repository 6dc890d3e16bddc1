// Stand-in for the FMOD sound library: sounds made from memory and channels that play until stopped
// or paused; nothing is heard, and each playSound writes a line to the console.
using System.Diagnostics;

namespace FMOD
{
    public enum RESULT { OK, ERR_INVALID_PARAM, ERR_INVALID_HANDLE }

    [global::System.Flags]
    public enum MODE : uint { DEFAULT = 0, LOOP_OFF = 1, _2D = 8, OPENMEMORY = 0x800 }

    public enum SOUND_FORMAT { NONE, PCM16, PCMFLOAT }

    public enum INITFLAGS : uint { NORMAL = 0 }

    public struct CREATESOUNDEXINFO
    {
        public uint length;
        public SOUND_FORMAT format;
    }

    public static class Error
    {
        public static string String(RESULT result) { return result.ToString(); }
    }

    public static class Factory
    {
        public static RESULT System_Create(ref System system)
        {
            system = new System();
            return RESULT.OK;
        }
    }

    public class System
    {
        static readonly Stopwatch clock = Stopwatch.StartNew();
        int sounds, channels;
        bool ready;

        /// <summary>
        /// Here every channel shares one clock, which counts 48000 ticks per second of wall time.
        /// FMOD's DSP clock follows its mixer instead.
        /// </summary>
        internal static ulong dspclock { get { return (ulong)(clock.Elapsed.TotalSeconds * 48000); } }

        public RESULT init(int maxchannels, INITFLAGS flags, global::System.IntPtr extradriverdata)
        {
            ready = true;
            return RESULT.OK;
        }
        public RESULT update() { return ready ? RESULT.OK : RESULT.ERR_INVALID_HANDLE; }
        public RESULT close() { ready = false; return RESULT.OK; }
        public RESULT release() { ready = false; return RESULT.OK; }

        /// <summary>
        /// This stub ignores the mode and the bytes, and takes the length only from exinfo. FMOD
        /// decodes the sound from the data it is given.
        /// </summary>
        public RESULT createSound(byte[] data, MODE mode, ref CREATESOUNDEXINFO exinfo, ref Sound sound)
        {
            if (!ready || data == null) return RESULT.ERR_INVALID_HANDLE;
            sound = new Sound { number = ++sounds, length = exinfo.length };
            return RESULT.OK;
        }

        public RESULT playSound(Sound sound, ChannelGroup channelgroup, bool paused, out Channel channel)
        {
            channel = null;
            if (!ready || sound == null || sound.released) return RESULT.ERR_INVALID_HANDLE;
            channel = new Channel { paused = paused };
            global::System.Console.WriteLine("FMOD playSound: sound " + sound.number + " (" + sound.length + " bytes) on channel " + ++channels);
            return RESULT.OK;
        }
    }

    public class Sound
    {
        internal int number;
        internal uint length;
        internal bool released;
        public RESULT release() { released = true; return RESULT.OK; }
    }

    public class ChannelGroup { }

    public class Channel
    {
        internal bool paused, stopped;
        public float volume = 1;

        public RESULT stop() { stopped = true; return RESULT.OK; }
        public RESULT isPlaying(out bool isplaying)
        {
            isplaying = !stopped && !paused;
            return RESULT.OK;
        }
        public RESULT setPaused(bool value) { paused = value; return RESULT.OK; }
        public RESULT getPaused(out bool value) { value = paused; return RESULT.OK; }
        public RESULT getDSPClock(out ulong dspclock, out ulong parentclock)
        {
            dspclock = parentclock = System.dspclock;
            return stopped ? RESULT.ERR_INVALID_HANDLE : RESULT.OK;
        }
        /// <summary>The volume the channel is fading to; the point's clock is not waited for.</summary>
        public RESULT addFadePoint(ulong dspclock, float value)
        {
            volume = value;
            return RESULT.OK;
        }
    }
}
