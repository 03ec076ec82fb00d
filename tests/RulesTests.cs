/*
 * Checks the presenter's column rules: keyword lists that follow the column naming convention,
 * types guessed from column names, renaming of reserved words, refusal of types a provider lacks
 * and bulk renaming to a convention. Each test starts a project through TestView.NewProject, adds
 * fields directly to a table and calls the rule by field index. Index 0 is the primary key that
 * AddTable already created.
 */
using System.Data;
using System.Linq;
using KellermanSoftware.NetDataAccessLayer;
using Tortalia.EasyDatabaseCreatorLogic;
using Xunit;

namespace EasyDatabaseCreatorLogic.Tests
{
    public class RulesTests
    {
        [Fact]
        public void KeywordsFollowTheNamingConventionAndTypeColumns()
        {
            var presenter = TestView.NewProject(out var view);
            Assert.Contains("CreateDate", presenter.GetKeywordStrings());
            // Changing the convention changes the keyword spellings at once; CreateDate becomes
            // createdate under lower case with underscores.
            presenter.Options.ColumnNamingConvention = NamingConvention.LowerCaseUnderscore;
            Assert.Contains("createdate", presenter.GetKeywordStrings());
            presenter.Options.ColumnNamingConvention = NamingConvention.CamelCase;
            Assert.Contains("Email", presenter.GetKeywordStrings());

            Table table = presenter.AddTable("Customer", false);
            // These columns differ from the keywords by a table prefix, by case and by
            // underscores, and the asserts expect each to take the keyword's type anyway.
            table.Fields.Add(new Field { Table = table, ColumnName = "CustomerEmail" });
            table.Fields.Add(new Field { Table = table, ColumnName = "customer_email" });
            table.Fields.Add(new Field { Table = table, ColumnName = "OrderCreateDate" });
            // Starting at 1 skips the primary key at index 0.
            for (int i = 1; i <= 3; i++)
                presenter.SetDatabaseTypeBasedOnColumnName(i);
            Assert.Equal(new DbType?[] { DbType.String, DbType.String, DbType.DateTime }, table.Fields.Skip(1).Select(f => f.DatabaseType));
            // The length comes from the keyword too: 100 for both email columns and none for the
            // date.
            Assert.Equal(new int?[] { 100, 100, null }, table.Fields.Skip(1).Select(f => f.Length));

            // The keyword is written to Keywords.csv in the background as name, type and length,
            // so the test polls the file; a fresh presenter must also list it already.
            presenter.SaveFieldAsKeyword(new Field(table, "Sku", DbType.AnsiString, 30));
            Assert.Contains("Sku,AnsiString,30", TestView.WaitForKeyword("Sku,"));
            Assert.Contains("Sku", new Tortalia.EasyDatabaseCreatorLogic.Presenters.DatabaseCreatorPresenter(new TestView()).GetKeywordStrings());
        }

        [Fact]
        public void ReservedWordsAreRenamedForEveryProvider()
        {
            // Every provider the presenter offers is tried in turn.
            foreach (string provider in new Tortalia.EasyDatabaseCreatorLogic.Presenters.DatabaseCreatorPresenter(new TestView()).GetListOfProviders())
            {
                var presenter = TestView.NewProject(out var view, provider);
                Table table = presenter.AddTable("Customer", false);
                table.Fields.Add(new Field(table, "Order", DbType.Int32));
                table.Fields.Add(new Field(table, "Surname", DbType.String));
                // Order is reserved under each provider and gains the suffix 1, while Surname is
                // left alone, and exactly one message naming the provider is shown.
                presenter.CheckReservedWord(1);
                presenter.CheckReservedWord(2);
                Assert.Equal("Order1", table.Fields[1].ColumnName);
                Assert.Equal("Surname", table.Fields[2].ColumnName);
                Assert.Contains(view.Provider.FriendlyProviderName, view.Messages.Single());
            }
        }

        [Fact]
        public void TypeThatProviderLacksIsRefusedAndCleared()
        {
            var presenter = TestView.NewProject(out var view, "Oracle");
            Table table = presenter.AddTable("Shift", false);
            table.Fields.Add(new Field(table, "StartTime", DbType.Time));
            // The primary key's Int32 passes, while Time on the second field is cleared to null
            // with a single warning.
            presenter.CheckProviderSupportsDatabaseType(0);
            presenter.CheckProviderSupportsDatabaseType(1);
            Assert.Equal(DbType.Int32, table.Fields[0].DatabaseType);
            Assert.Null(table.Fields[1].DatabaseType);
            Assert.Equal("Oracle has no database type for Time", view.Messages.Single());
        }

        /// <summary>
        /// Each row gives a convention's pick list text and the table and column names it must
        /// produce from order_item and CustomerID.
        /// </summary>
        [Theory]
        [InlineData("Pascal", "OrderItems", "CustomerId")]
        [InlineData("Pascal Underscore", "Order_Items", "Customer_Id")]
        [InlineData("Lower Case Underscore", "order_items", "customer_id")]
        [InlineData("Spaces", "Order Items", "Customer Id")]
        [InlineData("Camel Case", "orderItems", "customerId")]
        public void BulkRenameAppliesTheConvention(string convention, string tableName, string columnName)
        {
            var presenter = TestView.NewProject(out var view);
            Table table = presenter.AddTable("order_item", false);
            table.Fields.Add(new Field(table, "CustomerID", DbType.Int32));
            // The index on CustomerID must follow the rename, as the last assert checks.
            presenter.AddIndex(new[] { "CustomerID" });
            // This is the convention picked from the list that BulkRename shows.
            view.Answers.Enqueue(convention);
            presenter.BulkRename();
            Assert.Equal(tableName, view.Tables.Single().TableName);
            Assert.Equal(columnName, table.Fields[1].ColumnName);
            Assert.Equal(columnName, table.Indexes.Single().IndexColumns.Single().ColumnName);
        }
    }
}
