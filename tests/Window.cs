using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

// Every test starts the one program in this process and points RAPI_DEVICE at its own device.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace HPUpdateTool.Tests
{
    /// <summary>
    /// Starts the program as its Main does, on an STA thread running the form's own message loop,
    /// and drives the form from the test's thread through Invoke.
    /// </summary>
    public sealed class Window : IDisposable
    {
        private const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;
        private readonly Thread ui;
        public readonly Form1 Form;

        public Window()
        {
            ui = new Thread(() => typeof(Form1).Assembly.EntryPoint.Invoke(null, null));
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            Form1 form = null;
            Wait(() => (form = Application.OpenForms.OfType<Form1>().FirstOrDefault()) != null && form.IsHandleCreated);
            Form = form;
        }

        public T Get<T>(Func<T> read)
        {
            return (T)Form.Invoke(read);
        }

        public void Do(Action action)
        {
            Form.Invoke(action);
        }

        public T Control<T>(string name)
        {
            return (T)typeof(Form1).GetField(name, Private).GetValue(Form);
        }

        public object Call(string method, params object[] args)
        {
            return typeof(Form1).GetMethod(method, Private).Invoke(Form, args);
        }

        /// <summary>
        /// Runs a handler on the UI thread without waiting for it, as a click does, so that a dialog
        /// it opens does not hold up the test.
        /// </summary>
        public void Click(string handler)
        {
            Form.BeginInvoke(new Action(() => Call(handler, Form, EventArgs.Empty)));
        }

        /// <summary>
        /// Fills in the form as the Browse buttons do, an empty path leaving its box unticked, and
        /// presses Update.
        /// </summary>
        public void Update(string image, string background, bool install = false)
        {
            Do(() =>
            {
                Control<TextBox>("image_textBox").Text = image;
                Control<CheckBox>("image_checkBox").Checked = image != "";
                Control<TextBox>("png_textBox").Text = background;
                Control<CheckBox>("png_checkBox").Checked = background != "";
                Control<CheckBox>("install_checkBox").Checked = install;
            });
            Click("imageUpdate_button_Click");
        }

        public string Status
        {
            get { return Get(() => Control<Label>("update_label").Text); }
        }

        public string Target
        {
            get { return Get(() => Control<Label>("targetLabel").Text); }
        }

        /// <summary>
        /// Waits for the next window other than Form1, hands it to answer on the UI thread and returns
        /// what answer returns.
        /// </summary>
        public T Dialog<T>(Func<Form, T> answer)
        {
            Form dialog = null;
            Wait(() => (dialog = Get(() => Application.OpenForms.Cast<Form>().FirstOrDefault(f => f != Form && f.Visible))) != null);
            return Get(() => answer(dialog));
        }

        /// <summary>
        /// Closes the next MessageBox and returns its text.
        /// </summary>
        public string MessageBox()
        {
            return Dialog(box =>
            {
                string text = (string)box.GetType().GetField("msgbox_text", Private).GetValue(box);
                box.Close();
                return text;
            });
        }

        public static IEnumerable<Control> Descendants(Control parent)
        {
            foreach (Control child in parent.Controls)
            {
                yield return child;
                foreach (Control grandChild in Descendants(child))
                    yield return grandChild;
            }
        }

        public static void Wait(Func<bool> condition, int seconds = 20)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                Assert.True(DateTime.Now < end, "timed out waiting");
                Thread.Sleep(100);
            }
        }

        public bool Closed
        {
            get { return !ui.IsAlive; }
        }

        public void Dispose()
        {
            if (ui.IsAlive)
                Form.BeginInvoke(new Action(Form.Close));
            ui.Join(10000);
        }
    }
}
