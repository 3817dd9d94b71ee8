using Newtonsoft.Json;
using UnityEngine;

// Note that there is no ExVec, but three ExVecs.
namespace Data
{
    /// <summary>
    /// Helper class to be able to store vector2 objects in a json.
    /// </summary>
    internal class ExVec2
    {
        [JsonProperty]
        private float x;
        [JsonProperty]
        private float y;

        public ExVec2()
        {
            x = 0.0f;
            y = 0.0f;
        }

        public ExVec2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public ExVec2(Vector2 v)
        {
            this.x = v.x;
            this.y = v.y;
        }

        /// <summary>
        /// Takes only x and y of the quaternion. Subclasses add z and w.
        /// </summary>
        public ExVec2(Quaternion q)
        {
            this.x = q.x;
            this.y = q.y;
        }

        public Vector2 toVector2()
        {
            return new Vector2(x, y);
        }

        [JsonIgnore]
        public float X { get { return this.x; } }

        [JsonIgnore]
        public float Y { get { return this.y; } }
    }

    /// <summary>
    /// Helper class to be able to store vector3 objects in a json.
    /// </summary>
    internal class ExVec3 : ExVec2
    {
        [JsonProperty]
        private float z;

        public ExVec3() : base()
        {
            z = 0.0f;
        }

        public ExVec3(float x, float y, float z) : base(x, y)
        {
            this.z = z;
        }

        /// <summary>
        /// The cast to Vector2 drops z, which is then stored separately below.
        /// </summary>
        public ExVec3(Vector3 v) : base((Vector2)v)
        {
            this.z = v.z;
        }

        public ExVec3(Quaternion q) : base(q)
        {
            this.z = q.z;
        }

        public Vector3 toVector3()
        {
            return new Vector3(X, Y, z);
        }

        [JsonIgnore]
        public float Z { get { return this.z; } }
    }

    /// <summary>
    /// Helper class to be able to store quaternion objects in a json.
    /// </summary>
    internal class ExVec4 : ExVec3
    {
        [JsonProperty]
        private float w;

        public ExVec4() : base()
        {
            w = 0.0f;
        }

        public ExVec4(float x, float y, float z, float w) : base(x, y, z)
        {
            this.w = w;
        }

        /// <summary>
        /// Passes the components explicitly rather than using base(q), then adds w. Example:
        /// (0,0,0,1) round-trips as identity.
        /// </summary>
        public ExVec4(Quaternion q) : base(q.x, q.y, q.z)
        {
            this.w = q.w;
        }

        public Quaternion toQuaternion()
        {
            return new Quaternion(X, Y, Z, w);
        }

        [JsonIgnore]
        public float W { get { return this.w; } }
    }
}
