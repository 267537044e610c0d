using System;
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

        // Runs the action while a timer closes each open form, noting its title and first control's text.
        private static string CloseForms(Action action)
        {
            var seen = "";
            var timer = new Timer { Interval = 500, Enabled = true };
            timer.Tick += (sender, args) =>
            {
                foreach (var form in Application.OpenForms.Cast<Form>().ToList())
                {
                    seen += form.Text + form.Controls[0].Text;
                    form.Close();
                }
            };
            action();
            timer.Dispose();
            return seen;
        }

        [Fact]
        public void StartShowsWorksheets()
        {
            var seen = CloseForms(() => program.GetMethod("Main", Hidden).Invoke(null, new object[] { null }));

            Assert.Contains("example.sm\r\n", seen);
            Assert.Contains("<input>x:=2</input>", seen);
        }
    }
}
