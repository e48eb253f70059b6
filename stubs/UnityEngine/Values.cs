// Stand-in for UnityEngine's small value types: Bounds, Rect, LayerMask, Resolution (the engine cannot be had here).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct Bounds
    {
        public Vector3 center;
        public Vector3 extents;

        public Bounds(Vector3 center, Vector3 size)
        {
            this.center = center;
            extents = size * 0.5f;
        }

        public Vector3 size
        {
            get { return extents * 2f; }
            set { extents = value * 0.5f; }
        }

        public Vector3 min => center - extents;
        public Vector3 max => center + extents;

        public void Encapsulate(Vector3 point)
        {
            Vector3 lo = Vector3.Min(min, point), hi = Vector3.Max(max, point);
            center = (lo + hi) * 0.5f;
            extents = (hi - lo) * 0.5f;
        }

        public override string ToString() => $"Center: {center}, Extents: {extents}";
    }

    public struct Rect
    {
        /// <summary>
        /// Ignores its arguments: unlike Unity's Rect, this one keeps no position or size.
        /// </summary>
        public Rect(float x, float y, float width, float height)
        {
        }
    }

    public struct LayerMask
    {
        private int mask;

        // The engine's built-in layers and the project's own (Tags and Layers settings).
        private static readonly Dictionary<string, int> Layers = new Dictionary<string, int>
        {
            { "Default", 0 },
            { "TransparentFX", 1 },
            { "Ignore Raycast", 2 },
            { "Water", 4 },
            { "UI", 5 },
            { "Player", 6 },
            { "Detail", 7 },
        };

        public int value
        {
            get { return mask; }
            set { mask = value; }
        }

        public static implicit operator int(LayerMask m) => m.mask;
        public static implicit operator LayerMask(int i) => new LayerMask { mask = i };

        public static int NameToLayer(string layerName) =>
            layerName != null && Layers.TryGetValue(layerName, out int layer) ? layer : -1;


    }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }

        public override string ToString() => $"{width} x {height}";
    }


}
