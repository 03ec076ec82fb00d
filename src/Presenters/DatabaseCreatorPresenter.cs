/*
 * Coordinates editing of a relational schema model. The presenter keeps no table list of its own:
 * it reads and writes the tables, selected table, provider, project path, dirty flag and view
 * state on IDatabaseCreatorView, and takes naming, key and foreign-key defaults from IOptionsView.
 * Commands prompt through the view's pick lists and dialogs, change Table, Field and Index objects
 * in place, then set IsDirty and call UpdateState. A model comes from an indented JSON project
 * file or from a live database through the data helper for the chosen provider, and goes out as
 * create or upgrade SQL or as C# and VB classes. Recently used projects and databases are stored
 * as named settings so they can be reopened by name.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using KellermanSoftware.Common;
using KellermanSoftware.NetDataAccessLayer;
using KellermanSoftware.NetDataAccessLayer.Attributes;
using KellermanSoftware.NetDataAccessLayer.Providers;

using Tortalia.EasyDatabaseCreatorLogic.Models;
using Tortalia.EasyDatabaseCreatorLogic.Views;

using Newtonsoft.Json;

namespace Tortalia.EasyDatabaseCreatorLogic.Presenters
{
    public class DatabaseCreatorPresenter
    {
        /// <summary>
        /// The interface to read and write keys with
        /// </summary>
        private readonly SettingsConfig _settingsConfig;

        /// <summary>
        /// Holds entries in two sections, RecentFiles and RecentDatabases. The display text built
        /// by AddToRecentFiles or AddToRecentDatabases is the entry name, and the stored value is
        /// the project path or the connection string that LoadProjectByName or OpenDatabaseByName
        /// looks up by that name.
        /// </summary>
        private readonly SettingsLogic _settingsLogic;
        
        /// <summary>
        /// The main view
        /// </summary>
        public IDatabaseCreatorView View { get; set; }

        /// <summary>
        /// The settings and options view
        /// </summary>
        public IOptionsView Options { get; set; }

        /// <summary>
        /// Each read calls GetKeywordList again instead of caching, so keyword changes made through
        /// SaveFieldAsKeyword or LoadKeywords show up on the next access.
        /// </summary>
        private List<KeywordItem> KeywordList
        {
            get
            {
                return _keywordLogic.GetKeywordList();
            }
        }

        /// <summary>
        /// The logic to manage keywords used to auto-detect database type based on column name
        /// </summary>
        private readonly KeywordLogic _keywordLogic = new KeywordLogic();

        /// <summary>
        /// Used only by CheckReservedWord, which passes it the column name together with the whole
        /// view.
        /// </summary>
        private readonly ReservedWordsLogic _reservedWordsLogic = new ReservedWordsLogic();

        /// <summary>
        /// Start a new instance of the View
        /// </summary>
        /// <param name="view"></param>
        public DatabaseCreatorPresenter(IDatabaseCreatorView view)
        {
            // Both names go into the SettingsLogic created next, which stores the recent-file and
            // recent-database entries this class reads and writes.
            _settingsConfig = new SettingsConfig() { CompanyName = "KellermanSoftware", ProjectName = "EasyDatabaseCreator" };
            _settingsLogic = new SettingsLogic(_settingsConfig);
            View = view;
            // The view starts with an empty, non-null table list, so commands that enumerate or
            // add to View.Tables work before any project is loaded.
            view.Tables = new List<Table>();
            // Options is created here and then filled by OptionsPresenter.Load. Naming
            // conventions, pluralization and primary and foreign key defaults all come from it
            // later.
            Options = new Options();

            OptionsPresenter presenter = new OptionsPresenter(Options);
            presenter.Load();

            // Set last so a freshly constructed editor never reports unsaved changes, whatever the
            // earlier property assignments did to the view.
            view.IsDirty = false;
        }

        /// <summary>
        /// Save a field as a keyword to auto-detect the database type based on a column name
        /// </summary>
        /// <param name="field"></param>
        public void SaveFieldAsKeyword(Field field)
        {
            _keywordLogic.SaveFieldAsKeyword(field);
        }

        /// <summary>
        /// Get all of the keywords used to auto-detect the database type based on a column name
        /// </summary>
        /// <returns></returns>
        public List<string> GetKeywordStrings()
        {
            // Keywords are shown in the form the chosen column convention would produce. Each
            // branch sorts its result, and any convention not named here gets the keywords exactly
            // as stored.
            if (Options.ColumnNamingConvention == NamingConvention.CamelCase)
            {
                // Camel case has no underscores, so keywords containing one are dropped rather
                // than converted. For example "Create_Date" is left out and "CreateDate" stays.
                return KeywordList.Where(o => !o.Keyword.Contains("_")).Select(o => o.Keyword).OrderBy(o => o).ToList();
            }
            else if (Options.ColumnNamingConvention == NamingConvention.LowerCaseUnderscore)
            {
                // Every keyword is lowercased. Underscores are kept, so "Create_Date" is shown as
                // "create_date".
                return KeywordList.Select(o => o.Keyword.ToLower()).OrderBy(o => o).ToList();
            }
            else if (Options.ColumnNamingConvention == NamingConvention.Spaces)
            {
                // Underscores turn into spaces, so "Create_Date" is shown as "Create Date". Casing
                // is left as stored.
                return KeywordList.Select(o => o.Keyword.Replace("_", " ")).OrderBy(o => o).ToList();
            }
            else
            {
                return KeywordList.Select(o => o.Keyword).OrderBy(o => o).ToList();
            }
        }

        /// <summary>
        /// Sync the database with the model
        /// </summary>
        public void SyncDatabase()
        {
            // Unlike CreateDatabase, this hands the model to Setup without first removing fields
            // that lack a name or type. It also does not record a recent database.
            LibraryFactory.GetDataHelper(View.Provider).Setup(View.Tables);
            View.MessageBoxInfo("Synchronization complete", "Synchronization complete");
        }

        public bool IsFileBasedDatabase()
        {
            return View.Provider.IsFileBasedDatabase;
        }

        public void CreateDatabase()
        {
            // Incomplete grid rows are dropped before Setup so they never reach the database. This
            // changes the model itself, not just what is sent.
            RemoveFieldsWithNoNameOrType();
            LibraryFactory.GetDataHelper(View.Provider).Setup(View.Tables);
            // Records the connection under the RecentDatabases section so OpenDatabaseByName can
            // reopen it. It reads View.Provider, so a provider must already be chosen.
            AddToRecentDatabases();
            View.UpdateState();
        }

        public void OpenConnection()
        {
            View.Provider.OpenConnection();
        }

        /// <summary>
        /// Change the name of a table
        /// </summary>
        /// <param name="oldName"></param>
        /// <param name="newName"></param>
        public void RenameTable(string oldName, string newName)
        {
            // First throws InvalidOperationException when no table has exactly oldName, after the
            // project has already been marked dirty.
            View.IsDirty = true;
            Table tableToRename = View.Tables.First(o => o.TableName == oldName);
            tableToRename.TableName = newName;

            foreach (Index index in tableToRename.Indexes)
            {
                // String.Replace changes every occurrence of the old name in each index name.
                // Renaming table "Order" to "Purchase" turns "IX_Order_OrderId" into
                // "IX_Purchase_PurchaseId".
                index.IndexName = index.IndexName.Replace(oldName, newName);
            }

            foreach (Field field in tableToRename.Fields)
            {
                // The same substring replacement applies to columns, so "OrderId" becomes
                // "PurchaseId" in the renamed table. Null column names stay null because of the
                // null-conditional. Foreign key columns in other tables are not touched.
                field.ColumnName = field.ColumnName?.Replace(oldName, newName);
            }

            // The list is re-sorted because the new name can change the table's position. The
            // renamed object is then reselected, since the assignment replaces the list instance.
            View.Tables = View.Tables.OrderBy(o => o.TableName).ToList();
            View.SelectedTable = tableToRename;
        }

        /// <summary>
        /// Merge the tables from another EasyDatabaseCreatorProject with the current project
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public void AddTablesFromFile(string filePath)
        {
            View.IsDirty = true;
            // Foreign keys in the loaded tables are resolved against the loaded file's own tables,
            // not against tables already in the view.
            EasyDatabaseCreatorProject loadedProject = LoadProjectFromFile(filePath);
            foreach (Table table in loadedProject.Tables)
            {
                // Names are compared exactly. A loaded table whose name is already present is
                // skipped, so the existing table wins. Added tables go at the end without
                // re-sorting.
                if (!View.Tables.Any(o => o.TableName == table.TableName))
                {
                    View.Tables.Add(table);
                }
            }
        }

        /// <summary>
        /// Move a column up by one row
        /// </summary>
        /// <param name="index"></param>
        public void MoveColumnUp(int index)
        {
            if (View.SelectedTable == null)
                return;

            // Valid indexes are 1 through Count - 1, because row 0 has nothing above it.
            // Out-of-range calls return before the project is marked dirty.
            if (index <= 0 || index > View.SelectedTable.Fields.Count - 1)
                return;

            // Swaps the row with the one above it: with fields [Id, Name, Email] and index 2, the
            // result is [Id, Email, Name].
            MoveRowUp(View.SelectedTable.Fields, index);
            View.IsDirty = true;
            View.UpdateState();
        }

        /// <summary>
        /// Move a column down by one row
        /// </summary>
        /// <param name="index"></param>
        public void MoveColumnDown(int index)
        {
            if (View.SelectedTable == null)
                return;

            // The last row cannot move down. The bounds are checked here so that out-of-range calls
            // do not mark the project dirty.
            if (index < 0 || index >= View.SelectedTable.Fields.Count - 1)
                return;

            MoveRowDown(View.SelectedTable.Fields, index);
            View.IsDirty = true;
            View.UpdateState();
        }

        /// <summary>
        /// Swaps list[index] with its upper neighbour in place. It repeats the bounds check so it
        /// can be called safely with any index.
        /// </summary>
        private void MoveRowUp<T>(List<T> list, int index)
        {
            if (index <= 0 || index >= list.Count)
            {
                return;
            }
            T temp = list[index - 1];
            list[index - 1] = list[index];
            list[index] = temp;
        }

        /// <summary>
        /// Swaps list[index] with list[index + 1]. The last element (index Count - 1) and negative
        /// indexes leave the list unchanged.
        /// </summary>
        private void MoveRowDown<T>(List<T> list, int index)
        {
            if (index < 0 || index >= list.Count - 1)
            {
                return;
            }
            T temp = list[index + 1];
            list[index + 1] = list[index];
            list[index] = temp;
        }

        /// <summary>
        /// Delete a column by index
        /// </summary>
        /// <param name="index"></param>
        public void DeleteColumn(int index)
        {
            if (View.SelectedTable == null)
                return;

            if (index < 0 || index > View.SelectedTable.Fields.Count - 1)
                return;

            Field field = View.SelectedTable.Fields[index];

            // ResetPrimaryKey runs when the deleted column was the primary key, so the table is
            // not left pointing at a removed field.
            if (field.IsPrimaryKey)
                View.SelectedTable.ResetPrimaryKey();

            // Indexes are cleaned up before the field is removed, while its column name is still
            // known. Any index that includes the column is dropped, even a composite one.
            RemoveFromIndexes(View.SelectedTable, field.ColumnName);
            View.SelectedTable.Fields.Remove(field);
            View.IsDirty = true;
            View.UpdateState();
        }

        /// <summary>
        /// Remove fields from indexes
        /// </summary>
        /// <param name="table"></param>
        /// <param name="columnName"></param>
        private void RemoveFromIndexes(Table table, string columnName)
        {
            // The loop runs backwards so RemoveAt does not skip entries. Any index containing the
            // column is dropped whole, including multi-column ones. Only the given table's
            // indexes are searched.
            for (int i = table.Indexes.Count - 1; i >= 0; i--)
            {
                if (table.Indexes[i].IndexColumns.Any(o => o.ColumnName == columnName))
                {
                    table.Indexes.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Check if a field's type matches a keyword's type
        /// </summary>
        /// <param name="fieldIndex"></param>
        public void SetDatabaseTypeBasedOnColumnName(int fieldIndex)
        {
            if (View.SelectedTable == null)
                return;

            if (fieldIndex < 0 || fieldIndex > View.SelectedTable.Fields.Count - 1)
                return;

            // Auto-detection runs only for fields with no type yet, so a type the user picked is
            // never overwritten.
            if (View.SelectedTable.Fields[fieldIndex].DatabaseType.HasValue)
                return;

            View.IsDirty = true;
            Field field = View.SelectedTable.Fields[fieldIndex];
            string columnName = field.ColumnName;

            // A blank name cannot match any keyword. The project was already marked dirty above
            // even when this returns.
            if (string.IsNullOrEmpty(columnName))
                return;

            // Keywords are tried in the order GetKeywordList returns them, and the first one that
            // both matches and parses wins.
            List<KeywordItem> keywordList = KeywordList.ToList();
            foreach (KeywordItem item in keywordList)
            {
                // A match is either a case-sensitive suffix with the keyword as stored, or an
                // underscore plus the lowercased keyword. With a keyword "Date", "CreateDate"
                // matches the first test and "create_date" matches the second.
                if (columnName.EndsWith(item.Keyword) || columnName.EndsWith("_" + item.Keyword.ToLower()))
                {
                    DbType dbType;
                    // item.Type must name a DbType member. When it does not parse, the loop goes
                    // on to the next keyword instead of giving up.
                    bool success = Enum.TryParse(item.Type, out dbType);
                    if (success)
                    {
                        field.DatabaseType = dbType;
                        if (!string.IsNullOrEmpty(item.Length))
                        {
                            // The keyword's length is applied only when one is stored.
                            // Convert.ToInt32 throws if the stored text is not a whole number.
                            field.Length = Convert.ToInt32(item.Length);
                        }
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Export the model to SQL
        /// </summary>
        /// <returns></returns>
        public string ExportSql()
        {
            // The model is pruned of nameless or untyped fields before generation, so exporting
            // also changes the in-memory model.
            RemoveFieldsWithNoNameOrType();
            return LibraryFactory.GetDataHelper(View.Provider).GenerateTablesSql(View.Tables);
        }

        /// <summary>
        /// Save the model to a file as SQL
        /// </summary>
        /// <param name="filePath"></param>
        public void SaveSqlToFile(string filePath)
        {
            // Gets the SQL from the provider's data helper in the same way as ExportSql, then
            // writes it to the path, replacing any existing file.
            RemoveFieldsWithNoNameOrType();
            DataHelper helper = LibraryFactory.GetDataHelper(View.Provider);
            File.WriteAllText(filePath, helper.GenerateTablesSql(View.Tables));
        }

        /// <summary>
        /// Export the model to a SQL upgrade set
        /// </summary>
        /// <returns></returns>
        public string ExportUpgradeSql()
        {
            RemoveFieldsWithNoNameOrType();
            return LibraryFactory.GetDataHelper(View.Provider).GenerateUpgradeTableSql(View.Tables);
        }

        /// <summary>
        /// Save the model to a file as a SQL upgrade set
        /// </summary>
        /// <param name="filePath"></param>
        public void SaveUpgradeSqlToFile(string filePath)
        {
            RemoveFieldsWithNoNameOrType();
            DataHelper helper = LibraryFactory.GetDataHelper(View.Provider);
            File.WriteAllText(filePath, helper.GenerateUpgradeTableSql(View.Tables));
        }

        /// <summary>
        /// Ask to save the model
        /// </summary>
        /// <returns></returns>
        private bool AskToSave()
        {
            // True means the caller may go on, either after saving, when the user declines, or
            // when nothing changed. Cancel, or a save that wrote nothing, returns false.
            if (!View.IsDirty)
                return true;

            // Only Yes and No are treated as answers. Any other UserChoice, including Cancel,
            // falls through to the final branch and stops the caller.
            UserChoice choice = View.MessageBoxYesNoCancel("You have unsaved changes, do you wish to save?",
                "Save changes?");

            if (choice == UserChoice.Yes)
            {
                // SaveProject may show a save dialog. If the user cancels it, nothing is written
                // and IsDirty stays true, so the next line returns false.
                SaveProject();
                return !View.IsDirty;
            }
            else if (choice == UserChoice.No)
            {
                return true;
            }
            else
            {
                return false;
            }
        }



        /// <summary>
        /// Open a recently used project by name
        /// </summary>
        /// <param name="name"></param>
        public void LoadProjectByName(string name)
        {
            // The name is the display text that AddToRecentFiles stored, and the setting's value
            // is the full project path that LoadProject then reads.
            View.ProjectFilePath = _settingsLogic.GetSetting("RecentFiles", name);
            LoadProject();
        }

        /// <summary>
        /// Clear the current project and start a new one
        /// </summary>
        public void NewProject()
        {
            if (!AskToSave())
                return;

            // The current model is cleared before the provider is chosen, so cancelling the
            // provider pick leaves an empty project in the initial state.
            View.Tables = new List<Table>();
            View.SelectedTable = null;
            View.IsDirty = false;
            View.ProjectFilePath = null;

            // A provider is required before any table can be created or exported, so cancelling
            // the pick falls back to ViewState.Initial.
            if (!SelectProvider())
            {
                View.State = ViewState.Initial;
                View.UpdateState();
                return;
            }

            View.State = ViewState.ProjectSelected;
            View.UpdateState();
        }

        public void SaveProject()
        {
            // A dialog appears only when the project has no path yet. An empty dialog result makes
            // SaveProjectToFile return without writing.
            if (string.IsNullOrEmpty(View.ProjectFilePath))
            {
                View.ProjectFilePath = View.ShowSaveProjectFileDialog();
            }

            SaveProjectToFile();
        }

        public void LoadProject()
        {
            // Reads and deserializes the JSON at View.ProjectFilePath. Foreign key references
            // between tables are rebuilt inside LoadProjectFromFile.
            EasyDatabaseCreatorProject loadedProject = LoadProjectFromFile(View.ProjectFilePath);

            // The stored provider name is the provider's type name, as written by
            // SaveProjectToFile, and SetProvider accepts those type names. An unknown name throws
            // NotSupportedException before the view is changed.
            SetProvider(loadedProject.DatabaseProvider);
            // Must come after SetProvider, because the recent-file entry's display name starts
            // with the provider's friendly name.
            AddToRecentFiles();
            // Tables are shown sorted by name, and the first one is selected. An empty project
            // leaves no selection.
            View.Tables = loadedProject.Tables.OrderBy(o => o.TableName).ToList();
            View.SelectedTable = View.Tables.FirstOrDefault();
            View.IsDirty = false;

            View.State = ViewState.ProjectSelected;
            View.UpdateState();
        }

        private void AddToRecentFiles()
        {
            string type = View.Provider.FriendlyProviderName;
            // The path is split on backslashes, and empty segments are dropped so doubled
            // separators do not produce blank parts.
            string[] files = View.ProjectFilePath.Split(new string[] {"\\"}, StringSplitOptions.RemoveEmptyEntries);
            string filePath;

            // Only the last folder and the file name are kept in the display name.
            // "C:\Projects\Shop\shop.json" becomes "{type}: Shop\shop.json". A path with no
            // backslash is used whole.
            if (files.Length >= 2)
            {
                filePath = string.Format("{0}: {1}\\{2}", type, files[files.Length - 2], files[files.Length - 1]);
            }
            else
            {
                filePath = string.Format("{0}: {1}", type, View.ProjectFilePath);
            }

            _settingsLogic.SaveSetting("RecentFiles", filePath, View.ProjectFilePath);
        }

        /// <summary>
        /// Open the database connection
        /// </summary>
        public void Connect()
        {
            View.Provider.OpenConnection();
        }

        /// <summary>
        /// Close the database connection
        /// </summary>
        public void Disconnect()
        {
            View.Provider.CloseConnection();
        }

        /// <summary>
        /// Load tables and fields from a database
        /// </summary>
        /// <returns>True if connected successfully</returns>
        public bool LoadTablesFromDatabase()
        {
            // A data helper is built from the currently selected provider, whose connection string
            // must already be set, either by the connection dialog or by OpenDatabaseByName.
            DataHelper helper = LibraryFactory.GetDataHelper(View.Provider);

            try
            {
                helper.OpenConnection();
            }
            catch (Exception ex)
            {
                // Only this one connection error gets special handling. The user is warned that
                // the engine is missing, a download address is passed to ProcessUtil.Shell, and
                // false tells the caller that nothing was loaded.
                if (ex.Message.Contains("The 'Microsoft.ACE.OLEDB.12.0' provider is not registered on the local machine"))
                {
                    View.MessageBoxWarning(
                        "The Access Database Engine is not installed.  Please install and then reboot.",
                        "No Access Database Engine");
                    ProcessUtil.Shell(
                        "https://download.microsoft.com/download/2/4/3/24375141-E08D-4803-AB0E-10F2E3A07AAA/AccessDatabaseEngine_x64.exe",
                        string.Empty, ProcessWindowStyle.Hidden, false);
                    return false;
                }

                // Any other connection failure is rethrown with its original stack. The view is
                // left as it was.
                throw;
            }
            
            // Tables read from the database are sorted by name before they are shown.
            List<Table> tables = helper.GetDatabaseTables().OrderBy(o => o.TableName).ToList();

            foreach (Table table in tables)
            {
                // Each table's fields are reordered with primary key columns first, then foreign
                // key columns, then the rest, each group alphabetical by column name.
                table.Fields =
                    table.Fields.OrderByDescending(o => o.IsPrimaryKey)
                        .ThenByDescending(o => o.ForeignKeyTable != null)
                        .ThenBy(o => o.ColumnName)
                        .ToList();

                // Marks each table as mapped from the database.
                table.MappingFromDatabase = true;
            }

            View.Tables = tables;
            View.SelectedTable = View.Tables.FirstOrDefault();
            // A model just read from the database matches it, so it starts with no unsaved
            // changes.
            View.IsDirty = false;

            
            return true;
        }

        /// <summary>
        /// Add a parent table
        /// </summary>
        /// <param name="parentTableName"></param>
        /// <param name="childTableName"></param>
        /// <returns></returns>
        public Table AddParentTable(string parentTableName, string childTableName)
        {
            View.IsDirty = true;
            // AddTable normalizes both names and returns an existing table when one matches.
            // Either side can therefore be a table already in the project, and no warning is shown
            // for it.
            Table parentTable = AddTable(parentTableName, false);
            Table childTable = AddTable(childTableName, false);

            // The foreign key goes on the child table and points to the parent, so the parent
            // needs a primary key field by this point or AddForeignKey throws.
            if (Options.AutomaticallyCreateForeignKey)
            {
                AddForeignKey(parentTable, childTable);
            }

            // A new list instance is assigned without re-sorting. AddTable has already sorted the
            // list.
            View.Tables = View.Tables.ToList(); //Refresh
            View.SelectedTable = parentTable;
            View.UpdateState();
            return parentTable;
        }

        /// <summary>
        /// Add a one-to-many table relationship
        /// </summary>
        /// <param name="parentTableName"></param>
        /// <param name="childTableName"></param>
        /// <returns></returns>
        public Table AddChildOneToManyTable(string parentTableName, string childTableName)
        {
            // When the parent has no primary key and foreign keys are created automatically, adding
            // a child is refused, because AddForeignKey needs the parent's key.
            if (Options.AutomaticallyCreateForeignKey && View.Tables.Any(o => o.TableName == parentTableName) && View.Tables.First(o => o.TableName == parentTableName).PrimaryKey == null)
            {
                View.MessageBoxWarning("Cannot add child table without a primary key on the current table.",
                    "Cannot add child table");
                return null;
            }

            View.IsDirty = true;
            Table parentTable = AddTable(parentTableName, false);
            Table childTable = AddTable(childTableName, false);

            if (Options.AutomaticallyCreateForeignKey)
            {
                AddForeignKey(parentTable, childTable);
            }

            // Re-sorted after both tables exist. The child is then selected and returned.
            View.Tables = View.Tables.OrderBy(o => o.TableName).ToList(); //Refresh
            View.SelectedTable = childTable;
            View.UpdateState();
            return childTable;
        }

        /// <summary>
        /// Add a many-to-many table relationship
        /// </summary>
        /// <param name="parentTableName1"></param>
        /// <param name="parentTableName2"></param>
        /// <param name="intermediateTableName"></param>
        /// <returns></returns>
        public Table AddChildManyToManyTable(string parentTableName1, string parentTableName2,
            string intermediateTableName)
        {
            // Both calls name the same intermediate table. The first call creates it with a key to
            // the first parent, and the second finds it through AddTable and adds a key to the
            // second parent.
            View.IsDirty = true;
            AddChildOneToManyTable(parentTableName1, intermediateTableName);
            // When this call is refused because the second parent has no primary key, it returns
            // null, and null is what gets selected and returned. The first call's changes are
            // kept.
            Table intermediateTable = AddChildOneToManyTable(parentTableName2, intermediateTableName);

            View.Tables = View.Tables.OrderBy(o => o.TableName).ToList(); //Refresh
            View.SelectedTable = intermediateTable;
            return intermediateTable;
        }

        /// <summary>
        /// Add table to the model
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="showWarning"></param>
        /// <returns></returns>
        public Table AddTable(string tableName, bool showWarning)
        {
            View.IsDirty = true;

            // Pluralization runs first, then casing. The lookup below uses the result, so
            // "customer" and "Customer" end up as the same table when they normalize to the same
            // text.
            tableName = Options.PluralTableNames ? Pluralization.MakePlural(tableName) : Pluralization.MakeSingular(tableName);

            // Camel case goes through StringUtil.CamelCase. Lower-case-underscore names are left
            // as they are. Every other convention has only its first letter uppercased.
            if (Options.TableNamingConvention == NamingConvention.CamelCase)
            {
                tableName = StringUtil.CamelCase(tableName);
            }
            else if (Options.TableNamingConvention != NamingConvention.LowerCaseUnderscore)
            {
                // Names of one character keep their case. For longer names only the first
                // character changes, so "orderLine" becomes "OrderLine".
                if (tableName.Length > 1)
                    tableName = tableName.Substring(0, 1).ToUpper() + tableName.Substring(1);
            }
            

            // Table names are compared exactly, so duplicates are detected only after
            // normalization has made the names identical.
            Table table = View.Tables.FirstOrDefault(o => o.TableName == tableName);
            if (table != null)
            {
                if (showWarning)
                {
                    View.MessageBoxWarning("A table with that name already exists", "Table Exists");
                }
                return table;
            }

            table = new Table();
            table.TableName = tableName;
            // New tables get MappingFromDatabase set to true, the same flag that tables loaded
            // from a database receive.
            table.MappingFromDatabase = true;
            // When enabled, the table starts with one primary key field named from
            // Options.PrimaryKeyConvention.
            if (Options.AutomaticallyCreatePrimaryKey)
            {
                table.Fields.Add(BuildPrimaryKey(table));
            }

            View.Tables.Add(table);
            View.Tables = View.Tables.OrderBy(o => o.TableName).ToList(); //Refresh
            View.SelectedTable = table;
            View.UpdateState();
            return table;
        }

        /// <summary>
        /// Uses the selected table, which must not be null. Returns true as soon as any one of the
        /// names is the primary key column or appears in any index of the table, single-column or
        /// composite.
        /// </summary>
        public bool IndexAlreadyExists(IEnumerable<string> columnNames)
        {
            foreach (string columnName in columnNames)
            {
                // A primary key counts as an existing index for this check.
                if (View.SelectedTable.PrimaryKey != null && View.SelectedTable.PrimaryKey.ColumnName == columnName)
                {
                    return true;
                }

                // Column names are compared exactly, with case.
                if (View.SelectedTable.Indexes.Any(o => o.IndexColumns.Any(ic => ic.ColumnName == columnName)))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Create unique columns if ones with the same name exist
        /// </summary>
        /// <param name="selectedTable"></param>
        public void PreventDuplicateColumns(Table selectedTable)
        {
            // Collects every column name that occurs more than once, ignoring case and skipping
            // blank names. "Name" and "name" count as one duplicated name, "name".
            List<string> duplicates = (from x in selectedTable.Fields.Where(o => !string.IsNullOrEmpty(o.ColumnName)).Select(o => o.ColumnName.ToLower())
                group x by x
                    into g
                    let count = g.Count()
                    where count > 1
                    select g.Key).ToList();


            if (duplicates.Any())
            {
                foreach (string dupName in duplicates)
                {
                    // Scans from the end and renames only the last field with each duplicated
                    // name. Three copies of a name need another call to resolve the remaining
                    // pair.
                    for (int i = selectedTable.Fields.Count - 1; i >= 0; i--)
                    {
                        if (selectedTable.Fields[i].ColumnName?.ToLower() == dupName)
                        {
                            // A trailing digit means the name is bumped by IncrementColumnName, so
                            // "Col1" becomes "Col2". Any other name gets "1" appended, so "Col"
                            // becomes "Col1".
                            if (Char.IsNumber(selectedTable.Fields[i].ColumnName[selectedTable.Fields[i].ColumnName.Length-1]))
                            {
                                selectedTable.Fields[i].ColumnName = IncrementColumnName(selectedTable.Fields[i].ColumnName);
                            }
                            else
                            {
                                selectedTable.Fields[i].ColumnName = selectedTable.Fields[i].ColumnName + "1";
                            }
                            View.MessageBoxWarning("Column already exists. Renamed to " + selectedTable.Fields[i].ColumnName, "Column already exists");
                            // break stops after one rename per duplicated name, so only one
                            // warning is shown for each name.
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The last run of digits is parsed, incremented and put back with String.Replace, which
        /// replaces every occurrence of that digit text in the name. A name that does not end with
        /// the extracted digits just gets "1" appended.
        /// </summary>
        private string IncrementColumnName(string columnName)
        {
            string numbers = StringUtil.ExtractNumbers(columnName);
            if (columnName.EndsWith(numbers))
            {
                int num = Convert.ToInt32(numbers) + 1;
                return columnName.Replace(numbers, num.ToString());
            }
            else
            {
                return columnName + "1";
            }
        }

        /// <summary>
        /// Prompt the user to add an index
        /// </summary>
        /// <returns></returns>
        public void AddIndex()
        {
            PickListParameters parameters = new PickListParameters();
            parameters.Caption = "Choose the columns for the index";
            // Only columns that are not yet indexed and not primary keys are offered, sorted by
            // name.
            parameters.List =
                View.SelectedTable.Fields.Where(o => !o.IsIndexed && !o.IsPrimaryKey)
                    .Select(o => o.ColumnName)
                    .OrderBy(o => o)
                    .ToList();
            parameters.MultiSelect = true;
            parameters.Note = "Use Ctrl to select multiple columns for the index";

            string columnName = View.ShowPickList(parameters);

            if (string.IsNullOrEmpty(columnName))
                return;

            // With MultiSelect on, the pick list returns the chosen names joined by commas.
            // Splitting with RemoveEmptyEntries turns "Name,Email" into two columns.
            IEnumerable<string> columnNames =
                columnName.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();

            AddIndex(columnNames);
        }

        /// <summary>
        /// Add index to the schema for the currently selected table
        /// </summary>
        /// <param name="columnNames"></param>
        /// <returns></returns>
        public void AddIndex(IEnumerable<string> columnNames)
        {
            Index index = new Index();
            foreach (string name in columnNames)
            {
                IndexColumn column = new IndexColumn();
                column.ColumnName = name;
                column.IsAscending = true;
                index.IndexColumns.Add(column);
            }

            // A single-column index is flagged as a column index. Every index built here is
            // non-unique with ascending columns.
            index.IsColumnIndex = index.IndexColumns.Count == 1;
            index.IsUnique = false;
            // Index names come from the table name and each column in selection order. No check is
            // made for an existing index with the same name.
            index.IndexName = GetIndexName(View.SelectedTable.TableName, index);
            View.SelectedTable.Indexes.Add(index);
            View.IsDirty = true;
            View.UpdateState();
        }

        /// <summary>
        /// Sort all of the tables alphabetically by name
        /// </summary>
        public void SortTablesAlphabetically()
        {
            // Requires a selected table. Its name is remembered because the sort produces a new
            // list and the selection is then found again by name.
            string selectedTableName = View.SelectedTable.TableName;
            View.Tables = View.Tables.OrderBy(o => o.TableName).ToList(); 
            View.SelectedTable = View.Tables.First(o => o.TableName == selectedTableName);
        }

        /// <summary>
        /// The tables with no foreign keys are the only top level parents.  Find all the children.
        /// </summary>
        public void SortRelated()
        {
            // Requires a selected table, which is found again by name after reordering.
            string selectedTableName = View.SelectedTable.TableName;
            List<Table> allTables = View.Tables;

            foreach (Table table in allTables)
            {
                // Every order is reset to 0 first. A value of 0 means "not yet placed", which
                // SortChildDependencies relies on to visit each table only once.
                table.DependencyOrder = 0;
            }

            // Roots are tables with no foreign key fields at all, taken in name order. Tables that
            // are only part of reference cycles are never reached from a root, keep order 0, and
            // sort first.
            List<Table> parentTables = allTables.Where(o => o.Fields.All(f => f.ForeignKeyTable == null)).OrderBy(o => o.TableName).ToList();
            int minOrder = 100;

            foreach (Table parentTable in parentTables)
            {
                // A root that an already placed table references is put just after that table.
                // With roots Customer and Product, where Order references Customer and OrderLine
                // references Order and Product, Customer gets 100, Order 101 and OrderLine 102,
                // and Product then gets 103.
                Table currentParent = allTables.FirstOrDefault(o => o.DependencyOrder > 0 && o.Fields.Any(f => f.ForeignKeyTable == parentTable));

                if (currentParent != null)
                {
                    parentTable.DependencyOrder = currentParent.DependencyOrder + 1;
                }
                else
                {
                    // Otherwise the root starts its own block at the current base: 100, then 300,
                    // 500 and so on.
                    parentTable.DependencyOrder = minOrder;
                }
            
                SortChildDependencies(parentTable, allTables);
                // Root blocks are 200 apart, so a chain of up to 199 descendants stays below the
                // next root's base.
                minOrder += 200;
            }

            // OrderBy is stable, so tables with equal orders keep their previous relative order.
            View.Tables = allTables.OrderBy(o => o.DependencyOrder).ToList();
            View.SelectedTable = View.Tables.First(o => o.TableName == selectedTableName);
        }

        /// <summary>
        /// Gives every unplaced table that references parentTable the parent's order plus one, in
        /// name order, then recurses into it. A table already placed through another parent keeps
        /// its first order.
        /// </summary>
        private void SortChildDependencies(Table parentTable, List<Table> allTables)
        {
            // Only tables still at order 0 are picked up. This ends the recursion even when
            // references form a cycle.
            List<Table> childTables = allTables.Where(o => o.DependencyOrder== 0 && o.Fields.Any(f => f.ForeignKeyTable == parentTable)).OrderBy(o => o.TableName).ToList();

            foreach (Table childTable in childTables)
            {
                childTable.DependencyOrder = parentTable.DependencyOrder + 1;
                SortChildDependencies(childTable, allTables);
            }
        }

        /// <summary>
        /// Select Provider type
        /// </summary>
        public bool SelectProvider()
        {
            PickListParameters parameters = new PickListParameters();
            // Each entry in this list matches a case in SetProvider, so any choice the user makes
            // can be applied.
            parameters.List = GetListOfProviders();
            parameters.Caption = "Choose the database type";

            string choice = View.ShowPickList(parameters);

            if (!string.IsNullOrEmpty(choice))
            {
                SetProvider(choice);
                return true;
            }

            return false;
        }

        private void SetProvider(string providerName)
        {
            // Display names from GetListOfProviders and provider type names, as saved by
            // SaveProjectToFile, are both accepted, along with a few spelling variants. Matching
            // is exact and case-sensitive.
            switch (providerName)
            {
                case "Firebird":
                case "FirebirdProvider":
                    View.Provider = new FirebirdProvider();
                    break;
                case "MS Access":
                case "MsAccessProvider":
                case "Microsoft Access":
                    View.Provider = new MsAccessProvider();
                    break;
                case "MySql":
                case "MySQL":
                case "MySqlProvider":
                    View.Provider = new MySqlProvider();
                    break;
                case "Oracle":
                case "OracleProvider":
                case "OracleManagedDataAccessProvider":
                    View.Provider = new OracleManagedDataAccessProvider();
                    break;
                case "PostgreSQL":
                case "PostgreSql":
                case "PostgreSqlProvider":
                    View.Provider = new PostgreSqlProvider();
                    break;
                case "SqLite":
                case "SqLiteProvider":
                    View.Provider = new SqLiteProvider();
                    break;
                case "SQL Server":
                case "SqlServerProvider":
                    View.Provider = new SqlServerProvider();
                    break;
                case "VistaDB":
                case "VistaDb":
                case "VistaDb5Net40Provider":
                case "VistaDB Version 5":
                    View.Provider = new VistaDb5Net40Provider();
                    break;
                case "VistaDb6Provider":
                case "VistaDB Version 6":
                    View.Provider = new VistaDb6Provider();
                    break;
                // Any other name throws NotSupportedException, which reaches callers such as
                // LoadProject and OpenDatabaseByName.
                default:
                    throw new NotSupportedException("Unknown Provider: " + providerName);
            }
        }

        /// <summary>
        /// These are the display names offered when a provider is picked.
        /// </summary>
        public List<string> GetListOfProviders()
        {
            return new List<string>
            {
                "Firebird",
                "MS Access",
                "MySQL",
                "Oracle",
                "PostgreSql",
                "SqLite",
                "SQL Server",
                "VistaDB Version 5",
                "VistaDB Version 6"
            };
        }

        /// <summary>
        /// The names of the NamingConvention values, offered by BulkRename and turned back into the
        /// enum with ObjectUtil.ConvertEnum.
        /// </summary>
        public List<string> GetListOfNamingConventions()
        {
            return ObjectUtil.EnumToList<NamingConvention>();
        }

        /// <summary>
        /// Change all of the database table and column names and fix all foreign keys.  Also have option to remove prefixes like tblCustomer to Customer and tblOrder to Order
        /// </summary>
        public void BulkRename()
        {
            PickListParameters parameters = new PickListParameters();
            parameters.Caption = "Choose the naming convention";
            parameters.List = GetListOfNamingConventions();

            string conventionText = View.ShowPickList(parameters);
            BulkRename(conventionText);
        }

        /// <summary>
        /// Change all of the database table and column names and fix all foreign keys.  Also have option to remove prefixes like tblCustomer to Customer and tblOrder to Order
        /// </summary>
        /// <param name="conventionText"></param>
        public void BulkRename(string conventionText)
        {
            // An empty or null choice, such as a cancelled pick list, does nothing and leaves the
            // project clean.
            if (!string.IsNullOrEmpty(conventionText))
            {
                View.IsDirty = true;
                // RenamingLogic changes the table objects in place across the whole model.
                NamingConvention convention = ObjectUtil.ConvertEnum<NamingConvention>(conventionText);
                RenamingLogic rl = new RenamingLogic();
                rl.Rename(View.Tables, convention);
                View.Tables = View.Tables.OrderBy(o => o.TableName).ToList(); //Refresh
                // Assigns the same selected table object again.
                View.SelectedTable = View.SelectedTable;
            }
        }

        /// <summary>
        /// Add CreateDate, CreateUser, UpdateDate, UpdateUser, and MachineName columns if they do not exist
        /// </summary>
        public void AddMaintenanceFields()
        {
            // Works on the selected table only, and does nothing when none is selected.
            if (View.SelectedTable == null)
                return;

            Table table = View.SelectedTable;

            // Each column is added only when no field has exactly that name with that case. The
            // project is marked dirty only when at least one column is actually added.
            if (!table.Fields.Any(o => o.ColumnName == "CreateDate"))
            {
                View.IsDirty = true;
                Field field = new Field(table, "CreateDate", DbType.DateTime);
                field.IsMaintenanceField = true;
                field.AllowDbNull = true;
                table.Fields.Add(field);
            }

            if (!table.Fields.Any(o => o.ColumnName == "CreateUser"))
            {
                View.IsDirty = true;
                Field field = new Field(table, "CreateUser", DbType.String, 100);
                field.IsMaintenanceField = true;
                field.AllowDbNull = true;
                table.Fields.Add(field);
            }

            if (!table.Fields.Any(o => o.ColumnName == "UpdateDate"))
            {
                View.IsDirty = true;
                Field field = new Field(table, "UpdateDate", DbType.DateTime);
                field.IsMaintenanceField = true;
                field.AllowDbNull = true;
                table.Fields.Add(field);
            }

            if (!table.Fields.Any(o => o.ColumnName == "UpdateUser"))
            {
                View.IsDirty = true;
                Field field = new Field(table, "UpdateUser", DbType.String, 100);
                field.IsMaintenanceField = true;
                field.AllowDbNull = true;
                table.Fields.Add(field);
            }

            if (!table.Fields.Any(o => o.ColumnName == "MachineName"))
            {
                View.IsDirty = true;
                Field field = new Field(table, "MachineName", DbType.String, 100);
                field.IsMaintenanceField = true;
                field.AllowDbNull = true;
                table.Fields.Add(field);
            }

            // Re-sorted into a new list even when nothing was added. The confirmation message
            // appears in both cases.
            View.Tables = View.Tables.OrderBy(o => o.TableName).ToList(); //Refresh
            View.SelectedTable = View.SelectedTable;
            View.MessageBoxInfo("Maintenance fields added", "Maintenance fields added");
        }

        /// <summary>
        /// Load a project from a file
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        private static EasyDatabaseCreatorProject LoadProjectFromFile(string filePath)
        {
            // Throws if the file cannot be read or is not valid project JSON.
            EasyDatabaseCreatorProject project = JsonConvert.DeserializeObject<EasyDatabaseCreatorProject>(File.ReadAllText(filePath));
            foreach (Table table in project.Tables)
            {
                foreach (Field field in table.Fields)
                {
                    // Each field gets its owning table set to the table that contains it in the
                    // loaded file.
                    field.Table = table;
                    // Foreign keys are kept in the file by table name. Each is resolved to the
                    // loaded table with exactly that name, and the reference is null when no table
                    // matches.
                    if (field.ForeignKeyTableString != null)
                    {
                        field.ForeignKeyTable =
                            project.Tables.FirstOrDefault(
                                o => o.TableName == field.ForeignKeyTableString);
                    }
                }
            }

            return project;
        }

        
        /// <summary>
        /// Add a foreign key to a child table
        /// </summary>
        /// <param name="parentTable"></param>
        /// <param name="childTable"></param>
        private void AddForeignKey(Table parentTable, Table childTable)
        {
            // First throws when the parent has no primary key field, which is why callers check
            // for one before getting here.
            string primaryKeyName = parentTable.Fields.First(o => o.IsPrimaryKey).ColumnName;
            string singularParent = Pluralization.MakeSingular(parentTable.TableName);

            string columnName;

            // A primary key not named "id" (in any casing) is reused as the foreign key column
            // name, so a parent key "CustomerId" gives a child column "CustomerId".
            if (primaryKeyName.ToLower() != "id")
            {
                columnName = primaryKeyName;
            }
            else
            {
                switch(Options.ColumnNamingConvention)
                {
                    case NamingConvention.Pascal:
                        // For a generic "Id" key the name is built from the singular parent name.
                        // Pascal gives "CustomerID" when the key convention is exactly "ID" and
                        // "CustomerId" otherwise. PascalUnderscore gives "Customer_Id", lower case
                        // underscore "Customer_id", camel case "CustomerId", and any other
                        // convention "Customer ID".
                        columnName = Options.PrimaryKeyConvention == "ID" ? singularParent + "ID" : singularParent + "Id";
                        break;
                    case NamingConvention.PascalUnderscore:
                        columnName = singularParent + "_Id";
                        break;
                    case NamingConvention.LowerCaseUnderscore:
                        columnName = singularParent + "_id";
                        break;
                    case NamingConvention.CamelCase:
                        columnName = singularParent + "Id";
                        break;
                    default:
                        columnName = singularParent + " ID";
                        break;
                }
            }

            // A child column that already has that exact name is reused and turned into the
            // foreign key instead of a second column being added.
            Field field = childTable.Fields.FirstOrDefault(o => o.ColumnName == columnName);
            if (field == null)
            {
                field = new Field();
                // Only a newly created column is made non-nullable. A reused column keeps its
                // nullability.
                field.AllowDbNull = false;
                childTable.Fields.Add(field);
            }

            field.ColumnName = columnName;
            field.Table = childTable;
            // The column's type is set from Options.PrimaryKeyDatabaseType rather than copied from
            // the parent's key field.
            field.DatabaseType = Options.PrimaryKeyDatabaseType;
            field.ForeignKeyTable = parentTable;
            field.ForeignKeyUpdateAction = Options.DefaultUpdateForeignKeyAction;
            field.ForeignKeyDeleteAction = Options.DefaultDeleteForeignKeyAction;

            Index index = new Index();
            // Spaces become underscores here, so child "Order Lines" with column "Order ID" gives
            // "IX_Order_Lines_Order_ID".
            index.IndexName = ("IX_" + childTable.TableName + "_" + field.ColumnName).Replace(" ", "_");
            index.IsColumnIndex = true;
            index.IsUnique = false;
            index.IndexColumns.Add(new IndexColumn() {ColumnName = field.ColumnName, IsAscending = true });

            // The index is added only when the child has no index with that exact name, so calling
            // this twice for the same pair does not duplicate it.
            if (childTable.Indexes.All(o => o.IndexName != index.IndexName))
            {
                childTable.Indexes.Add(index);
            }

        }

        /// <summary>
        /// Add a primary key to a table
        /// </summary>
        /// <param name="table"></param>
        /// <returns></returns>
        private Field BuildPrimaryKey(Table table)
        {
            // The primary key convention is a template. "TableName" is replaced with the singular
            // table name and "tablename" with its lowercase form, so "TableNameId" on a table that
            // singularizes to "Customer" gives "CustomerId", and "tablename_id" gives
            // "customer_id".
            string tableName = Pluralization.MakeSingular(table.TableName);
            Field field = new Field();
            field.Table = table;
            field.ColumnName = Options.PrimaryKeyConvention;

            // A convention with neither placeholder, such as "Id", is used unchanged for every
            // table.
            field.ColumnName = field.ColumnName.Replace("TableName", tableName);
            field.ColumnName = field.ColumnName.Replace("tablename", tableName.ToLower());

            field.IsPrimaryKey = true;
            field.DatabaseType = Options.PrimaryKeyDatabaseType;
            field.KeyType = Options.PrimaryKeyType;
            field.Unique = true;
            field.AllowDbNull = false;
            return field;
        }

        /// <summary>
        /// Builds "IX_" plus the table name and each column in order, joined with underscores, and
        /// then removes all spaces. Table "Order Line" with columns "Product Id" and "Qty" gives
        /// "IX_OrderLine_ProductId_Qty".
        /// </summary>
        private string GetIndexName(string tableName, Index index)
        {
             string indexName = "IX_" + tableName;

             foreach (IndexColumn column in index.IndexColumns)
             {
                 indexName = indexName  + "_" + column.ColumnName;
             }

             return indexName.Replace(" ", string.Empty);
        }

        /// <summary>
        /// Create C# class for each table
        /// </summary>
        public void CreateCSharpClassesForDatabase()
        {
            // Incomplete fields are removed before the prompts, so the model is pruned even if the
            // user then cancels.
            RemoveFieldsWithNoNameOrType();
            string nameSpace = View.InputBox("Please enter the namespace to generate", "Enter Namespace", string.Empty);

            if (string.IsNullOrEmpty(nameSpace))
                return;

            string directory = View.ShowGetDirectory();

            if (string.IsNullOrEmpty(directory))
                return;

            // One generator is built over all tables, so each class can use the full model. Each
            // table is then written to its own file.
            CreateClassLogic logic = new CreateClassLogic(View.Tables);

            foreach (Table table in View.Tables)
            {
                // Files are named after the table's singular form, so table "Customers" is written
                // to "Customer.cs" in the chosen directory.
                string filePath = Path.Combine(directory, table.Singular + ".cs");
                logic.CreateClassFromTable(nameSpace, table.TableName, filePath);
            }
        }

        /// <summary>
        /// Create VB.NET class for each table
        /// </summary>
        public void CreateVBClassesForDatabase()
        {
            // Follows the same steps as the C# export, writing ".vb" files named from each table's
            // singular form.
            RemoveFieldsWithNoNameOrType();
            string nameSpace = View.InputBox("Please enter the namespace to generate", "Enter Namespace", string.Empty);

            if (string.IsNullOrEmpty(nameSpace))
                return;

            string directory = View.ShowGetDirectory();

            if (string.IsNullOrEmpty(directory))
                return;

            // As in the C# export, one generator receives the whole table list while a separate
            // file is written for each table.
            CreateVbClassLogic logic = new CreateVbClassLogic(View.Tables);

            foreach (Table table in View.Tables)
            {
                string filePath = Path.Combine(directory, table.Singular + ".vb");
                logic.CreateVbClassFromTable(nameSpace, table.TableName, filePath);
            }
        }

        /// <summary>
        /// Create C# class from a single table
        /// </summary>
        public void CreateCSharpClassFromTable()
        {
            // Requires a selected table. Its singular name is the suggested file name, and the
            // generator still receives all tables.
            RemoveFieldsWithNoNameOrType();
            string nameSpace = View.InputBox("Please enter the namespace to generate", "Enter Namespace", string.Empty);

            if (string.IsNullOrEmpty(nameSpace))
                return;

            // The save dialog suggests a file named from the table's singular form. An empty
            // result cancels the export.
            string filePath = View.ShowSaveCSharpFileDialog(View.SelectedTable.Singular + ".cs");

            if (string.IsNullOrEmpty(filePath))
                return;

            CreateClassLogic logic = new CreateClassLogic(View.Tables);
            logic.CreateClassFromTable(nameSpace, View.SelectedTable.TableName, filePath);
        }

        /// <summary>
        /// Create VB.NET class from a single table
        /// </summary>
        public void CreateVBClassFromTable()
        {
            // Requires a selected table. Works like the C# single-table export but with the VB
            // dialog and generator.
            RemoveFieldsWithNoNameOrType();
            string nameSpace = View.InputBox("Please enter the namespace to generate", "Enter Namespace", string.Empty);

            if (string.IsNullOrEmpty(nameSpace))
                return;

            string filePath = View.ShowSaveVBFileDialog(View.SelectedTable.Singular + ".vb");

            if (string.IsNullOrEmpty(filePath))
                return;

            CreateVbClassLogic logic = new CreateVbClassLogic(View.Tables);
            logic.CreateVbClassFromTable(nameSpace, View.SelectedTable.TableName, filePath);
        }

        /// <summary>
        /// Run this on startup
        /// </summary>
        public void Startup()
        {
            // Puts the view in the initial state, with no project or database selected.
            View.State = ViewState.Initial;
            View.UpdateState();
        }

        /// <summary>
        /// Open a recently used database
        /// </summary>
        /// <param name="name"></param>
        public void OpenDatabaseByName(string name)
        {
            // The recent-database name written by AddToRecentDatabases starts with the provider's
            // friendly name followed by a colon. The field taken from it must match a SetProvider
            // case, or NotSupportedException is thrown.
            SetProvider(StringUtil.GetField(name, 1, ":"));
            // Looks up the stored connection string by the same display name. This path does not
            // ask to save and does not clear the current model first.
            View.Provider.ConnectionString = _settingsLogic.GetSetting("RecentDatabases", name);
            // The view state changes only when the load succeeds. After a failure, the provider
            // and connection string are changed but the view is not.
            if (LoadTablesFromDatabase())
            {
                View.State = ViewState.ProjectSelected;
                View.UpdateState();
            }
        }

        /// <summary>
        /// Open a database and load into the view
        /// </summary>
        public void OpenDatabase()
        {
            // Unsaved changes are offered for saving first. A cancel, or a save that wrote
            // nothing, leaves the current project open.
            if (!AskToSave())
                return;

            // The old model is cleared before the provider and connection are chosen, so
            // cancelling at either step leaves an empty project in the initial state.
            View.Tables = new List<Table>();
            View.SelectedTable = null;
            View.IsDirty = false;
            View.ProjectFilePath = null;

            if (!SelectProvider())
            {
                View.State = ViewState.Initial;
                View.UpdateState();
                return;
            }

            // The connection dialog sets the provider's connection string. A false result means
            // the user backed out.
            if (!View.ShowConnectionDialog(false))
            {
                View.State = ViewState.Initial;
                View.UpdateState();
                return;
            }

            if (LoadTablesFromDatabase())
            {
                View.State = ViewState.ProjectSelected;
                View.UpdateState();
                // Runs only after a successful load, so failed connections never appear in the
                // recent databases.
                AddToRecentDatabases();
            }
            else
            {
                View.State = ViewState.Initial;
                View.UpdateState();
            }
        }

        /// <summary>
        /// Builds a display name from the provider's friendly name plus shortened server and
        /// database text, and stores the connection string under that name.
        /// </summary>
        private void AddToRecentDatabases()
        {
            string type = View.Provider.FriendlyProviderName;
            // Null results from the connection string parsers become empty strings, so the
            // splitting below always has input.
            string server = View.Provider.GetServerNameFromConnectionString() ?? string.Empty;
            string database = View.Provider.GetDatabaseNameFromConnectionString() ?? string.Empty;

            // Paths are cut down to their last two backslash segments. "C:\Data\Shop\shop.fdb"
            // becomes "Shop\shop.fdb", while a one-segment value such as "localhost" stays whole.
            string[] serverItems = server.Split(new string[] { "\\" }, StringSplitOptions.RemoveEmptyEntries);

            if (serverItems.Length >= 2)
            {
                server = string.Format("{0}\\{1}", serverItems[serverItems.Length - 2], serverItems[serverItems.Length - 1]);
            }

            string[] databaseItems = database.Split(new string[] { "\\" }, StringSplitOptions.RemoveEmptyEntries);

            if (databaseItems.Length >= 2)
            {
                database = string.Format("{0}\\{1}", databaseItems[databaseItems.Length - 2], databaseItems[databaseItems.Length - 1]);
            }

            string databaseString;

            // With both parts present the name is "{type}: server;database". With one or neither,
            // the non-empty text is appended directly, as is usual for file-based databases that
            // have no server.
            if (!string.IsNullOrEmpty(server) && !string.IsNullOrEmpty(database))
            {
                databaseString = string.Format("{0}: {1};{2}", type, server, database);
            }
            else
            {
                databaseString = string.Format("{0}: {1}", type, server + database);
            }

            // Saving under a display name that already exists reuses that name, so reconnecting to
            // the same server and database gives the same entry name.
            _settingsLogic.SaveSetting("RecentDatabases", databaseString, View.Provider.ConnectionString);
        }

        /// <summary>
        /// Delete a table
        /// </summary>
        public void DeleteTable(string tableName)
        {
            // First removes, in every table, each field whose foreign key points to a table with
            // this name, along with any index containing that field. Fields are removed backwards
            // so RemoveAt does not skip entries.
            foreach (Table table in View.Tables)
            {
                for (int i = table.Fields.Count - 1; i >= 0; i--)
                {
                    if (table.Fields[i].ForeignKeyTable != null && table.Fields[i].ForeignKeyTable.TableName == tableName)
                    {
                        // The indexes on the removed column go with it.
                        RemoveFromIndexes(table, table.Fields[i].ColumnName);
                        table.Fields.RemoveAt(i);
                    }
                }
            }

            // Only the first table with the name is removed. An unknown name removes nothing, but
            // the foreign key cleanup above still runs.
            for(int i = View.Tables.Count-1; i >= 0; i--)
            {
                if (View.Tables[i].TableName == tableName)
                {
                    View.Tables.RemoveAt(i);
                    break;
                }
            }
            
            // The list is reassigned and the first table selected, because the deleted table may
            // have been the selection.
            View.Tables = View.Tables.ToList(); //Refresh
            View.SelectedTable = View.Tables.FirstOrDefault();
            View.UpdateState();
        }

        /// <summary>
        /// String, GUID and integer types that may be used as key columns. The same list limits the
        /// columns offered for primary keys and for foreign keys.
        /// </summary>
        public List<DbType> TypesEligibleForPrimaryKey()
        {
            return new List<DbType>
            {
                DbType.AnsiString,
                DbType.String,
                DbType.AnsiStringFixedLength,
                DbType.StringFixedLength,
                DbType.Guid,
                DbType.Int16,
                DbType.Int32,
                DbType.Int64,
                DbType.UInt16,
                DbType.UInt32,
                DbType.UInt64
            };
        }

        /// <summary>
        /// Requires a selected table.
        /// </summary>
        public void DeletePrimaryKey()
        {
            View.SelectedTable.ResetPrimaryKey();
            View.IsDirty = true;
            View.UpdateState();
        }

        /// <summary>
        /// Add a primary key or composite primary key to the current table
        /// </summary>
        /// <returns></returns>
        public void AddPrimaryKey()
        {
            // Only typed columns whose type is in the eligible list are offered. Columns with no
            // type yet are left out.
            List<DbType> allowedTypes = TypesEligibleForPrimaryKey();

            List<string> columnNames =
                View.SelectedTable.Fields.Where(o => o.DatabaseType.HasValue && allowedTypes.Contains(o.DatabaseType.Value))
                    .Select(c => c.ColumnName)
                    .OrderBy(o => o)
                    .ToList();

            PickListParameters parameters = new PickListParameters();
            parameters.Caption = "Choose the column(s) for the primary key";
            parameters.List = columnNames;
            parameters.MultiSelect = true;
            parameters.Note = "Use Ctrl to select multiple columns for the key";
           
            string columnName = View.ShowPickList(parameters);

            if (string.IsNullOrEmpty(columnName))
                return;

            List<string> selectedColumns = columnName.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();

            // Choosing more than one column builds a composite key: the current key is reset and
            // each chosen column is flagged. Key type is asked for only when a single column is
            // chosen.
            if (selectedColumns.Count > 1)
            {
                View.SelectedTable.ResetPrimaryKey();

                foreach (string name in selectedColumns)
                {
                    // First matches names exactly. The names come from the offered list, so each
                    // one should be found.
                    View.SelectedTable.Fields.First(o => o.ColumnName == name).IsCompositeKey = true;
                }
            }
            else
            {
                // A second pick list asks how key values are produced. Cancelling it returns
                // before ResetPrimaryKey, so the existing key is left as it was.
                parameters = new PickListParameters();
                parameters.Caption = "Choose the primary key type";
                parameters.List = new List<string>() {"Identity", "Assign", "Sequence"};
                parameters.Note = "* Sequence should only be used for Oracle or Firebird";

                string keyType = View.ShowPickList(parameters);

                if (string.IsNullOrEmpty(keyType))
                    return;

                // The old key is cleared only after both choices are made. The chosen column then
                // becomes the only primary key.
                View.SelectedTable.ResetPrimaryKey();
                Field selectedColumn = View.SelectedTable.Fields.First(o => o.ColumnName == columnName);
                // Enum.Parse maps the chosen text to a PrimaryKeyType member by name, and throws
                // when no member has that exact name.
                selectedColumn.KeyType = (PrimaryKeyType) Enum.Parse(typeof (PrimaryKeyType), keyType);
                selectedColumn.IsPrimaryKey = true;
            }

            View.IsDirty = true;
            View.UpdateState();
        }

        /// <summary>
        /// Create a foreign key reference
        /// </summary>
        public void AddForeignKey()
        {
            // Three steps run in order: pick a column in the selected table, pick a parent table,
            // then confirm that the parent has a primary key. Cancelling at any step leaves the
            // model unchanged.
            string columnName = PickForeignKeyColumnName();

            if (string.IsNullOrEmpty(columnName))
                return;

            string parentTableName = PickParentTableName(columnName);

            if (string.IsNullOrEmpty(parentTableName))
                return;

            Table table = View.Tables.First(o => o.TableName == parentTableName);

            // A parent without a primary key is refused here, before any field is changed.
            if (table.PrimaryKey == null)
            {
                View.MessageBoxWarning("The parent table does not have a primary key. Please add a primary key to the table: " + parentTableName, "No primary key");
                return;
            }

            SetForeignKey(columnName, table);
            View.IsDirty = true;
            View.UpdateState();
        }

        /// <summary>
        /// Sets the reference and the default update and delete actions on the column. A column not
        /// yet indexed gets a single-column index, and AddIndex marks the project dirty and updates
        /// the view.
        /// </summary>
        private void SetForeignKey(string columnName, Table parentTable)
        {
            Field field = View.SelectedTable.Fields.First(o => o.ColumnName == columnName);
            field.ForeignKeyTable = parentTable;
            field.ForeignKeyDeleteAction = Options.DefaultDeleteForeignKeyAction;
            field.ForeignKeyUpdateAction = Options.DefaultUpdateForeignKeyAction;

            // IsIndexed prevents a second index when the column already has one.
            if (!field.IsIndexed)
            {
                List<string> names = new List<string>() {field.ColumnName};
                AddIndex(names);
            }
        }

        /// <summary>
        /// Prompt the user to pick the parent table
        /// </summary>
        /// <param name="columnName"></param>
        /// <returns></returns>
        private string PickParentTableName(string columnName)
        {
            // Choices are table names sorted alphabetically.
            List<string> choices;

            // A column name containing one of these words suggests a reference to the same table,
            // as in "ManagerId", so the current table stays in the list. Otherwise it is left out.
            if (new List<string>() {"parent", "married", "child", "manager", "boss"}.Any(o => columnName.ToLower().Contains(o)))
            {
                choices = View.Tables.OrderBy(o => o.TableName).Select(o => o.TableName).ToList();
            }
            else
            {
                choices = View.Tables.Where(o => o.TableName != View.SelectedTable.TableName).OrderBy(o => o.TableName).Select(o => o.TableName).ToList();
            }

            PickListParameters parameters = new PickListParameters();
            parameters.Caption = "Choose the parent table";
            parameters.List = choices;

            return View.ShowPickList(parameters);
        }

        /// <summary>
        /// Prompt the user to pick a column name
        /// </summary>
        /// <returns></returns>
        private string PickForeignKeyColumnName()
        {
            // Primary key columns and columns with no type are excluded. Any other column whose
            // type is in the eligible list may become a foreign key.
            List<DbType> allowedTypes = TypesEligibleForPrimaryKey();

            List<string> columnNames =
                View.SelectedTable.Fields.Where(o => !o.IsPrimaryKey && o.DatabaseType != null && allowedTypes.Contains(o.DatabaseType.Value))
                    .Select(c => c.ColumnName)
                    .OrderBy(o => o)
                    .ToList();

            PickListParameters parameters = new PickListParameters();
            parameters.Caption = "Choose the column for the foreign key";
            parameters.List = columnNames;
            parameters.Note = "An index will also be added if it does not already exist.";
            
            return View.ShowPickList(parameters);
        }

        /// <summary>
        /// Delete a foreign key referecnce
        /// </summary>
        public void DeleteForeignKey()
        {
            // Only columns that currently reference a table are offered.
            List<string> columnNames =
                View.SelectedTable.Fields.Where(o => o.ForeignKeyTable != null)
                    .Select(c => c.ColumnName)
                    .OrderBy(o => o)
                    .ToList();

            PickListParameters parameters = new PickListParameters();
            parameters.Caption = "Choose the foreign key to un-reference";
            parameters.List = columnNames;
            parameters.Note = "Any index will be left on the foreign key.";
 
            string columnName = View.ShowPickList(parameters);

            if (string.IsNullOrEmpty(columnName))
                return;

            Field field = View.SelectedTable.Fields.First(o => o.ColumnName == columnName);
            // The reference and both actions are cleared. Any index on the column remains, as the
            // pick list note says.
            field.ForeignKeyTable = null;
            field.ForeignKeyDeleteAction = null;
            field.ForeignKeyUpdateAction = null;

            View.IsDirty = true;
            View.UpdateState();
        }

        /// <summary>
        /// Delete an index on a column
        /// </summary>
        public void DeleteIndex()
        {
            // The list shows indexed columns, not index names. Picking one removes every index
            // that contains that column, composite ones included.
            PickListParameters parameters = new PickListParameters();
            parameters.Caption = "Choose the index to remove from the column";
            parameters.List =
                View.SelectedTable.Fields.Where(o => o.IsIndexed)
                    .Select(c => c.ColumnName)
                    .OrderBy(o => o)
                    .ToList();

            string columnName = View.ShowPickList(parameters);

            if (string.IsNullOrEmpty(columnName))
                return;

            // Searches only the selected table.
            RemoveFromIndexes(View.SelectedTable, columnName);
            View.IsDirty = true;
            View.UpdateState();
        }

        /// <summary>
        /// Load keywords
        /// </summary>
        /// <returns></returns>
        public void LoadKeywords()
        {
            // Passes straight through to the keyword logic. KeywordList reads from the same logic
            // on every access.
            _keywordLogic.LoadKeywords();
        }

        /// <summary>
        /// Check if a field name is a reserved word
        /// </summary>
        /// <param name="fieldIndex"></param>
        public void CheckReservedWord(int fieldIndex)
        {
            // The field index and column name are checked first, so calls for blank or
            // out-of-range rows return without a warning.
            if (View.SelectedTable == null)
                return;

            if (fieldIndex < 0 || fieldIndex > View.SelectedTable.Fields.Count - 1)
                return;

            if (string.IsNullOrEmpty(View.SelectedTable.Fields[fieldIndex].ColumnName))
                return;

            // The whole view is passed along with the name.
            if (_reservedWordsLogic.IsReservedWord(View.SelectedTable.Fields[fieldIndex].ColumnName, View))
            {
                View.IsDirty = true;
                string message = string.Format("The entered column name {0} is a reserved word for the currently selected database type of {1}",
                                               View.SelectedTable.Fields[fieldIndex].ColumnName,
                                               View.Provider.FriendlyProviderName);
                View.MessageBoxWarning(message, "Reserved word");
                // Adding the integer 1 to a string appends the digit, so a flagged "Order" becomes
                // "Order1". The new name is not checked again.
                View.SelectedTable.Fields[fieldIndex].ColumnName = View.SelectedTable.Fields[fieldIndex].ColumnName + 1;
            }
        }

        /// <summary>
        /// Check if the database provider supports the currently selected database type
        /// </summary>
        /// <param name="fieldIndex"></param>
        public void CheckProviderSupportsDatabaseType(int fieldIndex)
        {
            if (View.SelectedTable == null)
                return;

            if (fieldIndex < 0 || fieldIndex > View.SelectedTable.Fields.Count - 1)
                return;

            if (View.SelectedTable.Fields[fieldIndex].DatabaseType == null)
                return;

            // The returned provider type is ignored. Only whether GetDatabaseTypeForDbType throws
            // matters, and IsLongText is passed because it can change which provider type is
            // needed.
            try
            {
                View.Provider.GetDatabaseTypeForDbType(View.SelectedTable.Fields[fieldIndex].DatabaseType.Value, View.SelectedTable.Fields[fieldIndex].IsLongText);
            }
            catch (Exception ex)
            {
                // Any exception counts as unsupported. Its message is shown, and the field's type
                // is cleared so the user must choose another.
                View.MessageBoxWarning(ex.Message, "Unsupported");
                View.SelectedTable.Fields[fieldIndex].DatabaseType = null;
            }
        }

        /// <summary>
        /// Save the model to the file system as a Json object
        /// </summary>
        public void SaveProjectAs()
        {
            // Always shows the dialog, even when the project already has a path. An empty result
            // means SaveProjectToFile writes nothing.
            View.ProjectFilePath = View.ShowSaveProjectFileDialog();
            SaveProjectToFile();
        }

        private void SaveProjectToFile()
        {
            // Returns without writing when there is no path. IsDirty then stays true, which is how
            // AskToSave tells that the save did not happen.
            if (string.IsNullOrEmpty(View.ProjectFilePath))
                return;

            EasyDatabaseCreatorProject project = new EasyDatabaseCreatorProject();
            // The provider is stored by its runtime type name, such as "SqlServerProvider", which
            // SetProvider accepts when the project is loaded again.
            project.DatabaseProvider = View.Provider.GetType().Name;
            project.Tables = View.Tables;

            // The JSON is indented and leaves out null-valued properties.
            string json = JsonConvert.SerializeObject(project, Formatting.Indented,
                                                      new JsonSerializerSettings
                                                      {
                                                          NullValueHandling = NullValueHandling.Ignore
                                                      });

            File.WriteAllText(View.ProjectFilePath, json);
            // The dirty flag is cleared only after the file has been written. If the write throws,
            // the project still counts as unsaved.
            View.IsDirty = false;
            AddToRecentFiles();
        }

        /// <summary>
        /// Removes from every table each field that has a blank name or no database type.
        /// Generation and database setup call it first, so half-filled grid rows never reach SQL or
        /// generated classes.
        /// </summary>
        private void RemoveFieldsWithNoNameOrType()
        {
            if (View.Tables == null)
                return;

            foreach (Table table in View.Tables)
            {
                for (int i = table.Fields.Count - 1; i >= 0; i--)
                {
                    // A field needs both a non-empty column name and a type to survive. The loop
                    // runs backwards so RemoveAt does not skip the field after one that is
                    // removed.
                    if (string.IsNullOrEmpty(table.Fields[i].ColumnName) || table.Fields[i].DatabaseType == null)
                        table.Fields.RemoveAt(i);
                }
            }
        }


    }
}
