/// <summary>
/// These values are compile-time constants, so any assembly using them keeps its own copy until
/// rebuilt.
/// </summary>
internal static class Constants
    {
        public const string ASSEMBLY_VERSION = "2.1.26.702"; //assembly version
        public const string ASSEMBLY_NAME = "Evnolio Dynamo plugin (64-bit)"; //assembly name
        public const string AUTHOR = "Example Labs, Inc.";  //author
        public const string COPYRIGHT = "Copyright © Example Labs, Inc. 2015"; //copyright 
    }
