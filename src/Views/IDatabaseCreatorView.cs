/*
 * Describes a database-creator screen: settable project state (dirty flag, file path, tables,
 * selected table, fields, provider, database name, view state) plus dialogs and message boxes.
 * Prompts hand the user's answer back as a string, a bool or a UserChoice.
 */
using System.Collections.Generic;
using Tortalia.EasyDatabaseCreatorLogic.Models;
using KellermanSoftware.NetDataAccessLayer;


namespace Tortalia.EasyDatabaseCreatorLogic.Views
{
    /// <summary>
    /// IDatabaseCreatorPresenter View
    /// </summary>
    public interface IDatabaseCreatorView
    {
        bool IsDirty { get; set; }
        string ProjectFilePath { get; set; }
        List<Table> Tables { get; set; }
        Table SelectedTable { get; set; }
        List<Field> Fields { get; set; }
        BaseDatabaseProvider Provider { get; set; }
        string DatabaseName { get; set; }
        ViewState State { get; set; }   
        void UpdateState();
        string ShowSaveProjectFileDialog();
        bool ShowConnectionDialog(bool createDatabaseMode);
        /// <summary>
        /// All pick list settings arrive in one PickListParameters object, and the answer returns
        /// as a single string.
        /// </summary>
        string ShowPickList(PickListParameters parms);
        void MessageBoxWarning(string text, string caption);
        void MessageBoxInfo(string text, string caption);
        UserChoice MessageBoxYesNo(string text, string caption);
        UserChoice MessageBoxYesNoCancel(string text, string caption);
        string InputBox(string prompt, string title, string defaultResponse);
        string ShowSaveCSharpFileDialog(string defaultFileName);
        string ShowSaveVBFileDialog(string defaultFileName);
        string ShowGetDirectory();

    }
}
