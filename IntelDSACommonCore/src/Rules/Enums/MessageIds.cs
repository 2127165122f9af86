namespace Intel.DSA.CommonCore.Rules.Enums
{
    /// <summary>
    /// The message a Resizable BAR verdict asks the user interface to show; None when there is
    /// nothing to show.
    /// </summary>
    public enum MessageIds
    {
        None = 0,
        Arc_OperatingSystemNotCompatible,
        Arc_GraphicsDriverNotCompatible,
        Arc_ResizableBarNotEnabled,
        Arc_BiosNotInUefiMode,
        Arc_RequiresServiceActionAllowingUpdates,
        NonArc_ProcessorNotCompatible,
        NonArc_12thGenRebarAlwaysEnabled,
        NonArc_DesktopChipsetRebarNotSupported,
        NonArc_DesktopChipsetRebarPartiallySupported,
        NonArc_DesktopChipsetRebarSupported,
        NonArc_ChipsetNotCompatible
    }
}
