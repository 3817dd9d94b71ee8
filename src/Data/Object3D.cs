using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;

namespace Data
{
    /// <summary>
    /// A 3D object of an exercise beside its atoms, such as a cube mesh or an electron.
    /// </summary>
    public class Object3D
    {
        public enum ObjectType
        {
            OBJ3D_CUBE = 1,
            OBJ3D_ELECTRON = 2
        }

        public string label { get; set; }
        public uint id { get; set; }
        public ObjectType type { get; set; }
        public bool visible { get; set; }
        public uint morphesto { get; set; }
        public List<int> indices { get; set; }

        /// <summary>
        /// Only the ExVec forms are written to JSON; the vector properties convert on every get and set.
        /// </summary>
        [JsonProperty]
        private ExVec3 centerVec3 = new ExVec3();
        [JsonProperty]
        private List<ExVec3> vertexList = new List<ExVec3>();
        [JsonProperty]
        private List<ExVec3> normalList = new List<ExVec3>();
        [JsonProperty]
        private List<ExVec2> uvList = new List<ExVec2>();

        public Object3D()
        {
            indices = new List<int>();
        }

        [JsonIgnore]
        public Vector3 center { get { return centerVec3.toVector3(); } set { centerVec3 = new ExVec3(value); } }

        [JsonIgnore]
        public List<Vector3> vertices
        {
            get { return vertexList.Select(v => v.toVector3()).ToList(); }
            set { vertexList = value.Select(v => new ExVec3(v)).ToList(); }
        }

        [JsonIgnore]
        public List<Vector3> normals
        {
            get { return normalList.Select(v => v.toVector3()).ToList(); }
            set { normalList = value.Select(v => new ExVec3(v)).ToList(); }
        }

        [JsonIgnore]
        public List<Vector2> uvs
        {
            get { return uvList.Select(v => v.toVector2()).ToList(); }
            set { uvList = value.Select(v => new ExVec2(v)).ToList(); }
        }
    }
}
