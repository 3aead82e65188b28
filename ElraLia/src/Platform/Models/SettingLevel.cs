/*
 * Levels a setting can apply at: account 1, organization 2, project 3.
 */
namespace ElraLia.Platform.Models
{
    public enum SettingLevel : long
    {
        Account = 1,
        Organization = 2,
        Project = 3
    }
}
