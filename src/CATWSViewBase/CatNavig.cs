/*
 * Implements editor commands over Visual Studio's active document: the word at the caret, jumps
 * between a header and its source and between declarations and implementations, new includes,
 * classes and comment banners, and stepping between methods by pattern. Files are found by
 * searching the current workspace of CatToolServices, and text is read as a whole-document line
 * array that FindLine scans with regular expressions; its 1-based result is what
 * Selection.GotoLine takes. Several commands start toolkit tools through MkmkEngine in the current
 * workspace. MWebEngine starts, tracks and stops one preview server process with a tray notifier,
 * and opens the saved platform address.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using EnvDTE;
using EnvDTE80;
using QuavaNex.VisualStudio.CATSCMBase;
using QuavaNex.VisualStudio.CATWSDialog;
using QuavaNex.VisualStudio.CATWSInterop;
using QuavaNex.VisualStudio.Common.Package.Services;
using Settings = QuavaNex.VisualStudio.CATSCMBase.Properties.Settings;

namespace QuavaNex.VisualStudio.CATWSViewBase
{
    /// <summary>
    /// Editor navigation over the active document of Visual Studio.
    /// </summary>
    public static class CatNavig
    {
        /// <summary>
        /// Order matters: when a header looks for its source these are tried in turn, so a .cpp
        /// wins over a .c of the same name.
        /// </summary>
        private static readonly string[] SourceExtensions = { ".cpp", ".cxx", ".cc", ".c" };

        private static bool IsSource(string file)
        {
            return SourceExtensions.Contains(Path.GetExtension(file).ToLowerInvariant());
        }

        private static DTE2 Dte => (DTE2)CatToolServices.Instance.ServiceProvider.GetService(typeof(DTE));

        private static Document ActiveDocument => Dte?.ActiveDocument;

        private static TextSelection Selection => (TextSelection)ActiveDocument.Selection;

        private static string[] Lines(Document document)
        {
            var text = (TextDocument)document.Object("TextDocument");
            // Turning CRLF into LF before splitting keeps each array index equal to the editor's
            // line number minus one.
            return text.StartPoint.CreateEditPoint().GetText(text.EndPoint).Replace("\r\n", "\n").Split('\n');
        }

        private static void Message(string text)
        {
            new MessageService().Show(text, "Navigation");
        }

        /// <summary>The word at the caret; "" with no document.</summary>
        public static string CurrentEditorWord
        {
            get
            {
                var document = ActiveDocument;
                if (document == null)
                    return "";
                var point = ((TextSelection)document.Selection).ActivePoint;
                var lines = Lines(document);
                // The guard returns "" when the caret line lies past the text read; otherwise the
                // 1-based line selects lines[Line - 1].
                return point.Line > lines.Length ? "" : WordAt(lines[point.Line - 1], point.LineCharOffset);
            }
        }

        /// <summary>The identifier that holds the 1-based column, or ends just before it.</summary>
        public static string WordAt(string line, int column)
        {
            // Clamps the 0-based index into 0..length. Example: "foo bar" at column 4 gives index
            // 3, a space, so it steps back to 2 and widens to "foo"; column 5 gives "bar".
            var index = Math.Min(Math.Max(column - 1, 0), line.Length);
            if (index == line.Length || !IsWordChar(line[index]))
                index--;
            // A caret between two non-word characters, or on an empty line, yields "".
            if (index < 0 || !IsWordChar(line[index]))
                return "";
            var start = index;
            while (start > 0 && IsWordChar(line[start - 1]))
                start--;
            var end = index;
            while (end + 1 < line.Length && IsWordChar(line[end + 1]))
                end++;
            return line.Substring(start, end - start + 1);
        }

        private static bool IsWordChar(char c)
        {
            return char.IsLetterOrDigit(c) || c == '_';
        }

        /// <summary>The first file of that name in the workspace, interface folders first; null if none.</summary>
        public static string FindInWorkspace(string workspace, string fileName)
        {
            if (string.IsNullOrEmpty(workspace) || !Directory.Exists(workspace))
                return null;
            // Searches every subfolder; files whose folder ends with Interfaces come first, the
            // rest follow by ordinal path, so the same tree always gives the same result.
            return Directory.GetFiles(workspace, fileName, SearchOption.AllDirectories)
                .OrderBy(f => InInterfaceFolder(f) ? 0 : 1)
                .ThenBy(f => f, StringComparer.Ordinal).FirstOrDefault();
        }

        private static bool InInterfaceFolder(string file)
        {
            // Only the immediate parent folder's name counts, for example LocalInterfaces, where
            // AddClass puts its headers.
            return Path.GetFileName(Path.GetDirectoryName(file)).EndsWith("Interfaces", StringComparison.Ordinal);
        }

        /// <summary>The 1-based line of the first match, searching from a 0-based index in the given direction; 0 if none.</summary>
        public static int FindLine(string[] lines, string pattern, int from, bool forward)
        {
            var regex = new Regex(pattern);
            // The step is +1 or -1 and the loop stops at either end of the array, so a start index
            // out of range returns 0 at once.
            for (var i = from; i >= 0 && i < lines.Length; i += forward ? 1 : -1)
                if (regex.IsMatch(lines[i]))
                    return i + 1;
            return 0;
        }

        private static void Open(string file, string pattern)
        {
            Dte.ItemOperations.OpenFile(file);
            var line = pattern == null ? 0 : FindLine(Lines(ActiveDocument), pattern, 0, true);
            Selection.GotoLine(Math.Max(line, 1));
        }

        /// <summary>Opens &lt;word&gt;.h of the workspace's interface folders at the line that declares it.</summary>
        public static void GetHeaderPathFromCurSelection()
        {
            var word = CurrentEditorWord;
            var header = word.Length == 0 ? null : FindInWorkspace(CatToolServices.Instance.CurrentWorkspacePath, word + ".h");
            // Because FindInWorkspace ranks interface folders first, a first hit outside them
            // means no header of that name sits in an interface folder.
            if (header == null || !InInterfaceFolder(header))
            {
                Message("No header found for " + word);
                return;
            }
            // Matches a class or struct line, allowing words such as a macro before the name,
            // while the negative lookahead skips forward declarations that end in ';'.
            Open(header, @"^\s*(class|struct)\s+(\w+\s+)*?" + word + @"\b(?!\s*;)");
        }

        /// <summary>The header of a source file, or the source of a header; null if none.</summary>
        private static string Counterpart(string file)
        {
            var name = Path.GetFileNameWithoutExtension(file);
            var workspace = CatToolServices.Instance.CurrentWorkspacePath;
            // A source file maps to name.h; any other file, such as a header, maps to the first of
            // name.cpp, .cxx, .cc or .c that is found.
            if (IsSource(file))
                return FindInWorkspace(workspace, name + ".h");
            return SourceExtensions.Select(e => FindInWorkspace(workspace, name + e)).FirstOrDefault(f => f != null);
        }

        public static void SwapImplDecl()
        {
            var other = Counterpart(ActiveDocument.FullName);
            if (other == null)
                Message("No counterpart found for " + ActiveDocument.Name);
            else
                Open(other, null);
        }

        /// <summary>
        /// From a method declaration in a header to its Class::Method implementation, and back.
        /// </summary>
        public static void ControlShiftF()
        {
            var document = ActiveDocument;
            var lines = Lines(document);
            var caret = Selection.ActivePoint;
            var caretLine = caret.Line;
            // The 1-based caret line indexes the 0-based array as caretLine - 1.
            var word = WordAt(lines[caretLine - 1], caret.LineCharOffset);
            var other = Counterpart(document.FullName);
            if (other == null || word.Length == 0)
            {
                Message("No counterpart found for " + document.Name);
                return;
            }
            if (IsSource(document.FullName))
            {
                // On a Class::Method( line the method name comes from the match, even when the
                // caret sits on the class name; otherwise the caret word is used, and the header
                // is searched for that name followed by '('.
                var method = Regex.Match(lines[caretLine - 1], @"(\w+)\s*::\s*(~?\w+)\s*\(");
                Open(other, @"\b" + (method.Success ? method.Groups[2].Value : word) + @"\s*\(");
            }
            else
            {
                // Searches upward, starting at the caret line itself, for the nearest class or
                // struct line with no ';' after the name.
                var classLine = FindLine(lines, @"^\s*(class|struct)\s+\w+[^;]*$", caretLine - 1, false);
                // Takes the last word before ':', '{' or the line end, skipping any macros; with
                // no class found, \w+ lets any Class::word( in the source match.
                var className = classLine == 0 ? @"\w+" : Regex.Match(lines[classLine - 1], @"^\s*(?:class|struct)\s+(?:\w+\s+)*?(\w+)\s*(?::|\{|$)").Groups[1].Value;
                Open(other, @"\b" + className + @"\s*::\s*" + word + @"\s*\(");
            }
        }

        /// <summary>The 0-based line before which #include "word.h" goes, after the last include; -1 when it is there.</summary>
        public static int IncludeInsertIndex(string[] lines, string word)
        {
            var include = "#include \"" + word + ".h\"";
            if (lines.Any(l => l.Trim() == include))
                return -1;
            return FindLine(lines, @"^\s*#\s*include\b", lines.Length - 1, false);
        }

        public static void AddIncludeClassFromCurSelection()
        {
            var word = CurrentEditorWord;
            if (word.Length == 0)
                return;
            var index = IncludeInsertIndex(Lines(ActiveDocument), word);
            if (index < 0)
                return;
            var selection = Selection;
            int line = selection.ActivePoint.Line, column = selection.ActivePoint.LineCharOffset;
            // MoveToLineAndOffset is 1-based, so index + 1 is the line before which the text goes.
            selection.MoveToLineAndOffset(index + 1, 1);
            selection.Insert("#include \"" + word + ".h\"\n");
            // The insertion adds one line, so a caret at or below the inserted line moves down by
            // one to stay on the same text.
            selection.MoveToLineAndOffset(line > index ? line + 1 : line, column);
        }

        /// <summary>
        /// Asks for a class name and creates its header (LocalInterfaces) and source (src) in the
        /// active document's module.
        /// </summary>
        public static void AddClass()
        {
            var module = Path.GetDirectoryName(ActiveDocument.FullName);
            // Walks up the folders until one ends in .m; Path.GetDirectoryName returns null past
            // the root, which ends the loop.
            while (module != null && !module.EndsWith(".m", StringComparison.Ordinal))
                module = Path.GetDirectoryName(module);
            if (module == null)
            {
                Message("The active document is not in a module.");
                return;
            }
            var name = InputDialog.Ask("Add class", "Class name", "");
            if (string.IsNullOrEmpty(name))
                return;
            // Only a C identifier is allowed, since the name becomes file names, a class name and
            // an include guard.
            if (!Regex.IsMatch(name, @"^[A-Za-z_]\w*$"))
            {
                Message("Not a class name: " + name);
                return;
            }
            var header = Path.Combine(module, "LocalInterfaces", name + ".h");
            var source = Path.Combine(module, "src", name + ".cpp");
            // Nothing is written if either file exists, so an existing class is never partly
            // overwritten.
            if (File.Exists(header) || File.Exists(source))
            {
                Message("The class " + name + " exists already.");
                return;
            }
            Directory.CreateDirectory(Path.GetDirectoryName(header));
            Directory.CreateDirectory(Path.GetDirectoryName(source));
            // Example: Foo gives the guard FOO_H, the files LocalInterfaces\Foo.h and src\Foo.cpp,
            // and empty Foo::Foo() and Foo::~Foo() bodies.
            var guard = name.ToUpperInvariant() + "_H";
            File.WriteAllText(header, string.Format("#ifndef {0}\n#define {0}\n\nclass {1}\n{{\npublic:\n  {1}();\n  virtual ~{1}();\n}};\n\n#endif\n", guard, name));
            File.WriteAllText(source, string.Format("#include \"{0}.h\"\n\n{0}::{0}()\n{{\n}}\n\n{0}::~{0}()\n{{\n}}\n", name));
            Dte.ItemOperations.OpenFile(header);
            Dte.ItemOperations.OpenFile(source);
        }

        /// <summary>Inserts a comment block naming the company at the caret.</summary>
        public static void ControlShiftD()
        {
            const string rule = "//===================================================================\n";
            // Uses the current year and the companyName setting, which may be empty.
            Selection.Insert(rule + "// COPYRIGHT " + Settings.Default.companyName + " " + DateTime.Now.Year + "\n" + rule);
        }

        public static void NextMethod(string pattern)
        {
            GoToMethod(pattern, true);
        }

        public static void PrevMethod(string pattern)
        {
            GoToMethod(pattern, false);
        }

        private static void GoToMethod(string pattern, bool forward)
        {
            var line = Selection.ActivePoint.Line;
            var found = FindLine(Lines(ActiveDocument), pattern, forward ? line : line - 2, forward);
            // No match leaves the caret where it is.
            if (found > 0)
                Selection.GotoLine(found);
        }

        public static void CheckArchitecture()
        {
            // Each of these tool commands runs in the current workspace and differs only in the
            // tool name and arguments; WebArchitectureDmu passes its index as the -dmu value.
            MkmkEngine.Run("mkCheckArchi", CatToolServices.Instance.CurrentWorkspacePath, "-a");
        }

        public static void WebArchitectureDmu(object sender, int index)
        {
            MkmkEngine.Run("mkWebArchi", CatToolServices.Instance.CurrentWorkspacePath, "-dmu " + index);
        }

        public static void CrossRefV2()
        {
            MkmkEngine.Run("mkxref", CatToolServices.Instance.CurrentWorkspacePath, "-v2");
        }

        public static void QuickReview()
        {
            MkmkEngine.Run("mkreview", CatToolServices.Instance.CurrentWorkspacePath, "-quick -s " + ActiveDocument.FullName);
        }

        public static void FullReview()
        {
            MkmkEngine.Run("mkreview", CatToolServices.Instance.CurrentWorkspacePath, "-full -s " + ActiveDocument.FullName);
        }
    }

    /// <summary>
    /// The web preview server (a toolkit tool serving the workspace over HTTP on the loopback
    /// port of the previewPort setting) and the platform address.
    /// </summary>
    public static class MWebEngine
    {
        /// <summary>
        /// The one server process started here; null when none was started or after stopServer.
        /// </summary>
        private static System.Diagnostics.Process _server;
        /// <summary>
        /// At most one tray icon exists: InitializeNotifier returns early while it is set, and
        /// stopServer disposes and clears it.
        /// </summary>
        private static NotifyIcon _notifier;

        public static bool PreviewServerAlreadyStarted()
        {
            try
            {
                // The server counts as running when a connection to the loopback port succeeds
                // within one second; a timeout gives false, and a refused connection faults the
                // task, so Wait throws and the catch returns false.
                using (var client = new TcpClient())
                    return client.ConnectAsync(IPAddress.Loopback, Settings.Default.previewPort).Wait(1000) && client.Connected;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Starts the preview server in the current workspace (in development mode when asked)
        /// and shows the notifier.
        /// </summary>
        public static void StartPreviewServer(bool development)
        {
            var tool = MkmkEngine.FindTool("mkwebpreview");
            if (tool == null)
            {
                new MessageService().Show("mkwebpreview is not on the tck environment's PATH.", "Preview server");
                return;
            }
            // UseShellExecute must be false for EnvironmentVariables and WorkingDirectory to apply
            // to the started process.
            var info = new System.Diagnostics.ProcessStartInfo(tool, "-port " + Settings.Default.previewPort + (development ? " -dev" : "")) { UseShellExecute = false, WorkingDirectory = CatToolServices.Instance.CurrentWorkspacePath };
            // Only in Environment mode are the values of the last TckInit copied into the server's
            // environment, over any inherited ones.
            if (Settings.Default.mkwebflag == (uint)CatSCM_Mweb_Mode.CSCM_Mweb_Environment)
                foreach (var pair in CatToolServices.Instance.Environment)
                    info.EnvironmentVariables[pair.Key] = pair.Value;
            _server = System.Diagnostics.Process.Start(info);
            InitializeNotifier();
        }

        public static void InitializeNotifier()
        {
            if (_notifier != null)
                return;
            var menu = new ContextMenu();
            // The menu item calls stopServer, which also removes this icon.
            menu.MenuItems.Add("Stop preview server", stopServer);
            _notifier = new NotifyIcon { Icon = System.Drawing.SystemIcons.Information, Text = "Preview server on port " + Settings.Default.previewPort, ContextMenu = menu, Visible = true };
            System.Diagnostics.Trace.WriteLine(_notifier.Text + ": notifier shown");
        }

        public static void stopServer(object sender, EventArgs e)
        {
            // A server started here and still running is killed directly; otherwise the tool is
            // run with -stop for the configured port.
            if (_server != null && !_server.HasExited)
                _server.Kill();
            else
                MkmkEngine.Run("mkwebpreview", CatToolServices.Instance.CurrentWorkspacePath, "-stop -port " + Settings.Default.previewPort);
            _server = null;
            _notifier?.Dispose();
            _notifier = null;
        }

        public static void Set3DExpPlatform()
        {
            var url = InputDialog.Ask("Platform", "Address of the platform", Settings.Default.platformUrl);
            // Cancel keeps the saved address; an empty answer is saved as it is.
            if (url == null)
                return;
            Settings.Default.platformUrl = url;
            Settings.Default.Save();
        }

        public static void Run3DExpPltfrm()
        {
            // With no address saved the user is asked first, and navigation happens only if an
            // address exists afterwards.
            if (string.IsNullOrEmpty(Settings.Default.platformUrl))
                Set3DExpPlatform();
            if (!string.IsNullOrEmpty(Settings.Default.platformUrl))
                ((DTE2)CatToolServices.Instance.ServiceProvider.GetService(typeof(DTE))).ItemOperations.Navigate(Settings.Default.platformUrl);
        }
    }
}
