/*
 * Wraps an untyped reply payload and offers typed views of it. Dict casts directly, so a payload
 * of another type throws InvalidCastException and a null payload gives null.
 */
using System.Collections.Generic;

namespace RestMessage
{
    public class Reply
    {
        private object data = null;

        public object Data
        {
            get { return data; }
            set { data = value; }
        }

        public Dictionary<string, object> Dict
        {
            get { return (Dictionary<string, object>)data; }
        }

        /// <summary>
        /// A list payload is returned as is, a dictionary payload is wrapped in a one-item list,
        /// and anything else, including null, gives an empty list.
        /// </summary>
        public List<object> List
        {
            get
            {
                if (data is List<object>)
                    return data as List<object>;
                List<object> res = new List<object>();
                if (data is Dictionary<string, object>)
                    res.Add(data);
                return res;
            } 
        }

    }
}
