/*
 * Shows an About window whose text and title carry a release year worked out from the loaded
 * assemblies. Load scans every assembly in the domain and maps the version of one whose name
 * contains "aeccuiwindows" to a year. It swaps "2020" in the RTF about-text resource for that
 * year, loads the result into the rich text box, and builds the title from the running assembly's
 * version plus the year. Hyperlinks in the text open through the shell.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace BelretecCoordinateTransformation
{
    /// <summary>
    /// AboutBox.xaml 的交互逻辑
    /// </summary>
    public partial class AboutBox : Window
    {
        public AboutBox()
        {
            // Must run before Load, which writes into AboutText and ProductInfo created here.
            InitializeComponent();
            Load();
        }

        /// <summary>
        /// 点击打开网页的回调
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // UseShellExecute lets the OS open the link in its default handler instead of treating
            // it as a program path.
            Process.Start(new ProcessStartInfo(e.Uri.ToString()) { UseShellExecute = true });
        }

        /// <summary>
        /// 加载数据
        /// </summary>
        private void Load()
        {
            Assembly[] assemblys = AppDomain.CurrentDomain.GetAssemblies();
            // Used when no matching assembly is loaded.
            string strVer = "2020";
            foreach (Assembly item in assemblys)
            {
                string fullName = item.FullName.ToLower();
                string version = item.FullName.Split(',')[1];
                version = version.Replace("Version=", "").Trim();
                // If several assemblies match, the last one scanned sets the year.
                if (fullName.Contains("aeccuiwindows"))
                {
                    if (version.StartsWith("13.0"))
                    {
                        strVer = "2019";
                    }
                    else if (version.StartsWith("13.2"))
                    {
                        strVer = "2020";
                    }
                    else if (version.StartsWith("13.3"))
                    {
                        strVer = "2021";
                    }
                    else if (version.StartsWith("13.4"))
                    {
                        strVer = "2022";
                    }
                    else if (version.StartsWith("13.5"))
                    {
                        strVer = "2023";
                    }
                    else if (version.StartsWith("13.6"))
                    {
                        strVer = "2024";
                    }
                    else if (version.StartsWith("13.7"))
                    {
                        strVer = "2025";
                    }
                    else if (version.StartsWith("13.8"))
                    {
                        strVer = "2026";
                    }
                    else
                    {
                        // Any prefix not listed above, such as "13.1", falls here.
                        strVer = "2027";
                    }
                }
            }
            MemoryStream aboutStream = new MemoryStream(Encoding.Default.GetBytes(Properties.Resources.AboutBox));
            string aboutTxt = Encoding.Default.GetString(aboutStream.ToArray());
            // Every "2020" in the text is replaced, not just the first.
            aboutTxt = aboutTxt.Replace("2020", strVer);
            MemoryStream aboutStream2 = new MemoryStream(Encoding.Default.GetBytes(aboutTxt));
            AboutText.Selection.Load(aboutStream2, DataFormats.Rtf);
            string title = $"{Assembly.GetExecutingAssembly().GetName().Version} Coordinates Transformation {strVer}";
            ProductInfo.Text = title;
        }
    }
}
