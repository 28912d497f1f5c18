/*
 * Extension methods that compare doubles with an absolute tolerance of TOLORENCE (1e-6): values
 * within it count as equal, and strictly less or greater needs a gap beyond it.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Infrastructure.SpatialReferenceMgd;

namespace IxteNor
{
    public static class ExtenstionClass
    {
        public static readonly int DOUBLE_ROUND = 8;
        public static readonly double TOLORENCE = 1.0E-6;
        public static bool LessThan(this double value, double toValue)
        {
            // For example 1.0000005 against 1.0 differs by 5e-7, so neither LessThan nor
            // GreaterThan holds, and EqualsEx does.
            return value - toValue < -ExtenstionClass.TOLORENCE;
        }
        public static bool GreaterThan(this double value, double toValue)
        {
            return value - toValue > ExtenstionClass.TOLORENCE;
        }
        public static bool LessEqThan(this double value, double toValue)
        {
            return value.LessThan(toValue) || value.EqualsEx(toValue);
        }
        public static bool GreaterEqThan(this double value, double toValue)
        {
            return value.GreaterThan(toValue) || value.EqualsEx(toValue);
        }
        public static bool EqualsEx(this double value, double toValue)
        {
            return Math.Abs(value - toValue) <= ExtenstionClass.TOLORENCE;
        }
    }
}
