internal static class Constants
{
    /// <summary>
    /// Being const, these values can serve as attribute arguments, which must be compile-time
    /// constants.
    /// </summary>
    internal const string ASSEMBLY_VERSION = "0.0.13.87";

    internal const string ASSEMBLY_NAME = "Evnolio.Measure (64-bit)";
    internal const string AUTHOR_NAME = "Northwind Works Ltd.";
    internal const string DESCRIPTION = "\"Evnolio Measure\" library allows to convert scalars denoted in different sets of units";
    internal const string COPYRIGHT = "Copyright © Northwind Works Ltd. 2016";
}
