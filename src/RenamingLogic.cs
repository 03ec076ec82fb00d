/*
 * Rewrites table names, index column names and field column names in place to the naming
 * convention chosen in Rename. Each private walker applies a single string converter to all three
 * kinds of name. Most converters first pass the value through StringUtil.InsertSpaces. ToTitleCase
 * or ToLower then sets the case, and the spaces are kept, dropped or turned into underscores.
 * ToCamelCase builds on ToPascal, and several converters share ToTitleCase, so a change there
 * affects every convention except lowercase-underscore.
 */
using KellermanSoftware.Common;
using KellermanSoftware.NetDataAccessLayer;
using System.Collections.Generic;
using System.Globalization;

namespace Tortalia.EasyDatabaseCreatorLogic
{
    public class RenamingLogic
    {
        public void Rename(List<Table> tables, NamingConvention convention)
        {
            // There is no default branch, so a convention without a case here leaves the tables
            // unchanged.
            switch (convention)
            {
                case NamingConvention.Pascal:
                    {
                       RenamePascal(tables);
                        break;
                    }
                case NamingConvention.LowerCaseUnderscore:
                    {
                        RenameLowercaseUnderscore(tables);
                        break;
                    }
                case NamingConvention.PascalUnderscore:
                    {
                        RenamePascalUnderscore(tables);
                        break;
                    }
                case NamingConvention.CamelCase:
                    {
                        RenameCamelCase(tables);
                        break;
                    }
                case NamingConvention.Spaces:
                    {
                        RenameWithSpaces(tables);
                        break;
                    }
            }
        }

        private void RenameWithSpaces(List<Table> tables)
        {
            foreach (var tbl in tables)
            {
                tbl.TableName = ToSpaces(tbl.TableName);

                // Index columns go through the same converter as fields, so a column named the
                // same in both still matches after renaming.
                foreach (var idx in tbl.Indexes)
                {
                    foreach (var col in idx.IndexColumns)
                    {
                        col.ColumnName = ToSpaces(col.ColumnName);
                    }
                }

                foreach (var fld in tbl.Fields)
                {
                    fld.ColumnName = ToSpaces(fld.ColumnName);
                }
            }
        }

        private void RenameCamelCase(List<Table> tables)
        {
            foreach (var tbl in tables)
            {
                tbl.TableName = ToCamelCase(tbl.TableName);

                foreach (var idx in tbl.Indexes)
                {
                    foreach (var col in idx.IndexColumns)
                    {
                        col.ColumnName = ToCamelCase(col.ColumnName);
                    }
                }

                foreach (var fld in tbl.Fields)
                {
                    fld.ColumnName = ToCamelCase(fld.ColumnName);
                }
            }
        }

        private void RenamePascalUnderscore(List<Table> tables)
        {
            foreach (var tbl in tables)
            {
                tbl.TableName = ToPascalUnderscore(tbl.TableName);

                foreach (var idx in tbl.Indexes)
                {
                    foreach (var col in idx.IndexColumns)
                    {
                        col.ColumnName = ToPascalUnderscore(col.ColumnName);
                    }
                }

                foreach (var fld in tbl.Fields)
                {
                    fld.ColumnName = ToPascalUnderscore(fld.ColumnName);
                }
            }
        }

        private void RenameLowercaseUnderscore(List<Table> tables)
        {
            foreach (var tbl in tables)
            {
                tbl.TableName = ToLowerCaseUnderscore(tbl.TableName);

                foreach (var idx in tbl.Indexes)
                {
                    foreach (var col in idx.IndexColumns)
                    {
                        col.ColumnName = ToLowerCaseUnderscore(col.ColumnName);
                    }
                }

                foreach (var fld in tbl.Fields)
                {
                    fld.ColumnName = ToLowerCaseUnderscore(fld.ColumnName);
                }
            }
        }

        /// <summary>
        /// The walkers change the passed Table objects directly and return nothing, so callers see
        /// the new names on the same instances.
        /// </summary>
        private void RenamePascal(List<Table> tables)
        {
            foreach (var tbl in tables)
            {
                tbl.TableName = ToPascal(tbl.TableName);

                foreach (var idx in tbl.Indexes)
                {
                    foreach (var col in idx.IndexColumns)
                    {
                        col.ColumnName = ToPascal(col.ColumnName);
                    }
                }

                foreach (var fld in tbl.Fields)
                {
                    fld.ColumnName = ToPascal(fld.ColumnName);
                }
            }
        }

        /// <summary>
        /// Modifies the value to include spaces
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public string ToSpaces(string value)
        {
            // Title-casing lowercases everything first, so a spaced value like 'ORDER date' ends
            // as 'Order Date'.
            value = StringUtil.InsertSpaces(value);
            return ToTitleCase(value);
        }

        /// <summary>
        /// Ensures the first character is lowercase. Does not apply proper rules to consecutive Pascal characters
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public string ToCamelCase(string value)
        {
            // Going through ToPascal first means the value that reaches StringUtil.CamelCase
            // already has its spaces removed and each word's case normalised.
            value = ToPascal(value);
            return StringUtil.CamelCase(value);
        }

        /// <summary>
        /// Pascal with underscores
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public string ToPascalUnderscore(string value)
        {
            // If InsertSpaces yields 'customer ID', title-casing gives 'Customer Id' and the
            // replacement gives 'Customer_Id'.
            value = StringUtil.InsertSpaces(value);
            value = ToTitleCase(value);
            return value.Replace(" ", "_");
        }

        /// <summary>
        /// Make the item lowercase with underscores inserted between words
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public string ToLowerCaseUnderscore(string value)
        {
            // Only ToLower is used here, with no title-casing: 'Customer ID' becomes 'customer id'
            // and then 'customer_id'. Each space maps to its own underscore, so a double space
            // gives a double underscore.
            value = StringUtil.InsertSpaces(value);
            value = value.ToLower();
            return value.Replace(" ", "_");
        }

        /// <summary>
        /// Make the first character of each word uppercase.  Does not apply proper rules to consecutive Pascal characters
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public string ToPascal(string value)
        {
            // 'customer ID' becomes 'Customer Id' and then 'CustomerId', so capitals inside a word
            // are lost.
            value = StringUtil.InsertSpaces(value);
            value = ToTitleCase(value);
            return value.Replace(" ", string.Empty);
        }

        /// <summary>
        /// Just capitalize each word using correct rules for consecutive letters
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public string ToTitleCase(string value)
        {
            // Lowercasing first matters, because TextInfo.ToTitleCase leaves all-uppercase words
            // as they are, so without it 'ID' would stay 'ID'. Both steps use the current culture,
            // so the result can differ with the machine's locale. A null value throws at the
            // ToLower call.
            return CultureInfo.CurrentCulture.TextInfo.ToTitleCase(value.ToLower());
        }
    }
}
