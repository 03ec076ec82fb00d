namespace Tortalia.EasyDatabaseCreatorLogic
{
    /// <summary>
    /// Naming convention for the table or column
    /// </summary>
    public enum NamingConvention
    {        
        /// <summary>
        /// PascalCaseWithExampleUsingCustomerID
        /// </summary>
        Pascal,

        /// <summary>
        /// Pascal_Case_With_Underscore_Example_Using_Customer_ID
        /// </summary>
        [System.ComponentModel.Description("Pascal Underscore")]
        PascalUnderscore,

        /// <summary>
        /// lower_case_with_underscore_example_using_customer_id
        /// </summary>
        [System.ComponentModel.Description("Lower Case Underscore")]
        LowerCaseUnderscore,

        /// <summary>
        /// Pascal Case With Spaces Example Using Customer ID
        /// </summary>
        Spaces,

        /// <summary>
        /// pascalCaseWithExampleUsingCustomerID
        /// </summary>
        [System.ComponentModel.Description("Camel Case")]
        CamelCase
    }
}
