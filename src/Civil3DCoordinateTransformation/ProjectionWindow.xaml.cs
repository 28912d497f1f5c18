/*
 * Drives a dialog that reprojects a drawing to another coordinate system. The constructor stops
 * early unless CGEOCS is set and the drawing's geo-data object is GeoLocationData. Otherwise it
 * loads every category, maps each CS id (in upper case) to its category, and puts the current CS
 * into CodeTextBox. Choosing a category refills SystemComboBox; choosing a system writes its id
 * into CodeTextBox and describes it; a focused edit of CodeTextBox selects the matching category
 * and system. The static _csCodeTextAllowChange flag stops that last path from overwriting the
 * typed code while it moves the selections.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Infrastructure.SpatialReferenceMgd;
using IxteNor;
using BelretecCoordinateTransformation.Civil;
using Exception = System.Exception;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace BelretecCoordinateTransformation
{
    /// <summary>
    /// Interaction logic for ProjectionWindow.xaml
    /// </summary>
    public partial class ProjectionWindow
    {
        /// <summary>
        /// Ids of the categories that have definitions, bound as the ItemsSource of
        /// CategoriesComboBox.
        /// </summary>
        private List<string> CatList = new List<string>();

        /// <summary>
        /// Static, so the guard is shared by every open ProjectionWindow. It is false only while
        /// FindCsFromStringOnCSCodeTextBoxUpdate runs, so selections changed from code leave the
        /// typed text alone.
        /// </summary>
        private static bool _csCodeTextAllowChange = true;


        string _sourceCs;
        string _targetCs;
        private TransformFlag _flag;

        /// <summary>
        /// Maps an upper-cased CS id to the id of the first category that lists it; it is filled
        /// once in GetCoordinateSystems.
        /// </summary>
        private Dictionary<string, string> _categorizeDictionary = new Dictionary<string, string>();


        public ProjectionWindow()
        {
            InitializeComponent();
         
            //We need to determine the current coordinate system before loading CS's, so that we
            //can pre-select the most appropriate Category and System

            Database db = HostApplicationServices.WorkingDatabase;

            // Without a drawing CS there is nothing to reproject from; the window then shows empty
            // lists.
            if (Application.GetSystemVariable("CGEOCS").ToString() == string.Empty)
            {
                return;
            }
            
            // The transaction exists only to open the geo-data object for a type check; nothing is
            // written.
            using (OpenCloseTransaction trans = Application.DocumentManager.MdiActiveDocument.TransactionManager.StartOpenCloseTransaction())
            {
                if(!(trans.GetObject(db.GeoDataObject, OpenMode.ForRead, false) is GeoLocationData))
                {
                    return;
                }
                else
                {
                    string originalCs = Application.GetSystemVariable("CGEOCS").ToString();
                    _sourceCs = originalCs;
                    // Categories must be loaded before the code lookup below, because that lookup
                    // depends on _categorizeDictionary and on CategoriesComboBox's items.
                    GetCoordinateSystems();
                    
                    _flag = TransformFlag.Projection;
                    _targetCs = _sourceCs;
                    CodeTextBox.Text = _targetCs;

                    // Called directly because CodeTextBox_SelectionChanged ignores changes while
                    // the box has no focus; this preselects the category and system of the
                    // drawing's current CS.
                    FindCsFromStringOnCSCodeTextBoxUpdate();
                }
            }
        }

        private void GetCoordinateSystems()
        {
            // Clearing the list keeps categories from being added twice if this method runs again.
            CatList?.Clear();
            var categories = CategoryDefinition.LoadAll();
            if (categories == null)
            {
                System.Diagnostics.Trace.WriteLine("Error: CategoryDefinition.LoadAll() returned null - coordinate system dictionary files may be missing or inaccessible.");
                MessageBox.Show("Coordinate Reference System definitions could not be loaded. Please verify your installation.",
                    "Coordinate Reference System Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            foreach (CategoryDefinition category in categories)
            {
                // Categories with no id list are skipped, so they appear neither in the combo box
                // nor in the dictionary.
                if (category.AllIds == null)
                {
                    System.Diagnostics.Trace.WriteLine("Note: CS　Category　" + category.Id + " has no coordinate system definitions.");
                    continue;
                }

                CatList.Add(category.Id);

                foreach (var csId in category.AllIds)
                {
                    CoordinateReferenceSystemDefinition csDefinition =
                        CoordinateReferenceSystemDefinition.Load(csId);
                    // Keys are upper-cased so a typed code matches regardless of case. An id
                    // listed under two categories keeps the first one; for instance, if "AB-1"
                    // appears in both X and Y, it maps to X.
                    if (!_categorizeDictionary.ContainsKey(csDefinition.Id.ToUpper()))
                        _categorizeDictionary.Add(csDefinition.Id.ToUpper(), category.Id);
                }
            }

            CategoriesComboBox.ItemsSource = CatList;
            // Selecting index 0 raises CategoriesComboBox_SelectionChanged, which fills
            // SystemComboBox for the first category.
            CategoriesComboBox.SelectedIndex = 0;
            // Three blank lines match the Projection, Units and Datum lines written later in
            // SystemComboBox_OnSelectionChanged.
            DescriptionTextBox.Text = "\n\n\n";
        }

        void OkButton_OnClick(object sender, RoutedEventArgs e)
        {
            GeoidModelFile sourceGeoid = null;
            // Both geoid models stay null because this dialog changes only the horizontal
            // coordinate system.
            GeoidModelFile targetGeoid = null;

            // The target is taken from the text box as typed, not from SystemComboBox, so a code
            // entered by hand is used as it stands.
            _targetCs = CodeTextBox.Text;
            Hide();

            CoordinateTransformation coordinateTransformation = new CoordinateTransformation();
            coordinateTransformation.TransformDrawing(_flag, _sourceCs, _targetCs, sourceGeoid, targetGeoid, 1.0, true, true);

            Close();
        }

        void SettingsButton_OnClick(object sender, RoutedEventArgs e)
        {
            var settingWindow = new SettingsWindow();
            // Hides the vertical-datum group of the settings window before showing it modally.
            settingWindow.CollapseVerticalDatumGroup();
            Application.ShowModalWindow(settingWindow);
        }

        void CancelButton_OnClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        void HelpButton_OnClick(object sender, RoutedEventArgs e)
        {
            // Selects a help topic by the transform kind; any value outside the three listed cases
            // throws.
            switch (_flag)
            {
                case TransformFlag.Projection:
                    Autodesk.AutoCAD.ApplicationServices.Application.InvokeHelp(null, "IDH_BELRETEC_PPK_COORD_SYS_XFORM");
                    break;
                case TransformFlag.VerticalDatum:
                    Autodesk.AutoCAD.ApplicationServices.Application.InvokeHelp(null, "IDH_BELRETEC_PPK_MAIN_DLG");
                    break;
                case TransformFlag.VerticalUnits:
                    Autodesk.AutoCAD.ApplicationServices.Application.InvokeHelp(null, "IDH_BELRETEC_PPK_MAIN_DLG");
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private void CategoriesComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Rebuilding the list raises SystemComboBox_OnSelectionChanged with no selection,
            // which returns at once.
            SystemComboBox.Items.Clear();
            var item = CategoryDefinition.Load(CategoriesComboBox.SelectedItem.ToString());
            foreach (var csId in item.AllIds)
            {
                CoordinateReferenceSystemDefinition csDefinition =
                    CoordinateReferenceSystemDefinition.Load(csId);

                ComboBoxItem cbItem = new ComboBoxItem
                {
                    Content = csDefinition.Description,
                    Tag = csDefinition.Id
                };

                SystemComboBox.Items.Add(cbItem);
            }
            
            // The sort is applied to the items view by description, so index 0 below selects the
            // first system in alphabetical order.
            SystemComboBox.Items.SortDescriptions.Add(new SortDescription("Content", ListSortDirection.Ascending));

            SystemComboBox.SelectedIndex = 0;
        }

        private void SystemComboBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBoxItem cbItem = SystemComboBox.SelectedItem as ComboBoxItem;
            if (cbItem == null)
            {
                return;
            }

            // While FindCsFromStringImp is moving the selections, the flag is false, so the code
            // the user typed is not replaced by the item's Tag.
            if (_csCodeTextAllowChange)
            {
                CodeTextBox.Text = cbItem.Tag.ToString();
            }
            CodeTextBox.CaretIndex = CodeTextBox.Text.Length;

            //retrieve the current csDef
            string curCS = CodeTextBox.Text;
            // Details are loaded from the text box rather than the item, so they describe the code
            // that will actually be used.
            CoordinateReferenceSystemDefinition csObj = CoordinateReferenceSystemDefinition.Load(curCS);
            if (csObj == null || csObj.Datum == null)
            {
                OkButton.IsEnabled = false;
                return;
            }

            //set the unit description
            string unitType = "";
            // Units other than these three leave unitType empty, so the Units line shows no name.
            switch (csObj.UnitCode)
            {
                case UnitCode.USSurveyFoot:
                    unitType = "US Survey Foot";
                    break;
                case UnitCode.Meter:
                    unitType = "Meters";
                    break;
                case UnitCode.InternationalFoot:
                    unitType = "International Foot";
                    break;
            }

            DescriptionTextBox.Text = $"Projection: {csObj.Description}\n" +
                                      $"Units: {unitType}\n";
            // The regex adds a space after any comma not already followed by a space or the end of
            // the text, so "A,B, C," becomes "A, B, C,".
            DescriptionTextBox.Text += "Datum: "+ Regex.Replace(csObj.Datum.Description, @"\,(?! |$)", ", ");

            // update Ok Button
            if (ProjectionCanvas.IsVisible)
            {
                // OK is enabled only for a CS that differs from the drawing's current one, and
                // only while the projection canvas is visible.
                OkButton.IsEnabled = _sourceCs != curCS;
            }
        }

        private void CodeTextBox_SelectionChanged(object sender, RoutedEventArgs e)
        {
            //prevent circle invoking
            TextBox tb = sender as TextBox;
            if (tb == null) return;

            // Only edits made while the box has focus trigger the lookup; text set from code, as
            // in SystemComboBox_OnSelectionChanged, arrives without focus and is ignored here.
            if (!tb.IsFocused)
            {
                // CodeTextBox_SelectionChanged will also be triggered (by the system change '_csCodeTextAllowChange') selection changed when the UI is not in front.
                // Prevent to support update the UI.
                return;
            }

            FindCsFromStringOnCSCodeTextBoxUpdate();
            
            return;
        }

        private void FindCsFromStringOnCSCodeTextBoxUpdate()
        {
            //prevent circle invoking
            _csCodeTextAllowChange = false;
            try
            {
                FindCsFromStringImp();
            }
            catch
            {
                // Any exception from the lookup leaves OK disabled, and the finally block always
                // restores the guard.
                OkButton.IsEnabled = false;
            }
            finally
            {
                _csCodeTextAllowChange = true;
            }
        }

        private void FindCsFromStringImp()
        {
            if (ProjectionCanvas.Visibility == Visibility.Collapsed) return;

            var cs = CodeTextBox.Text;
            // OK is enabled provisionally when the code differs from the source; the checks below
            // turn it off again if the code cannot be resolved.
            OkButton.IsEnabled = (cs != _sourceCs);

            CoordinateReferenceSystemDefinition csObj = null;
            try
            {
                csObj = CoordinateReferenceSystemUtil.GetCoordinateReferenceSystem(cs);
            }
            catch (Exception)
            {
                OkButton.IsEnabled = false;
                return;
            }

            bool isInputCSInvalid = true;
            if (csObj != null)
            {
                if (csObj != null)
                {
                    // A code counts as valid only if it resolves to a definition and its id is
                    // listed in some category.
                    if (_categorizeDictionary.ContainsKey(csObj.Id.ToUpper()))
                    {
                        string catValue = _categorizeDictionary[csObj.Id.ToUpper()];
                        isInputCSInvalid = false;
                        // Setting the category raises CategoriesComboBox_SelectionChanged, which
                        // rebuilds SystemComboBox before the loop below searches it; if the
                        // category is already selected, the existing list is searched instead.
                        CategoriesComboBox.SelectedItem = catValue;
                        foreach (ComboBoxItem cmItemWithTag in SystemComboBox.Items)
                        {
                            // Tags hold the definition ids exactly as loaded, so this comparison
                            // is case-sensitive, unlike the dictionary lookup above.
                            if (cmItemWithTag.Tag.ToString() == csObj.Id)
                            {
                                SystemComboBox.SelectedItem = cmItemWithTag;
                                break;
                            }
                        }
                    }
                }
            }

            if (isInputCSInvalid)
            {
                OkButton.IsEnabled = false;
                CivilUtils.MessageBoxShow(cs + " is not a valid coordinate system.");
            }

            return;
        }

        /// <summary>
        /// Returns true only when the drawing's CS is listed under the "USA, Montana" category and
        /// its units are not meters; it returns false for any CS that is not in the dictionary.
        /// </summary>
        public bool IsMontana()
        {
            if (!_categorizeDictionary.ContainsKey(_sourceCs.ToUpper()))
            {
                return false;
            }

            CoordinateReferenceSystemDefinition csDef = CoordinateReferenceSystemUtil.GetCoordinateReferenceSystem(_sourceCs);  
            return (_categorizeDictionary[_sourceCs.ToUpper()] == "USA, Montana" && csDef.UnitCode != UnitCode.Meter);
        }
    }
}
