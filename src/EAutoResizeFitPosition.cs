/*
 * Lists four corner positions, numbered zero to three, for auto-resize fitting.
 */
namespace RenriVo.GUI.BaseSystem;

public enum EAutoResizeFitPosition
{
    TOP_LEFT = 0,
    TOP_RIGHT = 1,
    BOTTOM_LEFT = 2,
    BOTTOM_RIGHT = 3,
}
