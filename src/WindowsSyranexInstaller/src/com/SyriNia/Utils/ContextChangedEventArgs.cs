/*
 * Event data naming the context key that changed and its new value. Both are fixed at construction
 * and cannot change afterwards.
 */
using System;

namespace WindowsSyranexInstaller.src.com.SyriNia.Utils
{
    public class ContextChangedEventArgs : EventArgs
    {
        public string KeyChanged { get; } = String.Empty;
        public string NewValue { get; } = String.Empty;

        public ContextChangedEventArgs(string keyChanged, string newValue)
        {
            KeyChanged = keyChanged;
            NewValue = newValue;
        }
    }
}
