/*
 * Resolves a help folder from a user-chosen option or from the current workspace, lists the help
 * documents under it, and searches them by name and then by text, opening the best match in the
 * browser. Reload fills the document list and must run before Search, which otherwise has nothing
 * to look through. The object browser model reads the workspace's interface headers once, when it
 * is built, and pulls class names out of them with a regular expression.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using QuavaNex.VisualStudio.Common.Application.Services;
using QuavaNex.VisualStudio.Common.Infrastructure.CommandLine;
using QuavaNex.VisualStudio.Common.Package.Services;
using QuavaNex.VisualStudio.IDE.Business.Shell.Services;

namespace QuavaNex.VisualStudio.IDE.Application.Shell.ViewModels
{
    /// <summary>
    /// The folder of help documents the help viewer searches.
    /// </summary>
    public class HelpViewerOptionViewModel
    {
        private readonly FileDialogService _fileDialogService;
        private readonly IMessageService _messageService;

        public HelpViewerOptionViewModel(FileDialogService fileDialogService, IMessageService messageService)
        {
            _fileDialogService = fileDialogService ?? throw new ArgumentNullException("fileDialogService");
            _messageService = messageService ?? throw new ArgumentNullException("messageService");
        }

        /// <summary>Empty for the runtime view's doc folder of the current workspace.</summary>
        public string HelpFolder { get; set; } = "";

        public void Browse()
        {
            // A null from the dialog leaves HelpFolder as it was. A path that does not exist is
            // reported and not stored, so HelpFolder stays either empty or a folder that existed
            // when it was picked.
            var folder = _fileDialogService.SelectFolder("Help documents folder", HelpFolder);
            if (folder == null)
                return;
            if (Directory.Exists(folder))
                HelpFolder = folder;
            else
                _messageService.Show("Folder not found: " + folder, "Help Viewer");
        }
    }

    public class HelpViewerViewModel : INotifyPropertyChanged
    {
        private readonly IWorkspaceService _workspaceService;
        private readonly HelpViewerOptionViewModel _option;
        private readonly CommandLineClient _commandLineClient;
        private readonly IMessageService _messageService;
        private readonly VsBrowserService _browserService;
        /// <summary>
        /// Only Reload fills this list. A Search before any Reload finds nothing.
        /// </summary>
        private List<string> _documents = new List<string>();
        private IList<string> _results = new List<string>();
        private string _searchText = "";

        public HelpViewerViewModel(IWorkspaceService workspaceService, HelpViewerOptionViewModel option, CommandLineClient commandLineClient, IMessageService messageService, VsBrowserService browserService)
        {
            _workspaceService = workspaceService ?? throw new ArgumentNullException("workspaceService");
            _option = option ?? throw new ArgumentNullException("option");
            _commandLineClient = commandLineClient ?? throw new ArgumentNullException("commandLineClient");
            _messageService = messageService ?? throw new ArgumentNullException("messageService");
            _browserService = browserService ?? throw new ArgumentNullException("browserService");
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public HelpViewerOptionViewModel Option => _option;

        public string SearchText
        {
            get => _searchText;
            // Null is stored as empty, so the Trim in Search always has a string to work on.
            set { _searchText = value ?? ""; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("SearchText")); }
        }

        /// <summary>The documents that matched the last search, best first.</summary>
        public IList<string> Results
        {
            get => _results;
            private set { _results = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Results")); }
        }

        /// <summary>
        /// The help folder: the option's, else the doc folder of the current workspace's runtime
        /// view.
        /// </summary>
        public string HelpFolder
        {
            get
            {
                if (!string.IsNullOrEmpty(_option.HelpFolder))
                    return _option.HelpFolder;
                var workspace = _workspaceService.CurrentWorkspace;
                // For a workspace at C:\ws with no runtime architecture set, this gives
                // C:\ws\intel_a\doc. With no workspace it gives "", for which Directory.Exists is
                // false, so Reload yields an empty list.
                return workspace == null ? "" : Path.Combine(workspace.Path, _workspaceService.RunTimeArchitecture ?? "intel_a", "doc");
            }
        }

        /// <summary>
        /// Lists the help documents (.htm, .html, .txt) of the help folder again.
        /// </summary>
        public void Reload()
        {
            var folder = HelpFolder;
            // The pattern is anchored at the end and ignores case, so "a.HTM", "b.html" and
            // "c.txt" match while "d.htmx" does not. Sorting by path keeps each group of results
            // in a stable order.
            _documents = Directory.Exists(folder)
                ? Directory.GetFiles(folder, "*.*", SearchOption.AllDirectories)
                    .Where(f => Regex.IsMatch(f, @"\.(html?|txt)$", RegexOptions.IgnoreCase)).OrderBy(f => f).ToList()
                : new List<string>();
        }

        /// <summary>
        /// Finds the documents whose name or text holds the search text (names first) and opens
        /// the best one in the browser.
        /// </summary>
        public void Search()
        {
            // A blank or whitespace-only search returns at once and leaves the previous Results in
            // place.
            var text = SearchText.Trim();
            if (text.Length == 0)
                return;
            // Indexing a lookup with a key it lacks gives an empty sequence, so both groups below
            // are safe when nothing matches. Searching "loop", Loops.htm lands in the true group
            // because of its name.
            var byName = _documents.ToLookup(d => Path.GetFileNameWithoutExtension(d).IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0);
            // Only documents whose names did not match are read from disk. ToList fixes the
            // results, so the count and the first entry below agree.
            Results = byName[true].Concat(byName[false].Where(d => File.ReadAllText(d).IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0)).ToList();
            if (Results.Count == 0)
                _messageService.Show("No help document found for " + text, "Help Viewer");
            else
                _browserService.Navigate(new Uri(Results[0]).AbsoluteUri);
        }
    }

    /// <summary>
    /// The classes that the current workspace's interface headers declare.
    /// </summary>
    public class ObjectBrowserViewModel
    {
        /// <summary>
        /// Captures the last word before an optional base list and a brace or line end. For "class
        /// EXPORT Foo : public Bar {" the lazy group skips EXPORT and captures Foo. "class Foo;"
        /// does not match, because the semicolon is neither a brace nor the end of the line.
        /// </summary>
        private static readonly Regex ClassDeclaration = new Regex(@"^\s*(?:class|struct)\s+(?:\w+\s+)*?(\w+)\s*(?::[^;{]*)?(?:\{|$)", RegexOptions.Multiline);

        public ObjectBrowserViewModel(IWorkspaceService workspaceService)
        {
            // Each entry reads like "Foo  (foo.h)", sorted ordinally. With no workspace the list
            // is empty, and later workspace changes do not update it.
            Classes = workspaceService.GetInterfaceHeaders()
                .SelectMany(h => ClassDeclaration.Matches(File.ReadAllText(h)).Cast<Match>()
                    .Select(m => m.Groups[1].Value + "  (" + Path.GetFileName(h) + ")"))
                .OrderBy(c => c, StringComparer.Ordinal).ToList();
        }

        public IList<string> Classes { get; }
    }
}
