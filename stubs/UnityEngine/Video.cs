// Stand-in for Unity's video player (UnityEngine.Video). There is no decoder here: a clip holds its
// size, and a player that plays it is prepared at once and has nothing left to play; a clip of no
// size reports an error.
namespace UnityEngine.Video
{
    public enum VideoSource
    {
        VideoClip = 0,
    }

    public class VideoClip : Object
    {
        public uint width;
        public uint height;
    }

    public class VideoPlayer : Behaviour
    {
        public delegate void ErrorEventHandler(VideoPlayer source, string message);

        public VideoSource source;
        public VideoClip clip;
        public double time;
        public RenderTexture targetTexture;

        public bool isPrepared { get; private set; }
        public bool isPlaying { get; private set; }

        public event ErrorEventHandler errorReceived;

        public void Play()
        {
            isPrepared = clip != null;
            if (!isPrepared) errorReceived?.Invoke(this, "No clip to play");
            else if (clip.width == 0 || clip.height == 0) errorReceived?.Invoke(this, "The clip has no frames");
        }
    }
}
