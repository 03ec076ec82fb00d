/*
 * Runs one design session in the console: a ConsoleView answers the presenter's dialogs from
 * standard input, and the script asks for a parent and a child table, links them one-to-many, adds
 * maintenance fields, prints the SQL export and saves the project. These steps run in that order
 * after Startup and NewProject. The run stops early when the view's State is not ProjectSelected
 * once NewProject returns.
 */
using System;
using System.Collections.Generic;
using KellermanSoftware.NetDataAccessLayer;
using Tortalia.EasyDatabaseCreatorLogic;
using Tortalia.EasyDatabaseCreatorLogic.Models;
using Tortalia.EasyDatabaseCreatorLogic.Presenters;
using Tortalia.EasyDatabaseCreatorLogic.Views;

// One design session, as a front end runs it: the console is the view.
var view = new ConsoleView();
var presenter = new DatabaseCreatorPresenter(view);
presenter.Startup();
presenter.NewProject();
if (view.State != ViewState.ProjectSelected)
{
    Console.WriteLine("No provider chosen.");
    return;
}

// Pressing Enter takes the bracketed default, so two empty answers give Customer as the parent and
// Order as the child.
string parent = view.InputBox("Parent table", "Table", "Customer");
string child = view.InputBox("Child table", "Table", "Order");
presenter.AddChildOneToManyTable(parent, child);
presenter.AddMaintenanceFields();
Console.WriteLine(presenter.ExportSql());
presenter.SaveProject();
if (!string.IsNullOrEmpty(view.ProjectFilePath))
{
    Console.WriteLine("Saved " + view.ProjectFilePath);
}

/// <summary>
/// Pick lists and input boxes read a line from standard input; message boxes print.
/// </summary>
class ConsoleView : IDatabaseCreatorView
{
    public bool IsDirty { get; set; }
    public string ProjectFilePath { get; set; }
    public List<Table> Tables { get; set; }
    public Table SelectedTable { get; set; }
    public List<Field> Fields { get; set; }
    public BaseDatabaseProvider Provider { get; set; }
    public string DatabaseName { get; set; }
    public ViewState State { get; set; }

    private static string Ask(string prompt)
    {
        Console.Write(prompt + ": ");
        // ReadLine gives null at end of input, and that and a blank line both become an empty
        // string, which the callers below treat as no answer.
        return Console.ReadLine()?.Trim() ?? string.Empty;
    }

    public void UpdateState() { }

    public string ShowSaveProjectFileDialog() => Ask("Project file to save");

    public bool ShowConnectionDialog(bool createDatabaseMode)
    {
        // Writes straight into Provider, so Provider must already be set when this dialog is
        // shown; an empty answer leaves an empty connection string and returns false.
        Provider.ConnectionString = Ask("Connection string");
        return Provider.ConnectionString.Length > 0;
    }

    public string ShowPickList(PickListParameters parms)
    {
        Console.WriteLine(parms.Caption + ": " + string.Join(", ", parms.List));
        return Ask(parms.Note ?? "Your choice");
    }

    public void MessageBoxWarning(string text, string caption) => Console.WriteLine("Warning: " + text);
    public void MessageBoxInfo(string text, string caption) => Console.WriteLine(text);

    /// <summary>
    /// Only an answer starting with y or Y counts as Yes; a blank line or anything else is No.
    /// </summary>
    public UserChoice MessageBoxYesNo(string text, string caption) =>
        Ask(text + " (y/n)").StartsWith("y", StringComparison.OrdinalIgnoreCase) ? UserChoice.Yes : UserChoice.No;

    public UserChoice MessageBoxYesNoCancel(string text, string caption)
    {
        string answer = Ask(text + " (y/n/c)").ToLowerInvariant();
        // Checks y first, then n; any other answer, a blank line included, is Cancel.
        return answer.StartsWith("y") ? UserChoice.Yes : answer.StartsWith("n") ? UserChoice.No : UserChoice.Cancel;
    }

    public string InputBox(string prompt, string title, string defaultResponse)
    {
        string answer = Ask($"{prompt} [{defaultResponse}]");
        // A typed answer replaces the default, so every dialog built on InputBox falls back to the
        // name it was given when the user just presses Enter.
        return answer.Length > 0 ? answer : defaultResponse;
    }

    public string ShowSaveCSharpFileDialog(string defaultFileName) => InputBox("C# file", "Save", defaultFileName);
    public string ShowSaveVBFileDialog(string defaultFileName) => InputBox("VB file", "Save", defaultFileName);
    public string ShowGetDirectory() => Ask("Folder");
}
