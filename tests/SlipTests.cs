/*
 * Pins down single presenter behaviours one per test: an Oracle project keeping its provider
 * through save and load, a foreign-key index dropped along with a deleted parent table, keywords
 * saved before any project exists, the dirty flag after a move with no effect, the warning for a
 * child table whose parent has no key, and the options file sharing the keywords folder.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using KellermanSoftware.NetDataAccessLayer;
using KellermanSoftware.NetDataAccessLayer.Providers;
using Tortalia.EasyDatabaseCreatorLogic.Presenters;
using Xunit;

namespace EasyDatabaseCreatorLogic.Tests
{
    /// <summary>
    /// Slips in the first commit's code that gave wrong results.
    /// </summary>
    public class SlipTests
    {
        [Fact]
        public void OracleProjectLoadsBack()
        {
            var presenter = TestView.NewProject(out var view, "Oracle");
            presenter.AddTable("Customer", false);
            // SaveProject has no path yet, so it asks through the save dialog, and the path is
            // queued for that.
            view.Answers.Enqueue(Path.Combine(TestView.TempFolder(), "oracle.json"));
            presenter.SaveProject();

            // The loader reads the path that the first view stored after saving.
            var loader = new DatabaseCreatorPresenter(new TestView { ProjectFilePath = view.ProjectFilePath });
            loader.LoadProject();
            // Loading must restore the concrete Oracle provider type.
            Assert.IsType<OracleManagedDataAccessProvider>(loader.View.Provider);
        }

        [Fact]
        public void DeleteTableDropsIndexesOfRemovedForeignKeysInOtherTables()
        {
            var presenter = TestView.NewProject(out var view);
            Table orders = presenter.AddChildOneToManyTable("Customer", "Order");
            // The parent is made the selected table before deleting it; the index that Orders has
            // on its foreign key to Customers must go with it.
            view.SelectedTable = view.Tables.Single(t => t.TableName == "Customers");
            presenter.DeleteTable("Customers");
            Assert.Empty(orders.Indexes);
        }

        [Fact]
        public void SaveFieldAsKeywordWorksOnANewPresenter()
        {
            var presenter = new DatabaseCreatorPresenter(new TestView());
            // With no Startup or NewProject and a bare Table, the keyword store must still work.
            presenter.SaveFieldAsKeyword(new Field(new Table(), "Nickname", DbType.String, 40));
            Assert.Contains("Nickname", presenter.GetKeywordStrings());
            Assert.Contains("Nickname,String,40", TestView.WaitForKeyword("Nickname,"));
        }

        [Fact]
        public void MovingTheLastColumnDownLeavesTheProjectClean()
        {
            var presenter = TestView.NewProject(out var view);
            presenter.AddTable("Item", false);
            presenter.AddMaintenanceFields();
            // The flag is cleared so only the move could set it again; the last column has nowhere
            // to move down to.
            view.IsDirty = false;
            presenter.MoveColumnDown(view.SelectedTable.Fields.Count - 1);
            Assert.False(view.IsDirty);
        }

        [Fact]
        public void ChildOfAParentWithoutKeyIsRefusedWithTheWarning()
        {
            var presenter = TestView.NewProject(out var view);
            // With automatic primary keys off, Customers gets no key, so the child request returns
            // null and shows one warning.
            presenter.Options.AutomaticallyCreatePrimaryKey = false;
            presenter.AddTable("Customer", false);
            Assert.Null(presenter.AddChildOneToManyTable("Customers", "Order"));
            Assert.Equal("Cannot add child table without a primary key on the current table.", view.Messages.Single());
        }

        [Fact]
        public void OptionsFileSharesTheKeywordsFolder()
        {
            // Options and Keywords.csv live in the same folder under the local application data
            // path.
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "KellermanSoftware", "EasyDatabaseCreator");
            Assert.Equal(folder, Path.GetDirectoryName(new OptionsPresenter(null).GetFilePath()));
        }
    }
}
