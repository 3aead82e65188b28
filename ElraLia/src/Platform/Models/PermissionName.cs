/*
 * Names of permissions, each an action on an item, such as View, Add, Edit or Delete. No values
 * are given, so members number from 0 in declared order, and inserting one in the middle shifts
 * every later number wherever these values are stored as integers.
 */
namespace ElraLia.Platform.Models
{
    public enum PermissionName
    {
        View,
        Add,
        Edit,
        Enable,
        AssignAndUnassignRole,
        Disable,
        Activate,
        Delete,
        AssignAndUnassignMember,
        AssignAndUnassignEmployee,
        AssignAndUnassignEquipment,
        AssignAndUnassignMaterial,
        Deactivate,
        Close,
        Copy,
        EditPIN,
        AddCertification,
        AssignAndUnassignQualification,
        AssignAndUnassignAttachment,
        Share,
        Move,
        IndentOrOutdent,
        Submit,
        Revise,
        ApproveOrReject,
        Push,
        Manage,
        ApproveHours,
        ApproveQuantity,
        Publish,
        Perform,
        Send,
        Approve,
        Reject,
        ViewPayRate
    }
}
