/*
 * Exercises the options store and project files through the presenters, with TestView playing the
 * user. The options tests delete the options file first so Load falls back to defaults, then save
 * and read the file back through a second presenter. The project tests save to a fresh temp
 * folder, load with a separate presenter and compare the table lists by their JSON, then merge a
 * saved file into another project. Dialog answers must be queued on the view before each presenter
 * call that asks for them.
 */
using System.IO;
using System.Linq;
using KellermanSoftware.NetDataAccessLayer;
using KellermanSoftware.NetDataAccessLayer.Attributes;
using Newtonsoft.Json;
using Tortalia.EasyDatabaseCreatorLogic;
using Tortalia.EasyDatabaseCreatorLogic.Models;
using Tortalia.EasyDatabaseCreatorLogic.Presenters;
using Xunit;

namespace EasyDatabaseCreatorLogic.Tests
{
    public class ProjectTests
    {
        [Fact]
        public void OptionsLoadDefaultsThenSaveAndLoadBack()
        {
            // The Options passed in hold non-default values, and the asserts after Load expect the
            // defaults, so Load replaces them when no file exists.
            var presenter = new OptionsPresenter(new Options { PluralTableNames = false, PrimaryKeyConvention = "X" });
            // Deleting first makes Load start with no file, whatever an earlier test saved.
            File.Delete(presenter.GetFilePath());
            presenter.Load();
            Assert.True(presenter.View.PluralTableNames);
            Assert.Equal("TableNameId", presenter.View.PrimaryKeyConvention);
            Assert.Equal(PrimaryKeyType.TableNameIdPrimaryKeyType, presenter.View.PrimaryKeyType);
            Assert.Equal(ForeignKeyAction.Restrict, presenter.View.DefaultDeleteForeignKeyAction);

            presenter.View.ColumnNamingConvention = NamingConvention.LowerCaseUnderscore;
            presenter.View.PrimaryKeyConvention = "Id";
            presenter.Save();
            Assert.True(File.Exists(presenter.GetFilePath()));

            // A second presenter with a blank Options shows the values come from the file and not
            // from the first presenter's memory.
            var reloaded = new OptionsPresenter(new Options());
            reloaded.Load();
            // The file is removed before the asserts, so a failing assert still leaves no saved
            // options behind for later tests.
            File.Delete(presenter.GetFilePath());
            Assert.Equal(NamingConvention.LowerCaseUnderscore, reloaded.View.ColumnNamingConvention);
            Assert.Equal("Id", reloaded.View.PrimaryKeyConvention);
        }

        [Fact]
        public void OptionsWrittenAsXmlReadBackWithTheirChangedValues()
        {
            string path = Path.Combine(TestView.TempFolder(), "options.xml");
            // PluralTableNames false and PrimaryKeyConvention Id differ from the defaults checked
            // in the first test, so their asserts fail if the XML round trip drops them.
            Common.SerializeToXml(new Options { PluralTableNames = false, ColumnNamingConvention = NamingConvention.CamelCase, PrimaryKeyConvention = "Id" }, path);
            Options loaded = Common.DeserializeFromXml<Options>(path);
            Assert.False(loaded.PluralTableNames);
            Assert.Equal(NamingConvention.CamelCase, loaded.ColumnNamingConvention);
            Assert.Equal("Id", loaded.PrimaryKeyConvention);
        }

        [Fact]
        public void NewProjectPicksProviderAndAsksToSaveWhenDirty()
        {
            var presenter = TestView.NewProject(out var view, "PostgreSql");
            Assert.Equal(ViewState.ProjectSelected, view.State);
            Assert.Equal("PostgreSQL", view.Provider.FriendlyProviderName);
            // The provider is chosen from a pick list whose entries must be exactly the
            // presenter's provider list.
            Assert.Equal(presenter.GetListOfProviders(), view.PickLists[0].List);

            presenter.AddTable("Customer", false);
            // Cancel on the unsaved-changes prompt keeps the project and its one table.
            view.Choices.Enqueue(UserChoice.Cancel);
            presenter.NewProject();
            Assert.Single(view.Tables);
            Assert.Contains("unsaved changes", view.Messages.Last());
            // Yes asks for a save path; the null answer leaves the project and its table in place.
            view.Choices.Enqueue(UserChoice.Yes);
            view.Answers.Enqueue(null);
            presenter.NewProject();
            Assert.Single(view.Tables);

            // No discards the changes, and the empty answer to the provider pick list then returns
            // the view to its initial state with no tables.
            view.Choices.Enqueue(UserChoice.No);
            view.Answers.Enqueue("");
            presenter.NewProject();
            Assert.Empty(view.Tables);
            Assert.Equal(ViewState.Initial, view.State);
        }

        [Fact]
        public void SavedProjectLoadsBackEqualAndThroughRecentFiles()
        {
            var presenter = TestView.NewProject(out var view);
            // The asserts below rely on this producing tables named Customers and Orders, with a
            // CustomerId field in Orders.
            presenter.AddChildOneToManyTable("Customer", "Order");
            presenter.AddMaintenanceFields();
            string path = Path.Combine(TestView.TempFolder(), "shop.json");
            view.Answers.Enqueue(path);
            presenter.SaveProjectAs();
            Assert.False(view.IsDirty);
            // The JSON of the tables in memory is the reference that the loaded project must match
            // exactly.
            string saved = JsonConvert.SerializeObject(view.Tables);
            // The saved file holds no "PrimaryKey" property, yet the loaded foreign key still
            // points at the same Customers instance, so the link is restored on load.
            Assert.DoesNotContain("\"PrimaryKey\"", File.ReadAllText(path));

            var loader = new DatabaseCreatorPresenter(new TestView());
            var loaded = (TestView)loader.View;
            // The name takes the form of a recent-files entry: provider name, colon and space,
            // then the path.
            loader.LoadProjectByName("SqLite: " + path);
            Assert.Equal(saved, JsonConvert.SerializeObject(loaded.Tables));
            Field foreignKey = loaded.Tables.Single(t => t.TableName == "Orders").Fields.Single(f => f.ColumnName == "CustomerId");
            Assert.Same(loaded.Tables.Single(t => t.TableName == "Customers"), foreignKey.ForeignKeyTable);
            Assert.Equal(ViewState.ProjectSelected, loaded.State);

            presenter = TestView.NewProject(out view);
            presenter.AddTable("Product", false);
            presenter.AddTable("Customer", false);
            // The current project already has Customers, and the sorted names show each table
            // once, so merging the file adds no duplicate.
            presenter.AddTablesFromFile(path);
            Assert.Equal(new[] { "Customers", "Orders", "Products" }, view.Tables.Select(t => t.TableName).OrderBy(n => n));
        }
    }
}
