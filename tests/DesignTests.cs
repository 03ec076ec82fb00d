/*
 * Tests the design operations on the presenter: naming and adding tables, building relations,
 * sorting, renaming and deleting, editing columns, and managing keys and indexes. The expected
 * results come from the presenter's Options and from answers queued on a TestView. The tests then
 * read the outcome back from the view's tables and messages.
 */
using System.Data;
using System.Linq;
using KellermanSoftware.NetDataAccessLayer;
using KellermanSoftware.NetDataAccessLayer.Attributes;
using Tortalia.EasyDatabaseCreatorLogic;
using Xunit;

namespace EasyDatabaseCreatorLogic.Tests
{
    public class DesignTests
    {
        [Fact]
        public void TablesGetNamesKeysAndRelations()
        {
            var presenter = TestView.NewProject(out var view);
            // With default options the name is pluralised and Pascal-cased, and passing true gives
            // the table a key named after the singular form.
            Table customers = presenter.AddTable("customer", true);
            Assert.Equal("Customers", customers.TableName);
            Assert.Equal("CustomerId", customers.PrimaryKey.ColumnName);
            // Adding a name that already exists returns the existing table and leaves exactly one
            // message on the view.
            Assert.Same(customers, presenter.AddTable("Customers", true));
            Assert.Single(view.Messages);

            // With singular names and camel case, "People" becomes "person". The options are
            // restored afterwards so the names that follow are plural Pascal again.
            presenter.Options.PluralTableNames = false;
            presenter.Options.TableNamingConvention = NamingConvention.CamelCase;
            Assert.Equal("person", presenter.AddTable("People", false).TableName);
            presenter.Options.PluralTableNames = true;
            presenter.Options.TableNamingConvention = NamingConvention.Pascal;

            // The copied parent key must be non-nullable and indexed, and its index is named IX_,
            // then the table, then the column.
            Table orders = presenter.AddChildOneToManyTable("Customers", "Order");
            Field customerId = orders.Fields.Single(f => f.ColumnName == "CustomerId");
            Assert.Same(customers, customerId.ForeignKeyTable);
            Assert.False(customerId.AllowDbNull);
            Assert.True(customerId.IsIndexed);
            Assert.Equal("IX_Orders_CustomerId", orders.Indexes.Single().IndexName);

            // The junction table gets one foreign key column for each side, with one index on
            // each.
            Table orderProducts = presenter.AddChildManyToManyTable("Orders", "Products", "OrderProducts");
            Assert.Equal(new[] { "OrderId", "ProductId" }, orderProducts.Fields.Where(f => f.ForeignKeyTable != null).Select(f => f.ColumnName));
            Assert.Equal(2, orderProducts.Indexes.Count);

            Table suppliers = presenter.AddParentTable("Supplier", "Products");
            Assert.Same(suppliers, view.Products().Fields.Single(f => f.ColumnName == "SupplierId").ForeignKeyTable);

            // SortRelated places each parent before its children and numbers them. The expected
            // numbers are 100, 101 and 102 for Customers, Orders and OrderProducts, and 500 and
            // 501 for Suppliers and Products.
            presenter.SortRelated();
            Assert.Equal(new[] { "Customers", "Orders", "OrderProducts", "person", "Suppliers", "Products" }, view.Tables.Select(t => t.TableName));
            Assert.Equal(new[] { 100, 101, 102, 300, 500, 501 }, view.Tables.Select(t => t.DependencyOrder));
            presenter.SortTablesAlphabetically();
            Assert.Equal("Customers", view.Tables[0].TableName);

            // A field with no name is added before the rename. The rename must still succeed with
            // it there and must rename the index to follow the new table name.
            orders.Fields.Add(new Field { Table = orders });
            presenter.RenameTable("Orders", "Invoices");
            Assert.Equal("IX_Invoices_CustomerId", orders.Indexes.Single().IndexName);
            Assert.Same(orders, view.SelectedTable);

            // Deleting Customers also removes its foreign key column from the child table.
            presenter.DeleteTable("Customers");
            Assert.DoesNotContain(view.Tables, t => t.TableName == "Customers");
            Assert.DoesNotContain(orders.Fields, f => f.ColumnName == "CustomerId");
        }

        [Fact]
        public void ColumnsMoveDeleteRenameAndGetMaintenanceFields()
        {
            var presenter = TestView.NewProject(out var view);
            Table table = presenter.AddTable("Item", false);
            // The maintenance fields are appended after the key, and all of them allow nulls. A
            // second call adds nothing, so the count stays at 6.
            presenter.AddMaintenanceFields();
            Assert.Equal(new[] { "ItemId", "CreateDate", "CreateUser", "UpdateDate", "UpdateUser", "MachineName" }, table.Fields.Select(f => f.ColumnName));
            Assert.All(table.Fields.Skip(1), f => Assert.True(f.IsMaintenanceField && f.AllowDbNull));
            presenter.AddMaintenanceFields();
            Assert.Equal(6, table.Fields.Count);

            // Moving index 2 up swaps positions 1 and 2, and moving index 1 down swaps them back.
            presenter.MoveColumnUp(2);
            Assert.Equal("CreateUser", table.Fields[1].ColumnName);
            presenter.MoveColumnDown(1);
            Assert.Equal("CreateDate", table.Fields[1].ColumnName);

            // Deleting a column drops any index on it. Deleting column 0, the key, leaves
            // PrimaryKey null, so 4 fields remain before the additions below.
            presenter.AddIndex(new[] { "CreateUser" });
            presenter.DeleteColumn(2);
            Assert.DoesNotContain(table.Fields, f => f.ColumnName == "CreateUser");
            Assert.Empty(table.Indexes);
            presenter.DeleteColumn(0);
            Assert.Null(table.PrimaryKey);

            table.Fields.Add(new Field(table, "Notes", DbType.String));
            table.Fields.Add(new Field(table, "notes", DbType.String));
            table.Fields.Add(new Field(table, "Address2", DbType.String));
            table.Fields.Add(new Field(table, "Address2", DbType.String));
            table.Fields.Add(new Field { Table = table });
            table.Fields.Add(new Field { Table = table, ColumnName = "" });
            table.Fields.Add(new Field { Table = table, ColumnName = "" });
            // Names are compared without regard to case, so "notes" becomes "notes1". A duplicate
            // "Address2" becomes "Address3" because its trailing number is raised rather than
            // extended. Null and empty names are left alone, even when they repeat.
            presenter.PreventDuplicateColumns(table);
            Assert.Equal(new[] { "Notes", "notes1", "Address2", "Address3", null, "", "" }, table.Fields.Skip(4).Select(f => f.ColumnName));
        }

        [Fact]
        public void KeysAndIndexesAreAddedAndDeleted()
        {
            var presenter = TestView.NewProject(out var view);
            Table customers = presenter.AddTable("Customer", false);
            Table orders = presenter.AddTable("Order", false);
            orders.Fields.Add(new Field(orders, "Code", DbType.String, 10));
            orders.Fields.Add(new Field(orders, "Buyer", DbType.Int32));
            orders.Fields.Add(new Field(orders, "Price", DbType.Decimal));

            // The first answer picks the column and the second picks the key type. IsDirty is
            // cleared first so the test can prove the call sets it.
            view.Answers.Enqueue("Code");
            view.Answers.Enqueue("Assign");
            view.IsDirty = false;
            presenter.AddPrimaryKey();
            Assert.True(view.IsDirty);
            // The offered columns are sorted by name and include the existing OrderId.
            Assert.Equal(new[] { "Buyer", "Code", "OrderId" }, view.PickLists[1].List);
            Assert.Equal("Code", orders.PrimaryKey.ColumnName);
            Assert.Equal(PrimaryKeyType.Assign, orders.PrimaryKey.KeyType);

            // A comma-separated answer picks several columns. It makes a composite key on both of
            // them and clears the single PrimaryKey.
            view.Answers.Enqueue("OrderId,Code");
            presenter.AddPrimaryKey();
            Assert.Null(orders.PrimaryKey);
            Assert.Equal(2, orders.Fields.Count(f => f.IsCompositeKey));
            view.IsDirty = false;
            presenter.DeletePrimaryKey();
            Assert.True(view.IsDirty);
            Assert.DoesNotContain(orders.Fields, f => f.IsCompositeKey || f.IsPrimaryKey);

            view.Answers.Enqueue("Buyer");
            view.Answers.Enqueue("Customers");
            presenter.AddForeignKey();
            Field buyer = orders.Fields.Single(f => f.ColumnName == "Buyer");
            Assert.Same(customers, buyer.ForeignKeyTable);
            // Adding a foreign key also indexes the column.
            Assert.Equal("IX_Orders_Buyer", orders.Indexes.Single().IndexName);
            Assert.True(presenter.IndexAlreadyExists(new[] { "Buyer" }));
            Assert.False(presenter.IndexAlreadyExists(new[] { "Code" }));

            view.Answers.Enqueue("Buyer");
            presenter.DeleteForeignKey();
            Assert.Null(buyer.ForeignKeyTable);
            // Deleting the foreign key keeps the column's index.
            Assert.True(buyer.IsIndexed);

            view.Answers.Enqueue("Code,Price");
            presenter.AddIndex();
            // An index over two columns is not a column index, and its name joins both column
            // names.
            Assert.False(orders.Indexes.Last().IsColumnIndex);
            Assert.Equal("IX_Orders_Code_Price", orders.Indexes.Last().IndexName);
            view.Answers.Enqueue("Buyer");
            // Deleting by the column Buyer leaves only the two-column index.
            presenter.DeleteIndex();
            Assert.Single(orders.Indexes);
        }
    }

    internal static class ViewExtensions
    {
        /// <summary>
        /// Single throws unless exactly one table is named Products.
        /// </summary>
        public static Table Products(this TestView view) => view.Tables.Single(t => t.TableName == "Products");
    }
}
