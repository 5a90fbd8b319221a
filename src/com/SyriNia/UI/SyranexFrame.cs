/*
 * Base installer window that shows one SyranexPanel at a time. InitGUI sets fixed-size styling and
 * theme colors, adds the current panel and darkens the title bar in dark mode. NavigateToPanel and
 * DisplayPanel replace mBasePanel, disposing the previous panel, and OnResize keeps the current
 * panel sized to the client area.
 */
using WindowsSyranexInstaller.src.com.SyriNia.Assets;
using WindowsSyranexInstaller.src.com.SyriNia.PanelTypes;
using WindowsSyranexInstaller.src.com.SyriNia.StepLogic;
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace com.SyriNia.UI
{
    /// <summary>
    /// A main installer "form" responsible to control what it displays via "panels".
    /// </summary>
    public class SyranexFrame : Form
    {
        /// <summary>
        /// Serves as both starting and minimum size; with FixedSingle borders and no maximize box
        /// the user cannot resize the window.
        /// </summary>
        public static Size SyranexDefaultSize = new Size(640, 480);

        /// <summary>
        /// Current panel; NavigateToPanel disposes it without a null check, so it must be assigned
        /// before that call, while DisplayPanel accepts null.
        /// </summary>
        protected SyranexPanel mBasePanel;

        // PInvoke: enable dark title bar on Windows 10 20H1+ / Windows 11
        private const int DWMWA_USE_IMMERSIVE_DARK_MODE = 20;
        private const int DWMWA_USE_IMMERSIVE_DARK_MODE_LEGACY = 19; // pre-20H1

        [DllImport("dwmapi.dll", EntryPoint = "DwmSetWindowAttribute")]
        private static extern int DwmSetWindowAttribute(
            IntPtr hwnd, int attr, ref int attrValue, int attrSize);

        public virtual bool InitGUI()
        {
            Name = "InstallerMain";
            Text = "Syranex Installer";
            Size = SyranexDefaultSize;
            MinimumSize = SyranexDefaultSize;
            FormBorderStyle = FormBorderStyle.FixedSingle;
            MaximizeBox = false;

            BackColor = Theme.WindowBackground;
            ForeColor = Theme.Foreground;

            Controls.Add(mBasePanel);
            ApplyDarkTitleBar();
            return true;
        }

        private void ApplyDarkTitleBar()
        {
            if (!Theme.IsDarkMode) return;
            try
            {
                int value = 1;
                // Reading Handle creates the native window if needed; a nonzero HRESULT for
                // attribute 20 triggers a retry with attribute 19.
                IntPtr hwnd = Handle;
                if (DwmSetWindowAttribute(hwnd, DWMWA_USE_IMMERSIVE_DARK_MODE, ref value, 4) != 0)
                    DwmSetWindowAttribute(hwnd, DWMWA_USE_IMMERSIVE_DARK_MODE_LEGACY, ref value, 4);
            }
            catch { /* not Win10 1809+ or DWM unavailable — silently fall back to OS default */ }
        }

        public void NavigateToPanel(string classId)
        {
            // classId is a bare class name in the PanelTypes namespace; a name that resolves to no
            // type leaves the current panel in place.
            Type classType = Type.GetType("WindowsSyranexInstaller.src.com.SyriNia.PanelTypes." + classId);
            if (classType != null)
            {
                mBasePanel.Dispose();

                // The panel type needs a constructor taking this frame and a new
                // StepContext<string, string>.
                var panel = Activator.CreateInstance(classType, this, new StepContext<string, string>()) as SyranexPanel;

                Controls.Add(panel);
                panel.BringToFront();
                panel.Show();
                // Update repaints invalidated areas immediately, so the new panel is drawn before
                // the method returns.
                this.Update();

                mBasePanel = panel;
            }
        }

        public void DisplayPanel(SyranexPanel panel)
        {
            if (mBasePanel != null)
            {
                mBasePanel.Dispose();
            }

            Controls.Add(panel);
            panel.BringToFront();
            panel.Show();
            this.Update();

            mBasePanel = panel;
        }

        protected override void OnResize(EventArgs e)
        {
            if (mBasePanel != null)
            {
                mBasePanel.Size = this.ClientSize;
            }

            base.OnResize(e);
        }
    }
}
