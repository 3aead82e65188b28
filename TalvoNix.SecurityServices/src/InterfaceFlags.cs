using System;

namespace TalvoNix.SecurityServices
{
    /// <summary>
    /// The interfaces in which an action appears (the auto-interface of an action) or through
    /// which it was chosen (the chosen interface of an <see cref="ActionEventArgs"/>).
    /// </summary>
    [Flags]
    public enum InterfaceFlags
    {
        None = 0,
        Default = None,
        Normal = None,
        Menu = 0x0001,
        MainMenu = Menu,
        Toolbar = 0x0002,
        ContextMenu = 0x0004,
        Grid = 0x0008,
        Tree = 0x0010,
        Form = 0x0020,
        Edit = 0x0040,
        Register = 0x0080,
        Ribbon = 0x0100,
        MenuControl = Menu,
        ClassicWinForms = 0x1000,
        WindowsInterface = ClassicWinForms,
        DevExpress = 0x2000,
        Web = 0x4000,
    }
}
