namespace FenleBex.Util
{
    /// <summary>
    /// The two bitmaps the detail page keeps: REAL at full resolution, CROP as shown.
    /// </summary>
    public enum SIZE_IMAGE { REAL, CROP }

    public enum IMAGE_FORMAT { JPEG }

    public enum CORNER_PRESSED { TOP_LEFT, TOP_RIGHT, BOTTOM_LEFT, BOTTOM_RIGHT }

    public enum CORNER_TYPE { MOVE, RESIZE }

    /// <summary>
    /// The crop mask's "+" (INCREASE) and "-" (DECREASE) buttons.
    /// </summary>
    public enum RECT_MOVE_DIRECTION { INCREASE, DECREASE }
}
