/*
 * Supplies the English text of messages, status lines and readable names for the core libraries,
 * grouped by a prefix for the area that uses them. Each member is a static property whose body
 * returns a literal, so every read yields the same text; unlike a const, though, it cannot be used
 * in an attribute, a switch case or another constant. Texts with {n} placeholders are format
 * strings. Passed to string.Format with fewer arguments than the highest index plus one, they
 * throw a FormatException.
 */
namespace TalvoNix.CommonStrings
{
    /// <summary>
    /// Text shown or logged by the core libraries (messages, status texts, readable names).
    /// Placeholders follow the arguments the callers pass.
    /// </summary>
    public static class CoreContent
    {
        public static string ActiveDirectoryDomainUnavailable => "The domain '{0}' is not available.";
        /// <summary>
        /// {0} takes the group and {1} whatever the caller names as using it, so two arguments are
        /// needed.
        /// </summary>
        public static string ActiveDirectoryGroupInvalidLong => "The group '{0}' could not be found or is not valid. {1} uses this group to grant access.";
        public static string ActiveDirectoryGroupNotFound => "The group '{0}' could not be found.";
        public static string ActiveDirectoryInvalidSelection => "'{0}' cannot be selected.";
        /// <summary>
        /// A fixed text shown in place of a name that cannot be read; it has no placeholder.
        /// </summary>
        public static string ActiveDirectoryObjectNameError => "<Name not available>";
        public static string ActiveDirectorySecurityRolesConfig => "Check the groups configured for the security roles.";

        /// <summary>
        /// Readable names of the characters a currency amount may use as a separator.
        /// </summary>
        public static string CurrencySeparatorDescriptionApostrophe => "Apostrophe";
        public static string CurrencySeparatorDescriptionComma => "Comma";
        public static string CurrencySeparatorDescriptionPeriod => "Period";
        public static string CurrencySeparatorDescriptionSpace => "Space";

        /// <summary>
        /// {3} comes before {2} in the text. string.Format matches by index, not by position, so
        /// callers pass four arguments in index order: the operator, the value, the replacement
        /// operator, then whatever goes between the two sentences.
        /// </summary>
        public static string DataAccessConditionErrorFormat => "The operator '{0}' cannot be used with the value '{1}'.{3}Use '{2}' instead.";
        public static string DataAccessConditionFilterFailedExceptionFormat => "The filter could not be applied: {0}";
        /// <summary>
        /// Readable names of filter operators. Each member ends in the operator's upper-case name,
        /// as NOT_BLANK for 'Is Not Blank', so the member name and the shown text differ.
        /// </summary>
        public static string DataAccessConditionReadableNameAND => "And";
        public static string DataAccessConditionReadableNameOR => "Or";
        public static string DataAccessConditionReadableNameBLANK => "Is Blank";
        public static string DataAccessConditionReadableNameNOT_BLANK => "Is Not Blank";
        public static string DataAccessConditionReadableNameEQUAL => "Equals";
        public static string DataAccessConditionReadableNameNOT_EQUAL => "Does Not Equal";
        public static string DataAccessConditionReadableNameLESS_THAN => "Less Than";
        public static string DataAccessConditionReadableNameLESS_THAN_OR_EQUAL => "Less Than Or Equal To";
        public static string DataAccessConditionReadableNameGREATER_THAN => "Greater Than";
        public static string DataAccessConditionReadableNameGREATER_THAN_OR_EQUAL => "Greater Than Or Equal To";
        public static string DataAccessConditionReadableNameLIKE => "Like";
        public static string DataAccessConditionReadableNameNOT_LIKE => "Not Like";
        public static string DataAccessConditionReadableNameMATCH => "Matches";
        public static string DataAccessConditionReadableNameNOT_MATCH => "Does Not Match";
        /// <summary>
        /// GETMONTH reads only 'Month', unlike the other operator names, which are phrases.
        /// </summary>
        public static string DataAccessConditionReadableNameGETMONTH => "Month";
        public static string DataAccessConditionReadableNameSTARTS_WITH => "Starts With";
        public static string DataAccessConditionReadableNameENDS_WITH => "Ends With";
        public static string DataAccessConditionReadableNameCONTAINS => "Contains";
        public static string DataAccessConditionReadableNameNOT_CONTAINS => "Does Not Contain";

        public static string DatabaseServerCompressedFolderNotSupported => "The folder '{0}' is compressed. Database files cannot be stored in a compressed folder.";
        public static string DatabaseServerErrorAttemptedToAttachParentJobWhenAlreadyAttached => "The job cannot be attached because it is already attached.";
        public static string DatabaseServerErrorBacpacRestoreTransientFailure => "The database could not be restored from the archive because of a temporary failure. Please try again.";
        /// <summary>
        /// Three placeholders: the source, the destination and the error text, in that order of
        /// index.
        /// </summary>
        public static string DatabaseServerErrorCopyingDirectory => "Error copying '{0}' to '{1}': {2}";
        public static string DatabaseServerFailedToCreateDefaultUser => "The default database user could not be created.";
        public static string DatabaseServerFailedWindowsAuthentication => "Windows authentication to the database server failed.";
        /// <summary>
        /// Advice only, with no placeholder; it goes with the message above but is a separate
        /// member.
        /// </summary>
        public static string DatabaseServerFailedWindowsAuthentication2 => "Check that your Windows account has a login on the database server.";
        public static string DatabaseServerLofNumberExceptionThrownWhenNotASnapshot => "The database is not a snapshot.";
        public static string DatabaseServerLoginFailed => "Login failed for the database user '{0}'.";
        /// <summary>
        /// A subject phrase with no closing full stop, as is DatabaseServerTempDatabase, so both
        /// read as the start of a longer sentence.
        /// </summary>
        public static string DatabaseServerNamedDatabase => "The database '{0}'";
        public static string DatabaseServerPathNotFound => "The path '{0}' was not found.";
        /// <summary>
        /// Needs four arguments; the two spaces after the first full stop are part of the text.
        /// </summary>
        public static string DatabaseServerRequiresUpgrade => "{0} was created using {1}.  The database server {2} must be upgraded from {3} before this database can be used.";
        public static string DatabaseServerTempDatabase => "This database";

        public static string ErrorLaunchViaElraLiaSuite => "This application must be started from the ElraLia launcher.";
        public static string ErrorNetworkModeRequired => "{0} requires {1} to be installed in network mode.";
        /// <summary>
        /// The two literals are joined with + into one string, and the first ends in two spaces so
        /// the sentences stay apart. {0} to {2} take a user, a permission and a directory.
        /// </summary>
        public static string FolderPermissionsInstructions => "The current user does not have the permissions required to run this application.  " +
                                                             "Contact your network administrator to ensure that user '{0}' has '{1}' for the directory '{2}' as well as all subdirectories and files.";

        /// <summary>
        /// Status texts for the steps of a job operation, with no placeholders, so they can be
        /// shown as they are.
        /// </summary>
        public static string JobOperationStatusInitialize => "Initializing";
        public static string JobOperationStatusReadData => "Reading data";
        public static string JobOperationStatusDownload => "Downloading";
        public static string JobOperationStatusLoad => "Loading";
        public static string JobOperationStatusReadModified => "Reading modified data";
        public static string JobOperationStatusUpload => "Uploading";
        public static string JobOperationStatusSaveDatabase => "Saving database";
        public static string JobOperationStatusUpgradeBackup => "Backing up before upgrade";
        public static string JobOperationStatusUpgradeSchemaAndLoad => "Upgrading schema and loading";
        public static string JobOperationStatusUpgradeData => "Upgrading data";
        public static string JobOperationStatusUpgradeSave => "Saving upgraded job";
        public static string OperationCancelled => "The operation was cancelled.";

        public static string TCPConnectionErrorKeepAliveTimeout => "The connection was lost: no keep-alive was received in time.";
        public static string TCPConnectionErrorNoDataAvailable => "The connection was lost: no data available.";

        public static string ZipFormatActiveBudgetUnavailableCloud => "The job '{0}' uses an active budget, which is not available in the cloud.";
        public static string ZipFormatBacpacArchiveRequired => "The job '{0}' must be archived as a bacpac archive to be used with {1}.";
        /// <summary>
        /// The only text here that ends in a question. {0} and {1} take the archive's database
        /// version and the server's.
        /// </summary>
        public static string ZipFormatDatabaseOldVersion => "The archive was created with database version {0}; the server is version {1}. Restore it anyway?";
        public static string ZipFormatDatabaseTooNew => "The archive was created with {0}, which is newer than the database server ({1}).";
        public static string ZipFormatDatabaseTooOld => "The archive was created with {0}, which cannot be restored on {1}.";
        /// <summary>
        /// {1} and {2} are words placed before 'archive'. ZipFormatJob, ZipFormatLibrary and
        /// ZipFormatTemplate are lower case, so they read correctly in such a slot mid-sentence.
        /// </summary>
        public static string ZipFormatInvalid => "'{0}' is not a valid {1} {2} archive.";
        public static string ZipFormatJob => "job";
        public static string ZipFormatJobTrackingUnavailableCloud => "The job '{0}' uses job tracking, which is not available in the cloud.";
        public static string ZipFormatLibrary => "library";
        public static string ZipFormatTemplate => "template";
        public static string ZipFormatUnexpectedError => "Unexpected error reading the archive: {0}";
    }
}
