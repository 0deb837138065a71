namespace MelbeRel.Common
{
    /// <summary>A callback without arguments.</summary>
    public delegate void VoidToVoidCallBack();

    /// <summary>A callback given the index of the selected item (e.g. the button pressed in an alert dialog).</summary>
    public delegate void IntToVoidCallBack(int selectedIndex);
}
