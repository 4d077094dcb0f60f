/*
 * Lets the user open an image, click on it to place marker icons that each point to a chosen
 * folder, and store those markers per image in an XML file next to the executable. The constructor
 * wires the events and calls InitProps, which loads the marker icon, the marker template and
 * markers.xml. Three collections stay in step: rectangles, pointsList and the checked list items.
 * Browsing loads an image and any saved points for its path, and prepares markerTemplate. Clicks
 * add markers or open their folders, list clicks remove them, and saving rebuilds that image's
 * marker element.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Security;
using System.Text;
using System.Windows.Forms;
using System.Xml.Linq;

namespace ImageLinker
{
    public partial class frmLinker : Form
    {
        //Image
        private Image img;
        /// <summary>
        /// Icon drawn at every point; its width and height also set each rectangle's size and the
        /// click hit area.
        /// </summary>
        private Image marker;

        /// <summary>
        /// Each entry pairs the drawn rectangle (top-left plus icon size) with the unescaped folder
        /// path.
        /// </summary>
        private List<KeyValuePair<Rectangle, String>> rectangles;

        /// <summary>
        /// originalMarkerTemplate keeps the template as read from disk so each browse can refill
        /// it; after browsing, markerTemplate keeps only the {0} placeholder for the points.
        /// </summary>
        private String originalMarkerTemplate, markerTemplate, pointTemplate;
        private List<String> pointsList;
        /// <summary>
        /// In-memory copy of markers.xml, changed and written back by btSave_Click.
        /// </summary>
        private XDocument xdoc;
        private String lastFilePath;
        
        /// <summary>
        /// Set false by every add or remove and checked before browsing and on closing.
        /// </summary>
        private bool saved;

        public frmLinker()
        {
            InitializeComponent();
            // Hidden until an image is loaded, so Paint, which draws img, does not run while img
            // is still null.
            picBox.Hide();
            picBox.Paint += new PaintEventHandler(picBox_Paint);
            picBox.MouseClick += new MouseEventHandler(picBox_MouseClick);
            btBrowse.Click += new EventHandler(btBrowse_Click);
            btSave.Click += new EventHandler(btSave_Click);
            chListPoints.Click += new EventHandler(chListPoints_Click);
            FormClosing += new FormClosingEventHandler(saveMessage);
            chListPoints.Items.Clear();
            InitProps();//marker image & point collection
        }

        /// <summary>
        /// Removes the clicked entry's marker. "x: 10, y: 20" splits at the comma into "x: 10" and
        /// " y: 20", and with the prefixes stripped gives 10 and 20, which are matched against
        /// rectangle top-left corners. pointsList is then rebuilt from the remaining rectangles.
        /// </summary>
        void chListPoints_Click(object sender, EventArgs e)
        {
            CheckedListBox chList = (CheckedListBox)sender;
            // Clicking empty space in the list leaves no selection.
            if (chList.SelectedItem == null)
                return;
            String[] xy = ((String)chList.SelectedItem).Split(',');

            int x = Convert.ToInt32(xy[0].Replace("x:", "").Trim());
            int y = Convert.ToInt32(xy[1].Replace("y:", "").Trim());

            var rt = rectangles
                .Where(r => r.Key.X.Equals(x) && r.Key.Y.Equals(y))
                .FirstOrDefault();

            rectangles.Remove(rt);
            pointsList.Clear();
            foreach (var point in rectangles)
                pointsList.Add
                    (String.Format(pointTemplate, point.Key.X, point.Key.Y, SecurityElement.Escape(point.Value)));

            // Forces a repaint so the removed icon disappears from the image.
            picBox.Invalidate();
            chList.Items.Remove(chList.SelectedItem);
            saved = false;
        }

        /// <summary>
        /// Serves as the FormClosing handler and is also called directly with nulls; Yes saves
        /// through btSave_Click, No keeps the unsaved changes out of the file.
        /// </summary>
        private void saveMessage(object sender, EventArgs e)
        {
            if (!saved)
                if (MessageBox.Show("Salvare le ultime modifiche?", "Confermare azione",
                    MessageBoxButtons.YesNo).Equals(DialogResult.Yes))
                    btSave_Click(null, null);
        }

        private void InitProps()
        {
            // Icon from the resources folder; the template and markers.xml come from the markers
            // folder beside the executable.
            marker = Image.FromFile(Path.Combine(Application.StartupPath, "resources", "marker.png"));
            using (TextReader tr = new StreamReader(Application.StartupPath + @"\markers\marker_template.xml"))
            {
                markerTemplate = tr.ReadToEnd();
                originalMarkerTemplate = markerTemplate;
            }
            xdoc = XDocument.Load(Application.StartupPath + @"\markers\markers.xml");
            // With x 10, y 20 and path C:\a&b this yields <point x="10"
            // y="20"><refPath>C:\a&amp;b</refPath></point>.
            pointTemplate = @"<point x=""{0}"" y=""{1}"">" + @"<refPath>{2}</refPath>" + @"</point>";
            pointsList = new List<string>();
            rectangles = new List<KeyValuePair<Rectangle, string>>();
            saved = true;
        }

        /// <summary>
        /// Marker element in xdoc for the current image, or null if that image has none yet.
        /// </summary>
        XElement elm;

        void picBox_Paint(object sender, PaintEventArgs e)
        {
            // Image at the origin without scaling, then every icon over it in list order.
            e.Graphics.DrawImage(img, new Point(0, 0));

            foreach (var rectangle in rectangles)
            {
                e.Graphics.DrawImage(marker, rectangle.Key);
            }
        }

        void btBrowse_Click(object sender, EventArgs e)
        {
            //check image saving before opening other file
            if (!this.saved)
            {
                // Gives the chance to save before the current markers are cleared below.
                saveMessage(null, null);
            }

            using (FileDialog file = new OpenFileDialog())
            {
                file.InitialDirectory = txtFile.Text;
                file.CheckPathExists = true;
                if (file.ShowDialog().Equals(DialogResult.OK))
                {
                    picBox.Hide();
                    txtFile.Text = file.FileName;
                    rectangles.Clear();
                    pointsList.Clear();
                    chListPoints.Items.Clear();
                    // Restores the placeholders so the image path can be filled in again for the
                    // new file.
                    markerTemplate = originalMarkerTemplate;
                    lastFilePath = file.FileName;
                    // Disposing the previous image releases the file handle that Image.FromFile
                    // keeps open.
                    if (img != null)
                        img.Dispose();
                    img = Image.FromFile(lastFilePath);
                    // Finds saved markers by an exact string match between imagePath and the full
                    // file name.
                    elm = xdoc.Element("markers").Descendants("marker")
                        .Where(m => m.Descendants("imagePath").First().Value.Equals(lastFilePath))
                        .FirstOrDefault();

                    if (elm != null)
                    {
                        // Reads only the first points element of the matched marker.
                        foreach (XElement pointMarker in elm.Descendants("points").First().Descendants("point"))
                        {
                            int x = Convert.ToInt32(pointMarker.Attribute("x").Value);
                            int y = Convert.ToInt32(pointMarker.Attribute("y").Value);
                            String refPath = pointMarker.Descendants("refPath").First().Value;

                            pointsList.Add(String.Format(pointTemplate, x, y, SecurityElement.Escape(refPath)));
                            Rectangle rt = new Rectangle(x, y, marker.Width, marker.Height);
                            rectangles.Add(new KeyValuePair<Rectangle, string>(rt, refPath));
                            chListPoints.Items.Add(String.Format("x: {0}, y: {1}", x, y), true);
                            using (Graphics g = picBox.CreateGraphics())
                                g.DrawImage(marker, rt);
                        }
                    }

                    // Only grows the picture box and active form. For example, an image 700 high
                    // with a 590 high box adds 110 to both.
                    int h_diff = img.Height - picBox.Height;
                    int w_diff = img.Width - picBox.Width;

                    if (h_diff > 0)
                    {
                        picBox.Height += h_diff;
                        if (ActiveForm != null)
                            ActiveForm.Height += h_diff;
                    }

                    if (w_diff > 0)
                    {
                        picBox.Width += w_diff;
                        if (ActiveForm != null)
                            ActiveForm.Width += w_diff;
                    }

                    // Fills the image path, escaped for XML and with its braces doubled, and writes
                    // "{0}" back, so the later format call in saving receives the points string.
                    markerTemplate = String.Format(markerTemplate,
                        SecurityElement.Escape(lastFilePath).Replace("{", "{{").Replace("}", "}}"), @"{0}");
                    picBox.Show();
                }
            }
        }

        void picBox_MouseClick(object sender, MouseEventArgs e)
        {
            PictureBox pb = (PictureBox)sender;
            // Places the icon's bottom centre at the cursor: a 32x32 icon clicked at (100,200)
            // gets its rectangle at (84,168).
            int y = e.Y - marker.Height; //rectangle starting point relative to cursor point

            int x = e.X - marker.Width / 2; //rectangle starting point relative to cursor point

            //search on DB if marker already exists
            if (elm != null)
            {
                // Only points already present in xdoc can open a folder; a click inside a marker
                // not yet saved falls through and adds a new one.
                foreach (var rectangle in rectangles)
                {
                    Rectangle rt = rectangle.Key;
                    // Hit test includes the rectangle's edges.
                    if (e.X >= rt.X && e.X <= (rt.X + marker.Width) && e.Y >= rt.Y && e.Y <= (rt.Y + marker.Height))
                    {
                        // Matches the saved point by comparing the x and y attribute strings with
                        // the rectangle's corner.
                        XElement pointMarker = elm.Descendants("points").First().Descendants("point")
                            .Where(p => p.Attribute("x").Value.Equals(rt.X.ToString())
                                && p.Attribute("y").Value.Equals(rt.Y.ToString())).FirstOrDefault();
                        if (pointMarker != null)
                        {
                            // Opens the folder in Explorer, wrapping the path in quotes after
                            // removing any quotes inside it.
                            using (Process explorer = new Process()
                            {
                                StartInfo = 
                                {
                                    FileName = "explorer.exe",//Application Name
                                    Arguments = "\"" + pointMarker.Descendants("refPath").First().Value.Replace("\"", "") + "\""
                                }
                            })
                                explorer.Start();
                            return;
                        }
                    }
                }
            }

            //show folder selector
            using (FolderBrowserDialog folderBrowser = new FolderBrowserDialog())
            {
                folderBrowser.ShowNewFolderButton = true;
                folderBrowser.Description = "Seleziona la cartella da referenziare";
                if (folderBrowser.ShowDialog().Equals(DialogResult.OK))
                {
                    // The same rectangle, path and label are added to all three collections,
                    // keeping them in step.
                    Rectangle rt = new Rectangle(x, y, marker.Width, marker.Height);
                    rectangles.Add(new KeyValuePair<Rectangle, string>(rt, folderBrowser.SelectedPath));
                    pointsList.Add(String.Format(pointTemplate, x, y, SecurityElement.Escape(folderBrowser.SelectedPath)));
                    using (Graphics g = pb.CreateGraphics())
                        g.DrawImage(marker, rt);
                    chListPoints.Items.Add(String.Format("x: {0}, y: {1}", x, y), true);
                    saved = false;
                }
            }
        }

        void btSave_Click(object sender, EventArgs e)
        {
            // Nothing to save before an image has been opened.
            if (lastFilePath == null)
                return;

            StringBuilder sb = new StringBuilder();
            foreach (String point in pointsList)
            {
                sb.Append(point);
            }


            if (elm != null)
            {
                // Removes the previous element for this image so the new one replaces it.
                XElement oldElm = xdoc.Element("markers").Descendants("marker")
                    .Where(m => m.Descendants("imagePath").First().Value.Equals(lastFilePath))
                    .FirstOrDefault();
                if (oldElm != null)
                {
                    oldElm.Remove();
                }
            }
            // Fills the {0} left in markerTemplate with all point fragments joined, parses the
            // result and appends its marker element.
            xdoc.Element("markers").Add(XDocument.Parse(String.Format(markerTemplate, sb.ToString())).Element("marker"));
            // The element was just appended, so Last() is it; later saves and clicks use it.
            elm = xdoc.Element("markers").Elements("marker").Last();
            xdoc.Save(Application.StartupPath + @"\markers\markers.xml");

            saved = true;
        }
    }
}
