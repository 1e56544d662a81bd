// Stand-in of the host's ProtoCore utilities (ProtoCore.Utils.MathUtils).
namespace ProtoCore.Utils
{
    public static class MathUtils
    {
        /// <summary>
        /// Two lengths or areas closer than this count as equal; the geometry stand-in compares
        /// its values with it too.
        /// </summary>
        public const double Tolerance = 1e-5;
    }
}
