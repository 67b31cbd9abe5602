// A plain stand-in for Excel, which these machines lack. It does Excel's part for an Excel-DNA
// add-in and no more: it reads the add-in's .dna file, loads its library, calls AutoOpen, registers
// the [ExcelFunction] methods, builds the ribbon and calls its onLoad, then answers lines from
// standard input:
//   =NAME(arg; arg…)  calls a function: yyyy-MM-dd for a date, "text" for text, an empty argument
//                     as omitted; prints the value as Excel shows it (#N/A, #VALUE!, TRUE, FALSE…)
//   ruban             lists each ribbon button: label, enabled or not, supertip and image
//   clic <id>         calls that button's onAction
// End of input calls AutoClose. Status bar text is printed; queued macros run in order on the
// main thread, between lines. There is no Excel window (handle 0).
using System.Globalization;
using System.Reflection;
using System.Text;
using System.Xml.Linq;
using ExcelDna.Integration;
using ExcelDna.Integration.CustomUI;

namespace ExcelHost;

internal static class Program
{
    [STAThread]
    private static int Main(string[] args)
    {
        if (args.Length != 1 || !File.Exists(args[0]))
        {
            Console.Error.WriteLine("Usage: ExcelHost <fichier .dna de l'add-in>");
            return 1;
        }

        Console.OutputEncoding = new UTF8Encoding(false);
        var dnaPath = Path.GetFullPath(args[0]);
        var folder = Path.GetDirectoryName(dnaPath)!;
        var dna = XDocument.Load(dnaPath).Root!.Elements().ToList();
        foreach (var image in dna.Where(e => e.Name.LocalName == "Image"))
        {
            Host.Images[(string)image.Attribute("Name")!] = Path.Combine(folder, (string)image.Attribute("Path")!);
        }

        ExcelDnaUtil.XllPath = Path.ChangeExtension(dnaPath, ".xll");
        Host.StatusBar = text => Console.WriteLine("[barre d'état] " + text);
        var types = dna.Where(e => e.Name.LocalName == "ExternalLibrary")
            .SelectMany(e => Assembly.LoadFrom(Path.Combine(folder, (string)e.Attribute("Path")!)).GetTypes())
            .ToList();

        var addIns = types.Where(t => typeof(IExcelAddIn).IsAssignableFrom(t) && !t.IsAbstract)
            .Select(t => (IExcelAddIn)Activator.CreateInstance(t))
            .ToList();
        addIns.ForEach(a => a.AutoOpen());

        var functions = types.SelectMany(t => t.GetMethods(BindingFlags.Public | BindingFlags.Static))
            .Select(m => (Method: m, Attribute: m.GetCustomAttribute<ExcelFunctionAttribute>()))
            .Where(f => f.Attribute is not null)
            .ToDictionary(f => f.Attribute!.Name ?? f.Method.Name, f => f.Method, StringComparer.OrdinalIgnoreCase);

        var ribbons = types.Where(t => typeof(ExcelRibbon).IsAssignableFrom(t) && !t.IsAbstract)
            .Select(t => new Ruban((ExcelRibbon)Activator.CreateInstance(t)))
            .ToList();
        RunMacros();

        string? line;
        while ((line = Console.ReadLine()) is not null)
        {
            line = line.Trim();
            if (line.StartsWith("="))
            {
                Console.WriteLine(Calculate(functions, line.Substring(1)));
            }
            else if (line == "ruban")
            {
                ribbons.ForEach(r => r.Print());
            }
            else if (line.StartsWith("clic "))
            {
                ribbons.ForEach(r => r.Click(line.Substring(5).Trim()));
            }
            else if (line.Length > 0)
            {
                Console.WriteLine("Commande inconnue : " + line + " (=FONCTION(…), ruban, clic <id>)");
            }

            RunMacros();
        }

        addIns.ForEach(a => a.AutoClose());
        // Exits without aborting the threads that the add-in left running: Mono can fail while it
        // aborts its timer thread at the end of Main.
        Environment.Exit(0);
        return 0;
    }

    private static void RunMacros()
    {
        while (Host.Macros.TryDequeue(out var macro))
        {
            macro();
        }
    }

    private static string Calculate(Dictionary<string, MethodInfo> functions, string formula)
    {
        var open = formula.IndexOf('(');
        if (open < 0 || !formula.EndsWith(")") || !functions.TryGetValue(formula.Substring(0, open).Trim(), out var method))
        {
            return "#NAME?";
        }

        var arguments = SplitArguments(formula.Substring(open + 1, formula.Length - open - 2));
        var parameters = method.GetParameters();
        object?[] values;
        try
        {
            values = parameters.Select((p, i) => Convert(i < arguments.Count ? arguments[i] : string.Empty, p.ParameterType)).ToArray();
        }
        catch (FormatException)
        {
            return "#VALUE!";
        }

        try
        {
            return Display(method.Invoke(null, values));
        }
        catch (TargetInvocationException)
        {
            return "#VALUE!";
        }
    }

    /// <summary>Splits on the semicolons that are outside double quotes.</summary>
    private static List<string> SplitArguments(string text)
    {
        var arguments = new List<string>();
        var current = new StringBuilder();
        var quoted = false;
        foreach (var c in text)
        {
            if (c == ';' && !quoted)
            {
                arguments.Add(current.ToString().Trim());
                current.Clear();
                continue;
            }

            quoted ^= c == '"';
            current.Append(c);
        }

        arguments.Add(current.ToString().Trim());
        return arguments;
    }

    private static object? Convert(string argument, Type type)
    {
        var text = argument.Length >= 2 && argument.StartsWith("\"") && argument.EndsWith("\"")
            ? argument.Substring(1, argument.Length - 2).Replace("\"\"", "\"")
            : null;
        if (type == typeof(DateTime))
        {
            return DateTime.ParseExact(text ?? argument, "yyyy-MM-dd", CultureInfo.InvariantCulture);
        }

        if (type == typeof(string))
        {
            return text ?? argument;
        }

        if (argument.Length == 0)
        {
            return ExcelMissing.Value;
        }

        if (text is not null)
        {
            return text;
        }

        if (bool.TryParse(argument, out var flag))
        {
            return flag;
        }

        return double.Parse(argument, CultureInfo.InvariantCulture);
    }

    private static string Display(object? value) => value switch
    {
        ExcelError.ExcelErrorNA => "#N/A",
        bool flag => flag ? "TRUE" : "FALSE",
        double number => number.ToString(CultureInfo.InvariantCulture),
        _ => value?.ToString() ?? string.Empty,
    };

    /// <summary>
    /// A ribbon as Excel holds it: the buttons of its XML, whose get… callbacks are read when the
    /// ribbon is built and again after each Invalidate.
    /// </summary>
    private sealed class Ruban : IRibbonUI
    {
        private readonly ExcelRibbon _ribbon;
        private readonly List<XElement> _buttons;
        private readonly string? _loadImage;
        private List<string>? _shown;

        public Ruban(ExcelRibbon ribbon)
        {
            _ribbon = ribbon;
            var customUi = XDocument.Parse(ribbon.GetCustomUI("Microsoft.Excel.Workbook")).Root!;
            _buttons = customUi.Descendants().Where(e => e.Name.LocalName == "button").ToList();
            _loadImage = (string?)customUi.Attribute("loadImage");
            if ((string?)customUi.Attribute("onLoad") is { } onLoad)
            {
                Call(onLoad, this);
            }
        }

        public void Invalidate() => _shown = null;

        public void Print()
        {
            _shown ??= _buttons.Select(Describe).ToList();
            _shown.ForEach(Console.WriteLine);
        }

        public void Click(string id)
        {
            var button = _buttons.FirstOrDefault(b => (string?)b.Attribute("id") == id);
            if (button is null || (string?)button.Attribute("onAction") is not { } onAction)
            {
                Console.WriteLine("Bouton inconnu : " + id);
                return;
            }

            if ((string?)button.Attribute("getEnabled") is { } getEnabled && !(bool)Call(getEnabled, new Control(id))!)
            {
                Console.WriteLine(id + " : bouton désactivé");
                return;
            }

            try
            {
                Call(onAction, new Control(id));
            }
            catch (TargetInvocationException ex)
            {
                Console.WriteLine($"{id} : {ex.InnerException!.GetType().Name} : {ex.InnerException.Message}");
            }
        }

        private string Describe(XElement button)
        {
            var control = new Control((string)button.Attribute("id")!);
            var label = Read(button, "label", control);
            var enabled = (string?)button.Attribute("getEnabled") is { } getEnabled ? (bool)Call(getEnabled, control)! : true;
            var image = (string?)button.Attribute("image") is { } name
                ? $"image {name} {(_loadImage is not null && Call(_loadImage, name) is not null ? "chargée" : "absente")}"
                : $"image Office {(string?)button.Attribute("imageMso")}";
            var supertip = Read(button, "supertip", control);
            return $"{control.Id} : « {label} », {(enabled ? "activé" : "désactivé")}, {image}"
                   + (supertip is null ? string.Empty : Environment.NewLine + "    " + supertip.Replace("\n", Environment.NewLine + "    "));
        }

        /// <summary>An attribute's text, or the result of its get… callback.</summary>
        private string? Read(XElement button, string attribute, Control control)
        {
            var getter = "get" + char.ToUpperInvariant(attribute[0]) + attribute.Substring(1);
            return (string?)button.Attribute(getter) is { } callback ? (string?)Call(callback, control) : (string?)button.Attribute(attribute);
        }

        private object? Call(string method, object argument) =>
            _ribbon.GetType().GetMethod(method)!.Invoke(_ribbon, [argument]);
    }

    private sealed class Control(string id) : IRibbonControl
    {
        public string Id { get; } = id;
    }
}
