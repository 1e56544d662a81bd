// Stand-in of the Dynamo host: the mirror (ProtoCore.Mirror) through which a node's last computed value is read.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace ProtoCore.Mirror
{
    public class MirrorData
    {
        public MirrorData(object data)
        {
            Data = data;
        }

        /// <summary>
        /// The value: a .NET object, or for a collection the list of its element values.
        /// </summary>
        public object Data { get; }

        public bool IsNull => Data == null;

        public bool IsCollection => IsList(Data);

        public IEnumerable<MirrorData> GetElements()
        {
            return IsCollection ? ((IEnumerable)Data).Cast<object>().Select(d => new MirrorData(d)).ToList() : new List<MirrorData>();
        }

        /// <summary>
        /// What the engine keeps as a list: any enumerable but a string or a dictionary.
        /// </summary>
        internal static bool IsList(object value) => value is IEnumerable && !(value is string) && !(value is IDictionary);
    }
}
