namespace TalvoNix.UtilityServices.Configuration
{
    /// <summary>
    /// Log levels used with LogManager. The values equal the NSpring.Logging level priorities, because
    /// LogManager hands them on by their integer value (and compares them with IsLogged). Names that
    /// describe a kind of message share the value of the level they are logged at.
    /// </summary>
    public enum Level : int
    {
        Debug = 10,
        Verbose = 20,
        Config = 30,
        Information = 40,
        Warning = 50,
        Error = 60,
        Exception = 70,

        Low = Debug,
        Detailed = Verbose,
        Default = Information,
        Custom = Information,
        Administrative = Information,
        CoreInfo = Information,
        ExtraInfo = Information,
        PluginInfo = Information,
        DatabaseInfo = Information,
        JobServices = Information,
        SpreadsheetIntegration = Information,
        Result = Information,
        Production = Information,
        UserMessage = Information,
        PROGRAM = Information,
        Important = Warning,
        Issue = Warning,
        Major = Error,
        ErrorExtraInfo = Error,
        ErrorUI = Error,
        SystemError = Error,
        SevereError = Error,
        Critical = Error,
        FatalError = Error,
        UnexpectedFail = Error,
        BusinessObjectException = Exception,
        ExceptionString = Exception
    }
}
