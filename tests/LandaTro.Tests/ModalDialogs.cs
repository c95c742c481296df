using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace LandaTro.Tests
{
    /// <summary>
    /// Runs a call on the one thread that Windows Forms uses in the tests, and closes every modal
    /// window it opens (or answers it), so that no test waits on a dialog. Returns the title and
    /// text of each window met.
    /// </summary>
    static class ModalDialogs
    {
        static readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();

        static ModalDialogs()
        {
            var ui = new Thread(() => { foreach (Action a in queue.GetConsumingEnumerable()) a(); }) { IsBackground = true };
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
        }

        public static List<string> CloseAll(Action call, Action<Form> answer = null)
        {
            List<string> seen = null;
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                queue.Add(() =>
                {
                    try { seen = Run(call, answer ?? (f => f.Close())); } catch (Exception e) { error = e; } finally { done.Set(); }
                });
                done.Wait();
            }
            if (error != null) throw new TargetInvocationException(error);
            return seen;
        }

        static List<string> Run(Action call, Action<Form> answer)
        {
            var seen = new List<string>();
            using (var timer = new System.Windows.Forms.Timer { Interval = 20 })
            {
                timer.Tick += (s, e) =>
                {
                    foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList())
                    {
                        seen.Add(Describe(f));
                        answer(f);
                    }
                };
                timer.Start();
                call();
            }
            return seen;
        }

        static string Describe(Control c)
        {
            // Mono's message box paints its text from a private field rather than a label.
            var field = c.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
            string text = c.Text + " " + field?.GetValue(c);
            foreach (Control child in c.Controls) text += " " + Describe(child);
            return text;
        }
    }
}
