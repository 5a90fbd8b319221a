/*
 * Panel that doubles as an ILogger by appending each message, tagged with its level, as one line
 * to a multiline text box that fills the panel.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using WindowsSyranexInstaller.src.com.SyriNia.Logging;

namespace com.SyriNia.UI
{
    public class DebugConsole : Panel, ILogger
    {
        TextBox mTextBox;

        public DebugConsole()
        {
            mTextBox = new TextBox();
            mTextBox.Multiline = true;
            mTextBox.ScrollBars = ScrollBars.Vertical;
            mTextBox.WordWrap = false;
            this.Controls.Add(mTextBox);
        }
        
        public void Log(LogLevel level, string message)
        {
            // A level outside the three handled ones keeps the empty label, giving a line like "[]
            // message".
            var strLevel = "";
            switch (level)
            {
                case LogLevel.PRODUCTION:
                    strLevel = "Production";
                    break;
                case LogLevel.DEBUG:
                    strLevel = "Debug1";
                    break;
                case LogLevel.DEBUG2:
                    strLevel = "Debug2";
                    break;
            }

            mTextBox.Text += $"[{strLevel}] {message}{Environment.NewLine}";
        }

        protected override void OnResize(EventArgs e)
        {
            // Keeps the text box covering the whole client area whenever the panel resizes.
            mTextBox.Size = this.ClientSize;
            base.OnResize(e);
        }
    }
}
