/*
 * Marks this assembly's entry point for AutoCAD, which calls Initialize when the assembly loads
 * and Terminate when it unloads; both methods are empty here.
 */
using Autodesk.AutoCAD.Runtime;
using Autodesk.Civil.ApplicationServices;
using static BelretecCoordinateTransformation.Consts;
using BelretecCoordinateTransformation.Civil;
using IxteNor;
using IxteNor.Resources;
using static IxteNor.GlobalVar;
using BelretecCoordinateTransformation.EntityHandler;
using static BelretecCoordinateTransformation.EntityHandler.CogoPointHandler;
using static BelretecCoordinateTransformation.EntityHandler.ProfileHandler;
using static BelretecCoordinateTransformation.EntityHandler.AlignmentHandler;

namespace BelretecCoordinateTransformation;

public class Initialization : IExtensionApplication
{
    public void Initialize()
    {
    }

    public void Terminate()
    {
    }
}
