// Stand-in for Excel-DNA (ExcelDna.Integration, its CustomUI namespace, and ExcelDna.IntelliSense),
// which no package registry here serves. It holds only the members that the add-in uses; where
// Excel would act, it hands over to the Excel stand-in in stubs/ExcelHost through the Host class.
using System.Collections.Concurrent;
using System.Drawing;

namespace ExcelDna.Integration
{
    /// <summary>Implemented by an add-in: Excel calls AutoOpen when it loads it and AutoClose when it closes.</summary>
    public interface IExcelAddIn
    {
        void AutoOpen();

        void AutoClose();
    }

    /// <summary>Marks a public static method as a worksheet function, registered under Name.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ExcelFunctionAttribute : Attribute
    {
        public string? Category { get; set; }
        public string? Name { get; set; }
        public string? Description { get; set; }
    }

    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class ExcelArgumentAttribute : Attribute
    {
        public string? Description { get; set; }
    }

    /// <summary>The value that an omitted argument of type object receives.</summary>
    public sealed class ExcelMissing
    {
        internal static readonly ExcelMissing Value = new();

        private ExcelMissing()
        {
        }
    }

    /// <summary>Excel's error values, with their numbers in the C API.</summary>
    public enum ExcelError
    {
        ExcelErrorNA = 2042,
    }

    public delegate void ExcelAction();

    public static class ExcelDnaUtil
    {
        /// <summary>The stand-in has no main window.</summary>
        public static int WindowHandle => 0;

        public static double ExcelVersion => 16.0;

        public static string XllPath { get; internal set; } = string.Empty;
    }

    public static class XlCall
    {
        /// <summary>The MESSAGE command: its first argument shows or clears the status bar text that follows.</summary>
        public const int xlcMessage = 0x8000 | 122;

        public static object Excel(int xlFunction, params object[] parameters)
        {
            if (xlFunction != xlcMessage)
            {
                throw new NotSupportedException($"The Excel stand-in does not run the command {xlFunction}.");
            }

            Host.StatusBar(parameters[0] is true ? (string)parameters[1] : string.Empty);
            return true;
        }
    }

    public static class ExcelAsyncUtil
    {
        /// <summary>Queues a macro, which Excel runs later on its main thread, in order.</summary>
        public static void QueueAsMacro(ExcelAction action) => Host.Macros.Enqueue(action);
    }

    /// <summary>The hand-over to the Excel stand-in, which sets these before it loads an add-in.</summary>
    internal static class Host
    {
        public static readonly ConcurrentQueue<ExcelAction> Macros = new();

        /// <summary>The images named in the add-in's .dna file, by name, with their full paths.</summary>
        public static readonly Dictionary<string, string> Images = new();

        public static Action<string> StatusBar = _ => { };
    }
}

namespace ExcelDna.Integration.CustomUI
{
    public interface IRibbonUI
    {
        void Invalidate();
    }

    public interface IRibbonControl
    {
        string Id { get; }
    }

    /// <summary>Base of a ribbon: Excel asks it for its XML and calls back the methods that the XML names.</summary>
    public abstract class ExcelRibbon
    {
        public virtual string GetCustomUI(string RibbonID) => string.Empty;

        /// <summary>The loadImage callback: an image of the .dna file, or null when it has none of that name.</summary>
        public virtual object? LoadImage(string imageId) =>
            Host.Images.TryGetValue(imageId, out var path) && File.Exists(path) ? new Bitmap(path) : null;
    }
}

namespace ExcelDna.IntelliSense
{
    /// <summary>Shows function descriptions while a formula is typed; the stand-in has no formula bar, so there is nothing to install.</summary>
    public static class IntelliSenseServer
    {
        public static void Install()
        {
        }

        public static void Uninstall()
        {
        }
    }
}
