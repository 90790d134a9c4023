/*
 * String keys naming the available transitions: overlap with blur variants, moves in four
 * directions with and without alpha, zooms in and out at two sizes, white, glow, and wipes in four
 * directions. Each key is a unique lowercase identifier joined with underscores.
 */
namespace melvimex {
public static class TransitionCharCodes {
    public static readonly string Overlap   = "normal_overlap";
    public static readonly string Blur      = "blur_overlap";
    public static readonly string XBlur     = "xblur_overlap";
    public static readonly string YBlur     = "yblur_overlap";
    public static readonly string MoveLeft  = "move_left";
    public static readonly string MoveRight = "move_right";
    public static readonly string MoveTop   = "move_top";
    public static readonly string MoveBottom= "move_bottom";
    /// <summary>
    /// The _alpha keys repeat the four move directions as a separate set.
    /// </summary>
    public static readonly string MoveLeftAlpha = "move_left_alpha";
    public static readonly string MoveRightAlpha= "move_right_alpha";
    public static readonly string MoveTopAlpha  = "move_top_alpha";
    public static readonly string MoveBottomAlpha= "move_bottom_alpha";
    public static readonly string ZoomIn    = "zoom_in";
    public static readonly string ZoomOut   = "zoom_out";
    /// <summary>
    /// The _small keys form a second pair beside zoom_in and zoom_out.
    /// </summary>
    public static readonly string ZoomInSmall = "zoom_in_small";
    public static readonly string ZoomOutSmall = "zoom_out_small";
    public static readonly string White     = "white";
    public static readonly string Glow      = "glow";
    public static readonly string WipeLeft  = "wipe_left";
    public static readonly string WipeRight = "wipe_right";
    public static readonly string WipeTop   = "wipe_top";
    public static readonly string WipeBottom= "wipe_bottom";
}

} // melvimex
