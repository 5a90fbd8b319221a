namespace WindowsServices
{
    /// <summary>
    /// What the bootstrapper model reads of the machine it installs on.
    /// </summary>
    public interface IEnvironmentManager
    {
        bool IsBonjourInstalled { get; }
        bool Is64BitOperatingSystem { get; }
        bool Is64BitProcess { get; }
        string ProgramFilesPath { get; }
        string ProgramFilesX86Path { get; }
    }
}
