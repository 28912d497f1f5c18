/*
 * Test helpers for coordinate-system transformation in AutoCAD: they prompt the user for yes/no
 * keywords, run a projection transform from the drawing's current system (CGEOCS) to a target
 * system, and write or check JSON baselines of the active drawing. Baseline generation and
 * checking share GetResultJsonFileNameByDatabase, so a baseline written for a drawing is found
 * again under the same path when the result is checked. Failures are reported on the command line,
 * and the methods return false rather than throw.
 */
using IxteNor;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.EditorInput;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using BelretecCoordinateTransformation.UT;

namespace BelretecCoordinateTransformation
{
    public class CSTestUtils
    {
        public static readonly string TargetCS_UK = "UKIAN9907-A22H1/a";
        public static readonly string DwgFileNameSweetenAlign = "CSToolSweetenAlign.dwg";
        /// <summary>
        /// Length of a GUID written as 32 hex digits without hyphens, used to strip such a suffix
        /// from file names.
        /// </summary>
        static readonly int guidStringLength = "1f39f84e18774b60ab55e5c88318b4e5".Length;

        /// <summary>
        /// Returns true only when the user picked one of the two keywords, with the choice in bYes;
        /// on a cancelled prompt or no active editor, GetKeyword yields an empty string, so this
        /// returns false and bYes keeps defaultYes.
        /// </summary>
        public static bool GetKeyworkYes(string promptMsg, bool defaultYes, out bool bYes)
        {
            bYes = defaultYes;
            List<string> keywords = new List<string>
            {
                Resources.Resource.KeywordYes,
                Resources.Resource.KeywordNo,
            };
            string defaultKeyword = defaultYes ? Resources.Resource.KeywordYes : Resources.Resource.KeywordNo ;
            string r = GetKeyword(promptMsg, keywords, defaultKeyword);
            if (r == Resources.Resource.KeywordYes)
            {
                bYes = true;
                return true;
            }
            if (r == Resources.Resource.KeywordNo)
            {
                bYes = false;
                return true;
            }
            return false;

        }
        /// <summary>
        /// Builds a keyword prompt with a default and no empty input, and returns the chosen
        /// keyword, or an empty string when there is no active document or editor or the prompt
        /// does not end with OK.
        /// </summary>
        public static string GetKeyword(string promptMsg, List<string> Keywords, string defaultKeyword)
        {
            PromptKeywordOptions pso = new PromptKeywordOptions("\n" + promptMsg);
            foreach(string k in Keywords)
            {
                pso.Keywords.Add(k);
            }
            pso.Keywords.Default = defaultKeyword;
            pso.AllowNone = false;
            pso.AppendKeywordsToMessage = true;
            Document? doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            if (doc == null)
                return string.Empty;
            Editor? ed = doc.Editor;
            if (ed == null)
                return string.Empty;
            PromptResult pr = ed.GetKeywords(pso);
            if (pr.Status != PromptStatus.OK)
                return string.Empty;
            return pr.StringResult;
        }
        internal static void WriteLineMessage(string msg)
        {
            Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage(msg+"\n" );
        }
        /// <summary>
        /// Returns false without transforming when the drawing's CGEOCS already equals targetCS;
        /// any exception from the transform is written to the command line and also gives false.
        /// </summary>
        public static bool CallCoordinateSystemTransformation(string targetCS)
        {
            try
            {
                string csCode = Autodesk.AutoCAD.ApplicationServices.Core.Application.GetSystemVariable("CGEOCS").ToString();
                if (csCode == targetCS)
                {
                    WriteLineMessage(Resources.Resource.MsgSameCSCode);
                    return false;
                }
                CoordinateTransformation ct = new CoordinateTransformation();              
                ct.TransformDrawing(TransformFlag.Projection, csCode, targetCS, null, null, 1.0, false, false);
                return true;
            }
            catch(Exception ex)
            {
                WriteLineMessage("CallCoordinateSystemTransformation Exception=" + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Returns null on malformed JSON so callers can test for failure instead of catching
        /// JsonException.
        /// </summary>
        public static Dictionary<string, AlignmentInfo> DeserializeAlignmentInfos(string jsonString)
        {
            try
            {
                return System.Text.Json.JsonSerializer.Deserialize<Dictionary<string, AlignmentInfo>>(jsonString);
            }catch(JsonException ex)
            {
                Console.WriteLine("DeserializeAlignmentInfos error: "+ex.Message);
                return null;
            }
        }
        public static CSTestDb DeserializeCSTestDb(string jsonString)
        {
            try
            {
                return System.Text.Json.JsonSerializer.Deserialize<CSTestDb>(jsonString);
            }
            catch (JsonException ex)
            {
                Console.WriteLine("DeserializeCSTestDb error: " + ex.Message);
                return null;
            }
        }
        internal static Document CurDoc
        {
            get
            {
                return Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.CurrentDocument;
            }
        }
        /// <summary>
        /// Removes a trailing GUID and any underscores before it from the file name, keeping the
        /// directory and extension: "C:\d\Site_" plus 32 hex digits plus ".dwg" gives
        /// "C:\d\Site.dwg"; names of 32 characters or fewer are returned unchanged.
        /// </summary>
        private static string DeleteGuidFromFileName(string fileFullPath)
        {
            string filenameOnly = System.IO.Path.GetFileNameWithoutExtension(fileFullPath);
            if (filenameOnly.Length > guidStringLength)
            {
                return System.IO.Path.Combine(System.IO.Path.GetDirectoryName(fileFullPath), 
                    filenameOnly.Substring(0, filenameOnly.Length- guidStringLength).TrimEnd('_') + Path.GetExtension(fileFullPath));
            }
            return fileFullPath;
        }
        /// <summary>
        /// The baseline path is the drawing path without its extension plus a suffix read from the
        /// settings class that matches the transform type.
        /// </summary>
        private static string GetResultJsonFileNameByDatabase(TransformFlag transformFlag)
        {
            // Only under accoreconsole.exe is the GUID suffix removed from the drawing name, so a
            // run there maps to the same baseline as the named drawing.
            bool isAccoreConsole = (System.Environment.ProcessPath.ToLower().EndsWith("accoreconsole.exe"));
            string fileName = CurDoc.Database.Filename;
            if(isAccoreConsole)
            {
                fileName = DeleteGuidFromFileName(fileName);
            }
            CSToolSettings ss = null;
            switch (transformFlag)
            {
                case TransformFlag.Projection:
                    ss = new CSToolSettings();
                    break;
                case TransformFlag.VerticalDatum:
                    ss = new CSToolSettingsVerticalDatum();
                    break;
                case TransformFlag.VerticalUnits:
                    ss = new CSToolSettingsVerticalUnits();
                    break;
                default:
                    break;
            }
            ss.ReadSettings();
            string suffix = ss.ToJsonFileName;
            // Example: "C:\d\Site.dwg" becomes "C:\d\Site" followed by the settings suffix.
            string toJsonFile = Path.ChangeExtension(fileName, null) + suffix;
            Utils.WriteLine("GetResultJsonFileNameByDatabase toJsonFile="+toJsonFile);
            return toJsonFile;
        }
        /// <summary>
        /// Compares a snapshot of the active drawing with the stored baseline for the given
        /// transform type; a missing or unreadable baseline or any exception gives false.
        /// </summary>
        public static bool CheckCurrentDwgResult(TransformFlag transformFlag)
        {
            using (TimeLogger t = new TimeLogger("CheckCurrentDwgResult"))
            {
                try
                {
                    string toJsonFile = GetResultJsonFileNameByDatabase(transformFlag);
                    WriteLineMessage("Baseline result Json file:" + toJsonFile);

                    if (!File.Exists(toJsonFile))
                    {
                        WriteLineMessage("Cannot find the baseline result Json file:" + toJsonFile);
                        return false;
                    }
                    // this dwg json version
                    string dwgJsonString = File.ReadAllText(toJsonFile);
                    CSTestDb db = DeserializeCSTestDb(dwgJsonString);
                    if (db == null)
                        return false;

                    CSTestDb curDb = CSTestDb.ReadCSTestDb(CurDoc.Database);
                    // The snapshot's TransformType is set to the requested flag before comparing,
                    // because the baseline was saved with its type set the same way.
                    curDb.TransformType = transformFlag;

                    return curDb.Equals(db);
                }
                catch (System.Exception ex)
                {
                    WriteLineMessage("CheckCurrentDwgResult Exception=" + ex.Message);
                    return false;
                }                
            }
        }
        public static void GenerateProjectionBaselineJson()
        {
            GenerateBaselineJsonImp(GetResultJsonFileNameByDatabase(TransformFlag.Projection), TransformFlag.Projection);
        }
        /// <summary>
        /// Writes an indented JSON snapshot of the active drawing, tagged with the transform type,
        /// to toJsonFile; exceptions are only reported.
        /// </summary>
        public static void GenerateBaselineJsonImp(string toJsonFile, TransformFlag transformFlag)
        {
            using (TimeLogger t = new TimeLogger("GenerateBaselineJsonImp"))
            {
                try
                {
                    // An older file is deleted first so the existence check after writing shows
                    // whether this write succeeded.
                    if (File.Exists(toJsonFile))
                    {
                        File.Delete(toJsonFile);
                    }
                    CSTestDb testDb = CSTestDb.ReadCSTestDb(CurDoc.Database);
                    testDb.TransformType = transformFlag;
                    var options = new JsonSerializerOptions
                    {
                        WriteIndented = true,
                    };
                    string jsonString = System.Text.Json.JsonSerializer.Serialize(testDb, options);
                    File.WriteAllText(toJsonFile, jsonString);
                    if (File.Exists(toJsonFile))
                    {
                        WriteLineMessage("Baseline json file generated: " + toJsonFile);
                    }
                    else
                    {
                        WriteLineMessage("Failed to generate baseline json file: " + toJsonFile);
                    }
                }
                catch (System.Exception ex)
                {
                    WriteLineMessage("GenerateBaselineJson cause exception = " + ex.Message);
                }
            }
        }
        public static void GenerateVerticalDatumBaselineJson()
        {
            GenerateBaselineJsonImp(GetResultJsonFileNameByDatabase(TransformFlag.VerticalDatum), TransformFlag.VerticalDatum);
        }
        public static void GenerateVerticalUnitsBaselineJson()
        {
            GenerateBaselineJsonImp(GetResultJsonFileNameByDatabase(TransformFlag.VerticalUnits), TransformFlag.VerticalUnits);
        }
    }
}
