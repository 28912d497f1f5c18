/*
 * Dialog that rescales a drawing's vertical units between US survey feet and international feet.
 * The constructor records the drawing's coordinate system from CGEOCS and preselects the direction
 * stored in the settings. OK saves the chosen direction, hides the dialog, runs TransformDrawing
 * with that coordinate system as both source and target and a scale from CivilUtils.GetFootScale,
 * then closes. Settings opens SettingsWindow with both its alignment group and its vertical datum
 * group hidden.
 */
using System.Windows;
using BelretecCoordinateTransformation.Civil;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace BelretecCoordinateTransformation
{
    /// <summary>
    /// Interaction logic for VerticalUnitsWindow.xaml
    /// </summary>
    public partial class VerticalUnitsWindow
    {
        string _sourceCs;

        public VerticalUnitsWindow()
        {
            InitializeComponent();
            // CGEOCS is read once, so if it changes while the dialog is open, IsFeet and the
            // transformation still use the old value.
            _sourceCs = Application.GetSystemVariable("CGEOCS").ToString();

            bool usFootToInternationalFoot = Properties.Settings.Default.Transform_USFootToInternationalFoot;
            Usf2IfRadioButton.IsChecked = usFootToInternationalFoot;
            If2UsfRadioButton.IsChecked = !usFootToInternationalFoot;
        }

        public bool IsFeet()
        {
            return CivilUtils.IsCSUnitFeet(_sourceCs);
        }

        void OkButton_OnClick(object sender, RoutedEventArgs e)
        {
            bool usFootToInternationalFoot = Usf2IfRadioButton.IsChecked == true;
            Properties.Settings.Default.Transform_USFootToInternationalFoot = usFootToInternationalFoot;

            // The dialog is hidden, not closed, while the drawing is transformed, and it is closed
            // after TransformDrawing returns.
            Hide();

            CoordinateTransformation coordinateTransformation = new CoordinateTransformation();
            // Because the source and target systems are the same and no vertical models are
            // passed, only the vertical scale changes the drawing.
            coordinateTransformation.TransformDrawing(TransformFlag.VerticalUnits, _sourceCs, _sourceCs, null, null, CivilUtils.GetFootScale(usFootToInternationalFoot));

            Close();
        }

        void SettingsButton_OnClick(object sender, RoutedEventArgs e)
        {
            var settingWindow = new SettingsWindow();
            // Both groups are hidden, but SettingsWindow still writes their controls back to the
            // settings when its OK button is pressed.
            settingWindow.CollapseAlignGroup();
            settingWindow.CollapseVerticalDatumGroup();
            Application.ShowModalWindow(settingWindow);
        }

        void CancelButton_OnClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        void HelpButton_OnClick(object sender, RoutedEventArgs e)
        {
            Autodesk.AutoCAD.ApplicationServices.Application.InvokeHelp(null, "IDH_BELRETEC_PPK_MAIN_DLG");
        }

        /// <summary>
        /// Either radio button, once checked, enables OK.
        /// </summary>
        private void Usf2If_Checked(object sender, RoutedEventArgs e)
        {
            OkButton.IsEnabled = true;
        }

        private void If2UsF_Checked(object sender, RoutedEventArgs e)
        {
            OkButton.IsEnabled = true;
        }
    }
}
