using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;


namespace Data
{
    /// <summary>
    /// Representation of a node style. Contains label, color and 
    /// render radius.
    /// </summary>
    public class StyleElement
    {
        [JsonProperty]
        private ExColor colorStyle;
        public string label { get; set; }
        [JsonIgnore]
        public Color color
        {
            // Throws if colorStyle was never set, because the default constructor leaves it null.
            get { return colorStyle.toColor(); }
            set { this.colorStyle = new ExColor(value); }
        }
        public string name { get; set; }
        public double radius { get; set; }
        public uint id { get; set; }

        /// <summary>
        /// Defaults: empty label and name, radius 1.0 and id 0, until JSON or callers overwrite
        /// them.
        /// </summary>
        public StyleElement()
        {
            label = "";
            name = "";
            radius = 1.0;
            id = 0;
        }
    }

    /// <summary>
    /// Represents a list of node styles.
    /// </summary>
    public class StyleList
    {
        public List<StyleElement> elems { get; set; }

        public StyleList()
        {
            elems = new List<StyleElement>();
        }
    }
}
