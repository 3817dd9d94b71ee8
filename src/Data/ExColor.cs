using Newtonsoft.Json;
using UnityEngine;

namespace Data
{
    /// <summary>
    /// Helper class to be able to store color objects in a json.
    /// </summary>
    internal class ExColor
    {
        [JsonProperty]
        private float r;
        [JsonProperty]
        private float g;
        [JsonProperty]
        private float b;
        [JsonProperty]
        private float a;

        public ExColor()
        {
            a = 1.0f;
        }

        public ExColor(Color c)
        {
            r = c.r;
            g = c.g;
            b = c.b;
            a = c.a;
        }

        public Color toColor()
        {
            return new Color(r, g, b, a);
        }
    }
}
