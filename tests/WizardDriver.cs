using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using WindowsSyranexInstaller.src;
using WindowsSyranexInstaller.src.com.SyriNia.PanelTypes;
using WindowsSyranexInstaller.src.com.SyriNia.StepLogic;
using Xunit;

namespace WindowsSyranexInstaller.Tests
{
    /// <summary>
    /// Starts the installer as a user does, through the Burn stand-in, in a process of its own with
    /// a fresh temp folder, and plays a user's part in the application's AppDomain:
    ///   key:PATH[|NAME=VALUE...]  creates HKLM\PATH (as plugging in a printer or an older install
    ///                             would), NAME[]=VALUE a multi-string; before "--" it is done
    ///                             before the installer starts
    ///   step:ID      waits until step ID is shown     click:NAV  clicks the step's button NAV
    ///   set:VALUE    fills the panel's check box, list (once VALUE is listed), combo box or text box
    ///   goto:ID      changes step as the dispatcher redirects would (they cannot run under Mono)
    ///   culture      prints the culture of Resources and of the UI thread
    ///   enabled:NAV  prints whether the step's button NAV is enabled
    ///   text:NAV     prints the text of the step's button NAV
    ///   context:KEY  prints the step context's value for KEY
    ///   haskey:PATH  prints whether HKLM\PATH exists
    ///   variable:NAME  prints the engine variable NAME
    ///   exit         ends the run with exit code 3
    /// </summary>
    public static class WizardDriver
    {
        public class Run
        {
            public int ExitCode;
            public string Output;
            public string TempFolder;
            public string BurnLog => File.ReadAllText(Path.Combine(TempFolder, "Burn.log"));
        }

        static readonly string outFolder = Path.GetDirectoryName(typeof(WizardDriver).Assembly.Location);

        /// <summary>Runs the installer with the given arguments and returns what came out.</summary>
        public static Run Start(string arguments, string folder = null, string registry = null)
        {
            var run = new Run { TempFolder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName };
            // Mono splits the command line as a shell does, so backslashes are doubled.
            var start = new ProcessStartInfo("mono", $"\"{Path.Combine(folder ?? outFolder, Path.GetFileName(typeof(WizardDriver).Assembly.Location))}\" {arguments.Replace(@"\", @"\\")}")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardInput = true
            };
            start.EnvironmentVariables["TMPDIR"] = run.TempFolder;
            start.EnvironmentVariables["MONO_REGISTRY_PATH"] = Directory.CreateDirectory(registry ?? Path.Combine(run.TempFolder, "registry")).FullName;
            using (Process process = Process.Start(start))
            {
                process.StandardInput.Close();
                run.Output = process.StandardOutput.ReadToEnd();
                Assert.True(process.WaitForExit(180000), "the installer did not end");
                run.ExitCode = process.ExitCode;
            }
            return run;
        }

        static void Main(string[] args)
        {
            int split = Array.IndexOf(args, "--");
            string[] actions = split < 0 ? new string[0] : args.Skip(split + 1).ToArray();
            var burnArgs = new List<string>();
            foreach (string arg in split < 0 ? args : args.Take(split))
            {
                if (arg.StartsWith("key:"))
                    CreateKey(arg.Substring(4));
                else
                    burnArgs.Add(arg);
            }
            global::Program.DomainCreated += domain => new Thread(() =>
            {
                domain.SetData("actions", actions);
                domain.DoCallBack(Drive);
            }) { IsBackground = true }.Start();
            global::Program.Main(burnArgs.ToArray());
        }

        static void CreateKey(string spec)
        {
            string[] parts = spec.Split('|');
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(parts[0]))
            {
                foreach (string[] value in parts.Skip(1).Select(part => part.Split('=')))
                {
                    if (value[0].EndsWith("[]"))
                        key.SetValue(value[0].TrimEnd('[', ']'), new[] { value[1] });
                    else
                        key.SetValue(value[0], value[1]);
                }
            }
        }

        // Runs in the application's AppDomain.
        static void Drive()
        {
            foreach (string action in (string[])AppDomain.CurrentDomain.GetData("actions"))
            {
                string name = action.Split(':')[0];
                string value = action.Substring(name.Length).TrimStart(':');
                switch (name)
                {
                    case "key": CreateKey(value); break;
                    case "step":
                        WaitFor("step " + value, () => StepManager.StepStack.Count > 0 && StepManager.StepStack.Peek().Id == value);
                        Console.WriteLine("step " + value);
                        break;
                    case "click":
                        Button button = null;
                        WaitFor("button " + value, () => (button = Panel()?.NavigationButtons.Where(b => b.Key == value).Select(b => b.Value).FirstOrDefault()) != null
                            && OnUiThread(() => button.Visible && button.Enabled));
                        OnUiThread(() => CustomBootstrapperApplication.Installer.BeginInvoke(new Action(button.PerformClick)));
                        Thread.Sleep(300);
                        break;
                    case "set":
                        // A list may fill later, as the printers found on the network do.
                        WaitFor("value " + value, () => OnUiThread(() => Fill(Panel(), value)));
                        break;
                    case "goto": OnUiThread(() => CustomBootstrapperApplication.Installer.BeginInvoke(new Action(() => CustomBootstrapperApplication.Manager.ChangeStep(value)))); break;
                    case "culture":
                        Console.WriteLine("culture " + Properties.Resources.Culture + " " + OnUiThread(() => Thread.CurrentThread.CurrentUICulture.Name));
                        break;
                    case "enabled":
                        Console.WriteLine(value + " enabled " + OnUiThread(() => Panel().NavigationButtons[value].Enabled));
                        break;
                    case "text":
                        Console.WriteLine(value + " text " + OnUiThread(() => Panel().NavigationButtons[value].Text));
                        break;
                    case "context": Console.WriteLine("context " + value + "=" + StepManager.SearchContext(value)); break;
                    case "haskey":
                        using (RegistryKey key = Registry.LocalMachine.OpenSubKey(value))
                            Console.WriteLine("haskey " + value + " " + (key != null));
                        break;
                    case "variable":
                        Console.WriteLine("variable " + value + "=" + CustomBootstrapperApplication.BootstrapperApplicationModel.BootstrapperApplication[value]);
                        break;
                    case "exit": Environment.Exit(3); break;
                }
            }
        }

        static void WaitFor(string what, Func<bool> condition)
        {
            for (var watch = Stopwatch.StartNew(); watch.Elapsed.TotalSeconds < 60; Thread.Sleep(50))
            {
                if (Application.OpenForms.Count > 0 && condition())
                    return;
            }
            Console.WriteLine("timeout waiting for " + what);
            Environment.Exit(2);
        }

        static SyranexPanel Panel()
        {
            return OnUiThread(() => CustomBootstrapperApplication.Installer.Controls.OfType<SyranexPanel>().LastOrDefault());
        }

        // Runs on the UI thread in the UI thread's own context, as a user's input does: a flowing
        // context would carry this thread's culture in and take the UI thread's changes back out.
        static T OnUiThread<T>(Func<T> function)
        {
            using (ExecutionContext.SuppressFlow())
                return (T)CustomBootstrapperApplication.Installer.Invoke(function);
        }

        static bool Fill(Control parent, string value)
        {
            foreach (Control control in parent.Controls)
            {
                switch (control)
                {
                    case CheckBox checkBox: checkBox.Checked = bool.Parse(value); return true;
                    case ListBox list: list.SelectedItem = list.Items.Cast<object>().FirstOrDefault(item => item.ToString() == value); return list.SelectedItem != null;
                    case ComboBox combo: combo.SelectedItem = combo.Items.Cast<object>().First(item => item.ToString() == value); return true;
                    case TextBox text: text.Text = value; return true;
                }
                if (Fill(control, value))
                    return true;
            }
            return false;
        }
    }
}
