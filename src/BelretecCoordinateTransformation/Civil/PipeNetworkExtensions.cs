/*
 * Moves pipe network parts through the point transform. Structures move their location, keep their
 * rim-to-sump depth and turn by the angle the transform gives the local X direction. Gravity pipes
 * move only the ends that have no structure. Pressure pipe networks reposition each pressure pipe
 * inside one open-close transaction. Interference checks are shifted by a single displacement, and
 * individual interferences are skipped.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil;
using Autodesk.Civil.DatabaseServices;
using AD = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using CA = Autodesk.Civil.ApplicationServices.CivilApplication;

namespace BelretecCoordinateTransformation.Civil
{
    public static class PipeNetworkExtensions
    {
        /// <summary>
        /// https://help.autodesk.com/view/OARX/2024/ENU/?guid=OARX-ManagedRefGuide-Autodesk_Civil_DatabaseServices_Structure
        /// </summary>
        /// <param name="st"></param>
        /// <returns></returns>
        public static TransformType Transformation(this Structure st) 
        {
            var oldLocation = st.Location;
            // The sample point lies 100 units along +X. The direction between the two transformed
            // points is the new local X axis.
            var pn = oldLocation + Vector3d.XAxis * 100;
            var newDir = PointExtensions.Transform(oldLocation).GetVectorTo(PointExtensions.Transform(pn));
            // This is the angle of that direction in the XY plane. For example, if +X maps to
            // direction (0,1,0), rot is π/2, and that is added to the current rotation.
            var rot = newDir.AngleOnPlane(new Plane(Point3d.Origin, Vector3d.ZAxis));
            // The depth is captured before the move, because moving the structure can change the
            // rim elevation.
            var dRimElevation = st.RimElevation;
            var dBotElevation = st.SumpElevation;

            st.Location = PointExtensions.Transform(st.Location);

            // The sump is set so the depth stays the same. For example, rim 100 and sump 97 give a
            // depth of 3; if the rim reads 102 after the move, the sump becomes 99.
            st.SumpElevation = st.RimElevation - (dRimElevation - dBotElevation);
            st.Rotation += rot;

            return TransformType.Move | TransformType.Rotate;
        }


        public static TransformType Transformation(this Pipe pipe) 
        {
            // An end attached to a structure is not moved here; only free ends are transformed.
            if (pipe.StartStructureId == ObjectId.Null)
                pipe.StartPoint = PointExtensions.Transform(pipe.StartPoint);
            if (pipe.EndStructureId == ObjectId.Null)
                pipe.EndPoint = PointExtensions.Transform(pipe.EndPoint);
            return TransformType.Move | TransformType.Rotate;
        }
        public static TransformType Transformation(this PressureAppurtenance appurtenance) 
        {
            appurtenance.Location = PointExtensions.Transform(appurtenance.Location);
            return TransformType.Move | TransformType.Rotate;
        }
        public static TransformType Transformation(this PressureFitting fitting) 
        {
            fitting.Location = PointExtensions.Transform(fitting.Location);
            return TransformType.Move | TransformType.Rotate;
        }
        public static TransformType Transformation(this PressurePipe pipe) 
        { 
            // The pressure pipe itself is not changed; the pipes are repositioned through the
            // network overload.
            return TransformType.Move | TransformType.Rotate;
        }

        /// <summary>
        /// https://help.autodesk.com/view/OARX/2024/ENU/?guid=OARX-ManagedRefGuide-Autodesk_Civil_DatabaseServices_PressurePipeNetwork
        /// </summary>
        /// <param name="ppn"></param>
        /// <returns></returns>
        public static TransformType Transformation(this PressurePipeNetwork ppn) 
        {
            using var ot = HostApplicationServices.WorkingDatabase.TransactionManager.StartOpenCloseTransaction();
            foreach (ObjectId idPipe in ppn.GetPipeIds())
            {
                // Ids that do not open as a PressurePipe are passed over.
                var pipe = ot.GetObject(idPipe, OpenMode.ForWrite, false) as PressurePipe;
                if (pipe == null) continue;
                var p1 = pipe.StartPoint;
                var p2 = pipe.EndPoint;
                // The end points are transformed before ApplyCSTransform3D runs. Writing them back
                // afterwards makes the ends equal the point transform of the original ends.
                var ps1 = PointExtensions.Transform(p1);
                var ps2 = PointExtensions.Transform(p2);
                CivilUtils.ApplyCSTransform3D(pipe, false);
                pipe.StartPoint = ps1;
                pipe.EndPoint = ps2;
            }
            // All pipe changes in the loop are saved together by this one commit.
            ot.Commit();


            return TransformType.Move | TransformType.Rotate | TransformType.Scale;
        }

        /// <summary>
        /// https://help.autodesk.com/view/OARX/2024/ENU/?guid=OARX-ManagedRefGuide-Autodesk_Civil_DatabaseServices_Interference
        /// </summary>
        /// <param name="interference"></param>
        /// <returns></returns>
        public static TransformType Transformation(this Interference interference)
        {
            return TransformType.Skipped;
        }
        public static TransformType Transformation(this InterferenceCheck interferenceCheck)
        {
            Extents3d ext = interferenceCheck.GeometricExtents;
            Point3d minPt = ext.MinPoint;
            // As with Sheet, only the shift of the minimum extents point is applied, so the check
            // keeps its orientation and size.
            Point3d newPoint = PointExtensions.Transform(minPt);
            Vector3d vector = minPt.GetVectorTo(newPoint);
            Matrix3d displacement = Matrix3d.Displacement(vector);
            interferenceCheck.TransformBy(displacement);

            return TransformType.Move;
        }
    }
}
