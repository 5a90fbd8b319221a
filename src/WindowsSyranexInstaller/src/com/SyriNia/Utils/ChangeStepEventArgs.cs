/*
 * Carries the name of the step to change to, exactly as passed to the constructor.
 */
using System;

namespace WindowsSyranexInstaller.src.com.SyriNia.Utils
{
    public class ChangeStepEventArgs : EventArgs
    {
        public string NextStep { get; } = String.Empty;

        public ChangeStepEventArgs(string nextStep)
        {
            NextStep = nextStep;
        }
    }
}
