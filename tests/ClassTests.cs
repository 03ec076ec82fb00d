/*
 * Tests that the presenter writes C# and VB class files for a designed project. Design builds the
 * tables, and each test then fills the view's answer queue before calling a generation method.
 * Answers are consumed in the order the presenter asks for them, so the namespace always comes
 * before the folder or file path.
 */
using System.Data;
using System.IO;
using KellermanSoftware.NetDataAccessLayer;
using Tortalia.EasyDatabaseCreatorLogic.Presenters;
using Xunit;

namespace EasyDatabaseCreatorLogic.Tests
{
    public class ClassTests
    {
        /// <summary>
        /// Builds a Customer parent with an Order child and adds maintenance fields. It then gives
        /// Order a non-nullable date column and a binary column, so the generated code has to cover
        /// nullable, non-nullable and array types.
        /// </summary>
        private static DatabaseCreatorPresenter Design(out TestView view)
        {
            var presenter = TestView.NewProject(out view);
            Table orders = presenter.AddChildOneToManyTable("Customer", "Order");
            presenter.AddMaintenanceFields();
            orders.Fields.Add(new Field(orders, "Order Date", DbType.DateTime) { AllowDbNull = false });
            orders.Fields.Add(new Field(orders, "Picture", DbType.Binary));
            return presenter;
        }

        [Fact]
        public void CSharpClassesAreWrittenForTheTables()
        {
            var presenter = Design(out var view);
            string folder = TestView.TempFolder();
            view.Answers.Enqueue("Shop.Data");
            view.Answers.Enqueue(folder);
            presenter.CreateCSharpClassesForDatabase();
            Assert.Equal(2, Directory.GetFiles(folder).Length);
            string code = File.ReadAllText(Path.Combine(folder, "Order.cs"));
            // Carriage returns are stripped so the exact-layout check passes with either newline
            // style; the key OrderId must be the first property.
            Assert.StartsWith("namespace Shop.Data\n{\n    public class Order\n    {\n        public System.Int32 OrderId { get; set; }\n", code.Replace("\r", ""));
            // The maintenance date allows nulls and gets a nullable type, while OrderDate was set
            // to AllowDbNull = false and must come out without the question mark.
            Assert.Contains("public System.DateTime? CreateDate { get; set; }", code);
            Assert.Contains("public System.DateTime OrderDate { get; set; }", code);
            Assert.Contains("public System.Byte[] Picture { get; set; }", code);

            string file = Path.Combine(folder, "One.cs");
            view.Answers.Enqueue("Shop.Data");
            view.Answers.Enqueue(file);
            presenter.CreateCSharpClassFromTable();
            Assert.Equal(code, File.ReadAllText(file));

            // An empty namespace answer, and then an empty file path, must write nothing: the
            // count stays at 3, which is Order.cs, Customer.cs and One.cs.
            view.Answers.Enqueue("");
            presenter.CreateCSharpClassesForDatabase();
            view.Answers.Enqueue("Shop.Data");
            view.Answers.Enqueue("");
            presenter.CreateCSharpClassFromTable();
            Assert.Equal(3, Directory.GetFiles(folder).Length);
        }

        [Fact]
        public void VbClassesAreWrittenForTheTables()
        {
            var presenter = Design(out var view);
            string folder = TestView.TempFolder();
            view.Answers.Enqueue("Shop.Data");
            view.Answers.Enqueue(folder);
            presenter.CreateVBClassesForDatabase();
            Assert.Equal(2, Directory.GetFiles(folder).Length);
            string code = File.ReadAllText(Path.Combine(folder, "Customer.vb"));
            // Customer holds only its key, and the property name is in brackets, which is VB's
            // escape for identifiers.
            Assert.Equal("Namespace Shop.Data\n    Public Class Customer\n        Public Property [CustomerId] As System.Int32\n    End Class\nEnd Namespace\n", code.Replace("\r", ""));

            string file = Path.Combine(folder, "One.vb");
            view.Answers.Enqueue("Shop.Data");
            view.Answers.Enqueue(file);
            presenter.CreateVBClassFromTable();
            // VB writes a byte array as Byte() rather than the C# Byte[].
            Assert.Contains("Public Property [Picture] As System.Byte()", File.ReadAllText(file));

            // An empty folder answer must leave the folder at its 3 files.
            view.Answers.Enqueue("Shop.Data");
            view.Answers.Enqueue("");
            presenter.CreateVBClassesForDatabase();
            Assert.Equal(3, Directory.GetFiles(folder).Length);
        }
    }
}
