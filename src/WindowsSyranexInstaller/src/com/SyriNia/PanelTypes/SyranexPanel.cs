using System;
using System.Windows.Forms;
using System.Drawing;
using System.Reflection;
using System.IO;
using System.Drawing.Imaging;

using WindowsSyranexInstaller.src.com.SyriNia.Assets;
using WindowsSyranexInstaller.src.com.SyriNia.StepLogic;
using WindowsSyranexInstaller.src.com.SyriNia.PanelTypes.CustomControls;
using WindowsSyranexInstaller.src.com.SyriNia.Utils;
using WindowsSyranexInstaller.src.com.SyriNia.Logging;

using System.Drawing.Drawing2D;

using System.Diagnostics;
using System.Collections.Generic;
using System.Globalization;

namespace WindowsSyranexInstaller.src.com.SyriNia.PanelTypes
{
    // A base panel containing resources and methods for drawing a panel to the setup page.
    public abstract class SyranexPanel : Panel, IContextListener
    {

        //---------+
        // Members |
        //----------------------------------------------------------------------------------------------
        public ILogger Logger { get; protected set; }


        // Containers
        public FlowLayoutPanel TopDownPanel { get; protected set; }
        public FlowLayoutPanel BottomUpPanel { get; protected set; }
        public FlowLayoutPanel NavigationBarWrapper { get; protected set; }
        public FlowLayoutPanel NavigationBarLeft { get; protected set; }
        public FlowLayoutPanel NavigationBarRight { get; protected set; }
        public Panel StepProgressBar { get; protected set; }

        // Controls
        public Label Title { get; protected set; }
        public FormattedLabel Description { get; protected set; }

        // Steps
        public StepContext<string, string> Context { get; protected set; }

        // Navigation
        public Dictionary<string, Button> NavigationButtons { get; protected set; }

        //---------------------------------------------------------------------------------------------
        // A base constructor for creating a new SyranexPanel using a Step List Context.
        public SyranexPanel(StepContext<string, string> context, ILogger logger)
        {
            InitializeComponent();
            Logger = logger;
            NavigationButtons = new Dictionary<string, Button>();

            // Join the context
            Context = context;
            // The base constructor runs before any derived constructor body. Context events that
            // arrive through this subscription may reach an override before derived fields are
            // set.
            context.Subscribe(this);
        }
        //----------------------------------------------------------------------
        // Attempt to get the asset as an embedded resource with the specified filename
        public static Stream GetAssetAsStream(string filename)
        {
            try
            {
                var assembly = Assembly.GetExecutingAssembly();
                // A resource name is this prefix plus the filename, so "logo.png" becomes
                // "WindowsSyranexInstaller.src.com.SyriNia.Assets.logo.png". If no resource has
                // that name, the call returns null rather than throwing.
                return assembly.GetManifestResourceStream(@"WindowsSyranexInstaller.src.com.SyriNia.Assets." + filename);
            }
            catch
            {
                return Stream.Null;
            }
        }
        //----------------------------------------------------------------------
        // Initialize the view
        public virtual void InitGUI()
        {
            // Configure the overall panel
            Size = CustomBootstrapperApplication.Installer.ClientSize;
            BackColor = Color.Transparent;

            // Container for controls that go top down. this is the "body" of the panel
            TopDownPanel = new FlowLayoutPanel();
            TopDownPanel.AutoSize = true;
            TopDownPanel.FlowDirection = FlowDirection.TopDown;
            TopDownPanel.Dock = DockStyle.Top;
            TopDownPanel.Margin = Padding.Empty;
            TopDownPanel.Padding = Padding.Empty;
            // Size must be set before this line. With Height 500 the body is 399 to 400 px high,
            // and the bottom panel below gets up to 101 px.
            TopDownPanel.MinimumSize = new Size(Width, ((4 * Height) / 5) - 1);
            TopDownPanel.MaximumSize = new Size(Width, (4 * Height) / 5);
           
            TopDownPanel.WrapContents = false;
            TopDownPanel.BackColor = Color.Transparent;
            // These are set before AutoScroll is turned on so that only vertical scrolling is
            // offered.
            TopDownPanel.HorizontalScroll.Enabled = false;
            TopDownPanel.HorizontalScroll.Visible = false;
            TopDownPanel.HorizontalScroll.Maximum = 0;
            TopDownPanel.AutoScroll = true;

            // Container for controls that go bottom up
            BottomUpPanel = new FlowLayoutPanel();
            BottomUpPanel.FlowDirection = FlowDirection.BottomUp;
            BottomUpPanel.AutoScroll = true;
            BottomUpPanel.MaximumSize = new Size(this.Width, (this.Height / 5) + 1);
            BottomUpPanel.Margin = Padding.Empty;
            BottomUpPanel.Padding = Padding.Empty;
            BottomUpPanel.BackColor = Color.Transparent;

            // StepProgressBar
            StepProgressBar = new Panel();
            // It starts with zero width until SetStepProgressBar sets it.
            StepProgressBar.Size = new Size(0, 10);
            StepProgressBar.Margin = new Padding(0, 5, 0, 0);
            // In a BottomUp flow the first control added sits lowest. The progress bar ends up at
            // the very bottom, with the navigation bar above it.
            BottomUpPanel.Controls.Add(StepProgressBar);

            // NavigationBarWrapper
            NavigationBarWrapper = new FlowLayoutPanel();
            NavigationBarWrapper.FlowDirection = FlowDirection.RightToLeft;
            NavigationBarWrapper.Size = new Size(Width - 20, 40);
            NavigationBarWrapper.Margin = new Padding(10, 0, 10, 0);
            NavigationBarWrapper.Padding = Padding.Empty;
            NavigationBarWrapper.BackColor = Color.Transparent;
            
            // NavigationBarRight
            NavigationBarRight = new FlowLayoutPanel();
            NavigationBarRight.FlowDirection = FlowDirection.RightToLeft;
            NavigationBarRight.Size = NavigationBarWrapper.Size;
            NavigationBarRight.Margin = Padding.Empty;
            NavigationBarWrapper.Padding = Padding.Empty;
            // The wrapper flows right to left, so the right bar, added first, sits at the right
            // edge. The left bar fills the space before it.
            NavigationBarWrapper.Controls.Add(NavigationBarRight);

            // NavigationBarLeft
            NavigationBarLeft = new FlowLayoutPanel();
            NavigationBarLeft.FlowDirection = FlowDirection.LeftToRight;
            // The left bar starts at zero width. Each left-aligned button adds its own width in
            // AddNavButton.
            NavigationBarLeft.Size = new Size(0, NavigationBarWrapper.Height);
            NavigationBarLeft.Margin = Padding.Empty;
            NavigationBarWrapper.Padding = Padding.Empty;
            NavigationBarWrapper.Controls.Add(NavigationBarLeft);

            // Add the navbar to the body panel
            BottomUpPanel.Controls.Add(NavigationBarWrapper);
            
            // Bottom dock the body panel
            BottomUpPanel.Dock = DockStyle.Bottom;
            this.Controls.Add(BottomUpPanel);
            
            // Add the top down panel after setting the body panel. This configures the rest of the
            // panel view
            this.Controls.Add(TopDownPanel);
        }

        // Initialize all required controls for this panel
        public virtual void InitControls() { }

        //-----------------------+
        // Image-related methods |
        //----------------------------------------------------------------------------------------------
        // Recolor an image
        protected Bitmap RecolorImage(Image srcImage, Color color)
        {
            Rectangle r = new Rectangle(0, 0, srcImage.Width, srcImage.Height);

            Bitmap result = new System.Drawing.Bitmap(srcImage.Width, srcImage.Height);
            // Keeps the source DPI, which ResizeImage passes on; Mono's libgdiplus gives a new
            // bitmap 0 DPI, which SetResolution refuses.
            result.SetResolution(srcImage.HorizontalResolution, srcImage.VerticalResolution);
            ImageAttributes ia = new ImageAttributes();

            // With Color.Transparent no matrix is set, and the image is copied unchanged.
            if (color != Color.Transparent)
            {
                // Color matrix to recolor bmp (keep alpha, convert to the given color)
                float[][] matrixItems = {
                    new float[] {0, 0, 0, 0, 0},
                    new float[] {0, 0, 0, 0, 0},
                    new float[] {0, 0, 0, 0, 0},
                    new float[] {0, 0, 0, color.A / 255f, 0},
                    new float[] {color.R / 255f, color.G / 255f, color.B / 255f, 0, 1}
                };
                ColorMatrix colorMatrix = new ColorMatrix(matrixItems);
                ia.SetColorMatrix(colorMatrix);
            }

            using (Graphics g = Graphics.FromImage(result))
            {
                g.DrawImage(srcImage, r, 0, 0, srcImage.Width, srcImage.Height, GraphicsUnit.Pixel, ia);
            }

            return result;
        }
        //----------------------------------------------------------------------
        // Resize an image to the specified size
        protected Bitmap ResizeImage(Image srcImage, Size size)
        {
            // The area to draw on
            Rectangle r = new Rectangle(0, 0, size.Width, size.Height);

            // The bitmap to resize
            Bitmap result = new Bitmap(size.Width, size.Height);
            // The result keeps the source DPI, so it reports the same resolution as the input.
            result.SetResolution(srcImage.HorizontalResolution, srcImage.VerticalResolution);

            // Attributes to apply while resizing
            ImageAttributes ia = new ImageAttributes();
            // -- Unless we need to do something fancy, keep this blank.

            // Begin the resize
            using (var graphics = Graphics.FromImage(result))
            {
                graphics.CompositingQuality = CompositingQuality.HighQuality;
                // Each output pixel copies a single source pixel without blending. Scaling 16 px
                // to 32 px doubles every pixel.
                graphics.InterpolationMode = InterpolationMode.NearestNeighbor;
                graphics.SmoothingMode = SmoothingMode.HighQuality;
                graphics.PixelOffsetMode = PixelOffsetMode.HighQuality;

                graphics.DrawImage(srcImage, r, 0, 0, srcImage.Width, srcImage.Height, GraphicsUnit.Pixel, ia);
            }

            // Return the result
            return result;
        }
        
        //------------------+
        // Drawing methods  |
        //----------------------------------------------------------------------------------------------
        // Draw a background icon to the panel
        public void SetBackdropIcon(Stream imageStream, Color color, Size size)
        {
            // GDI+ needs the source stream to stay open for as long as an image read from it is in
            // use.
            Image icon = Image.FromStream(imageStream);
            Bitmap bitmap = RecolorImage(icon, color);
            icon.Dispose();
            using (Bitmap recolored = bitmap)
                bitmap = ResizeImage(recolored, size);
            BackgroundImage = bitmap;
            // Centered, not stretched, so the size argument alone sets the drawn size.
            BackgroundImageLayout = ImageLayout.Center;
        }
        //----------------------------------------------------------------------
        // Add an image to the TopDownPanel
        public PictureBox AddImage(Stream imageStream, Size size, Color color)
        {
            PictureBox pictureBox = new PictureBox();

            Image image = Image.FromStream(imageStream);

            if (color != Color.Transparent)
            {
                image = RecolorImage(image, color);
            }

            pictureBox.Image = image;
            pictureBox.Size = size;
            // Zoom fits the image inside the given size and keeps its aspect ratio.
            pictureBox.SizeMode = PictureBoxSizeMode.Zoom;
            pictureBox.Show();

            TopDownPanel.Controls.Add(pictureBox);
            return pictureBox;
        }
        //----------------------------------------------------------------------
        // Format and set the title of this panel to the given text
        public Label SetTitle(string text)
        {
            Label title = new Label();
            title.Text = text;
            title.Font = new Font("Segoe UI", 24, FontStyle.Bold);
            title.Padding = new Padding(10, 10, 10, 0);
            title.Margin = Padding.Empty;
            title.TextAlign = ContentAlignment.TopCenter;
            // Matching the body width lets TopCenter alignment center the title in the panel.
            title.MinimumSize = new Size(TopDownPanel.Width, 0);
            title.AutoSize = true;

            TopDownPanel.Controls.Add(title);
            return title;
        }
        //----------------------------------------------------------------------
        // Format and set the body of the panel to the given text.
        // A url must be provided if the text contains a portion that is to be a link
        public LinkLabel SetDescription(
            string text, 
            int offset = 0, 
            ContentAlignment textAlignment = ContentAlignment.TopCenter, 
            string url = "",
            string textToLink = ""
            )
        {
            LinkLabel description = new LinkLabel();
            description.Text = text;
            description.LinkColor = Theme.AccentBlue;

            // Configure the link if applicable
            description.Links.Clear();
            description.BorderStyle = BorderStyle.None;

            if (!string.IsNullOrEmpty(url))
            {
                // IndexOf gives a UTF-16 char index, and this loop turns it into a count of text
                // elements before the match. If the text starts with a two-char emoji, a match at
                // char 5 becomes 4. If the match starts inside a text element, no element matches
                // and index stays the char index.
                var enumerator = StringInfo.GetTextElementEnumerator(text);
                // An empty textToLink matches at 0 and gives a zero-length link. A null textToLink
                // throws here whenever a url is given.
                var index = text.IndexOf(textToLink);

                if(index > -1 && (index + textToLink.Length) <= text.Length)
                {
                    var count = 0;
                    while (enumerator.MoveNext())
                    {
                        if(enumerator.ElementIndex == index)
                        {
                            index = count;
                            break;
                        }
                        count += 1;
                    }

                    description.LinkArea = new LinkArea(index, textToLink.Length);
                    description.LinkClicked += (object sender, LinkLabelLinkClickedEventArgs eventArgs) => { OpenLink(url); };
                }
                else
                {
                    // If the url is given but textToLink is not in the text, the label stays plain
                    // with no link.
                    description.LinkArea = new LinkArea(0, 0);
                }
                
            }

            description.Font = new Font("Segoe UI", 12);
            description.AutoSize = true;
            // Min and max width are equal, so the width is fixed and long text wraps. The height
            // ranges from 50 up to the body height less 25.
            description.MinimumSize = new Size(TopDownPanel.Width - 25, 50);
            description.MaximumSize = new Size(TopDownPanel.Width - 25, TopDownPanel.MaximumSize.Height - 25);
            description.Padding = new Padding(5);
            description.TextAlign = textAlignment;
            description.Padding = new Padding(offset, 0, offset, 0);
            
            TopDownPanel.Controls.Add(description);

            // Center the label
            if (description.Width < this.Width)
            {
                // This is measured after the label is added. With a 600 px body the label is at
                // least 575 wide, giving margins of 12 px each.
                description.Margin = new Padding((TopDownPanel.Width - description.Width) / 2, 0, (TopDownPanel.Width - description.Width) / 2, 0);
            }
            
            return description;
        }
        //----------------------------------------------------------------------
        // Attempt to launch a link in a browser
        protected void OpenLink(string url)
        {
            try
            {
                // A URL string opens through the shell in the default browser on .NET Framework.
                Process.Start(url);
            }
            catch (System.Exception ex)
            {
                // A failure is only logged, so a bad link never brings down the wizard.
                Logger.Log(LogLevel.ERROR, "Exception Caught: " + ex.Message);
            }
        }
        //----------------------------------------------------------------------
        // Add a navigation button to the navigation bar
        public NavigationButton AddNavButton(NavigationButton button, bool checkForSizing = true)
        {
            // Only the exact string "Right" goes right. Any other value, null included, is placed
            // on the left.
            if (button.Alignment == "Right")
            {
                NavigationBarRight.Controls.Add(button);    
                button.Parent = NavigationBarRight;
            }
            else
            {
                NavigationBarLeft.Controls.Add(button);
                button.Parent = NavigationBarLeft;

                // Width moves from the right bar to the left bar, margins included, so the two
                // bars always add up to the wrapper width. ResizeNavigationBar depends on this sum
                // when it resets them.
                NavigationBarRight.Width -= button.Width + button.Margin.Left + button.Margin.Right;
                NavigationBarLeft.Width += button.Width + button.Margin.Left + button.Margin.Right;
            }
            
            // Only the first button with a given Id is kept. Re-adding the same button during a
            // resize does not duplicate it.
            if (!NavigationButtons.ContainsKey(button.Id))
            {
                NavigationButtons.Add(button.Id, button);
            }

            // ResizeNavigationBar passes false so its own re-adds do not start a nested resize for
            // each button.
            if (checkForSizing && CheckNavigationBarSize())
            {
                ResizeNavigationBar();
            }

            return button;
        }

        // Check whether any button is wider than the bar holding it
        private bool CheckNavigationBarSize()
        {
            var resized = false;
            foreach (NavigationButton button in NavigationButtons.Values)
            {
                // A left button grows its own bar by its width, so in practice only right-side
                // buttons in the shrinking right bar trigger a resize.
                if (button.Parent != null && button.Width > button.Parent.Width)
                {
                    resized = true;
                }
            }
            return resized;
        }

        // Resize the navigation bar as well as all buttons contained
        private void ResizeNavigationBar()
        {
            // Buttons are removed from the bars but stay in NavigationButtons, so the loop below
            // can add them back.
            NavigationBarLeft.Controls.Clear();
            NavigationBarLeft.Width = 0;

            NavigationBarRight.Controls.Clear();
            NavigationBarRight.Width = NavigationBarWrapper.Width;

            foreach (NavigationButton button in NavigationButtons.Values)
            {
                // Each pass shrinks every button by 0.2 pt. A 10 pt font is at 9 pt after five
                // passes.
                button.Font = new Font(button.Font.FontFamily, button.Font.Size - 0.2f);
                button.Size = new Size(0, 0);
                AddNavButton(button, false);
            }

            // This repeats until no button is wider than the bar that holds it.
            if (CheckNavigationBarSize())
            {
                ResizeNavigationBar();
            }
        }

        // Calculate and set size modifiers based on percentage given
        public void SetStepProgressBar(float percentage)
        {
            // Update the progress bar
            StepProgressBar.Size = new Size(Convert.ToInt32(Width * percentage, CultureInfo.InvariantCulture), 10);

            // Reaching 1 or more switches to the complete colour. Values above 1 make the bar
            // wider than the panel.
            if (percentage >= 1)
            {
                StepProgressBar.BackColor = CommonColors.StepsCompleteGreen;
            }
            else
            {
                StepProgressBar.BackColor = CommonColors.SyranexBlue;
            }
        }

        //---------+
        // Events  |
        //----------------------------------------------------------------------------------------------
        // Handle the window resizing
        protected override void OnResize(System.EventArgs e)
        {
            base.OnResize(e);
        }
        //----------------------------------------------------------------------
        // Initialize the Component
        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.ResumeLayout(false);
        }
        //----------------------------------------------------------------------
        // When the Step Context triggers an event
        public virtual void OnContextChanged(object sender, ContextChangedEventArgs e) { }
        //----------------------------------------------------------------------
        // When the next button is clicked, or similar, to progress to the next step
        public virtual void OnChangeStep(object sender, ChangeStepEventArgs e) { }
        //----------------------------------------------------------------------
        // When the close button is pressed
        public virtual void OnClose(object sender, System.EventArgs e) { }
    }
}
