/*
 * Shared helpers: logging entry points, loading and applying coordinate transformations without
 * letting exceptions escape, and finding the four grid nodes around a point in a row-major node
 * list. CSLoad returns null on failure, and the TransformNoException overloads accept that null
 * and report it instead of throwing.
 */
using Autodesk.AutoCAD.Geometry;
using Autodesk.Infrastructure.SpatialReferenceMgd;
using System.Linq;

namespace IxteNor
{
  public static class Utils
  {
    public static void WriteErrorLine(string str)
    {
      Utils.WriteLine("---- ERROR! " + str + " ----");
    }

    private static string logFileNameWithDate = string.Empty;
    public static void WriteLine(string str)
    {

    }

    public static CoordinateReferenceSystemTransformation CSLoad(string sourceCSCode, string targetCSCode)
    {
      try
      {
        return CoordinateReferenceSystemTransformation.Load(sourceCSCode, targetCSCode);
      }
      catch (Exception ex)
      {
        Utils.WriteLine($"CSLoad from {sourceCSCode} to {targetCSCode} with Exception={ex.Message}");
        return null;
      }
    }

    public static bool TransformNoException(this CoordinateReferenceSystemTransformation csTransform, ref double easting, ref double northing)
    {
      if (csTransform == null)
      {
        Utils.WriteLine($"TransformNoException x,y csTransform is null");
        return false;
      }

      try
      {
        csTransform.Transform(ref easting, ref northing);
        return true;
      }
      catch (Exception ex)
      {
        Utils.WriteLine($"TransformNoException x,y Exception={ex.Message}");
        return false;
      }

    }
    public static void TransformNoException(this CoordinateReferenceSystemTransformation csTransform, ref double easting, ref double northing, ref double height)
    {
      // Height is saved first so that, if the 3D transform throws, the 2D transform still moves
      // easting and northing and the height is put back unchanged.
      double originalHeight = height;
      if (csTransform == null)
      {
        Utils.WriteLine($"TransformNoException x,y,z csTransform is null");
        return;
      }

      try
      {
        csTransform.Transform(ref easting, ref northing, ref height);
      }
      catch (Exception ex)
      {
        Utils.WriteLine($"TransformNoException x,y,z Exception={ex.Message}");
        TransformNoException(csTransform, ref easting, ref northing);
        height = originalHeight;
      }
    }

    public static bool IsPointsInGridsDebugOnly(Point2d minLL, Point2d maxLL, List<Point3d> gridPtsInput)
    {
      return true;
    }

    /// <summary>
    /// Expects widthX * heightY points laid out so that X is constant along each run of widthX
    /// points and rises from run to run, while Y rises within a run. The run is chosen by X, and
    /// the position within it by Y from the first run.
    /// </summary>
    private static GeoidGridCell FindGeoidGridCell(Point2d pt, List<Point3d> gridPtsSorted, int widthX, int heightY)
    {
      if (gridPtsSorted == null || gridPtsSorted.Count == 0)
      {
        return null;
      }
      if (widthX <= 0 || heightY <= 0 || widthX * heightY != gridPtsSorted.Count)
      {
        return null;
      }

      //Assumption : cell follows  (x0, y0) (x0+1, y0), (x0, y0 +1), (x0+1, y0+1)
      double Grid_x_min = gridPtsSorted.First().X;
      double Grid_y_min = gridPtsSorted.First().Y;
      double Grid_x_max = gridPtsSorted.Last().X;
      double Grid_y_max = gridPtsSorted.Last().Y;
      if (pt.X.LessThan(Grid_x_min) || Grid_x_max.LessThan(pt.X) || pt.Y.LessThan(Grid_y_min) || Grid_y_max.LessThan(pt.Y))
      {
        return null;
      }

      //check only left and bottom cells
      for (int j = 0; j < heightY; j++)
      {
        Point3d left = gridPtsSorted[j * widthX];
        //equal case fall into the next case
        if (left.X.LessThan(pt.X))
        {
          continue;
        }
        //loop until belows false
        for (int i = 0; i < widthX; i++)
        {
          Point3d bottom = gridPtsSorted[i];
          //equal case fall into the next case
          if (bottom.Y.LessThan(pt.Y))
          {
            continue;
          }
          //min value is (1, 1)
          i = Math.Max(i, 1);
          j = Math.Max(j, 1);

          //create grid cell
          Point3d v1, v2, v3, v4;
          v1 = gridPtsSorted[j * widthX - widthX + i - 1];
          v2 = gridPtsSorted[j * widthX - widthX + i];
          v3 = gridPtsSorted[j * widthX + i - 1];
          v4 = gridPtsSorted[j * widthX + i];
          GeoidGridCell cell = new GeoidGridCell(v1, v2, v3, v4);
          return cell;
        }
        // Reached when no position in the first run has Y at or above pt.Y, and then the result is
        // null.
        break;
      }
      return null;
    }

    public static GeoidGridCell GetGeoidGridCell(Point2d pt, List<Point3d> gridPtsSorted, int widthX, int heightY)
    {
      // Same result as FindGeoidGridCell; a null cell is also logged along with the point.
      GeoidGridCell cell = FindGeoidGridCell(pt, gridPtsSorted, widthX, heightY);
      if (cell == null)
      {
        Utils.WriteLine($"GetGeoidGridCell returns null pt=({pt.X}, {pt.Y})");
      }
      return cell;
    }
  }
}
