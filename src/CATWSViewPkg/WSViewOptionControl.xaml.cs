/*
 * A WPF options page that loads saved settings into its fields whenever it is loaded or activated.
 * It writes most edits straight back to the settings store as they happen. The tool init path is
 * handled in two stages: key presses store it once it names an existing file, and validation, run
 * when the page becomes hidden, commits it, pushes it to the tool services and reinitialises the
 * tool. Text boxes use a grey placeholder convention: grey text is cleared on focus, and the
 * change handlers skip saving placeholder strings. For non-internal licences, the internal-only
 * sections are collapsed after each load.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;
using System.Windows.Input;
using System.Windows.Media;
using QuavaNex.VisualStudio.CATSCMBase;
using QuavaNex.VisualStudio.CATWSDialog;
using QuavaNex.VisualStudio.CATWSInterop;
using EnvDTE80;

namespace QuavaNex.VisualStudio.CATWSViewPkg
{
  /// <summary>
  /// Interaction logic for WSViewOptionControl.xaml
  /// </summary>
  public partial class WSViewOptionControl : UserControl
  {
    /// <summary>
    /// tool path value at the initialization state
    /// </summary>
    protected string ToolPathInit { get; set; }

    /// <summary>
    /// Ensures the restart warning is shown at most once per control instance.
    /// </summary>
    private bool _warningRestart = false;
    /// <summary>
    /// Tool init path as last loaded or committed; ValidateTckInitPath compares the box text
    /// against it to tell whether the user entered a new path.
    /// </summary>
    private string tckinitPath = "";

    public WSViewOptionControl()
    {
      this.InitializeComponent();
    }

    /// <summary>
    /// Also called by OnActivate to reload every field, so the internal-section hiding runs on each
    /// activation too; zero height plus disabling removes those sections from view without removing
    /// them from the layout.
    /// </summary>
    private void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
      this.InitializeTckInitField();
      this.InitializeStartPrgmField();
      this.InitializeMkrtvField();
      this.InitializeComparisonField();
      this.InitializeCompanyField();
      this.InitializemwebField();
      //hide some specific internal settings
      if(!CatLicenseManager.IsInternal()) {
        _ComparisonZone.Height = 0;
        _ComparisonZone.IsEnabled = false;
        WizardButton.Height = 0;
        _MWebZone.Height = 0;
        _MWebZone.IsEnabled = false;
      }
    }

    private void UserControl_LostFocus(object sender, RoutedEventArgs e)
    {
    }

    /// <summary>
    /// Validation runs only on the transition to hidden, and that is where a changed tool path gets
    /// committed; the boolean result is ignored here.
    /// </summary>
    private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      if (!this.IsVisible)
      {
        this.IsValid();
      }
    }

    private void _tbToolPath_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
    {
      if (sender is TextBox textBox)
      {
        // Compares against the shared system brush by reference: text shown with that brush is
        // treated as a placeholder and cleared, while typed text in the normal brush is left
        // alone.
        if (textBox.Foreground == SystemColors.GrayTextBrush)
        {
          textBox.Text = "";
          textBox.Foreground = SystemColors.WindowTextBrush;
        }
      }
    }
    private void _tbToolPath_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
    {
      if (sender is TextBox textBox)
      {
        // Whitespace-only input counts as empty and is replaced by the placeholder, whose grey
        // brush marks it for clearing on the next focus.
        if (textBox.Text.Trim().Equals(""))
        {
          textBox.Foreground = SystemColors.GrayTextBrush;
          textBox.Text = "Enter value";
        }
      }
    }

    /// <summary>
    /// Reloads the fields from the settings each time the page is activated.
    /// </summary>
    public void OnActivate()
    {
      // Passing null event args works because UserControl_Loaded never reads them.
      this.UserControl_Loaded(this, null);
    }

    public bool IsValid()
    {
      // Short-circuits, so the company name check and its warning box only run when the tool path
      // validates.
      return this.ValidateTckInitPath() && ValidateCompanyName();
    }

    private void InitializeTckInitField()
    {
      // tool path to use RELEASE 
      this.tckinitPath = CatToolServices.GetTckInitPath();
      // ToolPathInit and the cached tckinitPath both start from the service's current path; the
      // warning is visible unless that path is an existing file.
      this.TckInitBox.TextValue = this.ToolPathInit = this.tckinitPath;

      this._lblPathWarning.Visibility = System.IO.File.Exists(this.TckInitBox.TextValue) ? Visibility.Hidden : Visibility.Visible;
    }

    /// <summary>
    /// Escape restores the persisted setting into the box; Return/Enter is marked handled so it
    /// goes no further; any other key saves the box value whenever it names an existing file.
    /// </summary>
    private void _tbToolPath_KeyDown(object sender, KeyEventArgs e)
    {
      this.ToolPathInit = this.TckInitBox.TextValue;
      if (e.Key == Key.Return || e.Key == Key.Enter)
        e.Handled = true;
      else if (e.Key == Key.Escape)
        this.TckInitBox.TextValue = this.ToolPathInit = CATSCMBase.Properties.Settings.Default.tckinit;
      else if (System.IO.File.Exists(this.ToolPathInit))
      {
        CATSCMBase.Properties.Settings.Default.tckinit = this.ToolPathInit;
        CATSCMBase.Properties.Settings.Default.Save();
      }
      // After Escape this reflects the restored setting, not what was typed.
      this._lblPathWarning.Visibility = System.IO.File.Exists(this.ToolPathInit) ? Visibility.Hidden : Visibility.Visible;
    }

    private void WizardButton_Click(object sender, RoutedEventArgs e)
    {
      Process.Start(new ProcessStartInfo(@"https://scmweb.example/wiki/users/site_map"));
    }

    private void _tbToolPath_TextChanged(object sender, TextChangedEventArgs e)
    {
      Trace.WriteLine("_tbToolPath_TextChanged");
      string value = this.TckInitBox.TextValue;
      this._lblPathWarning.Visibility = System.IO.File.Exists(value) ? Visibility.Hidden : Visibility.Visible;
    }

    /// <summary>
    /// Suggestion box gets hidden on double click
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void Suggest_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
      // Only hides the label; the next key press or text change shows it again if the path still
      // does not exist.
      _lblPathWarning.Visibility = Visibility.Hidden;
    }

    /// <summary>
    /// Commits only in two cases: the box holds a different, existing file, or the environment file
    /// is newer than the tool init file. Otherwise it just reports whether the box names an
    /// existing file. Example: cached "a", box "b" (exists) stores "b", warns once about restart
    /// and reinitialises with "b". With the box unchanged but a newer env file, it stores and
    /// reinitialises with the cached "a" and shows no warning.
    /// </summary>
    private bool ValidateTckInitPath()
    {
      var newValue = this.TckInitBox.TextValue;

      // The comparison uses the untrimmed box text; only the stored value is trimmed below.
      var isNewExistingFile = !this.tckinitPath.Equals(newValue) && System.IO.File.Exists(newValue);

      if (!isNewExistingFile && !CatToolServices.IsEnvFileNewerThanTckInit())
        return File.Exists(newValue);

      // Trimmed before it is stored, so the stored path and the cached tckinitPath hold the same
      // string. A refresh caused only by a newer env file keeps the stored path.
      newValue = newValue.Trim();
      var path = isNewExistingFile ? newValue : this.tckinitPath;
      CATSCMBase.Properties.Settings.Default.tckinit = this.tckinitPath = path;
      CATSCMBase.Properties.Settings.Default.Save();

      CatToolServices.OverwriteTckInitPath(path, "");

      bool newFileExists = System.IO.File.Exists(newValue);
      // Warns only for a real path change, and _warningRestart limits this to one message per
      // instance.
      if(isNewExistingFile && newFileExists && !this._warningRestart) {
        System.Windows.Forms.MessageBox.Show("You need to restart Visual Studio", "Warning tool path was changed");
        this._warningRestart = true;
      }

      // Re-initialises the tool with the saved path after it has been saved and overwritten.
      CatToolServices.Instance.TckInit(path);

      // The result describes the trimmed box text, even when the cached path was the one stored.
      return File.Exists(newValue);
    }

    private void InitializeStartPrgmField()
    {
      this._tbStart.Text = CATSCMBase.Properties.Settings.Default.Exe;
      // The normal foreground is set only when a saved value exists; otherwise the box keeps its
      // current foreground.
      if (!string.IsNullOrEmpty(this._tbStart.Text))
      {
        this._tbStart.Foreground = SystemColors.WindowTextBrush;
      }
    }
    /// <summary>
    /// Saves the setting on every text change, except to a placeholder.
    /// </summary>
    private void _TBStart_TextChanged(object sender, TextChangedEventArgs e)
    {
      // Both placeholder strings are excluded so that showing a placeholder never overwrites the
      // saved executable; an empty text is still saved.
      if (this._tbStart.Text != "Executable associated to dll" && this._tbStart.Text != "Enter value")
      {
        CATSCMBase.Properties.Settings.Default.Exe = this._tbStart.Text;
        CATSCMBase.Properties.Settings.Default.Save();
      }
    }

    private void _tbStart_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
    {
      if (sender is TextBox textBox)
      {
        if (textBox.Text.Trim().Equals(""))
        {
          textBox.Foreground = SystemColors.GrayTextBrush;
          textBox.Text = "Executable associated to dll";
        }
      }
    }

    private void InitializeMkrtvField()
    {
      // Checked only when the stored flag equals the environment mode; any other stored value
      // shows as unchecked.
      this._cBmkrtv.IsChecked = CATSCMBase.Properties.Settings.Default.mkmkflag == (uint)CatSCM_Mkrtv_Mode.CSCM_Mkrtv_Environment;
    }
    private void _cBmkrtv_Checked(object sender, RoutedEventArgs e)
    {
      // IsChecked is nullable, so an indeterminate state maps to the no-environment mode just like
      // unchecked.
      CATSCMBase.Properties.Settings.Default.mkmkflag = this._cBmkrtv.IsChecked == true ? (uint)CatSCM_Mkrtv_Mode.CSCM_Mkrtv_Environment : (uint)CatSCM_Mkrtv_Mode.CSCM_Mkrtv_NoEnvironment;
      CATSCMBase.Properties.Settings.Default.Save();
    }

    private void _btnResetMruList_Click(object sender, RoutedEventArgs e)
    {
      // The dialog receives the live list, but the entries it marks are removed only after it
      // returns true; the list is then saved once.
      XamlCleanMRUListDlg cleanMruDlg = new XamlCleanMRUListDlg(WsMRU.Instance.NonScmWsRU);
      if (cleanMruDlg.ShowDialog() == true)
      {
        foreach (var wsInfo in cleanMruDlg.ObjectToRemove)
        {
          WsMRU.Instance.NonScmWsRU.Remove(wsInfo);
        }
        WsMRU.Instance.Save();
      }
    }
    /// <summary>
    /// Looks up a command by name and id and replaces its bindings with either a single binding
    /// string or an object array of several. A failed lookup or assignment is swallowed, leaving
    /// that command unbound.
    /// </summary>
    private static void AttribShortcut(EnvDTE.Commands cmdsColl, string cmdname, int cmdid, object shortcut)
    {
      try
      {
        EnvDTE.Command command = cmdsColl.Item(cmdname, cmdid);
        if (command != null)
          command.Bindings = shortcut;
      }
      catch
      {
        // ignore => "no shortcut assignment"
      }
    }
    private void _btnSetShortcuts_Click(object sender, RoutedEventArgs e)
    {
      // GetService can return null, which the cast passes through, so the null check guards every
      // binding call.
      EnvDTE80.DTE2 dte2 = (EnvDTE80.DTE2)CatToolServices.Instance.ServiceProvider.GetService(typeof(EnvDTE.DTE));

      if (dte2 != null)
      {
        EnvDTE.Commands cmdsColl = dte2.Commands;
        AttribShortcut(cmdsColl, "Edit.GotoHeader3DS", (int)PkgCmdIdList.CommandIdGoToDecl, "Text Editor::ctrl+t");
        AttribShortcut(cmdsColl, "Edit.SwapSrcHeader3DS", (int)PkgCmdIdList.CommandIdSwapDeclImpl, "Text Editor::ctrl+q");
        AttribShortcut(cmdsColl, "Edit.AddComments3DS", (int)PkgCmdIdList.CommandIdAddComment, "Text Editor::ctrl+shift+d");
        // Three scoped bindings go to one command, passed as an object array.
        AttribShortcut(cmdsColl, "Build.3DSBuildModule", (int)PkgCmdIdList.CommandIdMkLnkAllMod, new object[] { "Global::f7", "Text Editor::f7", "QuavaNex Code Gen Editor::f7" });
        AttribShortcut(cmdsColl, "Help.3DSHelpViewer", (int)PkgCmdIdList.CommandIdCNextHelpViewer, "Text Editor::alt+f1");
        // These two commands are looked up with a literal id of 1 instead of a package command id.
        AttribShortcut(cmdsColl, "Window.ExploreFromObj3DS", 1, "Text Editor::ctrl+shift+x");
        AttribShortcut(cmdsColl, "File.CheckPub_SCM_3DS", 1, "Global::f8");
        AttribShortcut(cmdsColl, "Edit.AddInclude3DS", (int)PkgCmdIdList.CommandIdIncludeClass, "Text Editor::ctrl+shift+h");
      }

      System.Windows.Forms.MessageBox.Show("Shorcuts assigned. See documentation for more details.", "Assign shorcuts", System.Windows.Forms.MessageBoxButtons.OK);
    }

    private void InitializeComparisonField()
    {
      this._tbComparisonOptions.ToolTip = "Use ORIG and MOD to specify the original and the mod";

      //comparison tool section
      this._tbComparisonTool.Text = string.IsNullOrEmpty(CATSCMBase.Properties.Settings.Default.comparisonTool) ? "" : CATSCMBase.Properties.Settings.Default.comparisonTool;
      // Both comparison boxes take their height from the company name box.
      this._tbComparisonTool.Height = this._tbCompanyName.Height;

      this._tbComparisonOptions.Text = CATSCMBase.Properties.Settings.Default.comparisonToolOptions;
      this._tbComparisonOptions.Height = this._tbCompanyName.Height;
    }

    private void _bComparisonToolExeSearchDialog_Click(object sender, RoutedEventArgs e)
    {
      System.Windows.Forms.OpenFileDialog fileExeDlg = new System.Windows.Forms.OpenFileDialog();
      try
      {
        fileExeDlg.Filter = "Executable Files (*.exe)|*.exe|All Files (*.*)|*.*";
        fileExeDlg.Title = "Select the comparison tool file";
        // Example: "C:\tools\diff.exe" gives the initial directory "C:\tools"; a directory that
        // does not exist is skipped, leaving the dialog's default.
        if (this._tbComparisonTool.Text.Contains("\\"))
        {
          String initialDirectory = this._tbComparisonTool.Text.Substring(0, this._tbComparisonTool.Text.LastIndexOf("\\", StringComparison.Ordinal));
          if (Directory.Exists(initialDirectory))
            fileExeDlg.InitialDirectory = initialDirectory;
        }

        // Any result other than Cancel accepts the chosen file name and saves it at once.
        if (fileExeDlg.ShowDialog() != System.Windows.Forms.DialogResult.Cancel)
        {
          this._tbComparisonTool.Text = fileExeDlg.FileName;
          CATSCMBase.Properties.Settings.Default.comparisonTool = this._tbComparisonTool.Text;
          CATSCMBase.Properties.Settings.Default.Save();
        }
      }
      finally
      {
        // Disposing in finally releases the dialog even if showing it throws.
        fileExeDlg.Dispose();
      }
    }

    /// <summary>
    /// Saves on every text change; unlike the other boxes, no placeholder text is filtered out.
    /// </summary>
    private void _tbComparisonOptions_TextInput(object sender, TextChangedEventArgs e)
    {
      CATSCMBase.Properties.Settings.Default.comparisonToolOptions = this._tbComparisonOptions.Text;
      CATSCMBase.Properties.Settings.Default.Save();
    }

    private void InitializeCompanyField()
    {
      //add company name section
      if (string.IsNullOrEmpty(CATSCMBase.Properties.Settings.Default.companyName))
        if (CatLicenseManager.IsInternal())
        {
          // A default is written only for internal licences that have no stored name; other users
          // keep an empty name, which ValidateCompanyName rejects.
          CATSCMBase.Properties.Settings.Default.companyName = "Example Company";
          CATSCMBase.Properties.Settings.Default.Save();
        }
      if (!string.IsNullOrEmpty(CATSCMBase.Properties.Settings.Default.companyName))
      {
        this._tbCompanyName.Text = CATSCMBase.Properties.Settings.Default.companyName;
        this._tbCompanyName.Foreground = SystemColors.WindowTextBrush;
      }
    }
    private void _tbCompanyName_TextInput(object sender, TextChangedEventArgs e)
    {
      // Same placeholder filter as the start program box, so placeholder text never replaces the
      // stored name.
      if (this._tbCompanyName.Text != "Company name" && this._tbCompanyName.Text != "Enter value")
      {
        CATSCMBase.Properties.Settings.Default.companyName = this._tbCompanyName.Text;
        CATSCMBase.Properties.Settings.Default.Save();
      }
    }
    /// <summary>
    /// Checks the stored setting rather than the box; because the box saves on every
    /// non-placeholder change, the two normally match.
    /// </summary>
    private static bool ValidateCompanyName()
    {
      if (string.IsNullOrEmpty(CATSCMBase.Properties.Settings.Default.companyName))
      {
        System.Windows.Forms.MessageBox.Show("Company name is unknown", "Warning");
        return false;
      }
      return true;
    }

    private void InitializemwebField()
    {
      // Same mapping as the mkrtv checkbox: checked only for the environment mode.
      this._cBmweb.IsChecked = CATSCMBase.Properties.Settings.Default.mkwebflag == (uint)CatSCM_Mweb_Mode.CSCM_Mweb_Environment;
    }
    private void _cBmweb_Checked(object sender, RoutedEventArgs e)
    {
      // A null (indeterminate) state maps to the no-environment mode.
      CATSCMBase.Properties.Settings.Default.mkwebflag = this._cBmweb.IsChecked == true ? (uint)CatSCM_Mweb_Mode.CSCM_Mweb_Environment : (uint)CatSCM_Mweb_Mode.CSCM_Mweb_NoEnvironment;
      CATSCMBase.Properties.Settings.Default.Save();
    }

  }
}
