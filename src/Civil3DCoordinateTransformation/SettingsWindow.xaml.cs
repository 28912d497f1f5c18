/*
 * Code-behind of the transformation settings dialog. The constructor first puts localized text
 * from Resource on the controls, then sets each control from Properties.Settings.Default. OK
 * copies every control back into those settings and closes, while Cancel closes without writing.
 * CollapseAlignGroup and CollapseVerticalDatumGroup only hide groups, so hidden controls are still
 * loaded and are written back unchanged on OK. Transform_USFootToInternationalFoot is not handled
 * here.
 */
using System.Windows;
using BelretecCoordinateTransformation.Resources;

namespace BelretecCoordinateTransformation
{
    /// <summary>
    /// Interaction logic for SettingsWindow.xaml
    /// </summary>
    public partial class SettingsWindow
    {
        public SettingsWindow()
        {
            InitializeComponent();

            UnlockLayersCheckBox.Content = Resource.UnlockLayers;
            BindExplodeXrefsCheckBox.Content = Resource.BindExplodeXrefs;
            UnlockCogoPointsCheckBox.Content = Resource.UnLockCOGO;
            CopySurveyDataCheckBox.Content = Resource.CopySurveyData;
            AdjustAlignmentGeometryText.Text = Resource.PromptMsgSweeten;
            KeepTransformedAlignmentText.Text = Resource.PromptMsgKeepTransformedAlignment;
            LocationBaseEventPointsText.Text = Resource.PromptMsgMaintainLocation;
            // Trim strips leading and trailing whitespace from the resource text before it is
            // shown.
            VerticalInterpolationText.Text = Resource.VerticalDatumGridMethod.Trim();
            BilinearRadioButton.Content = Resource.KeywordBilinear;
            InverseRadioButton.Content = Resource.KeywordInverse;

            Properties.Settings settings = Properties.Settings.Default;
            UnlockLayersCheckBox.IsChecked = settings.Transform_UnlockLayers;
            BindExplodeXrefsCheckBox.IsChecked = settings.Transform_BindExplodeXrefs;
            UnlockCogoPointsCheckBox.IsChecked = settings.Transform_UnlockCogoPoints;
            CopySurveyDataCheckBox.IsChecked = settings.Transform_CopySurveyData;
            AdjustAlignmentGeometryCheckBox.IsChecked = settings.Transform_AdjustAlignmentGeometry;
            KeepTransformedAlignmentCheckBox.IsChecked = settings.Transform_KeepTransformedAlignment;
            LocationBaseEventPointsCheckBox.IsChecked = settings.Transform_LocationBaseEventPoints;
            // Only a stored 0 checks Bilinear and only a stored 1 checks Inverse; any other stored
            // value leaves both buttons unchecked.
            BilinearRadioButton.IsChecked = settings.Transform_VerticalInterpolation == (int)IxteNor.GeoidElevationTool.VerticalDatumInterpolation.Bilinear;
            InverseRadioButton.IsChecked = settings.Transform_VerticalInterpolation == (int)IxteNor.GeoidElevationTool.VerticalDatumInterpolation.Inverse;
        }

        /// <summary>
        /// Collapsed takes the group out of the layout, and the window shrinks to fit the remaining
        /// groups.
        /// </summary>
        public void CollapseAlignGroup()
        {
            AlignGroup.Visibility = Visibility.Collapsed;
        }

        public void CollapseVerticalDatumGroup()
        {
            VerticalDatumGroup.Visibility = Visibility.Collapsed;
        }

        void OkButton_OnClick(object sender, RoutedEventArgs e)
        {
            Properties.Settings settings = Properties.Settings.Default;
            // IsChecked is bool?, so "== true" turns both unchecked (false) and indeterminate
            // (null) into false.
            settings.Transform_UnlockLayers = UnlockLayersCheckBox.IsChecked == true;
            settings.Transform_BindExplodeXrefs = BindExplodeXrefsCheckBox.IsChecked == true;
            settings.Transform_UnlockCogoPoints = UnlockCogoPointsCheckBox.IsChecked == true;
            settings.Transform_CopySurveyData = CopySurveyDataCheckBox.IsChecked == true;
            settings.Transform_AdjustAlignmentGeometry = AdjustAlignmentGeometryCheckBox.IsChecked == true;
            settings.Transform_KeepTransformedAlignment = KeepTransformedAlignmentCheckBox.IsChecked == true;
            settings.Transform_LocationBaseEventPoints = LocationBaseEventPointsCheckBox.IsChecked == true;
            // Anything but a checked Inverse stores Bilinear. For example, a stored 5 leaves both
            // buttons unchecked, and OK then saves 0.
            settings.Transform_VerticalInterpolation = InverseRadioButton.IsChecked == true ? (int)IxteNor.GeoidElevationTool.VerticalDatumInterpolation.Inverse : (int)IxteNor.GeoidElevationTool.VerticalDatumInterpolation.Bilinear;

            Close();
        }

        void CancelButton_OnClick(object sender, RoutedEventArgs e)
        {
            // The settings keep the values they had before the dialog opened, because the controls
            // were never copied back.
            Close();
        }
    }
}
