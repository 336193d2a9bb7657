using System;

// Texts shown to the user and the event arguments of the client core.
namespace Privevex.Noah.Helpers.CSTools
{
    public enum GenericStrings
    {
        BackupUploadFailed,
        BackupDownloadFailed,
        DetailedInfo,
        ExceedMaximumCaseCountOfModule,
        ExceedMaximumCaseCount,
        MaximumCaseCount
    }

    /// <summary>
    /// No translation files ship with the core, so every text is its default, followed by its
    /// argument where one is given.
    /// </summary>
    public static class Translation
    {
        public static string GetTranslation(GenericStrings key, string defaultText)
        {
            return defaultText;
        }

        public static string GetTranslation(GenericStrings key, string arg, string defaultText)
        {
            return defaultText + ": " + arg;
        }
    }

    public static class MainLib
    {
        /// <summary>
        /// Wraps a flag as event arguments.
        /// </summary>
        public static EventArgs ToEventArgs(bool value)
        {
            return new FlagEventArgs(value);
        }
    }

    public class FlagEventArgs : EventArgs
    {
        public bool Value { get; private set; }

        public FlagEventArgs(bool value)
        {
            Value = value;
        }
    }
}
