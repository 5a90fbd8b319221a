/*
 * Builds the flat, auto-sized buttons used for step navigation, in one of three looks fixed at
 * construction: a stretched image with white text, underlined accent-colored text, or accent text
 * on a panel-colored background. CreateFromXml reads an element in two passes. It first uses the
 * Style attribute to pick the constructor, then applies the remaining attributes over the
 * constructor's defaults. Every Text change shrinks the font until the text fits the button's
 * width budget. Toggling Enabled on a Box button swaps between its normal and disabled images.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Resources;
using System.Windows.Forms;
using System.Xml.Linq;
using com.SyriNia.Utils;
using WindowsSyranexInstaller.src.com.SyriNia.Assets;
using WindowsSyranexInstaller.src.com.SyriNia.Logging;
using WindowsSyranexInstaller.src.com.SyriNia.PanelTypes;
using WindowsSyranexInstaller.src.com.SyriNia.PanelTypes.CustomControls;
using static System.String;

namespace WindowsSyranexInstaller.src.com.SyriNia.PanelTypes.CustomControls
{
    public class NavigationButton : Button
    {
        public string Id { get; }
        public NavigationButtonStyle Style { get; }
        /// <summary>
        /// Defaults to "Right" and is only stored here; this class never reads it back.
        /// </summary>
        public string Alignment { get; set; }

        public NavigationButton(string id, NavigationButtonStyle style)
        {
            Id = id;
            // AutoSize lets the button grow with its text, but only within 50x30 to 300x100. The
            // 300 width is also the limit ResizeText measures against.
            AutoSize = true;
            MinimumSize = new Size(50, 30);
            MaximumSize = new Size(300, 100);
            FlatStyle = FlatStyle.Flat;
            // With the flat style and no border, a Box button shows only its image and the other
            // styles only their text.
            FlatAppearance.BorderSize = 0;
            Padding = new Padding(1, 0, 1, 0);
            Margin = new Padding(5, 0, 5, 0);

            Style = style;
            Alignment = "Right";
            // Each style sets its own font before any Text is assigned, so the first ResizeText
            // call measures with the style's font.
            switch (style)
            {
                case NavigationButtonStyle.Box:
                    Font = new Font("Segoe UI", 10f, FontStyle.Bold);
                    ForeColor = Color.White;
                    // The button keeps the image read from the stream; OnEnabledChanged disposes
                    // it when it swaps in another.
                    BackgroundImage = System.Drawing.Image.FromStream(AssetUtils.GetStream("Button.png"));                    
                    BackgroundImageLayout = ImageLayout.Stretch;
                    break;
                case NavigationButtonStyle.Underline:
                    BackColor = Color.Transparent;
                    Font = new Font("Segoe UI", 10f, FontStyle.Bold | FontStyle.Underline);
                    ForeColor = Assets.Theme.AccentBlue;
                    break;
                case NavigationButtonStyle.Outline:
                    BackColor = Assets.Theme.SurfacePanel;
                    Font = new Font("Segoe UI", 10f, FontStyle.Bold);
                    ForeColor = Assets.Theme.AccentBlue;
                    break;
            }
            // Hover and pressed colors are overridden only in dark mode; otherwise the flat
            // style's defaults stay.
            if (Theme.IsDarkMode)
            {
                FlatAppearance.MouseOverBackColor = Assets.Theme.ButtonHoverBackground;
                FlatAppearance.MouseDownBackColor = Assets.Theme.ButtonPressedBackground;
            }
        }

        /// <summary>
        /// Raised only when Enabled actually changes, including when CreateFromXml sets Enabled to
        /// false.
        /// </summary>
        protected override void OnEnabledChanged(EventArgs e)
        {
            base.OnEnabledChanged(e);

            switch (Style)
            {
                case NavigationButtonStyle.Box:
                    // The old image is disposed only after the new one is assigned, so the button
                    // never holds a disposed image. Underline and Outline have no image and need
                    // nothing here.
                    Image previous = BackgroundImage;
                    if (Enabled)
                    {
                        BackgroundImage = System.Drawing.Image.FromStream(AssetUtils.GetStream("Button.png"));
                    }
                    else
                    {
                        BackgroundImage = System.Drawing.Image.FromStream(AssetUtils.GetStream("DisabledButton.png"));
                    }
                    previous?.Dispose();

                    break;
                case NavigationButtonStyle.Underline:
                case NavigationButtonStyle.Outline:
                    break;
            }
        }

        /// <summary>
        /// Every text change, including the one from CreateFromXml's TextResource, refits the font.
        /// </summary>
        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            this.ResizeText();
        }

        /// <summary>
        /// Shrinks the font one point at a time until the text fits the width MaximumSize leaves
        /// after padding and margin. With the defaults that width is 300 - 1 - 1 - 5 - 5 = 288, so
        /// text measuring 310 at 10pt is remeasured at 9pt, and so on. Each replaced Font is
        /// disposed. The font never grows back, so shorter later text keeps the smaller size.
        /// </summary>
        private void ResizeText()
        {
            // Measured on the screen: CreateGraphics would create the button's window before it
            // has a parent, and Mono never maps such a window once it has been hidden and shown.
            using (Graphics graphics = Graphics.FromHwnd(IntPtr.Zero))
            {
                while (graphics.MeasureString(this.Text, this.Font).Width > (this.MaximumSize.Width - this.Padding.Left - this.Padding.Right - this.Margin.Left - this.Margin.Right))
                {
                    Font oldFont = this.Font;
                    this.Font = new Font(oldFont.FontFamily, oldFont.Size - 1, oldFont.Style);
                    oldFont.Dispose();
                }
            }
        }   

        /// <summary>
        /// Returns a button described by an element's attributes, e.g. Id="Next" Style="Box"
        /// Enabled="False". A missing Id or Style becomes "None"; a "None" style matches no case
        /// and leaves the result null. Attributes are applied in document order, so a Padding or
        /// Margin placed before TextResource affects the font fitting and one placed after it does
        /// not.
        /// </summary>
        public static NavigationButton CreateFromXml(XElement element)
        {
            NavigationButton navigationButton = null;

            // PASS #1: Create NavigationButton from Style attribute
            string id = (element.Attribute("Id") != null) ? (element.Attribute("Id").Value) : "None";
            string style = (element.Attribute("Style") != null) ? (element.Attribute("Style").Value) : "None";
            switch (style)
            {
                case "Box":
                    navigationButton = new NavigationButton(id, NavigationButtonStyle.Box);
                    break;
                case "Outline":
                    navigationButton = new NavigationButton(id, NavigationButtonStyle.Outline);
                    break;
                case "Underline":
                    navigationButton = new NavigationButton(id, NavigationButtonStyle.Underline);
                    break;
            }

            // PASS #2: Overwrite attributes with given values
            foreach (XAttribute attr in element.Attributes())
            {
                // Names not listed here, including Id and Style themselves, pass without effect.
                switch (attr.Name.LocalName)
                {
                    case "Padding":
                        // One value sets all four sides. Four or more values give left, top, right
                        // and bottom, and any extras are ignored. Two or three values change
                        // nothing. For example, "2,4,2,4" gives left 2 and top 4. A non-numeric
                        // part throws FormatException.
                        string[] padding = attr.Value.Split(',');
                        if (padding.Length == 1)
                        {
                            navigationButton.Padding = new Padding(Convert.ToInt32(attr.Value, CultureInfo.InvariantCulture));
                        }
                        if (padding.Length >= 4)
                        {
                            navigationButton.Padding = new Padding(
                                Convert.ToInt32(padding[0], CultureInfo.InvariantCulture),
                                Convert.ToInt32(padding[1], CultureInfo.InvariantCulture),
                                Convert.ToInt32(padding[2], CultureInfo.InvariantCulture),
                                Convert.ToInt32(padding[3], CultureInfo.InvariantCulture)
                            );
                        }
                        break;

                    // Same rules as Padding, applied to Margin.
                    case "Margin":
                        string[] margin = attr.Value.Split(',');
                        if (margin.Length == 1)
                        {
                            navigationButton.Margin = new Padding(Convert.ToInt32(attr.Value, CultureInfo.InvariantCulture));
                        }
                        if (margin.Length >= 4)
                        {
                            navigationButton.Margin = new Padding(
                                Convert.ToInt32(margin[0], CultureInfo.InvariantCulture),
                                Convert.ToInt32(margin[1], CultureInfo.InvariantCulture),
                                Convert.ToInt32(margin[2], CultureInfo.InvariantCulture),
                                Convert.ToInt32(margin[3], CultureInfo.InvariantCulture)
                            );
                        }
                        break;

                    case "ForeColor":
                        // Takes a color name such as "Red" and overrides the color the style
                        // chose.
                        navigationButton.ForeColor = Color.FromName(attr.Value);
                        break;

                    case "Enabled":
                        // Accepts "True" or "False" in any letter case. On a Box button, a change
                        // to false swaps in the disabled image.
                        navigationButton.Enabled = Convert.ToBoolean(attr.Value);
                        break;

                    case "Alignment":
                        navigationButton.Alignment = element.Attribute("Alignment").Value;
                        break;

                    case "TextResource":
                        // Looks the key up in the project resources; assigning Text then triggers
                        // ResizeText.
                        navigationButton.Text = Properties.Resources.ResourceManager.GetString(
                            (element.Attribute("TextResource") != null) ? (element.Attribute("TextResource").Value) : "None"
                        );

                        // Fall back to the resource key if no text was found
                        if (navigationButton.Text.Equals(""))
                        {
                            navigationButton.Text = element.Attribute("TextResource").Value;
                        }
                        break;
                }
            }

            return navigationButton;
        }

        /// <summary>
        /// Picked once in the constructor; only Box has per-state images.
        /// </summary>
        public enum NavigationButtonStyle
        {
            Box,
            Underline,
            Outline
        }
    }
}
