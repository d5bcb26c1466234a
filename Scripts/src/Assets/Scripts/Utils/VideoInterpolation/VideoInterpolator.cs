using UnityEngine;
using UnityEngine.Video;

namespace Assets.Scripts.Utils.VideoInterpolation
{
    /// <summary>
    /// Shows the route video, interpolating frames with the optical flow packed beside each frame
    /// of the texture when Interpolate is on. Initialized once the video player has prepared its
    /// video and the texture size is known.
    /// </summary>
    public class VideoInterpolator : MonoBehaviour
    {
        public VideoPlayer videoPlayer;

        public Vector2Int videoResolution;
        public int displacement;

        public bool Initialized { get; private set; }
        public Vector2Int TextureResolution { get; private set; }
        public bool Interpolate { get; set; }

        private void Update()
        {
            if (Initialized || videoPlayer == null || !videoPlayer.isPrepared || videoPlayer.width == 0)
                return;

            TextureResolution = new Vector2Int((int)videoPlayer.width, (int)videoPlayer.height);
            Initialized = true;
        }
    }
}
