// Stand-in for the graphics driver's event library igfxEMLib: the event and status types only.
namespace igfxEMLib
{
    public enum _CUI_EVENTS
    {
        CUI_EVENT_PRERESCHANGE
    }

    public enum _DEVICE_STATUS
    {
        DEVICE_STATUS_NONE,
        DEVICE_STATUS_ACTIVE
    }
}
