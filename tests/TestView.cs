/*
 * Stands in for the user interface: each dialog the presenter opens takes its reply from the
 * Answers or Choices queue, and warnings, info messages and yes/no/cancel prompts are recorded in
 * Messages. A test must queue replies in the order the presenter asks for them, because Dequeue on
 * an empty queue throws InvalidOperationException. The static helpers start a project as a user
 * would, wait for the background keyword write and create fresh temp folders. Tests run one at a
 * time because they share the options and keywords files in one data folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using KellermanSoftware.NetDataAccessLayer;
using Tortalia.EasyDatabaseCreatorLogic;
using Tortalia.EasyDatabaseCreatorLogic.Models;
using Tortalia.EasyDatabaseCreatorLogic.Presenters;
using Tortalia.EasyDatabaseCreatorLogic.Views;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace EasyDatabaseCreatorLogic.Tests
{
    /// <summary>
    /// The caller's part: a view whose dialogs answer from queues and that records its messages.
    /// </summary>
    public class TestView : IDatabaseCreatorView
    {
        /// <summary>
        /// Runs once when the test assembly loads, before any test; on Unix, .NET resolves
        /// LocalApplicationData from XDG_DATA_HOME, so every later GetFolderPath call points into
        /// one temp folder for the run.
        /// </summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void UseTestDataFolder()
        {
            // Options, keywords and settings go to a folder of this test run, not the user's.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", TempFolder());
        }

        public bool IsDirty { get; set; }
        public string ProjectFilePath { get; set; }
        public List<Table> Tables { get; set; }
        public Table SelectedTable { get; set; }
        public List<Field> Fields { get; set; }
        public BaseDatabaseProvider Provider { get; set; }
        public string DatabaseName { get; set; }
        public ViewState State { get; set; }

        /// <summary>
        /// Replies for file dialogs, pick lists and input boxes, consumed in order.
        /// </summary>
        public Queue<string> Answers { get; } = new Queue<string>();
        /// <summary>
        /// Replies for both the yes/no and the yes/no/cancel prompts.
        /// </summary>
        public Queue<UserChoice> Choices { get; } = new Queue<UserChoice>();
        public List<string> Messages { get; } = new List<string>();
        /// <summary>
        /// Every pick list shown is kept so a test can check the entries it offered.
        /// </summary>
        public List<PickListParameters> PickLists { get; } = new List<PickListParameters>();

        /// <summary>
        /// What the connection dialog enters; null cancels it.
        /// </summary>
        public string ConnectionString { get; set; }

        public void UpdateState() { }
        public string ShowSaveProjectFileDialog() => Answers.Dequeue();
        public bool ShowConnectionDialog(bool createDatabaseMode)
        {
            // Provider must already be set; the connection string is copied in even when it is
            // null.
            Provider.ConnectionString = ConnectionString;
            return ConnectionString != null;
        }

        public string ShowPickList(PickListParameters parms)
        {
            PickLists.Add(parms);
            return Answers.Dequeue();
        }

        public void MessageBoxWarning(string text, string caption) => Messages.Add(text);
        public void MessageBoxInfo(string text, string caption) => Messages.Add(text);
        /// <summary>
        /// Yes/no prompts are not recorded in Messages, unlike the three-way prompt below.
        /// </summary>
        public UserChoice MessageBoxYesNo(string text, string caption) => Choices.Dequeue();

        public UserChoice MessageBoxYesNoCancel(string text, string caption)
        {
            Messages.Add(text);
            return Choices.Dequeue();
        }

        public string InputBox(string prompt, string title, string defaultResponse) => Answers.Dequeue();
        public string ShowSaveCSharpFileDialog(string defaultFileName) => Answers.Dequeue();
        public string ShowSaveVBFileDialog(string defaultFileName) => Answers.Dequeue();
        public string ShowGetDirectory() => Answers.Dequeue();

        /// <summary>
        /// A presenter with a new project for the provider, as a caller starts one.
        /// </summary>
        public static DatabaseCreatorPresenter NewProject(out TestView view, string provider = "SqLite")
        {
            view = new TestView();
            var presenter = new DatabaseCreatorPresenter(view);
            // Startup runs before NewProject, and the provider name is queued as the answer to the
            // pick list that NewProject shows.
            presenter.Startup();
            view.Answers.Enqueue(provider);
            presenter.NewProject();
            return presenter;
        }

        /// <summary>
        /// Keywords.csv once the background write has put the word in it.
        /// </summary>
        public static string WaitForKeyword(string word)
        {
            string file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "KellermanSoftware", "EasyDatabaseCreator", "Keywords.csv");
            // Polls up to 50 times at 100 ms, about five seconds, then returns the file whatever
            // it holds; the file must already exist or ReadAllText throws.
            for (int i = 0; i < 50 && !File.ReadAllText(file).Contains(word); i++)
                System.Threading.Thread.Sleep(100);
            return File.ReadAllText(file);
        }

        public static string TempFolder()
        {
            // The GUID in the name gives each call its own empty folder.
            string folder = Path.Combine(Path.GetTempPath(), "edc-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }
    }
}
