/*
 * Round-trips a designed project through a real SQLite file. The project is created on disk,
 * opened from a new view, compared, upgraded, synced and reopened by name. It also checks how
 * connection failures surface. The Describe text is what makes a designed project and a loaded one
 * comparable.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using KellermanSoftware.NetDataAccessLayer;
using Microsoft.Data.Sqlite;
using Tortalia.EasyDatabaseCreatorLogic.Presenters;
using Xunit;

namespace EasyDatabaseCreatorLogic.Tests
{
    public class LiveDatabaseTests
    {
        /// <summary>
        /// Tables, fields in the order LoadTablesFromDatabase gives, keys, foreign keys and indexes.
        /// </summary>
        private static string Describe(IEnumerable<Table> tables) => string.Join(Environment.NewLine, tables.OrderBy(t => t.TableName).Select(t =>
            t.TableName + ": " + string.Join(", ", t.Fields.OrderByDescending(o => o.IsPrimaryKey).ThenByDescending(o => o.ForeignKeyTable != null).ThenBy(o => o.ColumnName)
                .Select(f => $"{f.ColumnName} {f.DatabaseType} {f.Length} {f.AllowDbNull} {f.IsPrimaryKey} {f.IsCompositeKey} {f.IsLongText} {f.ForeignKeyTable?.TableName} {f.ForeignKeyDeleteAction}"))
            + " | " + string.Join(", ", t.Indexes.OrderBy(i => i.IndexName).Select(i => i.IndexName + " " + i.IsUnique + string.Concat(i.IndexColumns.Select(c => " " + c.ColumnName + c.IsAscending))))));

        [Fact]
        public void DesignedDatabaseIsCreatedOpenedUpgradedAndReopened()
        {
            string path = Path.Combine(TestView.TempFolder(), "shop.db");
            var presenter = TestView.NewProject(out var view);
            Table orders = presenter.AddChildOneToManyTable("Customer", "Order");
            presenter.AddMaintenanceFields();
            orders.Fields.Add(new Field(orders, "Notes", DbType.String) { IsLongText = true });
            presenter.AddIndex(new[] { "CreateDate" });
            // A descending column checks that index direction survives creation and loading.
            orders.Indexes.Last().IndexColumns[0].IsAscending = false;
            view.Provider.ConnectionString = "Data Source=" + path;
            presenter.CreateDatabase();

            var opened = new TestView { ConnectionString = view.Provider.ConnectionString };
            // The answer selects the provider by its friendly name.
            opened.Answers.Enqueue("SqLite");
            new DatabaseCreatorPresenter(opened).OpenDatabase();
            Assert.Equal(Describe(view.Tables), Describe(opened.Tables));
            // Loaded fields keep the key first, then the foreign key, then CreateDate.
            Assert.Equal(new[] { "OrderId", "CustomerId", "CreateDate" }, opened.Tables[1].Fields.Take(3).Select(f => f.ColumnName));

            orders.Fields.Add(new Field(orders, "Discount", DbType.Decimal));
            presenter.AddTable("Supplier", false);
            string upgrade = presenter.ExportUpgradeSql();
            // The new column comes first as an ALTER TABLE, and the new table follows. Counting
            // semicolons shows exactly two statements.
            Assert.StartsWith("ALTER TABLE \"Orders\" ADD \"Discount\" DECIMAL(18, 2);", upgrade);
            Assert.Equal(2, upgrade.Split(';').Length - 1);
            Assert.Contains("CREATE TABLE \"Suppliers\"", upgrade);
            presenter.SyncDatabase();
            // After SyncDatabase the design and the database match, so no upgrade SQL remains.
            Assert.Equal(string.Empty, presenter.ExportUpgradeSql());

            var reopened = new TestView();
            // The name given here is the provider's friendly name, a colon and space, then the
            // file path.
            new DatabaseCreatorPresenter(reopened).OpenDatabaseByName("SqLite: " + path);
            Assert.Equal(Describe(view.Tables), Describe(reopened.Tables));
        }

        [Fact]
        public void ConnectionFailuresEndInTheDriversError()
        {
            // The folder "missing" does not exist, so opening must fail with the SQLite driver's
            // own exception rather than a wrapped one.
            var view = new TestView { ConnectionString = "Data Source=" + Path.Combine(TestView.TempFolder(), "missing", "x.db") };
            view.Answers.Enqueue("SqLite");
            Assert.Throws<SqliteException>(() => new DatabaseCreatorPresenter(view).OpenDatabase());

            var presenter = TestView.NewProject(out view, "SQL Server");
            // Connecting with the SQL Server provider must throw NotSupportedException, with a
            // message that names the provider.
            Assert.Contains("SQL Server", Assert.Throws<NotSupportedException>(() => presenter.Connect()).Message);
        }
    }
}
