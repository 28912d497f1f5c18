/*
 * Builds a dialog that changes a drawing's vertical datum from one geoid model to another. The
 * constructor reads the drawing's coordinate system from CGEOCS and converts the drawing extents
 * into the CS returned by GetDatumCS. It then fills both combo boxes with the library models that
 * have an existing file (or are of ellipsoid type) and whose bounds strictly enclose those
 * extents. The model named by the drawing's recorded height system is preselected in both boxes,
 * so OK stays disabled until a different target is chosen. OK passes the two chosen models to
 * CoordinateTransformation.TransformDrawing, with the same CS as both source and target.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Infrastructure.SpatialReferenceMgd;
using IxteNor;
using BelretecCoordinateTransformation.Civil;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace BelretecCoordinateTransformation
{
    /// <summary>
    /// Interaction logic for DatumWindow.xaml
    /// </summary>
    public partial class DatumWindow
    {
        /// <summary>
        /// One tool instance, created once and shared by every DatumWindow; it is used only to find
        /// the datum CS for the drawing's coordinate system.
        /// </summary>
        private static GeoidElevationTool GeoidElevationTool = new GeoidElevationTool();

        string _sourceCs;
        string _targetCs;

        /// <summary>
        /// Static, so all instances share it; the constructor always sets it to VerticalDatum
        /// before OK can use it.
        /// </summary>
        static TransformFlag _flag;


        public DatumWindow()
        {
            InitializeComponent();
            _sourceCs = Application.GetSystemVariable("CGEOCS").ToString();

            //trans from cgeocs if matched
            string curHeightSystem;
            short interpolation;
            double unitScaleFactor;
            // When this succeeds, the drawing already records a height system, and that system
            // becomes the locked current datum further down.
            bool success = TransformationUtilities.GetLatestVerticalCSTransFromDrawing(out curHeightSystem, out interpolation,
                out unitScaleFactor);
            if (success)
            {
                CivilUtils.PrintCmdlineMsgForDatum(curHeightSystem, interpolation);
            }

            _flag = TransformFlag.VerticalDatum;
            // Target equals source because this dialog changes only the vertical model, not the
            // horizontal coordinate system.
            _targetCs = _sourceCs;

            var extentPair = TransformationUtilities.FindExtents();
            Point3d minPoint = extentPair.MinPoint;
            Point3d maxPoint = extentPair.MaxPoint;
            CoordinateReferenceSystemDefinition sourceCsObj = CoordinateReferenceSystemDefinition.Load(_sourceCs);
            var datumCs = GeoidElevationTool.GetDatumCS(sourceCsObj);
            CoordinateReferenceSystemTransformation cst = IxteNor.Utils.CSLoad(_sourceCs, datumCs);
            if (cst == null)
            {
                CivilUtils.MessageBoxShow($"Failed to load Coordinate System Transformation from \"{_sourceCs}\" to \"{datumCs}\".");
                return;
            }

            double minX = minPoint.X;
            double minY = minPoint.Y;
            double maxX = maxPoint.X;
            double maxY = maxPoint.Y;
            // TransformNoException overwrites the X/Y pairs in place and returns false instead of
            // throwing, so both results are checked before the converted values are used.
            var minTransformed=  cst.TransformNoException(ref minX, ref minY);
            var maxTransformed=  cst.TransformNoException(ref maxX, ref maxY);

            if (!minTransformed || !maxTransformed)
            {
                CivilUtils.MessageBoxShow("Cannot get the Latitude and Longitude extend of this drawing." );
                return;
            }

            Point2d minLatLong = new Point2d(minX, minY);
            Point2d maxLatLong = new Point2d(maxX, maxY);

            var library = GeoidModelLibrary.GetGeoidLibrary();

            // i counts only the models added to the combo boxes, so index matches combo positions.
            // For example, if the library holds A, B and C, B has no file, and C matches
            // curHeightSystem, then A gets position 0, C gets position 1, and index is 1.
            int i = 0;
            int index = -1;
            foreach (var item in library)
            {
                var model = item.Value;

                //filter out non-file-existing model files.
                if (model.GeoidModelType == IxteNor.ModelType.KEllipsoid
                    ||
                    System.IO.File.Exists(model.FileName))
                {
                    // Model bounds are stored as latitude first and longitude second, so [0] is
                    // compared with Y and [1] with X. The check is strict, so a model whose edge
                    // exactly touches the extents is left out.
                    if (model.MinPoint[0] < minLatLong.Y && model.MaxPoint[0] > maxLatLong.Y && model.MinPoint[1] < minLatLong.X && model.MaxPoint[1] > maxLatLong.X)
                    {
                        // Each combo needs its own ComboBoxItem, because one WPF element cannot
                        // appear in two lists; both items carry the same model in Tag.
                        ComboBoxItem cbOriginItem = new ComboBoxItem()
                        {
                            Content = model.DisplayName,
                            Tag = model
                        };

                        ComboBoxItem cbTargetItem = new ComboBoxItem()
                        {
                            Content = model.DisplayName,
                            Tag = model
                        };

                        CurrentDatumComboBox.Items.Add(cbOriginItem);
                        TargetDatumComboBox.Items.Add(cbTargetItem);

                        if (model.Name == curHeightSystem)
                        {
                            index = i;
                            // When the drawing supplied a height system, the current-datum box is
                            // locked to it; otherwise it stays editable.
                            CurrentDatumComboBox.IsEnabled = !success;
                        }

                        i++;

                    }
                }
            }

            // Reached when no listed model's Name equals curHeightSystem, whether its file is
            // missing or its bounds do not cover the drawing.
            if (index == -1)
            {
                //no matched model exists in the current Database
                string str = Environment.GetEnvironmentVariable("AECCCONTENT_DIR") + "\\Geoid Models\\";
                CivilUtils.MessageBoxShow("Datum model " + curHeightSystem + " is missing from " + str);
            }

            // Both boxes start on the same entry, or on nothing when index is -1; either way the
            // rule in TargetDatumComboBox_SelectionChanged leaves OK disabled, and the next line
            // disables it explicitly.
            CurrentDatumComboBox.SelectedIndex = index;
            TargetDatumComboBox.SelectedIndex = index;
            OkButton.IsEnabled = false;

        }



        void OkButton_OnClick(object sender, RoutedEventArgs e)
        {
            // The Tag values were set to the models in the constructor; OK is enabled only when
            // both boxes have a selection.
            GeoidModelFile sourceGeoid = (GeoidModelFile)((ComboBoxItem)CurrentDatumComboBox.SelectedItem).Tag;
            GeoidModelFile targetGeoid = (GeoidModelFile)((ComboBoxItem)TargetDatumComboBox.SelectedItem).Tag;

            //First, hide the window so that the user can see in their drawing what is happening
            Hide();

            CoordinateTransformation coordinateTransformation = new CoordinateTransformation();

            // _sourceCs and _targetCs are equal here, so the two geoid models are the only thing
            // that differs between source and target.
            coordinateTransformation.TransformDrawing(_flag, _sourceCs, _targetCs, sourceGeoid, targetGeoid, 1.0, true, true);

            Close();
        }

        void SettingsButton_OnClick(object sender, RoutedEventArgs e)
        {
            var settingWindow = new SettingsWindow();
            // Hides the alignment group of the settings window before showing it modally.
            settingWindow.CollapseAlignGroup();
            Application.ShowModalWindow(settingWindow);
        }

        void CancelButton_OnClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        void HelpButton_OnClick(object sender, RoutedEventArgs e)
        {
            Autodesk.AutoCAD.ApplicationServices.Application.InvokeHelp(null, "IDH_BELRETEC_PPK_VERT_DATA_XFORM");
        }



        private void TargetDatumComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // OK requires a selection in both boxes and a target that differs from the current
            // datum; choosing the same model disables it.
            OkButton.IsEnabled = CurrentDatumComboBox.SelectedIndex != -1 && TargetDatumComboBox.SelectedIndex != -1
                && TargetDatumComboBox.SelectedIndex != CurrentDatumComboBox.SelectedIndex;
        }
    }
}
