namespace TalvoNix.SecurityServices
{
    /// <summary>The kind of control that represents an action on a ribbon.</summary>
    public enum ControlType
    {
        ButtonList,
        CheckBox,
        ToggleSwitch,
        Label,
        Editor,
    }
}
