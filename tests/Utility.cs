using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Sci.Utility;

namespace QUARORO.Tests
{
    /// <summary>
    /// Drives SciUtility's MainForm as an operator would, under Xvfb: calls its handlers, pumps
    /// its timers, answers its message boxes with the given answers (Cancel when none is left)
    /// and its file dialog with FileToOpen.
    /// </summary>
    public sealed class Utility : IDisposable
    {
        const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;
        public readonly MainForm Form;
        public readonly List<string> Boxes = new List<string>();
        public readonly Queue<DialogResult> Answers = new Queue<DialogResult>();
        public string FileToOpen;
        readonly System.Windows.Forms.Timer _answer = new System.Windows.Forms.Timer { Interval = 100 };

        public Utility(params DialogResult[] answers)
        {
            foreach (var answer in answers) Answers.Enqueue(answer);
            _answer.Tick += (s, e) =>
            {
                foreach (var box in Application.OpenForms.Cast<Form>().ToList())
                {
                    if (box == Form || !box.Modal) continue;
                    var text = box.GetType().GetField("msgbox_text", Private);
                    if (text == null)
                    {
                        // A file dialog: the file name goes into its name box, then Open.
                        box.Controls.OfType<ComboBox>().Where(c => c.GetType() == typeof(ComboBox)).OrderBy(c => c.Top).First().Text = FileToOpen;
                        box.Controls.OfType<Button>().First(b => b.Text == "Open").PerformClick();
                        continue;
                    }
                    Boxes.Add((string)text.GetValue(box));
                    box.DialogResult = Answers.Count > 0 ? Answers.Dequeue() : DialogResult.Cancel;
                }
            };
            _answer.Start();
            Form = new MainForm();
            Form.Show();
        }

        public T Get<T>(string field)
        {
            return (T)typeof(MainForm).GetField(field, Private).GetValue(Form);
        }

        public void Click(string handler)
        {
            var method = typeof(MainForm).GetMethod(handler, Private);
            method.Invoke(Form, new object[] { null, method.GetParameters()[1].ParameterType == typeof(EventArgs) ? EventArgs.Empty : null });
        }

        /// <summary>
        /// The scanner's details, read through the form's own claim.
        /// </summary>
        public QUARORO.Sci.Xml.ScannerDetail Scanner
        {
            get
            {
                var scanner = Get<object>("_sciScanner");
                var xml = (string)scanner.GetType().GetProperty("ScannerXml", Private).GetValue(scanner);
                return (QUARORO.Sci.Xml.ScannerDetail)QUARORO.Sci.Xml.SolveVik.DeserializeObject(xml, typeof(QUARORO.Sci.Xml.ScannerDetail));
            }
        }

        public string State
        {
            get { return Get<ToolStripLabel>("toolStripState").Text; }
        }

        /// <summary>
        /// Runs the form's events until done or the time is up; returns done.
        /// </summary>
        public bool PumpUntil(Func<bool> done, int seconds = 30)
        {
            var deadline = DateTime.Now.AddSeconds(seconds);
            while (!done())
            {
                if (DateTime.Now > deadline) return false;
                Application.DoEvents();
                Thread.Sleep(20);
            }
            return true;
        }

        public void Dispose()
        {
            _answer.Stop();
            if (!Form.IsDisposed) Form.Close();
            Application.DoEvents();
        }
    }
}
