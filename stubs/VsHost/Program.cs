// STAND-IN for Visual Studio, the package's host, which these machines lack. It does the host's
// part and no more: loads the package from its installed layout, sites it with the shell's
// services, runs the commands named on its command line as Visual Studio does (QueryStatus, then
// Exec when the command is visible and enabled), frames tool windows as Windows Forms windows and
// prints what the package asks of the shell. The user's answers to dialogs are read from standard
// input, one line each ("ok", "cancel", "yes", "no" or the text to type); none left means cancel.
//
// VsHost.exe [--install DIR] [--solution S.sln] [--doc FILE[:LINE[:COLUMN]]] [--explorer-active]
//            [--select PROJECT[/ITEM]] [--release NAME] [--after-startup] COMMAND...
// COMMAND: a PkgCmdIdList name (or a hexadecimal id), SetAsStartPage (the priority command 0x44C),
//          EndZombie, or Select:NAME (the user selects that node in the workspace explorer).
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Forms;
using Castle.DynamicProxy;
using EnvDTE;
using EnvDTE80;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using QuavaNex.VisualStudio.Common.Application.Services;
using IOleServiceProvider = Microsoft.VisualStudio.OLE.Interop.IServiceProvider;
using Window = EnvDTE.Window;

namespace VsHost
{
    /// <summary>Answers an interface's calls from a table of handlers by member name.</summary>
    internal sealed class Calls : IInterceptor
    {
        private static readonly ProxyGenerator Generator = new ProxyGenerator();
        private readonly Dictionary<string, Func<object[], object>> _handlers;

        private Calls(Dictionary<string, Func<object[], object>> handlers)
        {
            _handlers = handlers;
        }

        public static T Make<T>(Dictionary<string, Func<object[], object>> handlers, params Type[] more)
        {
            return (T)Generator.CreateInterfaceProxyWithoutTarget(typeof(T), more, new Calls(handlers));
        }

        public void Intercept(IInvocation invocation)
        {
            // Members with no handler do nothing: value results get their default, so every
            // HRESULT method returns 0 and reports success, and reference results stay null, where
            // Visual Studio's services would do real work. Handlers set out and ref parameters by
            // writing into the argument array, which DynamicProxy copies back to the caller.
            if (_handlers.TryGetValue(invocation.Method.Name, out var handler))
                invocation.ReturnValue = handler(invocation.Arguments);
            else if (invocation.Method.ReturnType.IsValueType && invocation.Method.ReturnType != typeof(void))
                invocation.ReturnValue = Activator.CreateInstance(invocation.Method.ReturnType);
        }
    }

    /// <summary>The active document: its lines and caret; edits are written back to the file.</summary>
    internal sealed class EditorDocument
    {
        public EditorDocument(string path, int line, int column)
        {
            Path = System.IO.Path.GetFullPath(path);
            Line = line;
            Column = column;
        }

        public string Path { get; }
        public int Line { get; set; }
        public int Column { get; set; }
        public List<string> Lines => File.ReadAllText(Path).Replace("\r\n", "\n").Split('\n').ToList();

        /// <summary>
        /// Unlike Visual Studio, whose TextSelection.Insert changes the editor buffer and leaves
        /// the file unsaved, this rewrites the whole file at once with \n line ends. Example: line
        /// "ab", column 2, text "X\nY" gives lines "aX" and "Yb"; Line grows by 1 and Column
        /// becomes 2, just after the Y.
        /// </summary>
        public void Insert(string text)
        {
            var lines = Lines;
            var current = lines[Line - 1];
            var column = Math.Min(Column - 1, current.Length);
            var inserted = (current.Substring(0, column) + text + current.Substring(column)).Split('\n');
            lines.RemoveAt(Line - 1);
            lines.InsertRange(Line - 1, inserted);
            File.WriteAllText(Path, string.Join("\n", lines));
            Line += inserted.Length - 1;
            Column = inserted[inserted.Length - 1].Length - (current.Length - column) + 1;
            Console.WriteLine("[Editor] inserted {0} line(s) in {1}", inserted.Length - 1, Path);
        }
    }

    internal sealed class AnalyticsService : IAnalyticsService
    {
        public Task SendEventAsync(string eventName)
        {
            Console.WriteLine("[Analytics] " + eventName);
            return Task.FromResult(0);
        }
    }

    internal sealed class Host : IOleServiceProvider, System.IServiceProvider
    {
        private readonly Dictionary<Type, object> _services = new Dictionary<Type, object>();
        private readonly Dictionary<Type, object> _promoted = new Dictionary<Type, object>();
        private readonly List<IVsShellPropertyEvents> _shellSinks = new List<IVsShellPropertyEvents>();
        private readonly ArrayList _taskProviders = new ArrayList();
        private readonly Dictionary<string, IVsOutputWindowPane> _panes = new Dictionary<string, IVsOutputWindowPane>();
        private readonly string _solution;
        private readonly string _selected;
        private readonly bool _explorerActive;
        private bool _zombie;
        private readonly List<ToolWindowPane> _framed = new List<ToolWindowPane>();
        private EditorDocument _document;

        public Host(Dictionary<string, string> options)
        {
            options.TryGetValue("solution", out _solution);
            options.TryGetValue("select", out _selected);
            _explorerActive = options.ContainsKey("explorer-active");
            _zombie = !options.ContainsKey("after-startup");
            if (options.TryGetValue("doc", out var doc))
            {
                var parts = Regex.Match(doc, @"^(.*?)(?::(\d+))?(?::(\d+))?$");
                _document = new EditorDocument(parts.Groups[1].Value, parts.Groups[2].Success ? int.Parse(parts.Groups[2].Value) : 1, parts.Groups[3].Success ? int.Parse(parts.Groups[3].Value) : 1);
            }
            var dte = MakeDte();
            _services.Add(typeof(DTE), dte);
            _services.Add(typeof(SDTE), dte);
            // The shell answers only the property id that _zombie holds, null for every other id;
            // IsPackageLoaded reports no package and LoadPackage fails with a negative HRESULT for
            // every package, where Visual Studio would load an installed one.
            _services.Add(typeof(SVsShell), Calls.Make<IVsShell>(new Dictionary<string, Func<object[], object>>
            {
                ["AdviseShellPropertyChanges"] = a => { _shellSinks.Add((IVsShellPropertyEvents)a[0]); a[1] = (uint)_shellSinks.Count; return 0; },
                ["GetProperty"] = a => { a[1] = (int)a[0] == -9014 ? (object)_zombie : null; return 0; },
                ["UnadviseShellPropertyChanges"] = a => { Console.WriteLine("[Shell] unadvised shell property events " + a[0]); return 0; },
                ["IsPackageLoaded"] = a => { a[1] = null; return 0; },
                ["LoadPackage"] = a => { Console.WriteLine("[Shell] LoadPackage {0}: not installed", a[0]); a[1] = null; return -2147467259; }
            }));
            _services.Add(typeof(SVsRegisterPriorityCommandTarget), Calls.Make<IVsRegisterPriorityCommandTarget>(new Dictionary<string, Func<object[], object>>
            {
                ["RegisterPriorityCommandTarget"] = a => { Console.WriteLine("[Shell] priority command target registered"); a[2] = 1u; return 0; }
            }));
            // The selection has no hierarchy and no selection container; the item id only tells
            // whether a solution was given.
            var selection = Calls.Make<IVsMonitorSelection>(new Dictionary<string, Func<object[], object>>
            {
                ["GetCurrentSelection"] = a => { a[0] = IntPtr.Zero; a[1] = _solution == null ? 0xFFFFFFFFu : 0xFFFFFFFEu; a[2] = null; a[3] = IntPtr.Zero; return 0; }
            });
            _services.Add(typeof(SVsShellMonitorSelection), selection);
            _services.Add(typeof(IVsMonitorSelection), selection);
            _services.Add(typeof(SVsSolution), Calls.Make<IVsSolution>(new Dictionary<string, Func<object[], object>>
            {
                ["GetSolutionInfo"] = a => { a[0] = _solution == null ? null : Path.GetDirectoryName(Path.GetFullPath(_solution)) + Path.DirectorySeparatorChar; a[1] = _solution; return 0; }
            }));
            _services.Add(typeof(STrackSelection), Calls.Make<ITrackSelection>(new Dictionary<string, Func<object[], object>>
            {
                ["OnSelectChange"] = a =>
                {
                    var container = (ISelectionContainer)a[0];
                    container.CountObjects(0, out var count);
                    var objects = new object[count];
                    container.GetObjects(0, count, objects);
                    Console.WriteLine("[Properties] " + string.Join(", ", objects));
                    return 0;
                }
            }));
            // Message boxes are only printed, never shown, and each answers 1 whatever its
            // buttons; the browse dialog instead takes a line from standard input, and an empty
            // line or cancel gives a negative HRESULT.
            _services.Add(typeof(SVsUIShell), Calls.Make<IVsUIShell>(new Dictionary<string, Func<object[], object>>
            {
                ["CreateToolWindow"] = a => { a[9] = MakeFrame((ToolWindowPane)a[2]); return 0; },
                ["ShowMessageBox"] = a => { Console.WriteLine("[MessageBox] {0}: {1}", a[2], a[3]); a[10] = 1; return 0; },
                ["GetDirectoryViaBrowseDlg"] = a =>
                {
                    var info = ((VSBROWSEINFOW[])a[0])[0];
                    var answer = Answer("[Browse] " + info.pwzDlgTitle);
                    if (answer == "" || answer == "cancel")
                        return -2147467260;
                    var chars = (Path.GetFullPath(answer) + "\0").ToCharArray();
                    Marshal.Copy(chars, 0, info.pwzDirName, chars.Length);
                    return 0;
                }
            }));
            _services.Add(typeof(SVsSettingsManager), Calls.Make<IVsSettingsManager>(new Dictionary<string, Func<object[], object>>
            {
                ["GetReadOnlySettingsStore"] = a =>
                {
                    // Only ReleaseName under QuavaNex\Analytics exists, taken from --release
                    // (R2026x by default); every other string reports a negative HRESULT, and the
                    // scope the package asks for is ignored.
                    a[1] = Calls.Make<IVsSettingsStore>(new Dictionary<string, Func<object[], object>>
                    {
                        ["GetString"] = b => { b[2] = b[0] as string == "QuavaNex\\Analytics" && b[1] as string == "ReleaseName" ? options["release"] : null; return b[2] == null ? -2147024894 : 0; }
                    });
                    return 0;
                }
            }));
            _services.Add(typeof(SVsOutputWindow), Calls.Make<IVsOutputWindow>(new Dictionary<string, Func<object[], object>>
            {
                ["CreatePane"] = a =>
                {
                    var name = (string)a[1];
                    _panes[a[0].ToString()] = Calls.Make<IVsOutputWindowPane>(new Dictionary<string, Func<object[], object>>
                    {
                        ["OutputStringThreadSafe"] = b => { Console.Write("[Output:" + name + "] " + b[0]); return 0; }
                    });
                    return 0;
                },
                ["GetPane"] = a => { _panes.TryGetValue(a[0].ToString(), out var pane); a[1] = pane; return pane == null ? -2147467259 : 0; }
            }));
            _services.Add(typeof(SVsTaskList), _taskProviders);
            _services.Add(typeof(IAnalyticsService), new AnalyticsService());
            _services.Add(typeof(IServiceContainer), Calls.Make<IServiceContainer>(Table(("AddService", a =>
            {
                Console.WriteLine("[Shell] promoted service " + ((Type)a[0]).FullName);
                _promoted[(Type)a[0]] = a[1];
                return null;
            }))));
        }

        public object GetService(Type serviceType)
        {
            return _services.TryGetValue(serviceType, out var service) || _promoted.TryGetValue(serviceType, out service) ? service : null;
        }

        /// <summary>
        /// Visual Studio's provider answers QueryService by service GUID; this one refuses every
        /// query, so services reach the package only through the managed GetService, which the
        /// ServiceProvider stub prefers when the provider is also managed.
        /// </summary>
        int IOleServiceProvider.QueryService(ref Guid guidService, ref Guid riid, out IntPtr ppvObject)
        {
            ppvObject = IntPtr.Zero;
            return -2147467262;
        }

        private static string Answer(string question)
        {
            var answer = (Console.In.ReadLine() ?? "cancel").Trim();
            Console.WriteLine("{0} -> {1}", question, answer);
            return answer;
        }

        /// <summary>Answers each modal Windows Forms dialog from standard input.</summary>
        public static void AnswerDialogs(object sender, EventArgs e)
        {
            foreach (var form in System.Windows.Forms.Application.OpenForms.Cast<Form>().Where(f => f.Modal && f.Tag == null).ToList())
            {
                form.Tag = "answered";
                var answer = Answer("[Dialog] " + form.Text);
                if (Enum.TryParse(answer, true, out DialogResult result) && answer.Length > 0 && !char.IsDigit(answer[0]))
                {
                    form.DialogResult = result;
                    continue;
                }
                var box = form.Controls.OfType<TextBox>().FirstOrDefault();
                if (box != null)
                    box.Text = answer;
                form.DialogResult = DialogResult.OK;
            }
        }

        private IVsWindowFrame MakeFrame(ToolWindowPane pane)
        {
            Form form = null;
            return Calls.Make<IVsWindowFrame>(new Dictionary<string, Func<object[], object>>
            {
                ["Show"] = a =>
                {
                    Console.WriteLine("[Frame] Show " + pane.Caption);
                    if (form == null && pane.Window is Control control)
                    {
                        _framed.Add(pane);
                        form = new Form { Text = pane.Caption, Width = 400, Height = 500 };
                        control.Dock = DockStyle.Fill;
                        form.Controls.Add(control);
                    }
                    form?.Show();
                    System.Windows.Forms.Application.DoEvents();
                    return 0;
                },
                ["SetProperty"] = a => { Console.WriteLine("[Frame] {0}: property {1} = {2}", pane.Caption, a[0], a[1]); return 0; }
            });
        }

        /// <summary>Prints what a window shows: tree nodes, list items and toolbar items.</summary>
        private static void PrintWindow(string caption, Control control)
        {
            IEnumerable<string> shown = new string[0];
            if (control is TreeView tree)
                shown = Flatten(tree.Nodes).Select(n => n.FullPath.Replace("\\", " > "));
            else if (control is ListBox list)
                shown = list.Items.Cast<object>().Select(i => i.ToString());
            else if (control is ToolStrip strip)
                shown = strip.Items.Cast<ToolStripItem>().Select(i => "button " + i.Text);
            foreach (var line in shown)
                Console.WriteLine("[Window {0}] {1}", caption, line);
            foreach (Control child in control.Controls)
                PrintWindow(caption, child);
        }

        /// <summary>Prints the framed windows, the tasks of the error list and where the caret stands.</summary>
        public void PrintState()
        {
            foreach (var pane in _framed)
                PrintWindow(pane.Caption, (Control)pane.Window);
            foreach (TaskProvider provider in _taskProviders)
                foreach (ErrorTask task in provider.Tasks.OfType<ErrorTask>())
                    Console.WriteLine("[ErrorList] {0} {1}({2}): {3}", task.ErrorCategory, task.Document, task.Line + 1, task.Text);
            if (_document != null)
                Console.WriteLine("[Editor] caret {0}:{1}:{2}", _document.Path, _document.Line, _document.Column);
        }

        /// <summary>Selects, as the user would, the first node of that name in a framed tree.</summary>
        public void SelectNode(string name)
        {
            foreach (var tree in _framed.SelectMany(p => Trees((Control)p.Window)))
            {
                var node = Flatten(tree.Nodes).FirstOrDefault(n => n.Text == name);
                if (node != null)
                {
                    tree.SelectedNode = node;
                    return;
                }
            }
            Console.WriteLine("[Host] no node " + name);
        }

        private static IEnumerable<TreeView> Trees(Control control)
        {
            return (control is TreeView tree ? new[] { tree } : new TreeView[0]).Concat(control.Controls.Cast<Control>().SelectMany(Trees));
        }

        private static IEnumerable<TreeNode> Flatten(TreeNodeCollection nodes)
        {
            return nodes.Cast<TreeNode>().SelectMany(n => new[] { n }.Concat(Flatten(n.Nodes)));
        }

        public void EndZombie()
        {
            _zombie = false;
            foreach (var sink in _shellSinks.ToList())
                sink.OnShellPropertyChange(-9014, false);
        }

        private static Dictionary<string, Func<object[], object>> Table(params (string, Func<object[], object>)[] entries)
        {
            return entries.ToDictionary(e => e.Item1, e => e.Item2);
        }

        private static Properties MakeProperties(string owner)
        {
            return Calls.Make<Properties>(Table(("Item", a =>
            {
                // Setting a project property only prints it; nothing is stored, so reading Value
                // back gives null.
                Func<object[], object> set = b => { Console.WriteLine("[Project {0}] {1} = {2}", owner, a[0], b[0]); return null; };
                return Calls.Make<Property>(Table(("let_Value", set), ("set_Value", set)));
            })));
        }

        private List<Project> Projects()
        {
            if (_solution == null)
                return new List<Project>();
            var folder = Path.GetDirectoryName(Path.GetFullPath(_solution));
            // Projects come only from the Project lines of the .sln, read anew on each call, with
            // a name and a path but no items; Save only prints.
            return Regex.Matches(File.ReadAllText(_solution), "^Project\\(\"[^\"]*\"\\)\\s*=\\s*\"([^\"]+)\",\\s*\"([^\"]+)\"", RegexOptions.Multiline).Cast<Match>()
                .Select(m => Calls.Make<Project>(Table(
                    ("get_Name", a => m.Groups[1].Value),
                    ("get_FileName", a => Path.GetFullPath(Path.Combine(folder, m.Groups[2].Value.Replace('\\', Path.DirectorySeparatorChar)))),
                    ("get_Properties", a => MakeProperties(m.Groups[1].Value)),
                    ("Save", a => { Console.WriteLine("[Project {0}] saved", m.Groups[1].Value); return null; })))).ToList();
        }

        private Document MakeDocument()
        {
            var document = _document;
            var selection = Calls.Make<TextSelection>(Table(
                ("get_ActivePoint", a => Calls.Make<VirtualPoint>(Table(("get_Line", b => document.Line), ("get_LineCharOffset", b => document.Column)))),
                ("GotoLine", a => { document.Line = (int)a[0]; document.Column = 1; return null; }),
                ("MoveToLineAndOffset", a => { document.Line = (int)a[0]; document.Column = (int)a[1]; return null; }),
                ("Insert", a => { document.Insert((string)a[0]); return null; })));
            var end = Calls.Make<TextPoint>(Table());
            var textDocument = Calls.Make<TextDocument>(Table(
                ("get_EndPoint", a => end),
                ("get_StartPoint", a => Calls.Make<TextPoint>(Table(("CreateEditPoint", b => Calls.Make<EditPoint>(Table(("GetText", c => string.Join("\n", document.Lines))))))))));
            return Calls.Make<Document>(Table(
                ("get_FullName", a => document.Path),
                ("get_Name", a => Path.GetFileName(document.Path)),
                ("get_Path", a => Path.GetDirectoryName(document.Path) + Path.DirectorySeparatorChar),
                ("get_Selection", a => selection),
                ("Object", a => textDocument)));
        }

        private DTE2 MakeDte()
        {
            var documentWindow = Calls.Make<Window>(Table());
            var explorerWindow = Calls.Make<Window>(Table());
            var explorer = Calls.Make<UIHierarchy>(Table(
                ("get_Parent", a => explorerWindow),
                ("get_SelectedItems", a =>
                {
                    var parts = (_selected ?? "").Split(new[] { '/' }, 2);
                    var project = Projects().FirstOrDefault(p => p.Name == parts[0]);
                    if (project == null)
                        return new UIHierarchyItem[0];
                    // A project name alone selects the project's node.
                    var item = parts.Length < 2 ? project : (object)Calls.Make<ProjectItem>(Table(("get_ContainingProject", b => project), ("get_Name", b => parts[1])));
                    return new[] { Calls.Make<UIHierarchyItem>(Table(("get_Name", b => parts.Last()), ("get_Object", b => item))) };
                })));
            var toolWindows = Calls.Make<ToolWindows>(Table(("get_SolutionExplorer", a => explorer)));
            var itemOperations = Calls.Make<ItemOperations>(Table(
                ("OpenFile", a =>
                {
                    Console.WriteLine("[DTE] OpenFile " + a[0]);
                    _document = new EditorDocument((string)a[0], 1, 1);
                    return documentWindow;
                }),
                ("Navigate", a => { Console.WriteLine("[DTE] Navigate " + a[0]); return null; })));
            var solution = Calls.Make<Solution>(Table(
                ("get_FullName", a => _solution == null ? "" : Path.GetFullPath(_solution)),
                ("get_Projects", a => Calls.Make<EnvDTE.Projects>(Table(("GetEnumerator", b => Projects().GetEnumerator()))))));
            // Assigning Bindings only prints them; the binding is not kept, where Visual Studio
            // would bind the shortcut.
            var commands = Calls.Make<Commands>(Table(("Item", a => Calls.Make<Command>(Table(
                ("set_Bindings", b =>
                {
                    Console.WriteLine("[Commands] {0} ({1}) bound to {2}", a[0], a[1], b[0] is object[] many ? string.Join(", ", many) : b[0]);
                    return null;
                }))))));
            // RegistryRoot and Version are fixed at 17.0 whatever is installed; ExecuteCommand and
            // ItemOperations.Navigate only print their arguments, and OpenFile makes the file the
            // active document at 1:1 without showing it in any window.
            return Calls.Make<DTE2>(Table(
                ("get_RegistryRoot", a => @"Software\Microsoft\VisualStudio\17.0"),
                ("get_Version", a => "17.0"),
                ("get_Solution", a => solution),
                ("get_ActiveDocument", a => _document == null ? null : MakeDocument()),
                ("get_ActiveWindow", a => _explorerActive ? explorerWindow : documentWindow),
                ("get_ToolWindows", a => toolWindows),
                ("get_ItemOperations", a => itemOperations),
                ("get_Commands", a => commands),
                ("ExecuteCommand", a => { Console.WriteLine("[DTE] ExecuteCommand {0} {1}", a[0], a[1]); return null; })), typeof(DTE));
        }
    }

    internal static class Program
    {
        [STAThread]
        private static int Main(string[] args)
        {
            var here = AppDomain.CurrentDomain.BaseDirectory;
            Environment.SetEnvironmentVariable("PATH", here + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
            System.Diagnostics.Trace.Listeners.Add(new System.Diagnostics.ConsoleTraceListener());
            var options = new Dictionary<string, string> { ["release"] = "R2026x" };
            var commands = new List<string>();
            for (var i = 0; i < args.Length; i++)
            {
                if (!args[i].StartsWith("--", StringComparison.Ordinal))
                    commands.Add(args[i]);
                else if (args[i] == "--explorer-active" || args[i] == "--after-startup")
                    options[args[i].Substring(2)] = "";
                else
                    options[args[i].Substring(2)] = args[++i];
            }

            var root = here;
            if (options.TryGetValue("install", out var install))
            {
                root = Path.GetFullPath(install);
                Install(Path.Combine(here, "intel_a"), Path.Combine(root, "intel_a"));
            }
            var assembly = Assembly.LoadFrom(Path.Combine(root, "intel_a", "code", "bin", "CATWSViewPkg.dll"));
            Type[] types;
            try
            {
                types = assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                types = ex.Types.Where(t => t != null).ToArray();
            }
            var packageType = types.Single(t => t.GetCustomAttributesData().Any(a => a.AttributeType == typeof(PackageRegistrationAttribute)));
            var ids = types.Single(t => t.Name == "PkgCmdIdList").GetFields(BindingFlags.Public | BindingFlags.Static).ToDictionary(f => f.Name, f => (uint)f.GetValue(null), StringComparer.OrdinalIgnoreCase);
            var host = new Host(options);
            // As Visual Studio's install does: its folder under its version's key.
            var ide = Path.Combine(root, "Common7", "IDE") + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(ide);
            using (var key = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\VisualStudio\" + ((DTE2)host.GetService(typeof(DTE))).Version))
                key.SetValue("InstallDir", ide);
            var timer = new Timer { Interval = 100 };
            timer.Tick += Host.AnswerDialogs;
            timer.Start();
            var package = Activator.CreateInstance(packageType);
            Console.WriteLine("[Host] loading " + packageType.FullName);
            ((IVsPackage)package).SetSite(host);
            Console.WriteLine("[Host] package initialised");

            var product = (IVsInstalledProduct)package;
            product.OfficialName(out var name);
            product.ProductID(out var id);
            product.IdBmpSplash(out var splash);
            product.IdIcoLogoForAboutbox(out var icon);
            Console.WriteLine("[Product] {0} | id {1} | splash {2} | icon {3}", name, id, splash, icon);
            try
            {
                product.ProductDetails(out var details);
                Console.WriteLine("[Product] " + details);
            }
            catch (Exception ex)
            {
                Console.WriteLine("[Product] details failed: " + ex.Message);
            }

            var target = (IOleCommandTarget)package;
            foreach (var command in commands)
            {
                try
                {
                    if (command == "EndZombie")
                    {
                        host.EndZombie();
                    }
                    else if (command.StartsWith("Select:", StringComparison.Ordinal))
                    {
                        host.SelectNode(command.Substring(7));
                    }
                    else if (command == "SetAsStartPage")
                    {
                        var group = new Guid("1496A755-94DE-11D0-8C3F-00C04FC2AAE2");
                        Console.WriteLine("[Exec] SetAsStartPage -> {0}", target.Exec(ref group, 0x44C, 0, IntPtr.Zero, IntPtr.Zero));
                    }
                    else
                    {
                        var group = new Guid("4b33fdc4-8408-421c-b507-a8e70515cd45");
                        var status = new[] { new OLECMD { cmdID = command.StartsWith("0x", StringComparison.Ordinal) ? Convert.ToUInt32(command, 16) : ids[command] } };
                        target.QueryStatus(ref group, 1, status, IntPtr.Zero);
                        var flags = (OLECMDF)status[0].cmdf;
                        Console.WriteLine("[QueryStatus] {0}: {1}", command, flags);
                        if ((flags & OLECMDF.OLECMDF_ENABLED) != 0 && (flags & OLECMDF.OLECMDF_INVISIBLE) == 0)
                            Console.WriteLine("[Exec] {0} -> {1}", command, target.Exec(ref group, status[0].cmdID, 0, IntPtr.Zero, IntPtr.Zero));
                        else
                            Console.WriteLine("[Exec] {0} not run", command);
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("[Exec] {0} failed: {1}", command, (ex.InnerException ?? ex).GetType().Name + ": " + (ex.InnerException ?? ex).Message);
                }
                System.Windows.Forms.Application.DoEvents();
                host.PrintState();
            }
            timer.Stop();
            ((IVsPackage)package).Close();
            Console.WriteLine("[Host] package closed; CATICPath=" + Environment.GetEnvironmentVariable("CATICPath"));
            return 0;
        }

        /// <summary>Copies the installed layout once.</summary>
        private static void Install(string from, string to)
        {
            if (Directory.Exists(to))
                return;
            foreach (var file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
            {
                var target = Path.Combine(to, file.Substring(from.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
        }
    }
}
