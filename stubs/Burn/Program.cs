// Stand-in for the WiX v3 Burn engine: the bundle program that hosts the installer, a managed
// bootstrapper application. It does the host's part and no more: it reads Burn's own switches,
// loads the application as Burn's mbahost does (an AppDomain configured by BootstrapperCore.config,
// BootstrapperCore's BootstrapperApplicationFactory) and calls its startup. It then answers the
// application's engine calls on its own thread: Detect, Plan and Apply raise the callbacks Burn
// raises for the bundle's two packages without installing anything, the variables start from
// BundleVariables.txt, Log appends to Burn.log in the temp folder, and Quit ends the process with
// the exit code.
//   switches: /quiet /q /silent (display None), /passive, /embedded (display Embedded, as when
//   Windows Settings runs it), /uninstall /x, /repair; every other argument goes to the
//   application's command line (Command.GetCommandLineArgs).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

public class Program
{
    // Raised with the application's AppDomain before the application is created; the tests'
    // wizard driver runs in it.
    public static event Action<AppDomain> DomainCreated;

    public static void Main(string[] args)
    {
        var action = LaunchAction.Install;
        var display = Display.Full;
        var commandLine = new List<string>();
        foreach (string arg in args)
        {
            switch (arg.ToLowerInvariant())
            {
                case "/quiet": case "/q": case "/silent": display = Display.None; break;
                case "/passive": display = Display.Passive; break;
                case "/embedded": display = Display.Embedded; break;
                case "/uninstall": case "/x": action = LaunchAction.Uninstall; break;
                case "/repair": action = LaunchAction.Repair; break;
                default: commandLine.Add(QuoteArgument(arg)); break;
            }
        }
        // Command's fields are private: Burn fills them natively, here reflection does.
        object command = new Command();
        SetField(command, "action", action);
        SetField(command, "display", display);
        SetField(command, "wzCommandLine", string.Join(" ", commandLine));

        string folder = AppDomain.CurrentDomain.BaseDirectory;
        var engine = new Engine(Path.Combine(folder, "BundleVariables.txt"));
        engine.StringVariables["WixBundleOriginalSource"] = Assembly.GetEntryAssembly().Location;
        engine.StringVariables["WixBundleOriginalSourceFolder"] = folder;

        var setup = new AppDomainSetup { ApplicationBase = folder, ConfigurationFile = Path.Combine(folder, "BootstrapperCore.config") };
        AppDomain domain = AppDomain.CreateDomain("BootstrapperCore.config", null, setup);
        DomainCreated?.Invoke(domain);
        var factory = (IBootstrapperApplicationFactory)domain.CreateInstanceAndUnwrap(typeof(IBootstrapperApplicationFactory).Assembly.FullName, typeof(BootstrapperApplicationFactory).FullName);
        var commandValue = (Command)command;
        engine.Run(factory.Create(engine, ref commandValue));
    }

    static void SetField(object command, string name, object value)
    {
        typeof(Command).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(command, value);
    }

    // Writes an argument back into a Windows command line, which CommandLineToArgvW splits again.
    static string QuoteArgument(string arg)
    {
        if (arg.Length > 0 && arg.IndexOfAny(new[] { ' ', '\t', '"' }) < 0)
            return arg;
        var quoted = new StringBuilder("\"");
        int backslashes = 0;
        foreach (char c in arg)
        {
            if (c == '\\')
            {
                backslashes++;
                continue;
            }
            quoted.Append('\\', c == '"' ? backslashes * 2 + 1 : backslashes).Append(c);
            backslashes = 0;
        }
        return quoted.Append('\\', backslashes * 2).Append('"').ToString();
    }
}

class Engine : MarshalByRefObject, IBootstrapperEngine
{
    const int E_NOTFOUND = unchecked((int)0x80070490);
    const int E_MOREDATA = unchecked((int)0x800700EA);
    static readonly string[] packages = { "SyranexPrintUtility", "SyranexCommunicationService" };

    public readonly Dictionary<string, string> StringVariables = new Dictionary<string, string>();
    readonly BlockingCollection<Action> messages = new BlockingCollection<Action>();
    readonly string logFile = Path.Combine(Path.GetTempPath(), "Burn.log");
    IBootstrapperApplication application;
    LaunchAction plannedAction;

    public Engine(string variablesFile)
    {
        foreach (string line in File.ReadAllLines(variablesFile).Where(l => l.Contains('=') && !l.StartsWith("#")))
        {
            int equals = line.IndexOf('=');
            StringVariables[line.Substring(0, equals)] = line.Substring(equals + 1);
        }
    }

    // Burn's engine thread: starts the application, then carries out its requests in order.
    public void Run(IBootstrapperApplication application)
    {
        this.application = application;
        application.OnStartup();
        foreach (Action message in messages.GetConsumingEnumerable())
            message();
    }

    public void Detect(IntPtr hwndParent)
    {
        messages.Add(() =>
        {
            Log(LogLevel.Standard, "Detect begin, " + packages.Length + " packages");
            application.OnDetectBegin(false, packages.Length);
            foreach (string package in packages)
            {
                application.OnDetectPackageBegin(package);
                application.OnDetectPackageComplete(package, 0, PackageState.Absent);
            }
            application.OnDetectComplete(0);
            Log(LogLevel.Standard, "Detect complete, result: 0x0");
        });
    }

    public void Plan(LaunchAction action)
    {
        messages.Add(() =>
        {
            Log(LogLevel.Standard, "Plan begin, " + packages.Length + " packages, action: " + action);
            plannedAction = action;
            application.OnPlanBegin(packages.Length);
            foreach (string package in packages)
            {
                RequestState requested = action == LaunchAction.Uninstall ? RequestState.Absent : RequestState.Present;
                application.OnPlanPackageBegin(package, ref requested);
                ActionState execute = requested == RequestState.Absent ? ActionState.Uninstall : ActionState.Install;
                application.OnPlanPackageComplete(package, 0, PackageState.Absent, requested, execute, ActionState.None);
            }
            application.OnPlanComplete(0);
            Log(LogLevel.Standard, "Plan complete, result: 0x0");
        });
    }

    public void Apply(IntPtr hwndParent)
    {
        messages.Add(() =>
        {
            Log(LogLevel.Standard, "Apply begin, action: " + plannedAction);
            application.OnApplyBegin();
            application.OnExecuteBegin(packages.Length);
            for (int i = 0; i < packages.Length; i++)
            {
                int overall = (i + 1) * 100 / packages.Length;
                application.OnExecutePackageBegin(packages[i], true);
                application.OnExecuteProgress(packages[i], 100, overall);
                application.OnProgress(100, overall);
                application.OnExecutePackageComplete(packages[i], 0, ApplyRestart.None, 0);
                Log(LogLevel.Standard, "Applied execute package: " + packages[i] + ", result: 0x0");
            }
            application.OnExecuteComplete(0);
            application.OnApplyComplete(0, ApplyRestart.None);
            Log(LogLevel.Standard, "Apply complete, result: 0x0");
        });
    }

    public void Quit(int exitCode)
    {
        messages.Add(() =>
        {
            application.OnShutdown();
            Log(LogLevel.Standard, "Exit code: 0x" + exitCode.ToString("X"));
            Environment.Exit(exitCode);
        });
    }

    public void Log(LogLevel level, string message)
    {
        lock (logFile)
            File.AppendAllText(logFile, string.Format("[{0:s}] {1}: {2}{3}", DateTime.Now, level, message, Environment.NewLine));
    }

    // As Burn: the value and its terminator go into the caller's UTF-16 buffer of pcchValue
    // characters; too small a buffer (or none) gives E_MOREDATA and the size needed.
    public int GetVariableString(string wzVariable, IntPtr wzValue, ref int pcchValue)
    {
        string value;
        lock (StringVariables)
        {
            if (!StringVariables.TryGetValue(wzVariable, out value))
                return E_NOTFOUND;
        }
        if (wzValue == IntPtr.Zero || pcchValue <= value.Length)
        {
            pcchValue = value.Length + 1;
            return E_MOREDATA;
        }
        Marshal.Copy((value + "\0").ToCharArray(), 0, wzValue, value.Length + 1);
        pcchValue = value.Length;
        return 0;
    }

    public void SetVariableString(string wzVariable, IntPtr wzValue)
    {
        lock (StringVariables)
            StringVariables[wzVariable] = Marshal.PtrToStringUni(wzValue);
    }

    public void GetPackageCount(out int pcPackages) { pcPackages = packages.Length; }
    public int GetVariableNumeric(string wzVariable, out long pllValue) { throw new NotImplementedException(); }
    public int GetVariableVersion(string wzVariable, out long pqwValue) { throw new NotImplementedException(); }
    public int FormatString(string wzIn, StringBuilder wzOut, ref int pcchOut) { throw new NotImplementedException(); }
    public int EscapeString(string wzIn, StringBuilder wzOut, ref int pcchOut) { throw new NotImplementedException(); }
    public void EvaluateCondition(string wzCondition, out bool pf) { throw new NotImplementedException(); }
    public void SendEmbeddedError(int dwErrorCode, string wzMessage, int dwUIHint, out int pnResult) { throw new NotImplementedException(); }
    public void SendEmbeddedProgress(int dwProgressPercentage, int dwOverallProgressPercentage, out int pnResult) { throw new NotImplementedException(); }
    public void CloseSplashScreen() { throw new NotImplementedException(); }
    public int Elevate(IntPtr hwndParent) { throw new NotImplementedException(); }
    public void SetVariableNumeric(string wzVariable, long llValue) { throw new NotImplementedException(); }
    public void SetVariableVersion(string wzVariable, long qwValue) { throw new NotImplementedException(); }
    public void SetLocalSource(string wzPackageOrContainerId, string wzPayloadId, string wzPath) { throw new NotImplementedException(); }
    public void SetDownloadSource(string wzPackageOrContainerId, string wzPayloadId, string wzUrl, string wzUser, string wzPassword) { throw new NotImplementedException(); }
    public void SetUpdate(string wzLocalSource, string wzDownloadSource, long qwValue, UpdateHashType hashType, byte[] rgbHash, int cbHash) { throw new NotImplementedException(); }
    public void LaunchApprovedExe(IntPtr hwndParent, string wzApprovedExeForElevationId, string wzArguments, int dwWaitForInputIdleTimeout) { throw new NotImplementedException(); }
}
