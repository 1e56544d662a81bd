/// <summary>
/// These values feed the assembly attributes and the version shown in the help text.
/// </summary>
internal static class Constants
{
    public const string ASSEMBLY_VERSION = "2.1.26.702";
    public const string ASSEMBLY_NAME = "Evnolio Dynamo plugin (64-bit)";
    public const string AUTHOR = "Evnolio Factory, Inc.";
    public const string COPYRIGHT = "Copyright © Evnolio Factory, Inc. 2015";
}
