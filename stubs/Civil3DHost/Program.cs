// Stands in for Civil 3D's command line: it loads the plug-in, calls Initialize, opens a drawing in the coordinate
// system given as the first argument (none: a drawing without one), then runs the commands typed on standard input,
// one a line. Prompt answers are the lines that follow; what the plug-in writes to the editor goes to standard output.
using System.Reflection;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Autodesk.Civil.ApplicationServices;

var plugin = Assembly.Load("Civil3DCoordinateTransformation");
Type[] types;
try { types = plugin.GetTypes(); }
catch (ReflectionTypeLoadException ex) { types = ex.Types.Where(t => t != null).ToArray(); } // on Linux the WPF windows cannot load
var extensionApplication = (IExtensionApplication)Activator.CreateInstance(types.First(t => typeof(IExtensionApplication).IsAssignableFrom(t)));
extensionApplication.Initialize();

var db = new Database();
var doc = Application.DocumentManager.Open(db);
doc.Editor.Input = Console.In;
doc.Editor.Output = Console.Out;
if (args.Length > 0)
    Application.SetSystemVariable("CGEOCS", args[0]);

using (var tr = db.TransactionManager.StartTransaction())
{
    var layers = (LayerTable)tr.GetObject(db.LayerTableId, OpenMode.ForWrite);
    layers.Add(new LayerTableRecord { Name = "Survey" });
    var modelSpace = (BlockTableRecord)tr.GetObject(((BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForRead))[BlockTableRecord.ModelSpace], OpenMode.ForWrite);
    modelSpace.AppendEntity(new Line { StartPoint = new Point3d(1000, 2000, 10), EndPoint = new Point3d(1100, 2050, 12) });
    modelSpace.AppendEntity(new Circle { Center = new Point3d(1050, 2100, 11), Layer = "Survey" });
    tr.Commit();
}
CivilApplication.ActiveDocument.CogoPoints.Add(new Point3d(1010, 2010, 10.5), false);
CivilApplication.ActiveDocument.CogoPoints.Add(new Point3d(1090, 2040, 11.5), false);

var commands = types.SelectMany(t => t.GetMethods())
    .Select(m => (Method: m, Attribute: m.GetCustomAttribute<CommandMethodAttribute>()))
    .Where(c => c.Attribute != null)
    .ToDictionary(c => c.Attribute.GlobalName, c => c.Method, StringComparer.OrdinalIgnoreCase);

string line;
while ((line = Console.ReadLine()) != null)
{
    if (line.Trim() == "")
        continue;
    Console.WriteLine($"Command: {line.Trim()}");
    if (!commands.TryGetValue(line.Trim(), out var method))
    {
        Console.WriteLine($"Unknown command: \"{line.Trim()}\".");
        continue;
    }
    try
    {
        method.Invoke(Activator.CreateInstance(method.DeclaringType), null);
    }
    catch (TargetInvocationException ex)
    {
        Console.WriteLine($"{line.Trim()} stopped: {ex.InnerException.GetType().Name}: {ex.InnerException.Message}");
    }
}
extensionApplication.Terminate();
