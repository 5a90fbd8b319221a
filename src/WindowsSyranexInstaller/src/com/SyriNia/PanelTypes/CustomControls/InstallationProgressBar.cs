/*
 * Fills a panel's painted area with a horizontal gradient between two fixed blues, serving as the
 * filled part of a progress bar. OnSizeChanged repaints the whole client area at once through a
 * Graphics it creates, so the gradient follows each width change.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using WindowsSyranexInstaller.src.com.SyriNia.Assets;

namespace WindowsSyranexInstaller.src.com.SyriNia.PanelTypes.CustomControls {
    class InstallationProgressBar : Panel {
        protected override void OnPaint(PaintEventArgs e) {
            base.OnPaint(e);
            try {
                LinearGradientBrush brush = new LinearGradientBrush(e.ClipRectangle, CommonColors.BeginProgressBarBlue, CommonColors.FinishProgressBarBlue, LinearGradientMode.Horizontal);
                e.Graphics.FillRectangle(brush, e.ClipRectangle);
                brush.Dispose();
            } catch {
                //suppressing this error, only occurs at 0 width.
            }
        }

        protected override void OnSizeChanged(EventArgs e) {
            base.OnSizeChanged(e);
            using (Graphics graphics = this.CreateGraphics())
                OnPaint(new PaintEventArgs(graphics, this.ClientRectangle));
        }
    }
}
