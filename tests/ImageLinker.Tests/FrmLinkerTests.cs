/*
 * Drives the image-linker form through its controls, the file and folder dialogs it opens, and the
 * markers XML it loads and saves. Each test resets that shared XML, builds solid blue PNGs in a
 * fresh temp folder, and shows the form. Modal dialogs block the calling code, so every step that
 * opens one first registers answers with Answer. Those answers run on WinForms timers, which tick
 * from the dialog's own message loop. Dispose stops the timers before tearing down the windows and
 * the folder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using Xunit;

namespace ImageLinker.Tests
{
    /// <summary>
    /// Drives frmLinker through its controls; Mono's modal dialogs are answered by a timer.
    /// </summary>
    public class FrmLinkerTests : IDisposable
    {
        /// <summary>
        /// Shared by every test, so the constructor overwrites it with an empty root before each
        /// one.
        /// </summary>
        static readonly string markersXml = Path.Combine(AppContext.BaseDirectory, "markers", "markers.xml");
        /// <summary>
        /// The folder PickPersonal selects, and so the refPath expected for markers placed through
        /// that picker.
        /// </summary>
        static readonly string personal = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
        /// <summary>
        /// A new folder per test instance, removed with all its contents in Dispose.
        /// </summary>
        readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "imagelinker-" + Guid.NewGuid())).FullName;
        readonly List<System.Windows.Forms.Timer> timers = new List<System.Windows.Forms.Timer>();
        frmLinker form;

        public FrmLinkerTests()
        {
            // Without this reset, markers saved by an earlier test would appear in SavedMarkers
            // and in the form.
            File.WriteAllText(markersXml, "<markers />");
            // A dialog that no step answers is closed, so that a broken job fails instead of hanging.
            Every(10000, CloseDialogs);
        }

        public void Dispose()
        {
            // Timers go first so that no pending Answer tick presses a button while dialogs and
            // the form are being disposed.
            timers.ForEach(timer => timer.Dispose());
            CloseDialogs();
            if (form != null)
                form.Dispose();
            Directory.Delete(dir, true);
        }

        void Every(int interval, Action tick)
        {
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = interval };
            timer.Tick += (s, e) => tick();
            timers.Add(timer);
            timer.Start();
        }

        static void CloseDialogs()
        {
            // The list is copied before disposing because each disposal removes a form from
            // Application.OpenForms while it would still be enumerated.
            Array.ForEach(Dialogs(null).ToArray(), dialog => dialog.Dispose());
        }

        static IEnumerable<Form> Dialogs(Form answered)
        {
            // The form under test is never treated as a dialog, and neither is the dialog last
            // answered, which can stay visible for a tick after its button is clicked.
            return Application.OpenForms.Cast<Form>().Where(f => !(f is frmLinker) && f != answered && f.Visible);
        }

        string Picture(string name, int width, int height)
        {
            string path = Path.Combine(dir, name);
            using (Bitmap bmp = new Bitmap(width, height))
            using (Graphics g = Graphics.FromImage(bmp))
            {
                g.Clear(Color.Blue);
                bmp.Save(path, ImageFormat.Png);
            }
            return path;
        }

        static void Seed(string picture, params string[] points)
        {
            File.WriteAllText(markersXml, "<markers><marker><imagePath>" + picture + "</imagePath><points>"
                + String.Concat(points) + "</points></marker></markers>");
        }

        static string Point(int x, int y, string refPath)
        {
            // The folder path is XML-escaped, so a name such as "Tom & Jerry" is stored as "Tom
            // &amp; Jerry" and read back unchanged.
            return String.Format("<point x=\"{0}\" y=\"{1}\"><refPath>{2}</refPath></point>", x, y, SecurityElement.Escape(refPath));
        }

        void Show()
        {
            form = new frmLinker();
            form.Show();
            form.Activate();
            Application.DoEvents();
        }

        T Get<T>(string name) where T : Control
        {
            // Looks only among the form's direct children; a missing name gives null, and a
            // control of another type throws on the cast.
            return (T)form.Controls[name];
        }

        static void Raise(Control control, string method, EventArgs e)
        {
            // Calls the protected handler whose single parameter has the exact runtime type of e,
            // so MouseEventArgs finds OnMouseClick and EventArgs finds OnClick.
            control.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { e.GetType() }, null)
                .Invoke(control, new object[] { e });
        }

        /// <summary>Answers the next modal dialogs, one action each, in order.</summary>
        void Answer(params Action<Form>[] actions)
        {
            int next = 0;
            Form last = null;
            // Polls every 100 ms; skipping the last answered form stops one dialog from consuming
            // two actions, and once all actions are spent the timer keeps ticking but does
            // nothing.
            Every(100, () =>
            {
                Form dialog = Dialogs(last).FirstOrDefault();
                if (dialog != null && next < actions.Length)
                    actions[next++](last = dialog);
            });
        }

        static void Press(Form dialog, string text)
        {
            dialog.Controls.OfType<Button>().First(b => b.Text == text).PerformClick();
        }

        static readonly Action<Form> PickPersonal = dialog =>
        {
            TreeView tree = dialog.Controls.OfType<TreeView>().First();
            // Picks the child named "Personal" under the tree's first root, then confirms.
            tree.SelectedNode = tree.Nodes[0].Nodes.Cast<TreeNode>().First(n => n.Text == "Personal");
            Press(dialog, "OK");
        };

        static Action<Form> OpenFile(string path)
        {
            return dialog =>
            {
                // The file name goes into the editable combo box, the only one with DropDown
                // style.
                dialog.Controls.OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = path;
                Press(dialog, "Open");
            };
        }

        void Browse(string path, params Action<Form>[] before)
        {
            // The extra answers come first because they handle dialogs raised before the file
            // dialog, such as the unsaved-changes question.
            Answer(before.Concat(new[] { OpenFile(path) }).ToArray());
            Get<Button>("btBrowse").PerformClick();
        }

        void ClickPicture(int x, int y, params Action<Form>[] answers)
        {
            // With no answers, the click is expected to open no dialog, as when it lands on an
            // existing marker.
            if (answers.Length > 0)
                Answer(answers);
            Raise(Get<PictureBox>("picBox"), "OnMouseClick", new MouseEventArgs(MouseButtons.Left, 1, x, y, 0));
        }

        string[] Listed()
        {
            return Get<CheckedListBox>("chListPoints").Items.Cast<string>().ToArray();
        }

        static XElement[] SavedMarkers()
        {
            return XDocument.Load(markersXml).Root.Elements("marker").ToArray();
        }

        static string[] SavedPoints(XElement marker)
        {
            return marker.Descendants("point")
                .Select(p => p.Attribute("x").Value + "," + p.Attribute("y").Value + "," + p.Element("refPath").Value).ToArray();
        }

        [Fact]
        public void StartShowsTheForm()
        {
            // The check runs inside a timer because Main is called on this thread; the timer
            // records what it saw, then closes the started form.
            bool shown = false;
            Every(100, () =>
            {
                frmLinker started = Application.OpenForms.OfType<frmLinker>().FirstOrDefault(f => f.Visible);
                if (started == null)
                    return;
                shown = started.Text == "ImageLinker" && started.Icon != null && !started.Controls["picBox"].Visible;
                started.Close();
            });
            typeof(frmLinker).Assembly.GetType("ImageLinker.Program")
                .GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
            Assert.True(shown);
        }

        [Fact]
        public void OpeningAPictureShowsItsSavedMarkersAndGrowsToFit()
        {
            string picture = Picture("big.png", 1400, 800);
            Seed(picture, Point(5, 6, dir));
            Show();
            PictureBox picBox = Get<PictureBox>("picBox");
            // The form must grow by the same amount as the picture box: if the box began at 500 by
            // 400, both it and the form grow by 900 by 400.
            Size growth = new Size(1400 - picBox.Width, 800 - picBox.Height), before = form.Size;

            Browse(picture);

            Assert.Equal(picture, Get<TextBox>("txtFile").Text);
            Assert.True(picBox.Visible);
            Assert.Equal(new[] { "x: 5, y: 6" }, Listed());
            Assert.Equal(new Size(1400, 800), picBox.Size);
            Assert.Equal(before + growth, form.Size);
        }

        [Fact]
        public void ClickingThePicturePlacesAMarkerWithItsBottomCentreAtTheClick()
        {
            Show();
            Browse(Picture("a.png", 400, 300));

            ClickPicture(100, 200, PickPersonal);

            // A click at (100, 200) is listed as (90, 170): the point is moved left by 10 and up
            // by 30.
            Assert.Equal(new[] { "x: 90, y: 170" }, Listed());
            PictureBox picBox = Get<PictureBox>("picBox");
            using (Bitmap shown = new Bitmap(picBox.Width, picBox.Height))
            {
                picBox.DrawToBitmap(shown, new Rectangle(0, 0, shown.Width, shown.Height));
                // The drawn marker covers its listed top-left pixel, while the click point itself,
                // just below the marker, stays blue.
                Assert.NotEqual(Color.Blue.ToArgb(), shown.GetPixel(90, 170).ToArgb());
                Assert.Equal(Color.Blue.ToArgb(), shown.GetPixel(100, 200).ToArgb());
            }
        }

        [Fact]
        public void ClickingASavedMarkerOpensItsFolderInExplorer()
        {
            string bin = Directory.CreateDirectory(Path.Combine(dir, "bin")).FullName;
            string log = Path.Combine(dir, "explorer.log");
            // A shell script named explorer.exe writes its first argument to the log. It is put
            // first on PATH so it takes the place of the explorer the form launches.
            File.WriteAllText(Path.Combine(bin, "explorer.exe"), "#!/bin/sh\nprintf '%s' \"$1\" > '" + log + "'\n");
            Process.Start("chmod", "+x " + Path.Combine(bin, "explorer.exe")).WaitForExit();
            Environment.SetEnvironmentVariable("PATH", bin + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
            string picture = Picture("a.png", 400, 300);
            string folder = Directory.CreateDirectory(Path.Combine(dir, "linked folder")).FullName;
            Seed(picture, Point(90, 170, folder));
            Show();
            Browse(picture);

            // (100, 195) falls inside the seeded marker at (90, 170), since the marker spans 20
            // wide and 30 high from there; no folder picker is answered.
            ClickPicture(100, 195);
            // The launched process runs on its own, so this waits up to five seconds for the log
            // to appear.
            for (int i = 0; i < 50 && !File.Exists(log); i++)
                Thread.Sleep(100);

            Assert.Equal(folder, File.ReadAllText(log));
        }

        [Fact]
        public void ClickingAListRowRemovesThatMarkerAndAsksToSaveOnClosing()
        {
            string picture = Picture("a.png", 400, 300), folder = Path.Combine(dir, "Tom & Jerry");
            Seed(picture, Point(10, 20, dir), Point(300, 40, folder));
            Show();
            Browse(picture);
            CheckedListBox list = Get<CheckedListBox>("chListPoints");

            // Selecting row 0 and raising Click removes the first seeded marker, leaving only
            // (300, 40).
            list.SelectedIndex = 0;
            Raise(list, "OnClick", EventArgs.Empty);
            Assert.Equal(new[] { "x: 300, y: 40" }, Listed());
            // Answer is registered before Close because the save question blocks Close until it is
            // answered.
            Answer(dialog => Press(dialog, "Yes"));
            form.Close();

            Assert.Equal(new[] { "300,40," + folder }, SavedPoints(SavedMarkers().Single()));
        }

        [Fact]
        public void SaveWritesOneEntryAPictureAndNothingWithoutAPicture()
        {
            Show();
            // With no picture open, saving leaves the root empty.
            Get<Button>("btSave").PerformClick();
            Assert.Empty(SavedMarkers());

            // Braces and an ampersand in the name check that the path survives both formatting and
            // XML.
            string picture = Picture("vacanze {2024} & mare.png", 400, 300);
            Browse(picture);
            ClickPicture(100, 200, PickPersonal);
            Get<Button>("btSave").PerformClick();
            ClickPicture(300, 100, PickPersonal);
            // Saving twice must replace the picture's entry, not add a second one; (300, 100) is
            // stored as (290, 70).
            Get<Button>("btSave").PerformClick();

            XElement saved = SavedMarkers().Single();
            Assert.Equal(picture, saved.Element("imagePath").Value);
            Assert.Equal(new[] { "90,170," + personal, "290,70," + personal }, SavedPoints(saved));
        }

        [Fact]
        public void UnsavedMarkersAskBeforeAnotherPictureOrClosing()
        {
            Show();
            Browse(Picture("a.png", 400, 300));
            ClickPicture(100, 200, PickPersonal);
            string caption = null;

            // Answering No to the question moves to the new picture, clears the list and saves
            // nothing.
            Browse(Picture("b.png", 400, 300), dialog => { caption = dialog.Text; Press(dialog, "No"); });
            Assert.Equal("Confermare azione", caption);
            Assert.Empty(Listed());
            Assert.Empty(SavedMarkers());

            // This marker belongs to b.png, and the Yes on closing saves it as that picture's only
            // entry.
            ClickPicture(100, 200, PickPersonal);
            Answer(dialog => Press(dialog, "Yes"));
            form.Close();
            Assert.Equal(new[] { "90,170," + personal }, SavedPoints(SavedMarkers().Single()));
        }

        [Fact]
        public void ReopeningTheSamePictureShowsAndSavesExactlyItsMarkers()
        {
            string picture = Picture("a.png", 400, 300);
            Show();
            Browse(picture);
            ClickPicture(100, 200, PickPersonal);
            Get<Button>("btSave").PerformClick();

            // Reopening loads the saved point once, so the second save still holds one entry with
            // one point.
            Browse(picture);
            Get<Button>("btSave").PerformClick();

            Assert.Equal(new[] { "x: 90, y: 170" }, Listed());
            XElement saved = SavedMarkers().Single();
            Assert.Equal(picture, saved.Element("imagePath").Value);
            Assert.Equal(new[] { "90,170," + personal }, SavedPoints(saved));
        }
    }
}
