// Stand-in of the host's geometry library (Autodesk.DesignScript.Geometry): base classes, value comparison and the SAT files.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using ProtoCore.Utils;

namespace Autodesk.DesignScript.Geometry
{
    /// <summary>
    /// Every geometry value is a plain, unchanging value: its fields are its defining values,
    /// two entities are equal when those values agree within the tolerance, and there is
    /// nothing to release on Dispose.
    /// </summary>
    [Serializable]
    public abstract class DesignScriptEntity : IDisposable
    {
        [NonSerialized]
        private Tags tags;

        public Tags Tags
        {
            get { return tags ?? (tags = new Tags()); }
        }

        public void Dispose()
        {
        }

        public override bool Equals(object obj)
        {
            return Same(this, obj);
        }

        public override int GetHashCode()
        {
            return GetType().GetHashCode();
        }

        /// <summary>
        /// Compares the serialized fields of both values (the tags are not part of the value).
        /// </summary>
        internal static bool Same(object a, object b)
        {
            if (a is double && b is double)
                return Math.Abs((double)a - (double)b) <= MathUtils.Tolerance;
            if (a == null || b == null || a.GetType() != b.GetType())
                return a == null && b == null;
            var list = a as IList;
            if (list != null)
                return list.Count == ((IList)b).Count && Enumerable.Range(0, list.Count).All(i => Same(list[i], ((IList)b)[i]));
            if (a.GetType().IsPrimitive)
                return a.Equals(b);
            return Fields(a.GetType()).All(f => Same(f.GetValue(a), f.GetValue(b)));
        }

        /// <summary>
        /// The type's name and defining values, e.g. "Line(start = (0, 0, 0), end = (1, 0, 0))".
        /// </summary>
        public override string ToString()
        {
            return Text(this);
        }

        private static string Text(object value)
        {
            if (value is double)
                return ((double)value).ToString("0.###", CultureInfo.InvariantCulture);
            if (value is Xyz)
                return string.Format("({0}, {1}, {2})", Text(((Xyz)value).X), Text(((Xyz)value).Y), Text(((Xyz)value).Z));
            if (value is IList)
                return "[" + string.Join(", ", ((IList)value).Cast<object>().Select(Text)) + "]";
            if (value == null || value.GetType().IsPrimitive)
                return Convert.ToString(value, CultureInfo.InvariantCulture);
            return value.GetType().Name + "(" + string.Join(", ", Fields(value.GetType()).Where(f => f.GetValue(value) != null).Select(f => f.Name + " = " + Text(f.GetValue(value)))) + ")";
        }

        private static IEnumerable<FieldInfo> Fields(Type type)
        {
            return type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Where(f => !f.IsNotSerialized);
        }
    }

    /// <summary>
    /// Named values attached to an entity, e.g. the id of the stored element it was read from.
    /// </summary>
    public class Tags
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public void AddTag(string name, object value)
        {
            values[name] = value;
        }

        public object LookupTag(string name)
        {
            object value;
            return values.TryGetValue(name, out value) ? value : null;
        }
    }

    [Serializable]
    public abstract class Geometry : DesignScriptEntity
    {
        /// <summary>
        /// Maps the defining values through the coordinate system's matrix; lengths such as
        /// radii scale with the matrix's axes, so the matrix is taken as rigid or uniformly scaled.
        /// </summary>
        public abstract Geometry Transform(CoordinateSystem cs);

        public Geometry Scale(double amount)
        {
            return Transform(CoordinateSystem.ByMatrix(new[] { amount, 0, 0, 0, 0, amount, 0, 0, 0, 0, amount, 0, 0, 0, 0, 1 }));
        }

        public bool IsAlmostEqualTo(Geometry other)
        {
            return Same(this, other);
        }

        /// <summary>
        /// Not real SAT: the stand-in writes its own text form, the geometries' defining values as
        /// XML (DataContractSerializer), with lengths in millimetres (mmPerUnit of them per unit).
        /// </summary>
        public static void ExportToSAT(IEnumerable<Geometry> geometry, string filePath, double mmPerUnit)
        {
            using (var stream = File.Create(filePath))
                Serializer().WriteObject(stream, geometry.Select(g => g.Scale(mmPerUnit)).ToArray());
        }

        /// <summary>
        /// Reads what ExportToSAT wrote, giving lengths in metres.
        /// </summary>
        public static Geometry[] ImportFromSAT(string filePath)
        {
            using (var stream = File.OpenRead(filePath))
                return ((Geometry[])Serializer().ReadObject(stream)).Select(g => g.Scale(0.001)).ToArray();
        }

        private static DataContractSerializer Serializer()
        {
            var types = typeof(Geometry).Assembly.GetTypes().Where(t => typeof(DesignScriptEntity).IsAssignableFrom(t) && !t.IsAbstract);
            return new DataContractSerializer(typeof(Geometry[]), types);
        }
    }

    /// <summary>
    /// A triple of coordinates with the vector arithmetic the geometry classes share.
    /// </summary>
    [Serializable]
    internal struct Xyz
    {
        public double X, Y, Z;

        public Xyz(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public static Xyz operator +(Xyz a, Xyz b) { return new Xyz(a.X + b.X, a.Y + b.Y, a.Z + b.Z); }
        public static Xyz operator -(Xyz a, Xyz b) { return new Xyz(a.X - b.X, a.Y - b.Y, a.Z - b.Z); }
        public static Xyz operator *(double s, Xyz a) { return new Xyz(s * a.X, s * a.Y, s * a.Z); }

        public double Dot(Xyz b) { return X * b.X + Y * b.Y + Z * b.Z; }
        public Xyz Cross(Xyz b) { return new Xyz(Y * b.Z - Z * b.Y, Z * b.X - X * b.Z, X * b.Y - Y * b.X); }
        public double Length { get { return Math.Sqrt(Dot(this)); } }
        public Xyz Unit() { return (1 / Length) * this; }
    }
}
