namespace Valrovel.View
{
    /// <summary>
    /// The input actions of the UI. An action set binds each by name (ToString), so the names here
    /// are the names the action set assets and the saved keybindings use.
    /// </summary>
    public enum UIAction
    {
        Null,
        None,
        Navigate_Up,
        Navigate_Down,
        Navigate_Left,
        Navigate_Right,
        Navigate_Alt_Up,
        Navigate_Alt_Down,
        Navigate_Alt_Left,
        Navigate_Alt_Right,
        Navigate_Confirm,
        Navigate_Click,
        Navigate_Cancel,
        Navigate_Cancel_2,
        Navigate_Tab_Next,
        Navigate_Tab_Prev,
        Navigate_Scroll,
        Navigate_Objects,
        Navigate_Open_Menu,
        Navigate_Additional_Action_1,
        Navigate_Additional_Action_2,
        Navigate_Additional_Action_4,
        Navigate_Additional_Action_5,
        Navigate_Additional_Action_6,
        Navigate_Additional_Action_7,
        Navigate_Additional_Action_8,
        Navigate_Additional_Action_9,
        Camera_Up,
        Camera_Down,
        Camera_Left,
        Camera_Right,
        Camera_Rotate_Left,
        Camera_Rotate_Right,
        Zoom_In,
        Zoom_Out,
        Spacepedia_Smooth_Zoom_In,
        Spacepedia_Smooth_Zoom_Out,
        Calendar_Reset,
        Mark_Entries_Read,
        Mission_Gameplay_Skip,
        Skip,
        Solar_System_Clear_Event_History,
        Solar_System_Next_Event,
        Solar_System_Next_Month
    }
}
