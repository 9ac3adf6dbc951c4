[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace ECULogger.Tests;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

// Shared test set-up: the registry settings the start step installs, the form as the program
// creates it, access to its private members, and answers to the message boxes it shows.
static class Fixture
{
    public static readonly string Root = FindRoot(AppDomain.CurrentDomain.BaseDirectory);
    const BindingFlags All = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

    static Fixture()
    {
        Install(Path.Combine(Root, "settings/registry/CurrentUser"), Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".mono/registry/CurrentUser"));
        Install(Path.Combine(Root, "settings/registry/LocalMachine"), "/etc/mono/registry/LocalMachine");
        // the most-recent lists a run of the program left: a newer database there would be reloaded with a message box
        Microsoft.Win32.Registry.CurrentUser.DeleteSubKeyTree(@"SOFTWARE\PelreRen Srl\ECUCommClient\ECULogger", false);
    }

    static string FindRoot(string dir) => File.Exists(Path.Combine(dir, "ECULogger.csproj")) ? dir : FindRoot(Path.GetDirectoryName(dir.TrimEnd('/')));

    static void Install(string from, string to)
    {
        foreach (string file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
        {
            string target = Path.Combine(to, file.Substring(from.Length + 1));
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            if (!File.Exists(target)) File.Copy(file, target);
        }
    }

    public static string Example(string name) => Path.Combine(Root, "examples", name);

    public static CMainForm NewForm()
    {
        var form = new CMainForm();
        _ = form.Handle;
        // the form's status timer is never stopped: a disposed form must skip its ticks as a closed one does
        form.Disposed += (s, e) => Set(form, "m_bDataTransferECU", true);
        return form;
    }

    public static object Call(object target, string method, params object[] args) =>
        target.GetType().GetMethod(method, All).Invoke(target, args);

    public static T Get<T>(object target, string field) => (T)target.GetType().GetField(field, All).GetValue(target);

    public static void Set(object target, string field, object value) => target.GetType().GetField(field, All).SetValue(target, value);

    // Answers every dialog the action opens with the given result and returns the texts that they showed.
    public static List<string> Answering(DialogResult answer, Action action)
    {
        var texts = new List<string>();
        var timer = new Timer { Interval = 50 };
        timer.Tick += (s, e) =>
        {
            foreach (Form dialog in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList())
            {
                texts.Add(string.Join("\n", Texts(dialog)));
                dialog.DialogResult = answer;
            }
        };
        timer.Start();
        try { action(); }
        finally { timer.Dispose(); }
        return texts;
    }

    static IEnumerable<Control> AllControls(Control c) => new[] { c }.Concat(c.Controls.Cast<Control>().SelectMany(AllControls));

    // Answers the dialogs the action opens in turn: each step clicks the control of that name or text,
    // or types a path (starting with '/') into a file dialog and confirms it; a dialog left without
    // steps is cancelled. Returns the dialogs' texts.
    public static List<string> Clicking(Action action, params string[] steps)
    {
        var texts = new List<string>();
        var queue = new Queue<string>(steps);
        Form last = null;
        var timer = new Timer { Interval = 50 };
        timer.Tick += (s, e) =>
        {
            var dialog = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal && f.Visible);
            if (dialog == null || dialog == last) return;
            last = dialog;
            var controls = AllControls(dialog).ToList();
            texts.Add(string.Join("\n", controls.Select(c => c.Text).Where(t => t != "")));
            while (queue.Count > 0 && dialog.DialogResult == DialogResult.None)
            {
                string step = queue.Dequeue();
                if (step.StartsWith("/"))
                {
                    controls.OfType<ComboBox>().Last(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = step;
                    step = ((Control)dialog.AcceptButton).Text;
                }
                var target = controls.First(c => c.Name == step || c.Text == step);
                if (target is RadioButton radio) radio.PerformClick(); else ((IButtonControl)target).PerformClick();
            }
            if (dialog.DialogResult == DialogResult.None && queue.Count == 0) dialog.DialogResult = DialogResult.Cancel;
        };
        timer.Start();
        try { action(); }
        finally { timer.Dispose(); }
        return texts;
    }

    // Mono's message box draws its text, kept in msgbox_text, rather than showing it in a control
    static IEnumerable<string> Texts(Control c) => new[] { c.Text, c.GetType().GetField("msgbox_text", All)?.GetValue(c) as string }.Concat(c.Controls.Cast<Control>().SelectMany(Texts)).Where(t => !string.IsNullOrEmpty(t));

    // Runs the form's message loop until the condition holds or the time runs out.
    public static bool WaitFor(Func<bool> condition, int ms = 20000)
    {
        var end = DateTime.Now.AddMilliseconds(ms);
        while (!condition() && DateTime.Now < end)
        {
            Application.DoEvents();
            System.Threading.Thread.Sleep(10);
        }
        return condition();
    }
}
