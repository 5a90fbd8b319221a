using System.Runtime.CompilerServices;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

[assembly: BootstrapperApplication(typeof(WindowsSyranexInstaller.src.CustomBootstrapperApplication))]
[assembly: InternalsVisibleTo("WindowsSyranexInstaller.Tests")]
