// Stand-in for AVPro Video (RenderHeads, an outside Unity video plugin): MediaPlayer, a component the
// scripts only hold.
using UnityEngine;

namespace RenderHeads.Media.AVProVideo
{
    public class MediaPlayer : MonoBehaviour
    {
    }
}
