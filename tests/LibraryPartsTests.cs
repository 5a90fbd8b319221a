/*
 * Tests pieces of the installer library one at a time. It parses wizard XML into steps and rejects
 * a document with the wrong root, checks the debug console's line prefix per log level, reads the
 * OS platform name, and loads embedded assets. It also checks that FormattedLabel paints a clipped
 * region exactly as it paints that region in a full repaint. A nested subclass exposes the
 * protected OnPaint so the test can render into a bitmap with a chosen clip.
 */
using System.Drawing;
using System.Windows.Forms;
using com.SyriNia.src.InstallLogic;
using com.SyriNia.UI;
using com.SyriNia.Utils;
using com.SyriNia.Wizard.Xml;
using WindowsSyranexInstaller.src.com.SyriNia.PanelTypes.CustomControls;
using WindowsSyranexInstaller.src.com.SyriNia.Logging;
using Xunit;

namespace WindowsSyranexInstaller.Tests
{
    public class LibraryPartsTests
    {
        [Fact]
        public void LibraryParts_ParseStepsShowLogLinesNamePlatformAndLoadAssets()
        {
            var model = new XmlWizardModel();
            // An unknown sibling element next to the step does not make parsing fail.
            Assert.True(model.InitFromXml("<wizard><step id=\"Start\" type=\"Welcome\"/><other/></wizard>"));
            Assert.Equal("Welcome", model.GetStepById("Start").StepType);
            // A root other than wizard makes parsing fail and leaves the reason in LastError.
            Assert.False(model.InitFromXml("<steps/>"));
            Assert.Equal("Failed to find root node!", model.LastError);

            var console = new DebugConsole();
            console.Log(LogLevel.DEBUG, "first");
            console.Log(LogLevel.Info, "second");
            // DEBUG lines get a "[Debug1]" prefix and Info lines get empty brackets; removing
            // carriage returns keeps the comparison independent of line-ending style.
            Assert.Equal("[Debug1] first\n[] second\n", console.Controls[0].Text.Replace("\r", ""));

            Assert.False(string.IsNullOrEmpty(OSPlatformHelper.GetCurrentOSPlatform()));

            using (var icon = new Icon(AssetUtils.GetStream("Syranex.ico")))
                Assert.True(icon.Width > 0);
            // An unknown asset name yields null rather than throwing.
            Assert.Null(AssetUtils.GetStream("missing.png"));
        }

        [Fact]
        public void FormattedLabel_RepaintsAPartAsItPaintsTheWhole()
        {
            // Uncovering the left half of the label repaints only that half.
            var label = new PaintedLabel { Text = "one two <Bold> three </Bold> four five six", Size = new Size(120, 80) };
            // Only the left 60 columns are compared, since the partial paint draws nothing outside
            // its clip.
            using (Bitmap whole = label.Paint(label.ClientRectangle), part = label.Paint(new Rectangle(0, 0, 60, 80)))
                for (int x = 0; x < 60; x++)
                    for (int y = 0; y < 80; y++)
                        Assert.Equal(whole.GetPixel(x, y), part.GetPixel(x, y));
        }

        class PaintedLabel : FormattedLabel
        {
            public Bitmap Paint(Rectangle clip)
            {
                var bitmap = new Bitmap(Width, Height);
                using (Graphics graphics = Graphics.FromImage(bitmap))
                {
                    // Drawing outside the clip is discarded, as in a real partial repaint.
                    graphics.SetClip(clip);
                    OnPaint(new PaintEventArgs(graphics, clip));
                }
                return bitmap;
            }
        }
    }
}
