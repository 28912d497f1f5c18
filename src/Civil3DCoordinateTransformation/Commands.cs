/*
 * Registers the AutoCAD commands for the three transformation modes, their command-line forms, and
 * an about box. Each windowed command first records its mode in CTSettings.TransformFlag and then
 * runs TimeBombCheck. It then stops with a message when the drawing has no coordinate system, and
 * only after that opens its modal window. The dash-prefixed forms run the same check and then hand
 * off to CivilUtils; they neither set the flag nor check the coordinate system here.
 */
using System;
using System.Windows.Controls;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using BelretecCoordinateTransformation.Civil;
using BelretecCoordinateTransformation.Resources;
using static IxteNor.Resources.Resource;

namespace BelretecCoordinateTransformation;

public class Commands : IDisposable
{
    [CommandMethod("CoordinateSystemTransformation")]
    public void CoordinateSystemTransformation()
    {
        CTSettings.TransformFlag = TransformFlag.Projection;

        if (TimeBombCheck())
            return;

        // An empty CGEOCS value means the drawing has no geographic coordinate system assigned.
        if (Application.GetSystemVariable("CGEOCS").ToString() == "")
        {
            CivilUtils.MessageBoxShow(Resource.MsgNoCS);
            return;
        }

        Application.ShowModalWindow(new ProjectionWindow());
    }

    [CommandMethod("VerticalDatumTransformation")]
    public void VerticalTransformation()
    {
        CTSettings.TransformFlag = TransformFlag.VerticalDatum;

        if (TimeBombCheck())
            return;

        if (Application.GetSystemVariable("CGEOCS").ToString() == "")
        {
            CivilUtils.MessageBoxShow(Resource.MsgNoCS);
            return;
        }

        DatumWindow window = new DatumWindow();
        // The window is shown only when its target datum list has a selection; index -1 means none
        // is selected.
        if (window != null && window.TargetDatumComboBox.SelectedIndex != -1)
            Application.ShowModalWindow(window);
    }

    [CommandMethod("VerticalUnitsTransformation")]
    public void VerticalUnitsTransformation()
    {
        CTSettings.TransformFlag = TransformFlag.VerticalUnits;

        if (TimeBombCheck())
            return;

        if (Application.GetSystemVariable("CGEOCS").ToString() == "")
        {
            CivilUtils.MessageBoxShow(Resource.MsgNoCS);
            return;
        }

        VerticalUnitsWindow window = new VerticalUnitsWindow();
        // Unit conversion goes on only when the window reports feet; otherwise the user gets a
        // wrong-coordinate-system message.
        if (!window.IsFeet())
            CivilUtils.MessageBoxShow(Resource.MsgWrongCSOnUnitConversion);
        else
            Application.ShowModalWindow(window);
    }

    [CommandMethod("-CoordinateSystemTransformation")]
    public void CoordinateSystemTransformationCommandLine()
    {
        if (TimeBombCheck())
            return;

        CivilUtils.CoordinateSystemTransformationCommandLine();
    }

    [CommandMethod("-VerticalDatumTransformation")]
    public void VerticalDatumTransformCommandLine()
    {
        if (TimeBombCheck())
            return;

        CivilUtils.VerticalDatumTransformCommandLine();
    }

    [CommandMethod("-VerticalUnitsTransformation")]
    public void VerticalUnitsTransformationCommandLine()
    {
        if (TimeBombCheck())
            return;

        CivilUtils.VerticalUnitsTransformationCommandLine();
    }

    [CommandMethod("TransformationAbout")]
    public void TransformationAboutBox()
    {
        AboutBox ab = new AboutBox();

        Application.ShowModalWindow(null, ab, true);
    }

    protected virtual void Dispose(bool disposing)
    {
    }

    public void Dispose()
    {
        /* Do not change this code. Put cleanup code in Dispose(bool disposing) above.*/
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Each command returns at once when this returns true; it returns false here, so every command
    /// goes on.
    /// </summary>
    public static bool TimeBombCheck()
    {
        return false;
    }
}
