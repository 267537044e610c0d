/*
 * Calls the runner's hidden entry point and assembly-resolve handler by reflection and checks
 * which windows they open. CloseForms records and closes each form a Windows Forms timer finds, so
 * modal windows can't block a test; an empty record means nothing was shown.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace Runner.Tests
{
    public class ProgramTests
    {
        private const BindingFlags Hidden = BindingFlags.NonPublic | BindingFlags.Static;

        private static readonly Type program = Type.GetType("Runner.Program, Runner", true);

        /// <summary>
        /// The private static Resolver is bound as a handler so tests can call it directly with
        /// names they choose.
        /// </summary>
        private static readonly ResolveEventHandler resolver = (ResolveEventHandler)Delegate.CreateDelegate(
            typeof(ResolveEventHandler), program.GetMethod("Resolver", Hidden));

        // Runs the action while a timer closes each open form, noting its title and first control's text.
        private static string CloseForms(Action action)
        {
            var seen = "";
            // Its ticks arrive only while the action pumps messages, such as inside a modal dialog
            // or a running message loop.
            var timer = new Timer { Interval = 500, Enabled = true };
            timer.Tick += (sender, args) =>
            {
                // ToList takes a copy, because closing a form removes it from OpenForms while the
                // loop is walking it.
                foreach (var form in Application.OpenForms.Cast<Form>().ToList())
                {
                    seen += form.Text + form.Controls[0].Text;
                    form.Close();
                }
            };
            action();
            // Disposing stops ticks that would otherwise close windows opened by later tests.
            timer.Dispose();
            return seen;
        }

        [Fact]
        public void StartShowsWorksheets()
        {
            var seen = CloseForms(() => program.GetMethod("Main", Hidden).Invoke(null, new object[] { null }));

            // These strings come from the viewer's text box, which lists each .sm resource name, a
            // line break and then its contents.
            Assert.Contains("example.sm\r\n", seen);
            Assert.Contains("<input>x:=2</input>", seen);
        }

        [Fact]
        public void ResolverLoadsPackedLibraryOnceUnderAnyCulture()
        {
            // Reads the library from "temp" again, whatever ran before.
            ((IDictionary)program.GetField("assemblies", Hidden).GetValue(null)).Clear();
            CultureInfo.CurrentUICulture = new CultureInfo("en-US");
            AppDomain.CurrentDomain.AssemblyResolve += resolver;
            var args = new ResolveEventArgs("SMath.Viewer, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null");
            Assembly first = null, second = null;

            // An empty record means no error window appeared, and the second call must return the
            // very instance the first one loaded.
            Assert.Empty(CloseForms(() => { first = resolver(null, args); second = resolver(null, args); }));
            Assert.Equal("SMath.Viewer", first.GetName().Name);
            Assert.Same(first, second);
        }

        [Fact]
        public void ResolverReportsLibraryThatIsNotPacked()
        {
            Assembly result = null;

            // The first lookup of an unknown name shows a window and yields null.
            Assert.NotEmpty(CloseForms(() => result = resolver(null, new ResolveEventArgs("Missing.Library"))));
            Assert.Null(result);
            // A library is reported once, and a translation that isn't packed not at all.
            Assert.Empty(CloseForms(() => resolver(null, new ResolveEventArgs("Missing.Library"))));
            Assert.Empty(CloseForms(() => result = resolver(null, new ResolveEventArgs("Runner.resources, Culture=de-DE"))));
            Assert.Null(result);
        }
    }
}
