// Stand-in for the SMath.Viewer library, which can't be had here: it keeps the worksheets that the
// runner hands in and shows their text instead of rendering them.
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace SMath.Viewer
{
    public class Worksheets
    {
        internal static string Content = "";

        public Worksheets(Assembly source)
        {
            foreach (var name in source.GetManifestResourceNames())
            {
                if (name.EndsWith(".sm"))
                    Content += name + "\r\n" + new StreamReader(source.GetManifestResourceStream(name)).ReadToEnd() + "\r\n";
            }
        }
    }

    public class Viewer : Form
    {
        public Viewer()
        {
            Controls.Add(new TextBox { Multiline = true, ReadOnly = true, Dock = DockStyle.Fill, Text = Worksheets.Content });
        }
    }
}
