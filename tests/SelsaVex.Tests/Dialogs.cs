using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SelsaVex.Tests
{
    /// <summary>
    /// Answers, from the test, the Windows Forms dialogs a command opens: each answer is given the
    /// next form shown, in order. A form shown with no answer left is closed, and counts as one.
    /// </summary>
    internal sealed class FormAnswers : IDisposable
    {
        private readonly Queue<Action<Form>> answers;
        private readonly HashSet<Form> seen = new HashSet<Form>();

        public List<string> Shown { get; } = new List<string>();

        public FormAnswers(params Action<Form>[] answers)
        {
            this.answers = new Queue<Action<Form>>(answers);
            Application.Idle += AnswerNewForms;
        }

        private void AnswerNewForms(object sender, EventArgs e)
        {
            foreach (Form form in Application.OpenForms.Cast<Form>().Where(form => form.Visible && seen.Add(form)).ToList())
            {
                // Mono's MessageBox draws its text itself, with no label.
                string message = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(form) as string;
                Shown.Add(form.Text + ": " + (message ?? string.Join(" | ", AllControls(form).OfType<Label>().Select(label => label.Text))));
                Action<Form> answer = answers.Count > 0 ? answers.Dequeue() : (f => f.Close());
                form.BeginInvoke(new Action(() => answer(form)));
            }
        }

        public void Dispose() => Application.Idle -= AnswerNewForms;

        internal static IEnumerable<Control> AllControls(Control parent) =>
            parent.Controls.Cast<Control>().SelectMany(control => new[] { control }.Concat(AllControls(control)));

        /// <summary>Presses the button with this text.</summary>
        public static Action<Form> Press(string buttonText) =>
            form => AllControls(form).OfType<Button>().First(button => button.Text == buttonText).PerformClick();

        /// <summary>Presses a key in the control as the window system brings it: a key-down message.</summary>
        public static void Key(Control control, Keys key) =>
            typeof(Control).GetMethod("WndProc", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(control, new object[] { Message.Create(control.Handle, 0x100, (IntPtr)key, IntPtr.Zero) });

        /// <summary>Types into the first text box, then presses OK.</summary>
        public static Action<Form> Type(string text) => form =>
        {
            AllControls(form).OfType<TextBox>().First().Text = text;
            Press("OK")(form);
        };
    }
}
