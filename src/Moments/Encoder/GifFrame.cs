/*
 * Holds one frame's Color32 pixel buffer together with its width and height.
 */
using UnityEngine;

namespace Moments.Encoder {
    public class GifFrame {
        public int Width;
        public int Height;
        public Color32[] Data;
    }
}
