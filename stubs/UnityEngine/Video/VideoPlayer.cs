// Stand-in for the Unity engine (UnityEngine.Video): VideoPlayer as a clock, with no decoder. Prepare
// completes on the next frame; while playing, time advances by playbackSpeed times the frame's
// deltaTime and frameReady is raised for each new frame at frameRate; setting time seeks, completed on
// the next frame. frameRate, width and height are the clip's, set by the host.
using System;

namespace UnityEngine.Video
{
    public class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);

        public delegate void ErrorEventHandler(VideoPlayer source, string message);

        public delegate void FrameReadyEventHandler(VideoPlayer source, long frameIdx);

        public event EventHandler prepareCompleted;

        public event EventHandler seekCompleted;

        public event ErrorEventHandler errorReceived;

        public event FrameReadyEventHandler frameReady;

        [NonSerialized]
        private double currentTime;

        [NonSerialized]
        private bool preparing;

        [NonSerialized]
        private bool prepared;

        [NonSerialized]
        private bool playing;

        [NonSerialized]
        private bool seeking;

        [NonSerialized]
        private long lastReadyFrame = -1;

        private uint clipWidth;

        private uint clipHeight;

        public string url { get; set; }

        public float playbackSpeed { get; set; } = 1f;

        public bool sendFrameReadyEvents { get; set; }

        // Host-settable here; in Unity it comes from the clip.
        public float frameRate { get; set; } = 30f;

        // Host-settable here; as in Unity, 0 until the video is prepared.
        public uint width
        {
            get { return prepared ? clipWidth : 0; }
            set { clipWidth = value; }
        }

        public uint height
        {
            get { return prepared ? clipHeight : 0; }
            set { clipHeight = value; }
        }

        public bool isPrepared
        {
            get { return prepared; }
        }

        public double time
        {
            get { return currentTime; }
            set
            {
                currentTime = value;
                seeking = true;
            }
        }

        public double clockTime
        {
            get { return currentTime; }
        }

        public void Prepare()
        {
            if (!prepared)
            {
                preparing = true;
            }
        }

        // Prepares first when not yet prepared, as Unity does.
        public void Play()
        {
            playing = true;
            Prepare();
        }

        public void Pause()
        {
            playing = false;
        }

        public void Stop()
        {
            playing = false;
            preparing = false;
            prepared = false;
            seeking = false;
            currentTime = 0;
            lastReadyFrame = -1;
        }

        internal void Advance(float deltaTime)
        {
            if (playing && prepared)
            {
                currentTime += playbackSpeed * deltaTime;
                RaiseFrameReady(seeking);
            }

            if (preparing)
            {
                preparing = false;
                if (string.IsNullOrEmpty(url))
                {
                    errorReceived?.Invoke(this, "No URL specified.");
                    playing = false;
                    return;
                }
                prepared = true;
                prepareCompleted?.Invoke(this);
            }

            if (seeking)
            {
                seeking = false;
                RaiseFrameReady(true);
                seekCompleted?.Invoke(this);
            }
        }

        // Each frame passed since the last one raised; after a seek only the frame sought.
        private void RaiseFrameReady(bool seek)
        {
            long frame = (long)Math.Floor(currentTime * frameRate);
            if (!sendFrameReadyEvents || frame == lastReadyFrame)
            {
                return;
            }
            long first = seek || frame < lastReadyFrame ? frame : lastReadyFrame + 1;
            lastReadyFrame = frame;
            for (long f = first; f <= frame; f++)
            {
                frameReady?.Invoke(this, f);
            }
        }
    }
}
